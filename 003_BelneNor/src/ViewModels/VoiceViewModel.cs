/*
 * Shows live speech transcription from an injected transcription service. The constructor
 * subscribes to the service's progress and completion events, and each event overwrites
 * Transcription, which also notifies HasSpeechBeenCaptured. Completion additionally turns on
 * IsCreatingLabelTextVisible. The commands forward stop and cancel to the service, and cancel also
 * broadcasts the service through the weak-reference messenger. CleanUp must be called to detach
 * the handlers, or the service's events keep this view model alive and updating.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using BelneNor.Services;

namespace BelneNor.ViewModels;

/// <summary>
/// Main view model for the voice command interface.
/// </summary>
public class VoiceViewModel : ViewModel
{
    private readonly ITranscriptionService _transcriptionService;
    private string _transcription = string.Empty;
    private ICommand? _stopTranscriptionCommand;
    private ICommand? _cancelTranscriptionCommand;
    private bool _isCreatingLabelTextVisible;

    /// <summary>
    /// The current transcription string.
    /// </summary>
    public string Transcription
    {
        get => _transcription;
        set
        {
            // HasSpeechBeenCaptured is computed from the field, so it is re-announced only when
            // the text really changed.
            if (SetProperty(ref _transcription, value))
            {
                OnPropertyChanged(nameof(HasSpeechBeenCaptured));
            }
        }
    }

    /// <summary>
    /// Each command is created on first access and cached, so bindings always receive the same
    /// instance.
    /// </summary>
    public ICommand StopTranscriptionCommand =>
        _stopTranscriptionCommand ?? (_stopTranscriptionCommand = new Command(() => _transcriptionService.StopTranscription()));

    public ICommand CancelTranscriptionCommand =>
        _cancelTranscriptionCommand ?? (_cancelTranscriptionCommand = new Command(CancelTranscription));

    /// <summary>
    /// Whether the Transcription contains any text.
    /// </summary>
    public bool HasSpeechBeenCaptured => !string.IsNullOrWhiteSpace(_transcription);

    public bool IsCreatingLabelTextVisible
    {
        get => _isCreatingLabelTextVisible;
        set
        {
            // Unlike SetProperty, this raises the notification even when the value is unchanged.
            _isCreatingLabelTextVisible = value; 
            OnPropertyChanged(nameof(IsCreatingLabelTextVisible));
        }
    }

    public VoiceViewModel(ITranscriptionService transcriptionService)
    {
        _transcriptionService = transcriptionService;
        _transcriptionService.TranscriptionProgress += TranscriptionService_TranscriptionProgress;
        _transcriptionService.TranscriptionComplete += TranscriptionService_TranscriptionComplete;
    }

    public override void CleanUp()
    {
        base.CleanUp();
        // Removal matches the same method delegates added in the constructor, so the service stops
        // calling back into this instance.
        _transcriptionService.TranscriptionProgress -= TranscriptionService_TranscriptionProgress;
        _transcriptionService.TranscriptionComplete -= TranscriptionService_TranscriptionComplete;
    }

    private void TranscriptionService_TranscriptionProgress(object? sender, string e)
    {
        Transcription = e;
    }

    private void TranscriptionService_TranscriptionComplete(object? sender, string e)
    {
        IsCreatingLabelTextVisible = true;
        Transcription = e;
    }

    private void CancelTranscription()
    {
        _transcriptionService.CancelTranscription();
        
        // The message type is inferred as ITranscriptionService, so it reaches recipients
        // registered for that interface.
        WeakReferenceMessenger.Default.Send(_transcriptionService);
    }
}
