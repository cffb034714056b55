/*
 * Wraps analytics work so its exceptions are logged, never thrown, and logs one editing event. It
 * also scopes a super event to a disposable object: the event starts when the object is created
 * and its details are cleared when it is disposed.
 */
using BelneNor.Constants;
using BelneNor.PlatformDependencies.Analytics;
using CymeNia.Logging;
using System;
using System.Threading.Tasks;

namespace BelneNor.Helpers
{
    public class AnalyticsHelper
    {
        /// <summary>
        /// Any exception from the action is caught and logged through ProxyLogger, so a failing
        /// analytics call never reaches the caller.
        /// </summary>
        public static void TryLogAnalytics(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(AnalyticsHelper), ex, $"An exception occurred while logging analytics data: {ex.Message}");
            }
        }

        /// <summary>
        /// The await sits inside the try, so a task that faults later is caught as well as an
        /// exception thrown before the task is returned.
        /// </summary>
        public static async Task TryLogAnalyticsAsync(Func<Task> func)
        {
            try
            {
                await func();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(AnalyticsHelper), ex, $"An exception occurred while logging analytics data: {ex.Message}");
            }
        }

        /// <summary>
        /// Logs, when a label is closed in the editor, how many of the fonts the user added to the app
        /// its texts are written in.
        /// </summary>
        public static void LogLabelEditorFontsAddedWhenLabelClosed(int fontsAdded)
        {
            // The null-conditional call means nothing is logged when Common.Analytics is null.
            Common.Analytics?.LogEvent(AnalyticsConstants.CategoryEditing, AnalyticsConstants.ActionFontsAddedWhenLabelClosed, value: fontsAdded);
        }

        /// <summary>
        /// Meant for a using block: the super event begins at once, and disposing the returned
        /// object clears its details.
        /// </summary>
        public static IDisposable StartSuperEvent(string superEventName)
        {
            return new SuperEventContainer(Common.Analytics, superEventName);
        }

        private class SuperEventContainer : IDisposable
        {
            private readonly IAnalytics _analytics;

            public SuperEventContainer(IAnalytics analytics, string superEventName)
            {
                _analytics = analytics;
                _analytics.StartSuperEvent(superEventName);
            }

            public void Dispose()
            {
                _analytics?.ClearSuperEventDetails();
            }
        }
    }
}
