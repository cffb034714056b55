/*
 * Popup bound to the supplied view model that sizes its root layout to a share of the screen
 * width.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class CloseTemplateView : Popup
{
    public CloseTemplateView(BasicPopupViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;        
        // Width is pixels over density; a 1600-pixel tablet at density 2 gives 400 units.
        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            RootLayout.WidthRequest = (0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density);
        else
            RootLayout.WidthRequest = (0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density);
    }
}
