/*
 * A popup for entering an integer that, whenever its view model raises FocusEntryEvent, waits half
 * a second on the main thread, then focuses the entry, selects all its text and opens the
 * keyboard.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class CustomIntegerEntryPopup : Popup
{
	public CustomIntegerEntryPopup(CustomIntegerEntryViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;
		vm.FocusEntryEvent += (s, e) =>
		{
			MainThread.BeginInvokeOnMainThread(async () => {
                await Task.Delay(500);
                EntryField.Focus();
                EntryField.CursorPosition = 0;
                // Null text gives a zero-length selection.
                EntryField.SelectionLength = EntryField.Text?.Length ?? 0;
                await EntryField.ShowKeyboardAsync(CancellationToken.None);
            });
        };
	}
}
