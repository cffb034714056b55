using BelneNor.BaseClasses;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

/// <summary>
/// Second page of the voice walkthrough (the home page shows it after FirstTimeVoiceOne); its Next
/// button runs the shared view model's NextCommand.
/// </summary>
public partial class FirstTimeVoiceTwo : BaseViewModelContentView
{
    public FirstTimeVoiceTwo(FirstTimeVoiceViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
