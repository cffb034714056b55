using BelneNor.Models;

namespace BelneNor.PlatformDependencies.Analytics
{
    public interface IAnalytics
    {
        void StartTracker();

        void EndTracker();

        /// <summary>
        /// Label and value are optional; category and action are strings such as the
        /// AnalyticsConstants values.
        /// </summary>
        void LogEvent(string category, string action, string label = null, long? value = null);

        /// <summary>
        /// Logs the error event under its category, action and label.
        /// </summary>
        void LogEvent(ErrorEventModel errorEvent);

        /// <summary>
        /// Logs the common event that <paramref name="key"/> names (such as "voice").
        /// </summary>
        void LogCommonEventFromKey(string key);

        void StartSuperEvent(string superEventName);

        void ClearSuperEventDetails();
    }
}
