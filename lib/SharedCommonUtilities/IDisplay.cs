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
}
