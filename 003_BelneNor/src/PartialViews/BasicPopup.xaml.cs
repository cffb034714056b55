/*
 * Shows a popup bound to the given view model and sets its root grid width to half the screen on
 * tablets and 90% on other devices.
 */
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;
using Microsoft.Maui.Devices;

namespace BelneNor.PartialViews;

public partial class BasicPopup : Popup
{
	public BasicPopup(BasicPopupViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;

		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
		{
			// Dividing pixel width by density gives device-independent units, so 1600 pixels at
			// density 2 becomes 800 units and a 400-unit grid.
			RootGrid.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		}
		else
		{
			RootGrid.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		}
	}
}
