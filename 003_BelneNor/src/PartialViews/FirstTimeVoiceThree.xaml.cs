/*
 * Content view that builds its XAML layout and binds it to the supplied first-time voice view
 * model.
 */
using BelneNor.BaseClasses;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace BelneNor.PartialViews;

public partial class FirstTimeVoiceThree : BaseViewModelContentView
{
	public FirstTimeVoiceThree(FirstTimeVoiceViewModel viewModel) : base(viewModel)
	{
		InitializeComponent();
		// The same view model given to the base constructor becomes the source for the layout's
		// bindings.
		BindingContext = viewModel;
	}
}
