/*
 * Sends the app's analytics events to Firebase Analytics and switches collection on and off, first
 * from the constructor flag and later from each UsageReportingChangedMessage. LogEvent picks a
 * path by Common.IsELMLite. Both paths build the same parameter bundle of category, action, label
 * and optional value. In lite mode the cleaned action names the Firebase event; otherwise the
 * category does. Super-event fields are shared state: StartSuperEvent sets them,
 * ClearSuperEventDetails resets them, and every event logged in between carries them.
 */
using System;
using Android.OS;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Analytics;
using BelneNor.Constants;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.PlatformDependencies.Analytics;
using Debug = System.Diagnostics.Debug;

namespace BelneNor.Droid.PlatformDependencies
{
    public class Analytics : Java.Lang.Object, IAnalytics
    {
        /// <summary>
        /// Sent as the label when the caller passes null or empty, and also the default for the
        /// label parameters.
        /// </summary>
        private const string DefaultLabel = "-";
        private readonly FirebaseAnalytics _analytics;
        private Guid? _clientId;
        /// <summary>
        /// Longer labels are cut to 99 characters plus "*", so a sent label never exceeds this
        /// length.
        /// </summary>
        private const int MaxLabelLength = 100;
        private const int MaxEventNameLength = 40;
        /// <summary>
        /// Set together by StartSuperEvent and cleared together; while both are non-blank, every
        /// logged event carries them as parameters.
        /// </summary>
        private string _superEventName;
        private string _superEventId;

        /// <summary>
        /// The events logged by key: their category and action.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, (string Category, string Action)> CommonEvents = new()
        {
            ["voice"] = (AnalyticsConstants.CategoryEditing, AnalyticsConstants.ActionVoiceLabelEdited),
        };

        public Guid? ClientId
        {
            get => _clientId;
            // Firebase is only called when the value changes; a null Guid? becomes an empty string
            // through ToString.
            set
            {
                if (_clientId != value)
                {
                    _clientId = value;
                    _analytics.SetUserId(_clientId.ToString());
                }
            }
        }

        /// <summary>
        /// The collection state from startTracking applies at once, and the message handler keeps
        /// it in step afterwards. The messenger holds this recipient weakly, so the registration
        /// alone does not keep the instance alive.
        /// </summary>
        public Analytics(FirebaseAnalytics analytics, bool startTracking)
        {
            _analytics = analytics;

            if (startTracking)
            {
                StartTracker();
            }
            else
            {
                EndTracker();
            }

            WeakReferenceMessenger.Default.Register<UsageReportingChangedMessage>(this,
                (recipient, message) =>
                {
                    if (message.Value)
                    {
                        StartTracker();
                    }
                    else
                    {
                        EndTracker();
                    }
                });
        }

        public void StartTracker()
        {
            _analytics.SetAnalyticsCollectionEnabled(true);

            // The session timeout and the category user properties are only set outside lite mode.
            if (!Common.IsELMLite)
            {
                _analytics.SetSessionTimeoutDuration(1800);

                _analytics.SetUserProperty("CategoryData", "Data");
                _analytics.SetUserProperty("CategoryDiagnostics", "Diagnostics");
                _analytics.SetUserProperty("CategoryEditing", "Editing");
                _analytics.SetUserProperty("CategoryEnvironment", "Environment");
                _analytics.SetUserProperty("CategoryParts", "Parts");
                _analytics.SetUserProperty("CategoryPrinting", "Printing");
            }

            CymeNia.Logging.ProxyLogger.Instance.Debug(GetType(), "Start analytics tracker");
        }

        public void EndTracker()
        {
            _analytics.SetAnalyticsCollectionEnabled(false);
            CymeNia.Logging.ProxyLogger.Instance.Debug(GetType(), "End analytics tracker");
        }

        /// <summary>
        /// Any exception from either path is logged and swallowed, so callers never see a logging
        /// failure.
        /// </summary>
        public void LogEvent(string category, string action, string label = DefaultLabel, long? value = null)
        {
            try
            {
                if (Common.IsELMLite)
                {
                    LogEventMm(category, action, label, value);
                    return;
                }

                LogEventElm(category, action, label, value);
            }
            catch (Exception ex)
            {
                CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, ex.Message);
            }
        }

