// Stand-in for Mono.Android's Android.Speech.SpeechRecognizerError.
namespace Android.Speech
{
    public enum SpeechRecognizerError
    {
        /// <summary>
        /// Omits Android's codes above 9.
        /// </summary>
        NetworkTimeout = 1, Network = 2, Audio = 3, Server = 4, Client = 5, SpeechTimeout = 6, NoMatch = 7, RecognizerBusy = 8, InsufficientPermissions = 9,
    }
}
