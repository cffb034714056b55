// Stand-in for Mono.Android's Android.Speech.IRecognitionListener.
namespace Android.Speech
{
    public interface IRecognitionListener : Android.Runtime.IJavaObject
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError(SpeechRecognizerError error);
        void OnEvent(int eventType, Android.OS.Bundle @params);
        void OnPartialResults(Android.OS.Bundle partialResults);
        void OnReadyForSpeech(Android.OS.Bundle @params);
        void OnResults(Android.OS.Bundle results);
        void OnRmsChanged(float rmsdB);
    }
}
