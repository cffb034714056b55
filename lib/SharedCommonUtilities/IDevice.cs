namespace SharedCommonUtilities;

/// <summary>
/// The device the program runs on, as the platform reports it.
/// </summary>
public interface IDevice
{
    IDisplay Display { get; }

    /// <summary>True while the device is held upright.</summary>
    bool IsPortraitOrientation { get; }

    /// <summary>True when the program runs on Android.</summary>
    bool IsDroid();

    /// <summary>True when the program runs on iOS, whose views measure in points rather than pixels.</summary>
    bool IsiOS();
}
