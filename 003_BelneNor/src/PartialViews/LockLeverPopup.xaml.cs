/*
 * Shows a popup bound to the supplied view model, with its root grid sized to half the screen
 * width on tablets and 90 percent on other devices.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;
using Microsoft.Maui.Devices;

namespace BelneNor.PartialViews;

public partial class LockLeverPopup : Popup
{
	public LockLeverPopup(LockLeverPopupViewModel vm)
	{
		InitializeComponent();
		
        BindingContext = vm;

		// Pixels divided by density give layout units, so 1080 pixels at density 3 become 360
		// units, or 324 on a phone.
		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
			RootGrid.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		else
			RootGrid.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
	}
}
