namespace SharedCommonUtilities;

/// <summary>
/// The screen of the device.
/// </summary>
public interface IDisplay
{
    /// <summary>Pixels per inch across.</summary>
    double Xdpi { get; }

    /// <summary>Pixels per inch down.</summary>
    double Ydpi { get; }

    /// <summary>Pixels per density-independent unit (the display density).</summary>
    double Scale { get; }

    /// <summary>The height of the screen in pixels.</summary>
    double Height { get; }

    /// <summary>The width of the screen in pixels.</summary>
    double Width { get; }

    /// <summary>A length across in inches as density-independent units (inches times Xdpi over Scale).</summary>
    double WidthRequestInInches(double inches);
}
