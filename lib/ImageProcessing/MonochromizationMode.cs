namespace ImageProcessing;

/// <summary>
/// How a colour image is turned into black and white. The names are stored in label files, so they
/// must not change.
/// </summary>
public enum MonochromizationMode
{
    /// <summary>The first algorithm: a fixed mid-grey threshold on the luminance.</summary>
    Legacy,

    /// <summary>Brightness and contrast are applied to the luminance before the threshold.</summary>
    AlgorithmC,

    /// <summary>The luminance is compared with the black-and-white threshold alone.</summary>
    Google,

    /// <summary>Every visible pixel that is not near white becomes black, whatever its colour.</summary>
    ColorMono,

    /// <summary>Brightness and contrast are applied to the luminance, which is then compared with an
    /// ordered (4 x 4 Bayer) pattern of thresholds, so grey areas become a pattern of dots.</summary>
    OrderedDither,

    /// <summary>Brightness and contrast are applied to the luminance before the black-and-white
    /// threshold, as in AlgorithmC.</summary>
    Thresholding
}
