// Stand-in for the Raygun4Maui package (not served here), written from its callers.

using Mindscape.Raygun4Net;

namespace Raygun4Maui;

/// <summary>
/// Crash reporting and real user monitoring settings. Kept as set; nothing is sent anywhere.
/// </summary>
public class Raygun4MauiSettings
{
    public RaygunSettings RaygunSettings { get; set; } = new();

    public bool EnableRealUserMonitoring { get; set; }
}
