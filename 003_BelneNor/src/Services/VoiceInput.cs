namespace BelneNor.Services
{
    /// <summary>
    /// What a voice prompt sends to the chat service: the spoken text, and whether numbers are to be
    /// printed as numerals.
    /// </summary>
    public class VoiceInput
    {
        public string Transcription { get; set; }

        public bool PrintAsNumeral { get; set; }
    }
}
