namespace ImageProcessing;

/// <summary>
/// The settings a monochromization uses: brightness and contrast are factors (1 leaves them as they
/// are, as the app's image settings store them: 1.5 is a contrast of 150), the threshold a grey level
/// from 0 to 1 (0.5 is mid grey).
/// </summary>
public class ImageProcessParameters
{
    public ImageProcessParameters()
        : this(1, 1, 0.5)
    {
    }

    public ImageProcessParameters(double brightnessThreshold, double contrastThreshold, double blackWhiteThreshold)
    {
        BrightnessThreshold = brightnessThreshold;
        ContrastThreshold = contrastThreshold;
        BlackWhiteThreshold = blackWhiteThreshold;
    }

    public double BrightnessThreshold { get; set; }

    public double ContrastThreshold { get; set; }

    public double BlackWhiteThreshold { get; set; }
}
