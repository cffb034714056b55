using CymeNia.Logging;

namespace BelneNor.Services.Analytics;

/// <summary>
/// Tracks what the user does while the app is debugged (callers use it under DEBUG only): each
/// message goes to the app's log.
/// </summary>
public static class AnalyticsService
{
    public static void Track(string message)
    {
        ProxyLogger.Instance.Debug(typeof(AnalyticsService), message);
    }
}
