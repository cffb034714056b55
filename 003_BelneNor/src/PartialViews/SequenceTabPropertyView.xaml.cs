/*
 * Edits one sequence element's properties: start and end values, step, label count, prefix and
 * suffix text, sequence type and priority advance order. The view is its own binding context and
 * exposes lazily created commands. Each text handler opens an EntryInputPopup whose callback
 * writes the entered text back to SequenceElementViewModel. The two picker handlers focus a picker
 * or copy its selection into the model. The constructor stores the model, builds the XAML, binds
 * to itself and then sets both pickers' selection from the model's strings; SetPriorityAdvances
 * lets outside code push an advance order into both the model and its picker.
 */
using static BelneNor.Common;
using static BelneNor.ViewModels.SequenceData;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using CymeNia.UDF.Enumerations;

namespace BelneNor.PartialViews;

public partial class SequenceTabPropertyView : BaseContentView
{
    /// <summary>
    /// The label count row starts visible and the priority row starts hidden, because
    /// _doShowPriority defaults to false.
    /// </summary>
    private bool _doShowLabelCount = true;

    /// <summary>
    /// The setter raises PropertyChanged only on a real change, so bindings on this view are not
    /// notified for repeated writes of the same value.
    /// </summary>
    public bool DoShowLabelCount
    {
        get => _doShowLabelCount;
        set
        {
            if (_doShowLabelCount == value) return;
            _doShowLabelCount = value;
            OnPropertyChanged();
        }
    }

    private bool _doShowPriority;

    public bool DoShowPriority
    {
        get => _doShowPriority;
        set
        {
            if (_doShowPriority == value) return;
            _doShowPriority = value;
            OnPropertyChanged();
        }
    }

    private System.Windows.Input.ICommand? _sequenceTypeViewTappedCommand;
    /// <summary>
    /// Each command is created on first read through ??= and then reused, so every binding to the
    /// same property gets the same instance.
    /// </summary>
    public System.Windows.Input.ICommand SequenceTypeViewTappedCommand => _sequenceTypeViewTappedCommand ??= new Command(OnSequenceTypeViewTapped);

    private System.Windows.Input.ICommand? _sequenceTypePickerSelectedIndexChangedCommand;
    public System.Windows.Input.ICommand SequenceTypePickerSelectedIndexChangedCommand => _sequenceTypePickerSelectedIndexChangedCommand ??= new Command(OnSequenceTypePickerSelectedIndexChanged);

    private System.Windows.Input.ICommand? _startValueTappedCommand;
    public System.Windows.Input.ICommand StartValueTappedCommand => _startValueTappedCommand ??= new Command(OnStartValueTapped);

    private System.Windows.Input.ICommand? _endValueTappedCommand;
    public System.Windows.Input.ICommand EndValueTappedCommand => _endValueTappedCommand ??= new Command(OnEndValueTapped);

    private System.Windows.Input.ICommand? _stepTappedCommand;
    public System.Windows.Input.ICommand StepTappedCommand => _stepTappedCommand ??= new Command(OnStepTapped);

    private System.Windows.Input.ICommand? _labelCountTappedCommand;
    public System.Windows.Input.ICommand LabelCountTappedCommand => _labelCountTappedCommand ??= new Command(OnLabelCountTapped);

    private System.Windows.Input.ICommand? _textBeforeTappedCommand;
    public System.Windows.Input.ICommand TextBeforeTappedCommand => _textBeforeTappedCommand ??= new Command(OnTextBeforeTapped);

    private System.Windows.Input.ICommand? _textAfterTappedCommand;
    public System.Windows.Input.ICommand TextAfterTappedCommand => _textAfterTappedCommand ??= new Command(OnTextAfterTapped);

    private System.Windows.Input.ICommand? _advancesViewTappedCommand;
    public System.Windows.Input.ICommand AdvancesViewTappedCommand => _advancesViewTappedCommand ??= new Command(OnAdvancesViewTapped);

    private System.Windows.Input.ICommand? _advancesSelectedIndexChangedCommand;
    public System.Windows.Input.ICommand AdvancesSelectedIndexChangedCommand => _advancesSelectedIndexChangedCommand ??= new Command(OnAdvancesPickerSelectedIndexChanged);
    public SequenceElementViewModel SequenceElementViewModel { get; }

    public SequenceTabPropertyView(SequenceElementViewModel sequenceElementViewModel)
    {
        SequenceElementViewModel = sequenceElementViewModel;
        InitializeComponent();
        // With the view itself as binding context, the XAML reaches both the commands and
        // SequenceElementViewModel directly as properties of this view.
        BindingContext = this;

        // IndexOf returns -1 when the model's string is not among the picker items, which leaves
        // the picker without a selection.
        SequenceTypePickerView.PickerSelectedIndex = SequenceTypePickerView.PickerItems.IndexOf(SequenceElementViewModel.SequenceTypeString);
        PriorityAdvancesPickerView.PickerSelectedIndex = PriorityAdvancesPickerView.PickerItems.IndexOf(SequenceElementViewModel.PriorityAdvancesString);
    }

    public void RefreshSequenceTab()
    {
        // This only marks the layout for re-measuring; no model values are read again here.
        this.InvalidateMeasure();
    }

    public void SetPriorityAdvances(PriorityAdvancesType priorityAdvances)
    {
        SequenceElementViewModel.PriorityAdvances = priorityAdvances;
        // The enum's int value is used directly as the picker position, matching the 1 and 2
        // mapping in OnAdvancesPickerSelectedIndexChanged. The picker is written only when its
        // index differs, so an equal value causes no extra selection change.
        if (PriorityAdvancesPickerView.PickerSelectedIndex != (int)priorityAdvances)
        {
            PriorityAdvancesPickerView.PickerSelectedIndex = (int)priorityAdvances;
        }
    }

