/*
 * Binds the feedback popup to its view model, stamps the app version onto the feedback, turns the
 * view model's focus events into focus changes on the main thread, and sizes the popup to the
 * screen.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ReviewAppNeedsWorkPopup : Popup
{
	public ReviewAppNeedsWorkPopup(ReviewAppNeedsWorkViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;

		// Any feedback sent from this popup then carries the running app version.
		vm.Feedback.AppVersion = AppSettings.AppVersion;

		vm.FocusEditorEvent += (s, e) =>
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(500);
				EditorField.Focus();
				await EditorField.ShowKeyboardAsync(default);
			});
		};

		vm.FocusEmailEvent += (s, e) =>
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Unfocusing first makes the next Focus call a real focus change even when the
				// email field already has focus.
				EmailField.Unfocus();
				EmailField.Focus();
			});
		};


		if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
		{
			// Divide by density to get a value suitable for a dp value, from a pixel resolution device like an Android phone
			RootView.WidthRequest = 0.5 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		}
		else
		{
			// On a 1080 px wide display at density 2.75, the width is 0.9 × 1080 / 2.75 ≈ 353.5
			// dp.
			RootView.WidthRequest = 0.9 * DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
		}

	}
}
