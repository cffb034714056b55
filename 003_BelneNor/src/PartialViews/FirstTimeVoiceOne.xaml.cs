/*
 * Builds a XAML-defined content view and binds it to the supplied first-time voice view model.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class FirstTimeVoiceOne : BaseViewModelContentView
{
    public FirstTimeVoiceOne(FirstTimeVoiceViewModel viewModel) : base (viewModel)
    {
        InitializeComponent();
        // XAML bindings resolve against this view model once it is assigned here.
        BindingContext = viewModel;
    }
}
