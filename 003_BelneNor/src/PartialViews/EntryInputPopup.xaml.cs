/*
 * Builds a popup around one entry field, configured from the given view model. Validation
 * behaviors are attached once at construction from the view model's flags; pressing Enter runs its
 * OK command, and its focus event focuses the field, selects the text and shows the keyboard.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using BelneNor.Behaviors;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews;

public partial class EntryInputPopup : Popup
{
    public EntryInputPopup(EntryInputViewModel vm)
    {
        InitializeComponent();

        // send in the entry field info
        BindingContext = vm;

        // set the ip address behavior if needed and customize the entry field
        if (vm.DoApplyIpAddressValidationBehavior)
        {
            EntryField.Placeholder = "192.168.1.50";
            EntryField.Behaviors.Add(new IpAddressValidationBehavior());
        }

        // The integer behavior is added only when both the numeric keyboard and the integer
        // restriction are set.
        if (vm.Keyboard == Keyboard.Numeric && vm.IsRestrictedToIntegerInput)
            EntryField.Behaviors.Add(new IntegerNumberBehavior() 
            { 
                AllowNegativeNumber = vm.AllowNegativeNumbers, 
                KeepLeadingZeros = vm.KeepLeadingZeros,
                RequireNumericInput = vm.RequireNumericInput
            });
       
        // int.MaxValue serves as "no limit", so no limit behavior is attached then.
        if (vm.CharacterLimit != int.MaxValue)
            EntryField.Behaviors.Add(new CharacterLimitBehavior() { Maximum = vm.CharacterLimit });

        EntryField.Completed += (s, e) =>
        {
            // Enter runs the OK command only when CanExecute allows it.
            if (BindingContext is EntryInputViewModel vm && vm.OkCommand.CanExecute(null))
                vm.OkCommand.Execute(null);
        };

        vm.FocusEditorEvent += (s, e) =>
        {
            MainThread.BeginInvokeOnMainThread(async () => 
            {
                await Task.Delay(500);  // wait for the keyboard to jump up to the screen
                EntryField.Focus();
                EntryField.CursorPosition = 0;
                // Selecting the whole text lets typing replace it, and null text gives a length of
                // 0.
                EntryField.SelectionLength = EntryField.Text?.Length ?? 0;
                await EntryField.ShowKeyboardAsync();
            });
        };
    }
}
