/*
 * Tablet popup menu frame that receives its view model through the constructor and binds its
 * compiled XAML to it.
 */
using BelneNor.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using XamlCompilationAttribute = Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EditorPagePopupMenuTablet : Frame
{
    public EditorPagePopupMenuTablet(EditorPagePopupMenuViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        // Set after InitializeComponent, so this overrides any binding context the markup sets and
        // the XAML bindings read from the injected view model.
        BindingContext = ViewModel;
    }

    public EditorPagePopupMenuViewModel ViewModel { get; }
}
