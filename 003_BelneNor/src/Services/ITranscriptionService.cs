/*
 * Starts, stops or cancels transcription. Progress, completion and errors arrive as string events,
 * and IsTranscribing shows whether it is running.
 */
namespace BelneNor.Services;

public interface ITranscriptionService
{
    bool IsTranscribing { get; }

    event EventHandler<string> TranscriptionProgress;

    event EventHandler<string> TranscriptionComplete;

    event EventHandler<string> TranscriptionError;

    void StartTranscription();

    void CancelTranscription();

    void StopTranscription();
}
