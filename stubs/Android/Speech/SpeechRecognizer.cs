// Stand-in for Mono.Android's Android.Speech.SpeechRecognizer. There is no microphone: the stand-in user says what
// the setting BELNENOR_SPEECH_TEXT holds (results on the main looper), or, without it, nothing (NoMatch).
namespace Android.Speech
{
    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        IRecognitionListener _listener;
        Android.OS.Handler _handler;

        public static string Utterance { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_SPEECH_TEXT");

        public static SpeechRecognizer CreateSpeechRecognizer(Android.Content.Context context) => new SpeechRecognizer();

        /// <summary>
        /// Always true here; Android's is true only when a recognition service is installed.
        /// </summary>
        public static bool IsRecognitionAvailable(Android.Content.Context context) => true;

        public void SetRecognitionListener(IRecognitionListener listener) => _listener = listener;

        /// <summary>
        /// Any thread may call this here; Android throws a RuntimeException unless it is called
        /// from the main thread.
        /// </summary>
        public void StartListening(Android.Content.Intent recognizerIntent)
        {
            var listener = _listener;
            _handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            var text = Utterance;
            _handler.Post(() => listener.OnReadyForSpeech(new Android.OS.Bundle()));
            if (string.IsNullOrEmpty(text))
            {
                _handler.PostDelayed(() => listener.OnError(SpeechRecognizerError.NoMatch), 500);
                return;
            }
            _handler.PostDelayed(() => listener.OnBeginningOfSpeech(), 100);
            _handler.PostDelayed(() => listener.OnEndOfSpeech(), 300);
            _handler.PostDelayed(() =>
            {
                var results = new Android.OS.Bundle();
                results.PutStringArrayList(ResultsRecognition, new List<string> { text });
                listener.OnResults(results);
            }, 400);
        }

        public void StopListening() { }

        public void Cancel() => _handler?.RemoveCallbacksAndMessages(null);

        public void Destroy() => Cancel();
    }
}
