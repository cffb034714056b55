using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

/// <summary>
/// Popup to remind the user to use custom supplies.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UsingCustomSuppliesPopup : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>
    /// Popup to remind the user to use custom supplies.
    /// </summary>
    public UsingCustomSuppliesPopup(UsingCustomSuppliesViewModel vm)
    {
        // Builds the XAML elements before the binding context is assigned.
        this.InitializeComponent();

        // The OK button's command binds to this view model, and tapping outside never closes the
        // popup.
        this.BindingContext = vm;
    }
}
