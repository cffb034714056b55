/*
 * Wraps Android's SpeechRecognizer behind ITranscriptionService. The object registers itself as
 * the recognizer's listener, so the platform's callbacks land in OnResults, OnPartialResults and
 * OnError. StartTranscription checks the microphone permission, then starts listening with a
 * free-form, single-result intent. Partial hypotheses are kept in _partialResults and reported
 * through TranscriptionProgress. The final text or a failure is reported through
 * TranscriptionComplete or TranscriptionError, and IsTranscribing goes false on stop, cancel,
 * result or error.
 */
using Android.Content;
using Android.OS;
using Android.Speech;
using BelneNor.Helpers;
using BelneNor.Services;
using static BelneNor.Common;
using Java.Util;
using CymeNia.Logging;
using System.Collections.Generic;
using Application = Android.App.Application;
using Locale = Java.Util.Locale;

namespace BelneNor.Droid.Services
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets this .NET class implement the Java interface
    /// IRecognitionListener, so it can be passed to SetRecognitionListener.
    /// </summary>
    public class AndroidTranscriptionService : Java.Lang.Object, ITranscriptionService, IRecognitionListener
    {
        private readonly global::Android.App.Activity _activity;
        private SpeechRecognizer _speechRecognizer;
        private Intent _voiceIntent;
        public event EventHandler<string> TranscriptionError;
        public event EventHandler<string> TranscriptionProgress;
        public event EventHandler<string> TranscriptionComplete;
        public bool IsTranscribing { get; private set; }
        /// <summary>
        /// Holds the latest trimmed partial hypothesis of the current session; OnResults falls back
        /// to it when the final bundle has no match, and it is cleared after each result or error.
        /// </summary>
        private string _partialResults = string.Empty;

        public AndroidTranscriptionService(global::Android.App.Activity activity)
        {
            _activity = activity;
            // If initialization fails the error is only logged and _speechRecognizer can stay
            // null; StartTranscription tries again in that case.
            InitializeSpeechRecognizer();
        }

        private void InitializeSpeechRecognizer()
        {
            try
            {
                _speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(_activity);
                _speechRecognizer.SetRecognitionListener(this);

                _voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                // VoiceSpeechTiming is read as whole seconds and converted to milliseconds, e.g.
                // "5" gives 5000; a non-integer value throws into the catch, but
                // StartTranscription sets this extra again before each session.
                _voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, int.Parse(AppSettings.VoiceSpeechTiming) * 1000);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 500);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraLanguage, Locale.Default);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when initializing SpeechRecognizer.");
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions; failures are logged
        /// below and the outcome arrives later through the events.
        /// </summary>
        public async void StartTranscription()
        {
            try
            {
                if (_speechRecognizer == null) 
                    InitializeSpeechRecognizer();

                // Falls back to 3 seconds when the setting is not an integer; "4" would give 4000
                // ms.
                int millisecondWait = 3000;
                if (int.TryParse(AppSettings.VoiceSpeechTiming, out int val)) 
                    millisecondWait = val * 1000;

                _voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, millisecondWait);

                // Permission checks
                var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.AndroidPermissions.Microphone>();
                // Asks the user only when the permission is not already granted; a refusal raises
                // TranscriptionError and returns before IsTranscribing is set or listening begins.
                if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                {
                    status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.AndroidPermissions.Microphone>();
                    if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                    {
                        TranscriptionError?.Invoke(this, "Microphone permission is required to start transcription.");
                        return;
                    }
                }

                IsTranscribing = true;
                _speechRecognizer.StartListening(_voiceIntent);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when starting to listen to voice input");
            }

        }

        /// <summary>
        /// Cancel discards the session, whereas StopListening in StopTranscription lets the
        /// recognizer deliver a result for audio already captured; both clear IsTranscribing at
        /// once without waiting for a callback.
        /// </summary>
        public void CancelTranscription()
        {
            _speechRecognizer?.Cancel();
            IsTranscribing = false;
        }

        public void StopTranscription()
        {
            _speechRecognizer?.StopListening();
            IsTranscribing = false;
        }

        /// <summary>
        /// These listener callbacks are required by IRecognitionListener but do nothing here.
        /// </summary>
        public void OnReadyForSpeech(Bundle paramsBundle)
        {
        }

        public void OnBeginningOfSpeech()
        {

        }

        public void OnRmsChanged(float rmsdB)
        {

        }

        public void OnBufferReceived(byte[] buffer)
        {

        }

        public void OnEndOfSpeech()
        {

        }

        public void OnEvent(int eventType, Bundle paramsBundle)
        {

        }

        public async void OnError(SpeechRecognizerError error)
        {
            // Client has no entry of its own and would map to the default text, but it is handled
            // separately below before this message is used.
            string errorMessage = error switch
            {
                SpeechRecognizerError.Audio => "Audio recording error.",
                SpeechRecognizerError.InsufficientPermissions => "Insufficient permissions.",
                SpeechRecognizerError.Network => "Network error. Check your connection.",
                SpeechRecognizerError.NoMatch => "No match found.",
                SpeechRecognizerError.RecognizerBusy => "Recognizer is busy.",
                SpeechRecognizerError.SpeechTimeout => "No speech input detected.",
                _ => "Unknown error occurred."
            };

            // State is reset before branching so both the cancellation path and the error path
            // leave the service idle with no stale partial text.
            IsTranscribing = false;
            _partialResults = string.Empty;

            if (error == SpeechRecognizerError.Client)
            {
                // Client error is raised when transcription is stopped/canceled by the user, so it is treated as a cancellation rather than an error
                await CustomNavigation.DisplayAlertMessage("Syranex Voice", "Transcription canceled by user.");
                _partialResults = string.Empty;
                return;
            }

            TranscriptionError?.Invoke(this, errorMessage);
        }

        public void OnResults(Bundle results)
        {
            IList<string> matches = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);

            // Prefers the final match, then the last partial hypothesis, then an error; e.g. a
            // final bundle with no matches after a partial "print label" completes with "print
            // label".
            if (matches != null && matches.Count > 0)
                TranscriptionComplete?.Invoke(this, matches[0]);
            else if (!string.IsNullOrEmpty(_partialResults))
                TranscriptionComplete?.Invoke(this, _partialResults);
            else
                TranscriptionError?.Invoke(this, "No transcription result.");

            // Clearing here keeps this session's partial text out of the next one.
            _partialResults = string.Empty;
            IsTranscribing = false;
        }

        public void OnPartialResults(Bundle partialResults)
        {
            IList<string> matches = partialResults.GetStringArrayList(SpeechRecognizer.ResultsRecognition);

            if (matches != null && matches.Count > 0)
            {
                // Keeps the latest partial hypothesis, which already holds the whole utterance so
                // far, e.g. "print" then "print label" gives "print label".
                _partialResults = matches[0];
                _partialResults = _partialResults.Trim();
                TranscriptionProgress?.Invoke(this, _partialResults);
            }
        }

        /// <summary>
        /// Reports an externally supplied result through the same events; a null, empty or
        /// whitespace string raises TranscriptionError with that same string as its message.
        /// </summary>
        public void TranscriptionResult(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
                TranscriptionError?.Invoke(this, result);
            else
                TranscriptionComplete?.Invoke(this, result);

            IsTranscribing = false;
        }
    }
}
