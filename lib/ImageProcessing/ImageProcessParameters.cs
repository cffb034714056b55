namespace ImageProcessing;

/// <summary>
/// The settings a monochromization uses, each from 0 to 1. 0.5 leaves brightness and contrast as
/// they are and puts the threshold at mid grey.
/// </summary>
public class ImageProcessParameters
{
    public ImageProcessParameters()
        : this(0.5, 0.5, 0.5)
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
