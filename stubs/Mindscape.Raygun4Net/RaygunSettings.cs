// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net;

/// <summary>
/// Crash reporting settings. Kept as set; nothing is sent anywhere.
/// </summary>
public class RaygunSettings
{
    public string? ApiKey { get; set; }

    public string? ApplicationVersion { get; set; }

    public bool CatchUnhandledExceptions { get; set; }
}
