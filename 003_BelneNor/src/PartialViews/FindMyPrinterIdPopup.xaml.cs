/*
 * Shows a CommunityToolkit popup whose XAML bindings resolve against the view model passed in.
 */
using CommunityToolkit.Maui.Views;

namespace BelneNor.PartialViews;

public partial class FindMyPrinterIdPopup : Popup
{

	public FindMyPrinterIdPopup(ViewModels.FindMyPrinterIdViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
