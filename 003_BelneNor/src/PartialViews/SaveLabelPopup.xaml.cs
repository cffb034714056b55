/*
 * Binds the popup to its view model, focuses and selects the name entry whenever the model raises
 * its focus event, and sizes the popup to the screen.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class SaveLabelPopup : Popup
{
	public SaveLabelPopup(SaveLabelViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
		vm.FocusNameEntryEvent += (s, e) => 
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(500);
				NameEntry.Focus();
				NameEntry.CursorPosition = 0;
				// Selects the whole text from position 0; a null Text gives an empty selection.
				NameEntry.SelectionLength = NameEntry.Text?.Length ?? 0;
				await NameEntry.ShowKeyboardAsync(CancellationToken.None);
			});
		};
		
		// Pixels divided by density give device-independent units; e.g. 1080 px at density 2.5 is
		// 432, so a phone gets 388.8.
		if(DeviceInfo.Idiom == DeviceIdiom.Tablet)
			RootLayout.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		else
			RootLayout.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
	}
}
