/*
 * Drives an error banner for named objects, each paired with a fix delegate that returns true on
 * success. Four lazily built commands ignore all entries, ignore the first, fix all, or fix the
 * first. Each one changes ObjectCollection, raises MessageText so the computed text is rebuilt,
 * and then calls RunPostCleanupActions. That method fires the owner's callbacks and dismisses the
 * banner once no entries remain. In validation mode the message is ValidationMessageText instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using Microsoft.Maui.Controls;

namespace BelneNor.ViewModels
{
    public class LabelErrorHandlerViewModel : ViewModel
    {
        /// <summary>
        /// Caps how many object names are spelled out; beyond it, GenerateErrorMessage switches to
        /// the 4OrMore format plus a remaining count.
        /// </summary>
        private const int _maxErrorObjectsToDisplay = 3;
        
        private ICommand _firstActionCommand;
        private ICommand _secondActionCommand;
        private ICommand _thirdActionCommand;
        private ICommand _fourthActionCommand;
        
        private bool _canHandleError;
        private bool _showValidationErrorMessages;
        private string _validationMessageText;

        /// <summary>
        /// Owner-supplied callbacks: RunPostCleanupActions calls FixAndMoveNext after every
        /// command, and DismissAction then FinalAction once empty.
        /// </summary>
        public Action DismissAction { get; set; }
        public Action FixAndMoveNext { get; set; }
        public Action IgnoreSingleAction { get; set; }
        public Action IgnoreAllAction { get; set; }
        public Action FixAllAction { get; set; }
        public Action FinalAction { get; set; }

        /// <summary>
        /// Each command is created on first read and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand FirstActionCommand => _firstActionCommand ?? (_firstActionCommand = new Command(OnIgnoreAll));
        public ICommand SecondActionCommand => _secondActionCommand ?? (_secondActionCommand = new Command(OnIgnoreSingle));
        public ICommand ThirdActionCommand => _thirdActionCommand ?? (_thirdActionCommand = new Command(OnFixAll));
        public ICommand FourthActionCommand => _fourthActionCommand ?? (_fourthActionCommand = new Command(OnFixSingle));

        public string FirstActionText { get; set; } = "IgnoreAll".Localize();
        public string SecondActionText { get; set; } = "Ignore".Localize();
        public string ThirdActionText { get; set; } = "FixAll".Localize();
        public string FourthActionText { get; set; } = "Fix".Localize();

        public bool IsFirstActionVisible { get; set; } = true;
        public bool IsSecondActionVisible { get; set; } = true;
        public bool IsThirdActionVisible { get; set; } = true;

        /// <summary>
        /// Rebuilt on every read, so views see new text when PropertyChanged is raised for
        /// MessageText, as each command does.
        /// </summary>
        public string MessageText => GenerateErrorMessage();
        public string ValidationMessageText
        {
            get => _validationMessageText;
            set => SetProperty(ref _validationMessageText, value);
        }
        public bool IsFourthActionVisible => CanHandleError;

        /// <summary>
        /// Keys are the object names shown in the message; each value attempts a fix and returns
        /// true when the entry may be removed.
        /// </summary>
        public ObservableDictionary<string, Func<bool>> ObjectCollection { get; set; } = new ObservableDictionary<string, Func<bool>>();

        /// <summary>
        /// Also raises both action visibilities, since IsFourthActionVisible reads this value.
        /// </summary>
        public bool CanHandleError
        {
            get => _canHandleError;
            set
            {
                if (_canHandleError != value)
                {
                    _canHandleError = value;
                    OnPropertyChanged(nameof(CanHandleError));
                    OnPropertyChanged(nameof(IsThirdActionVisible));
                    OnPropertyChanged(nameof(IsFourthActionVisible));
                }
            }
        }

        public bool ShowValidationErrorMessages
        {
            get => _showValidationErrorMessages;
            set
            {
                if (_showValidationErrorMessages != value)
                {
                    _showValidationErrorMessages = value;
                    OnPropertyChanged(nameof(ShowValidationErrorMessages));
                }
            }
        }

        private void OnIgnoreAll()
        {
            ObjectCollection.Clear();
            OnPropertyChanged(nameof(MessageText));

            IgnoreAllAction?.Invoke();
            
            RunPostCleanupActions();
        }
        
        private void OnIgnoreSingle()
        {
            // Drops just the first entry, the same one the message names first.
            var first = ObjectCollection.FirstOrDefault();
            ObjectCollection.Remove(first);
            OnPropertyChanged(nameof(MessageText));

            IgnoreSingleAction?.Invoke();
            
            RunPostCleanupActions();
        }

        private void OnFixSingle()
        {
            // Expects at least one entry; when its fix returns false the entry stays, so the same
            // object is offered again.
            var first = ObjectCollection.FirstOrDefault();
            if (first.Value.Invoke())
            {
                ObjectCollection.Remove(first);
            }

            OnPropertyChanged(nameof(MessageText));

            RunPostCleanupActions();
        }

        private void OnFixAll()
        {
            // Count is re-read on each pass because successful fixes shrink the collection.
            for (int i = 0; i < ObjectCollection.Count; i++)
            {
                var pair = ObjectCollection.ElementAtOrDefault(i);
                
                if (pair.Value.Invoke())
                {
                    ObjectCollection.Remove(pair);
                    // Steps back so the entry now at this index is checked, not skipped; with A,
                    // B, C and A fixed at i = 0, i returns to 0 and B is tried next. Failed fixes
                    // stay.
                    i--;
                }
            }

            OnPropertyChanged(nameof(MessageText));
            
            RunPostCleanupActions();
        }

        private string GenerateErrorMessage()
        {
            string errorMessage;

            // Validation mode shows ValidationMessageText as is and skips the count formats and
            // the analytics event.
            if (ShowValidationErrorMessages)
            {
                errorMessage = ValidationMessageText;
            }
            else
            {
                var errorCount = ObjectCollection.Count;
                switch (errorCount)
                {
                    // No entries yields an empty message, returning before the analytics event is
                    // logged.
                    case 0: 
                        return string.Empty;
                
                    case 1:
                        // Inside this branch ShowValidationErrorMessages is false, so the
                        // ObjectIsOutsideOf format is the one used here and below.
                        errorMessage = string.Format(ShowValidationErrorMessages ? "LabelErrorBaseMessage_BadValue1".Localize() : "LabelErrorBaseMessage_ObjectIsOutsideOf1".Localize(), 
                            ObjectCollection.ElementAt(0).Key);
                        break;
                
                    case 2:
                        errorMessage = string.Format(ShowValidationErrorMessages ? "LabelErrorBaseMessage_BadValue2".Localize() : "LabelErrorBaseMessage_ObjectIsOutsideOf2".Localize(), 
                            ObjectCollection.ElementAt(0).Key,
                            ObjectCollection.ElementAt(1).Key);
                        break;
                
                    case 3:
                        errorMessage = string.Format(ShowValidationErrorMessages ? "LabelErrorBaseMessage_BadValue3".Localize() : "LabelErrorBaseMessage_ObjectIsOutsideOf3".Localize(), 
                            ObjectCollection.ElementAt(0).Key,
                            ObjectCollection.ElementAt(1).Key,
                            ObjectCollection.ElementAt(2).Key);
                        break;
                
                    default:
                        // More than three entries is handled by the check below, which replaces
                        // this empty value.
                        errorMessage = string.Empty;
                        break;
                }

                if (errorCount > _maxErrorObjectsToDisplay)
                {
                    // Lists the first three names and the rest as a count; five entries give three
                    // names and 5 - 3 = 2.
                    errorMessage = string.Format(ShowValidationErrorMessages ? "LabelErrorBaseMessage_BadValue4OrMore".Localize() : "LabelErrorBaseMessage_ObjectIsOutsideOf4OrMore".Localize(), 
                        ObjectCollection.ElementAt(0).Key, 
                        ObjectCollection.ElementAt(1).Key, 
                        ObjectCollection.ElementAt(2).Key, 
                        errorCount - _maxErrorObjectsToDisplay);
                }

                // Logged on every non-empty rebuild, which happens on each read of MessageText.
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Common.Analytics?.LogEvent("Error", "Object outside of Printable Area");
                });
            }

            return errorMessage;
        }

        private void RunPostCleanupActions()
        {
            FixAndMoveNext?.Invoke();
            
            // Only when every entry is gone do the dismiss and final callbacks run, in that order.
            if (ObjectCollection.Count == 0)
            {
                DismissAction?.Invoke();
                FinalAction?.Invoke();
            }    
        }
    }
}
