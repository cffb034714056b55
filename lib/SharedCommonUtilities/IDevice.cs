namespace SharedCommonUtilities;

/// <summary>
/// The device the program runs on, as the platform reports it.
/// </summary>
public interface IDevice
{
    IDisplay Display { get; }
}
