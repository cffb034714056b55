namespace SharedCommonUtilities;

/// <summary>
/// The operating system a device runs.
/// </summary>
public enum PlatformType
{
    Android
}
