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
}
