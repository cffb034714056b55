/*
 * View model for a popup with one text entry and OK and Cancel buttons. OK closes the popup and
 * passes the entered text to the accept callback, while Cancel closes every open popup and then
 * calls the optional cancel callback. Input rules such as keyboard, character limit and numeric
 * options are kept as properties for the view to apply. RequireInput blocks OK on blank text and
 * switches the OK button style as the text empties or fills.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.ExtensionMethods;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace BelneNor.ViewModels
{
    public class EntryInputViewModel : PopupMessageViewModel
    {
        private readonly Action<string> _acceptAction;
        private readonly Action _cancelAction;

        public event EventHandler FocusEditorEvent;

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Short form: default keyboard, integers only, negatives allowed, no character limit,
        /// leading zeros dropped and numeric input not required.
        /// </summary>
        public EntryInputViewModel(string entryLabel, string entryText, Action<string> acceptAction, Action cancelAction = null)
            : this(entryLabel, entryText, acceptAction, Keyboard.Default, true, true, int.MaxValue, false, false, cancelAction)
        {
        }

        public EntryInputViewModel(string entryLabel, string entryText, Action<string> acceptAction, Keyboard keyboard, bool isRestrictedToIntegerInput = true, bool allowNegativeNumbers = true, int characterLimit = int.MaxValue, 
            bool keepLeadingZeros = false, bool requireNumericInput = false, Action cancelAction = null)
        {
            EntryLabel = entryLabel;
            EntryText = entryText;
            _acceptAction = acceptAction;
            _cancelAction = cancelAction;
            Keyboard = keyboard;

            AllowNegativeNumbers = allowNegativeNumbers; //Should only be false if we don't want to negative with connect figures 
            KeepLeadingZeros = keepLeadingZeros; //Should only be true if we want to keep leading zeros we give the user
            RequireNumericInput = requireNumericInput; //Should mostly be true; should only be false with the alpha field 
            CharacterLimit = characterLimit;
            IsRestrictedToIntegerInput = isRestrictedToIntegerInput; //This isn't used anywhere as of yet; was used when we didn't want "1 - 2" to result in "-1"

            // IP address validation data.
            DoApplyIpAddressValidationBehavior = false;

            // Built once per instance; OK is async because it waits for the popup to close.
            OkCommand = new AsyncCommand(OkButton_OnClicked);
            CancelCommand = new Command(CancelButton_OnClicked);
        }

        /// <summary>
        /// Callers set this after construction, so the initial EntryText does not pick a button
        /// style through it.
        /// </summary>
        public bool RequireInput { get; set; }
        public Keyboard Keyboard { get; set; }

        public Button OkButton { get; set; }

        private Style _okButtonStyle;

        public Style OKButtonStyle
        {
            get => _okButtonStyle;
            set => _okButtonStyle = value;
        }
        public string EntryLabel { get; }

        public bool AllowNegativeNumbers { get; set; }

        public bool KeepLeadingZeros { get; set; }

        public bool RequireNumericInput { get; set; }

        public int CharacterLimit { get; set; }

        public bool IsRestrictedToIntegerInput { get; set; }
        public bool DoApplyIpAddressValidationBehavior { get; set; }

        private string _entryText;

        public string EntryText
        {
            get => _entryText;
            set
            {
                // Only a real change raises the notification and, when RequireInput is set, swaps
                // OKButtonStyle: empty text gets the cancel style and any other text gets the OK
                // style.
                if (_entryText != value)
                {
                    _entryText = value;
                    OnPropertyChanged(nameof(EntryText));

                    if (RequireInput)
                    {
                        if (string.IsNullOrEmpty(_entryText))
                        {
                            OKButtonStyle = Application.Current.Resources["DarkModalCancelButtonStyle"] as Style;
                        }
                        else
                        {
                            OKButtonStyle = Application.Current.Resources["DarkModalOkButtonStyle"] as Style;
                        }
                    }
                }
            }
        }

        public void SetFocus()
        {
            // Does nothing when no handler is attached.
            FocusEditorEvent?.Invoke(this, EventArgs.Empty);
        }

        private async Task OkButton_OnClicked()
        {
            // Whitespace-only text also counts as blank here, so OK is ignored until real text is
            // typed.
            if (string.IsNullOrWhiteSpace(EntryText) && RequireInput)
                return;

            // Closing first means that a popup opened by the accept action, such as a repeated
            // rename prompt, is not the one closed.
            await Common.CustomNavigation.ClosePopupAsync();

            _acceptAction?.Invoke(EntryText);
        }

        private void CancelButton_OnClicked()
        {
            // Closes all popups, not just this one, before the cancel callback runs.
            Common.CustomNavigation.CloseAllPopups();

            _cancelAction?.Invoke();
        }
    }
}
