using System.Windows.Input;
using BelneNor.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace BelneNor.ViewModels;

/// <summary>
/// View model of the first-time voice walkthrough screens; Next and Skip are told to the home page,
/// which steps through the screens or closes them.
/// </summary>
public class FirstTimeVoiceViewModel : ViewModel
{
    private ICommand? _nextCommand;
    private ICommand? _skipCommand;

    public ICommand NextCommand =>
        _nextCommand ??= new Command(() => WeakReferenceMessenger.Default.Send(new FirstTimeVoiceNextMessage()));

    public ICommand SkipCommand =>
        _skipCommand ??= new Command(() => WeakReferenceMessenger.Default.Send(new FirstTimeVoiceSkipMessage()));
}
