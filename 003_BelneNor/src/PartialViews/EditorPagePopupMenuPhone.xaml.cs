/*
 * Border view built from compiled XAML whose bindings resolve against the view model passed to its
 * constructor.
 */
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditorPagePopupMenuPhone : Border
{
	public EditorPagePopupMenuPhone(EditorPagePopupMenuViewModel viewModel)
	{
		ViewModel = viewModel;
		InitializeComponent();
		BindingContext = ViewModel;
	}

	/// <summary>
	/// Read-only, and the same instance that is used as BindingContext.
	/// </summary>
	public EditorPagePopupMenuViewModel ViewModel { get; }
}
