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

        void StartSuperEvent(string superEventName);

        void ClearSuperEventDetails();
    }
}