        /// <summary>
        /// No value is forwarded, so error events never carry a "value" parameter.
        /// </summary>
        public void LogEvent(ErrorEventModel errorEvent)
        {
            LogEvent(errorEvent.Category, errorEvent.Action, errorEvent.Label);
        }

        /// <summary>
        /// An unknown key throws (KeyNotFoundException); callers log through AnalyticsHelper.TryLogAnalytics.
        /// </summary>
        public void LogCommonEventFromKey(string key)
        {
            var commonEvent = CommonEvents[key];
            LogEvent(commonEvent.Category, commonEvent.Action);
        }

        /// <summary>
        /// Only the first super event takes effect: while either field is set, later calls return
        /// unchanged until ClearSuperEventDetails runs. Each started super event gets a fresh Guid
        /// as its instance id.
        /// </summary>
        public void StartSuperEvent(string superEventName)
        {
            if (_superEventId != null || _superEventName != null)
            {
                return;
            }

            _superEventName = superEventName;
            _superEventId = Guid.NewGuid().ToString();
        }

        public void ClearSuperEventDetails()
        {
            _superEventId = _superEventName = null;
        }

        private void LogEventElm(string category, string action, string label = DefaultLabel, long? value = null)
        {
            if (string.IsNullOrEmpty(label))
            {
                label = DefaultLabel;
            }

            // Example: a 150-character label becomes its first 99 characters plus "*", 100 in all,
            // while a label of exactly 100 passes unchanged.
            if (label.Length > MaxLabelLength)
            {
                label = label.Substring(0, 99);
                label += "*";
            }

            var bundle = new Bundle();
            bundle.PutString("category", category);
            bundle.PutString("action", action);
            bundle.PutString("label", label);
            if (value.HasValue)
            {
                bundle.PutString("value", value.Value.ToString());
            }

            if (!string.IsNullOrWhiteSpace(_superEventName) && !string.IsNullOrWhiteSpace(_superEventId))
            {
                bundle.PutString("superEventName", _superEventName);
                bundle.PutString("superEventInstance", _superEventId);
            }

            // Here the category is the Firebase event name; action and label travel only as
            // parameters.
            _analytics.LogEvent(category, bundle);
        }

        private void LogEventMm(string category, string action, string label = DefaultLabel, long? value = null)
        {
            if (string.IsNullOrEmpty(label))
            {
                label = DefaultLabel;
            }

            if (label.Length > MaxLabelLength)
            {
                label = label.Substring(0, 99);
                label += "*";
            }

            var bundle = new Bundle();
            bundle.PutString("category", category);
            bundle.PutString("action", action);
            bundle.PutString("label", label);
            if (value.HasValue)
            {
                bundle.PutString("value", value.Value.ToString());
            }

            if (!string.IsNullOrWhiteSpace(_superEventName) && !string.IsNullOrWhiteSpace(_superEventId))
            {
                bundle.PutString("superEventName", _superEventName);
                bundle.PutString("superEventInstance", _superEventId);
            }

            // The bundle keeps the raw action, while the event name uses the cleaned one.
            action = CleanUpEventName(action);
            _analytics.LogEvent(action, bundle);
        }

        /// <summary>
        /// Turns free text into an event name of letters, digits and underscores, at most 40
        /// characters long. Example: " Voice Label Edited! " trims to "Voice Label Edited!" and its
        /// spaces become underscores. The '!' then becomes '_', and dropping the trailing
        /// underscore gives "Voice_Label_Edited".
        /// </summary>
        private static string CleanUpEventName(string originalEventName)
        {
            var clean = originalEventName.Trim();
            clean = clean.Replace(' ', '_');
            for (var index = 0; index < clean.Length; index++)
            {
                var ch = clean[index];
                if (!char.IsLetterOrDigit(ch) && !'_'.Equals(ch))
                {
                    clean = clean.Replace(ch, '_');
                }
            }

            // The triple pass runs first because "___" replaced by "__" first would leave "__"
            // rather than "_".
            clean = clean.Replace("___", "_");
            clean = clean.Replace("__", "_");

            if (clean[^1] == '_')
            {
                clean = clean.Remove(clean.Length - 1, 1);
            }

            if (clean.Length > MaxEventNameLength)
            {
                clean = clean[..MaxEventNameLength];
            }

            return clean;
        }
    }
}
