/*
 * Content view that loads its XAML layout, then binds it to the view model it also passes to its
 * base class.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class FirstTimeVoiceFour : BaseViewModelContentView
{
    public FirstTimeVoiceFour(FirstTimeVoiceViewModel viewModel) : base(viewModel)
    {

        InitializeComponent();
        BindingContext = viewModel;
    }
}