    private void OnStartValueTapped()
    {
        // Numeric gets the numeric keyboard. Every other type (letters, letters and digits, hex)
        // uses the default keyboard so letters can be typed.
        bool doUseNumericOnlyKeyboard = SequenceElementViewModel.SequenceType == BaseSequenceType.Numeric;
        
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_StartValue".Localize(), SequenceElementViewModel.StartValue,
            entryText =>
            {
                SequenceElementViewModel.StartValue = entryText;
                // While the end value still holds its default, it follows the new start value.
                // Example: for Numeric, entering start "5" while end is "1" sets end to "5", but
                // an end of "10" is kept. Alphabetic compares against "A", and every other type
                // compares against "1".
                string defaultEndValue = "1";
                if (SequenceElementViewModel.SequenceType == BaseSequenceType.Alphabetic) defaultEndValue = "A";
                if (SequenceElementViewModel.EndValue == defaultEndValue)
                {
                    SequenceElementViewModel.EndValue = entryText;
                }
            },
            doUseNumericOnlyKeyboard ? Microsoft.Maui.Keyboard.Numeric : Microsoft.Maui.Keyboard.Default,
            true, false)
        {
            // RequireInput is set on the start, end, step and total popups, but not on the prefix
            // and suffix popups.
            RequireInput = true
        };

        var popupView = new EntryInputPopup(entryInputViewModel);
        // The Thickness order is left, top, right, bottom, so the popup gets 25 on each side, 30
        // above and none below.
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        // SetFocus is queued on the main thread instead of being called inline, so it runs after
        // OpenPopup has returned.
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private void OnEndValueTapped()
    {
        bool doUseNumericOnlyKeyboard = SequenceElementViewModel.SequenceType == BaseSequenceType.Numeric;
        
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_EndValue".Localize(), SequenceElementViewModel.EndValue,
            entryText =>
            {
                SequenceElementViewModel.EndValue = entryText;
            },
            doUseNumericOnlyKeyboard ? Microsoft.Maui.Keyboard.Numeric : Microsoft.Maui.Keyboard.Default,
            true, false)
        {
            RequireInput = true
        };

        var popupView = new EntryInputPopup(entryInputViewModel);
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private void OnStepTapped()
    {
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_Increment".Localize(),
            SequenceElementViewModel.StepValue.ToString(),
            entryText => { SequenceElementViewModel.StepValue = int.TryParse(entryText, out int value) ? value : null; },
            Microsoft.Maui.Keyboard.Numeric,
            true, false, int.MaxValue, false)
        {
            RequireInput = true
        };

        var popupView = new EntryInputPopup(entryInputViewModel);
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private async void OnLabelCountTapped()
    {
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_Total".Localize(),
            SequenceElementViewModel.LabelCount.ToString(),
            entryText =>
            {
                // The same parse rule as the step applies here: unparseable text sets LabelCount
                // to null.
                SequenceElementViewModel.LabelCount = int.TryParse(entryText, out int value) ? value : null;
            },
            Microsoft.Maui.Keyboard.Numeric, 
            true, false, int.MaxValue, false)
        {
            RequireInput = true
        };

        var popupView = new EntryInputPopup(entryInputViewModel);
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private void OnTextBeforeTapped()
    {
        // The prefix and suffix popups use the short constructor form with no keyboard argument
        // and no RequireInput.
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_TextBefore".Localize(), SequenceElementViewModel.PrefixText,
            entryText =>
            {
                SequenceElementViewModel.PrefixText = entryText;
            });

        var popupView = new EntryInputPopup(entryInputViewModel);
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private void OnTextAfterTapped()
    {
        var entryInputViewModel = new EntryInputViewModel("SequenceTabPropertyView_TextAfter".Localize(), SequenceElementViewModel.SuffixText,
            entryText =>
            {
                SequenceElementViewModel.SuffixText = entryText;
            });

        var popupView = new EntryInputPopup(entryInputViewModel);
        CustomNavigation.OpenPopup(popupView, new Thickness(25, 30, 25, 0));
        MainThread.BeginInvokeOnMainThread(entryInputViewModel.SetFocus);
    }

    private void OnSequenceTypeViewTapped()
    {
        // Tapping the row only moves focus to the picker, and the picker handles the choice
        // itself.
        SequenceTypePickerView.SetFocusToPicker();
    }

    private void OnSequenceTypePickerSelectedIndexChanged()
    {
        // Index -1 means no selection and is stored as null. Any other index stores that picker
        // item's string, which the model then interprets as a sequence type.
        SequenceElementViewModel.SequenceTypeString = SequenceTypePickerView.PickerSelectedIndex == -1 ? null : SequenceTypePickerView.PickerItems[SequenceTypePickerView.PickerSelectedIndex].ToString();
    }

    private void OnAdvancesViewTapped()
    {
        PriorityAdvancesPickerView.SetFocusToPicker();
    }

    private void OnAdvancesPickerSelectedIndexChanged()
    {
        // Only indexes 1 and 2 choose an element order; 0, -1 or any other index falls back to
        // Independently.
        SequenceElementViewModel.PriorityAdvances = PriorityAdvancesPickerView.PickerSelectedIndex switch
        {
            1 => PriorityAdvancesType.Element1First,
            2 => PriorityAdvancesType.Element2First,
            _ => PriorityAdvancesType.Independently
        };
    }
}
