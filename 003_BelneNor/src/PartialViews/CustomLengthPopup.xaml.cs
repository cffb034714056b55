/*
 * Binds the popup to its view model, answers the model's focus request by selecting all entry text
 * and showing the keyboard on the main thread, and lets the Enter key run the OK command.
 */
using CommunityToolkit.Maui.Core.Platform;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;
public partial class CustomLengthPopup : CommunityToolkit.Maui.Views.Popup
{
    public CustomLengthPopup(CustomLengthViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        
        vm.FocusEntryEvent += (s, e) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(500);
                EntryField.Focus();
                EntryField.CursorPosition = 0;
                // Selection starts at zero, so all text is selected; null text gives length zero.
                EntryField.SelectionLength = EntryField.Text?.Length ?? 0;
                await EntryField.ShowKeyboardAsync();
            });
        };

        EntryField.Completed += (s, e) =>
        {
            // Reads BindingContext at completion time, and Enter does nothing when OK cannot
            // execute.
            if (BindingContext is CustomLengthViewModel viewModel 
                && viewModel.OkCommand.CanExecute(null))
            {
                viewModel.OkCommand.Execute(null);
            }
        };
    }
}
