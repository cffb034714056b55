/*
 * Shows a VoiceViewModel and pulses the microphone ring whenever its transcription changes,
 * subscribing in the constructor and unsubscribing in Cleanup.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class VoiceView : BaseViewModelContentView
{
	public VoiceView(VoiceViewModel voiceViewModel) : base(voiceViewModel)
	{
		InitializeComponent();
        voiceViewModel.PropertyChanged += TranscriptionUpdated;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        if (BindingContext is VoiceViewModel voiceViewModel)
        {
            voiceViewModel.PropertyChanged -= TranscriptionUpdated;
        }
    }

    void TranscriptionUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Other property changes are ignored.
        if(e.PropertyName == nameof(VoiceViewModel.Transcription))
        {
            // Resetting to full opacity first makes each update restart the pulse, which fades to
            // half opacity over 1000 ms.
            MicrophoneRingBoxView.Opacity = 1;
            MicrophoneRingBoxView.FadeTo(0.5, 1000);
        }
    }
}
