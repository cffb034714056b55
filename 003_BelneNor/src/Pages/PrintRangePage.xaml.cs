/*
 * Lets the user pick which labels to print: all of them, one start-to-end span chosen with two
 * pickers and step buttons, or a typed list such as "1-3,7". The three modes are kept exclusive by
 * their setters, and each change raises RangeChangedEvent for whoever reads the result. The picker
 * positions live in the StartPicker and EndPicker controls. Typed text is parsed into
 * CustomPrintRanges on every edit. When the page is left in selection mode with no valid ranges,
 * it falls back to all labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls;
using PE.Printing;

namespace BelneNor.Pages
{
    public partial class PrintRangePage : BaseContentPage
    {
        private bool _isAll;
        private bool _isRange;
        private bool _isSelection;
        private ICommand _allTappedCommand;
        private ICommand _rangeTappedCommand;
        private ICommand _selectionTappedCommand;
        private ICommand _startDownCommand;
        private ICommand _startUpCommand;
        private ICommand _endDownCommand;
        private ICommand _endUpCommand;
        private ICommand _startRangePickerSelectedIndexChangedCommand;
        private ICommand _endRangePickerSelectedIndexChangedCommand;
        /// <summary>
        /// Starts empty, so SelectionString shows the localized "None" text until something is
        /// typed.
        /// </summary>
        private string _selectionEdit = "";
        /// <summary>
        /// Stays empty while the typed text is blank or fails to parse; a non-empty list is what
        /// makes the selection count as valid.
        /// </summary>
        private List<PrintRange> _customPrintRanges = new List<PrintRange>();

        public event EventHandler RangeChangedEvent;

        /// <summary>
        /// Each command is created on first read and the same instance is returned afterwards, so
        /// bindings keep one object.
        /// </summary>
        public ICommand AllTapped => _allTappedCommand ??= new Command(OnAllTapped);
        public ICommand RangeTapped => _rangeTappedCommand ??= new Command(OnRangeTapped);
        public ICommand SelectionTapped => _selectionTappedCommand ??= new Command(OnSelectionTapped);
        public ICommand StartDownCommand => _startDownCommand ??= new Command(StartDownTapped);
        public ICommand StartUpCommand => _startUpCommand ??= new Command(StartUpTapped);
        public ICommand EndDownCommand => _endDownCommand ??= new Command(EndDownTapped);
        public ICommand EndUpCommand => _endUpCommand ??= new Command(EndUpTapped);
        /// <summary>
        /// The argument is unboxed to int, so the binding must pass the picker's new index.
        /// </summary>
        public ICommand StartRangePickerSelectedIndexChangedCommand => _startRangePickerSelectedIndexChangedCommand ??= new Command((obj)=>StartPickerIndexChanged(obj));
        public ICommand EndRangePickerSelectedIndexChangedCommand => _endRangePickerSelectedIndexChangedCommand ??= new Command((obj)=>EndPickerIndexChanged(obj));

        public bool IsAll
        {
            get => _isAll;
            set
            {
                // The guard makes setting a mode to the value it already has do nothing. The
                // constructor's IsRange = false and ClearInvalidRange's IsSelection = false rely
                // on this, because a real change to false would set both other flags true.
                if (_isAll == value) return;
                _isAll = value;
                _isRange = !value;
                _isSelection = !value;
                OnPropertyChanged(nameof(IsAll));
                OnPropertyChanged(nameof(IsRange));
                OnPropertyChanged(nameof(IsSelection));
                RangeChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsRange
        {
            get => _isRange;
            set
            {
                if (_isRange == value)return;
                _isRange = value;
                _isAll = !value;
                _isSelection = !value;
                OnPropertyChanged(nameof(IsRange));
                OnPropertyChanged(nameof(IsAll));
                OnPropertyChanged(nameof(IsSelection));
                RangeChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSelection
        {
            get => _isSelection;
            set
            {
                if (_isSelection == value)return;
                _isSelection = value;
                _isAll = !value;
                _isRange = !value;
                OnPropertyChanged(nameof(IsSelection));
                OnPropertyChanged(nameof(IsRange));
                OnPropertyChanged(nameof(IsAll));
                RangeChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With start index 1 and end index 3 this reads "2", the localized joining word, then "4".
        /// </summary>
        public string RangeString => $"{StartLabel} {"PrintOptions_To".Localize()} {EndLabel}";

        public string SelectionEdit
        {
            get => _selectionEdit; 
            set
            {
                if (value == _selectionEdit) return;
                _selectionEdit = value;
                OnPropertyChanged(nameof(SelectionEdit));
                UpdateSelection();
            }
        }

        public List<PrintRange> CustomPrintRanges => _customPrintRanges;
        /// <summary>
        /// Shows the typed text only when it produced ranges; otherwise "None" for null or empty
        /// text, else the invalid-range message.
        /// </summary>
        public string SelectionString => _customPrintRanges.Count > 0 ? _selectionEdit : string.IsNullOrEmpty(_selectionEdit) ? "None".Localize() : "Invalid_Range".Localize();
        public int StartLabel => StartPickerIndex + 1;
        public int EndLabel => EndPickerIndex + 1;
        private int TotalLabelCount { get; }

        public List<string> RangeStartPickerList { get; }
        public List<string> RangeEndPickerList { get; }


        public int EndPickerIndex
        {
            // The index is read from and written to the picker control, so no separate field can
            // fall out of step with what the user sees.
            get => EndPicker.PickerSelectedIndex;
            set
            {
                EndPicker.PickerSelectedIndex = value;
                OnPropertyChanged(nameof(EndLabel));
                OnPropertyChanged(nameof(RangeString));
            }
        }

        public int StartPickerIndex
        {
            get => StartPicker.PickerSelectedIndex;
            set
            {
                StartPicker.PickerSelectedIndex = value;
                OnPropertyChanged(nameof(StartLabel));
                OnPropertyChanged(nameof(RangeString));
            }
        }

        private void StartPickerIndexChanged(object obj)
        {
            // Choosing a start value switches to range mode even if another mode was active.
            IsRange = true;
            StartPickerIndex = (int)obj;
            // Keeps start no later than end by dragging the end picker to the start; the control
            // is written directly here rather than through EndPickerIndex.
            if (StartPickerIndex > EndPickerIndex)
            {
                EndPicker.PickerSelectedIndex = StartPicker.PickerSelectedIndex;
            }

            RangeChangedEvent?.Invoke(this, EventArgs.Empty);
        }
        
        private void EndPickerIndexChanged(object obj)
        {
            IsRange = true;
            EndPickerIndex = (int)obj;
            if (StartPickerIndex > EndPickerIndex)
            {
                StartPicker.PickerSelectedIndex = EndPicker.PickerSelectedIndex;
            }

            RangeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// InitializeComponent must run first because the index properties read StartPicker and
        /// EndPicker. The binding context is set before the indices so their change notifications
        /// reach the bindings. With 5 labels both lists hold "1" to "5" and the end index starts at
        /// 4.
        /// </summary>
        public PrintRangePage(PrintOptions printOptions, int totalLabelCount)
        {
            InitializeComponent();
            TotalLabelCount = totalLabelCount;
            RangeStartPickerList = Enumerable.Range(1, totalLabelCount).Select(i => i.ToString()).ToList();
            RangeEndPickerList = Enumerable.Range(1, totalLabelCount).Select(i => i.ToString()).ToList();
            BindingContext = this;
            StartPickerIndex = 0;
            EndPickerIndex = totalLabelCount - 1;

            // A value not matched here leaves all three mode flags false.
            switch (printOptions.LabelsToPrint)
            {
                case LabelsToPrint.AllLabels:
                    IsAll = true;
                    break;
                case LabelsToPrint.SelectedLabels:
                    IsSelection = true;
                    // A null PrintRangeString still differs from "", so it is stored and parsed;
                    // the parse fails and the list stays empty.
                    SelectionEdit = printOptions.PrintRangeString;
                    IsRange = false;
                    break;
                case LabelsToPrint.Ranges:
                    // Only the first stored range is shown, and First() throws if PrintRanges is
                    // empty.
                    StartPickerIndex = printOptions.PrintRanges.First().StartLabel - 1;
                    EndPickerIndex = printOptions.PrintRanges.First().EndLabel - 1;
                    IsRange = true;
                    break;
            }

        }

        /// <summary>
        /// Both exits run the fallback, so a page left in selection mode with unparseable text
        /// reports all labels instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClearInvalidRange();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            ClearInvalidRange();
            base.OnDisappearing();
        }

        private void ClearInvalidRange()
        {
            if(IsSelection && _customPrintRanges.Count == 0)
            {
                // Setting IsAll raises RangeChangedEvent; the following IsSelection = false is a
                // no-op under the setter guard.
                IsAll = true;
                IsSelection = false;
            }
        }

        private void OnAllTapped()
        {
            // Resetting to the full span means a later switch to range mode starts from 1 to the
            // last label.
            StartPickerIndex = 0;
            EndPickerIndex = TotalLabelCount-1;
            IsAll = true;
        }

        private void OnRangeTapped()
        {
            StartPickerIndex = 0;
            EndPickerIndex = TotalLabelCount-1;
            IsRange = true;
        }

        /// <summary>
        /// Picker positions are left as they are, since selection mode does not use them.
        /// </summary>
        private void OnSelectionTapped()
        {
            IsSelection = true;
        }

        private void StartUpTapped()
        {
            // Stops at the last index. Moving start up can pass end (start 3, end 3 becomes start
            // 4), so end is pushed up to match.
            if (StartPickerIndex != TotalLabelCount - 1)
            {
                StartPickerIndex++;
            }

            if (StartPickerIndex > EndPickerIndex)
            {
                EndPickerIndex = StartPickerIndex;
            }
        }

        /// <summary>
        /// Lowering start cannot break start &lt;= end, so end is not touched; the same holds for
        /// raising end.
        /// </summary>
        private void StartDownTapped()
        {
            if (StartPickerIndex != 0)
            {
                StartPickerIndex--;
            }
        }

        private void EndUpTapped()
        {
            if (EndPickerIndex != TotalLabelCount - 1)
            {
                EndPickerIndex++;
            }
        }

        /// <summary>
        /// Mirrors StartUpTapped: with start 3 and end 3, end drops to 2 and start follows to 2.
        /// </summary>
        private void EndDownTapped()
        {
            if (EndPickerIndex != 0)
            {
                EndPickerIndex--;
            }

            if (StartPickerIndex > EndPickerIndex)
            {
                StartPickerIndex = EndPickerIndex;
            }
        }

        /// <summary>
        /// Parses again when the entry is confirmed, even though the SelectionEdit setter already
        /// parsed each change.
        /// </summary>
        private void Entry_OnCompleted(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            var result = PrintRangeParser(_selectionEdit);
            if (result.HasRangeError)
            {
                // An error clears the list in place, while success swaps in a new list object. A
                // reference taken earlier from CustomPrintRanges therefore sees clears but not
                // later successful parses.
                _customPrintRanges.Clear();
            }
            else
            {
                _customPrintRanges = result.PrintRange;
            }

            OnPropertyChanged(nameof(SelectionString));
            RangeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Turns text such as "1-3,7" into the ranges (1,3) and (7,7): a part without '-' becomes a
        /// single-label range because First and Last of a one-element split are the same. Any part
        /// that fails to parse, including an empty string or a blank part from "1,,2", makes the
        /// whole result an error with no ranges. A label below 1 or past TotalLabelCount does the same;
        /// a range may run backwards ("3-1"), as the paginator prints it.
        /// </summary>
        private PrintRangeResult PrintRangeParser(string printRangeString)
        {
            var results = new PrintRangeResult();
            try
            {
                // "2-3-4" keeps only 2 and 4 because the middle part is ignored. "-1" splits into
                // "" and "1" and fails. int.Parse's default style allows surrounding spaces, so "
                // 2 - 4" works, and duplicate or overlapping ranges are kept. With 10 labels,
                // "2-4,9" yields (2,4) and (9,9).
                foreach (var p in printRangeString.Split(',')
                             .Select(x => x.Split('-'))
                             .Select(p=> new PrintRange(){ StartLabel = int.Parse(p.First()), EndLabel = int.Parse(p.Last())}))
                {
                    if (p.StartLabel < 1 || p.EndLabel < 1 || p.StartLabel > TotalLabelCount || p.EndLabel > TotalLabelCount)
                    {
                        // The bounds failure goes through the same catch as a parse failure, so
                        // both end the same way.
                        throw new Exception();
                    }
                    results.PrintRange.Add(p);
                }
            }
            catch (Exception)
            {
                // A fresh result is returned, discarding any ranges already added, so an error
                // never carries a partial list. A null input also ends here because Split throws
                // on it.
                return new PrintRangeResult(){HasRangeError = true};
            }

            results.HasRangeError = false;

            return results;
        }

        public class PrintRangeResult
        {
            /// <summary>
            /// Creating the list here means callers can add to or assign PrintRange without a null
            /// check; HasRangeError defaults to false.
            /// </summary>
            public PrintRangeResult()
            {
                PrintRange = new List<PrintRange>();
            }
            public bool HasRangeError { get; set; }
            public List<PrintRange> PrintRange { get; set; }
        }
    }

}
