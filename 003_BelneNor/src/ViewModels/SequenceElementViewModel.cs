/*
 * Edits one sequence element: its base type, start, end, step, label count, priority and prefix
 * and suffix text. Changing start, end, step, prefix or suffix recalculates the label count with
 * StringMath whenever start, end and step are all valid. Setting the count instead derives a new
 * end from start and step. Most setters finish by raising notifications for every field and
 * validity flag. The owning SequenceData listens to PropertyChanged and turns those notifications
 * into change messages.
 */
using BelneNor.ExtensionMethods;

using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;

namespace BelneNor.ViewModels;

public class SequenceElementViewModel : ViewModel
{
    /// <summary>
    /// Position i here maps to BaseSequenceType value i+1 in SequenceTypeString, so the order must
    /// follow the enum.
    /// </summary>
    private readonly List<string> _sequenceTypePickerList =
        new List<string> { "SequenceTabPropertyView_InputTypeNumeric".Localize(),
            "SequenceTabPropertyView_InputTypeAlphabetic".Localize(),
            "SequenceTabPropertyView_InputTypeAlphaNumeric".Localize(),
            "SequenceTabPropertyView_InputTypeHex".Localize(),
            "SequenceTabPropertyView_InputTypeOctal".Localize(),
            "SequenceTabPropertyView_InputTypeBinary".Localize()
        };
    /// <summary>
    /// Position i maps directly to PriorityAdvancesType value i.
    /// </summary>
    private readonly List<string> _priorityAdvancesList =
        new List<string> { "SequenceTabPropertyView_Advances_Independently".Localize(),
            "SequenceTabPropertyView_Advances_Element1First".Localize(),
            "SequenceTabPropertyView_Advances_Element2First".Localize()
        };

    private BaseSequenceType _sequenceType;
    private string? _startValue;
    private string? _endValue;
    private int? _stepValue = 1;
    private int? _labelCount;
    private bool _canAddTextBeforeAfter;
    private string? _prefixText;
    private string? _suffixText;

    private SequenceData.PriorityAdvancesType _priorityAdvances;

    /// <summary>
    /// The upper bound for both step and label count, and the cap passed to the label count
    /// calculation.
    /// </summary>
    public const int MaxLabelCount = 9999;

    public BaseSequenceType SequenceType
    {
        get => _sequenceType;
        set
        {
            // An unchanged type returns early. A real change resets start and end to "A" for
            // alphabetic or "1" for any other base, and step to 1, so values from the old base are
            // not kept.
            if (!SetProperty(ref _sequenceType, value))
            {
                return;
            }

            if (value == BaseSequenceType.Alphabetic)
            {
                StartValue = "A";
                EndValue = "A";
            }
            else
            {
                StartValue = "1";
                EndValue = "1";
            }

            StepValue = 1;
        }
    }

    public List<string> SequenceTypePickerList => _sequenceTypePickerList;

    public string SequenceTypeString
    {
        // The enum value minus one gives the picker index, so enum value 1 shows entry 0.
        get => SequenceTypePickerList[(int)SequenceType - 1];
        set
        {
            if (SequenceTypeString == value)
            {
                return;
            }

            // The index plus one gives the enum value, so choosing entry 0 sets value 1. A string
            // missing from the list gives IndexOf -1, which becomes enum value 0.
            SequenceType = (BaseSequenceType)(SequenceTypePickerList.IndexOf(value) + 1);
            OnPropertyChanged(nameof(SequenceTypeString));
            NotifyFieldPropertiesAndValidityHasChanged();
        }
    }

    public string? BaseSequenceString => StringMath.GetBaseSequenceByType(SequenceType);

    public List<string> PriorityAdvancesPickerList => _priorityAdvancesList;

    public SequenceData.PriorityAdvancesType PriorityAdvances
    {
        get => _priorityAdvances;
        set
        {
            if (SetProperty(ref _priorityAdvances, value))
            {
                OnPropertyChanged(nameof(PriorityAdvancesString));
                PriorityChangedEvent?.Invoke(this, value);
            }
        }
    }

    public event EventHandler<SequenceData.PriorityAdvancesType>? PriorityChangedEvent;

    public string PriorityAdvancesString
    {
        get => PriorityAdvancesPickerList[(int)PriorityAdvances];
        set
        {
            if (PriorityAdvancesString == value)
            {
                return;
            }

            // The picker index is used as the enum value unchanged.
            PriorityAdvances = (SequenceData.PriorityAdvancesType)PriorityAdvancesPickerList.IndexOf(value);
            OnPropertyChanged(nameof(PriorityAdvancesString));
            OnPropertyChanged(nameof(PriorityAdvances));
            NotifyFieldPropertiesAndValidityHasChanged();
        }
    }

    public string StartValue
    {
        get => _startValue;
        set
        {
            if (!SetProperty(ref _startValue, value))
            {
                return;
            }

            // Clearing start also clears the count. With start invalid, the recalculation below
            // then leaves the count unset.
            if (string.IsNullOrWhiteSpace(_startValue))
            {
                LabelCount = null;
            }

            ValidateUpdateTotalAndApplySequenceDataToPreview();
        }
    }

    public string? EndValue
    {
        get => _endValue;
        set
        {
            if (!SetProperty(ref _endValue, value))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(_endValue))
            {
                LabelCount = null;
            }

            ValidateUpdateTotalAndApplySequenceDataToPreview();
        }
    }

    public int? StepValue
    {
        get => _stepValue;
        set
        {
            if (!SetProperty(ref _stepValue, value))
            {
                return;
            }

            if (_stepValue is null)
            {
                LabelCount = null;
            }

            ValidateUpdateTotalAndApplySequenceDataToPreview();
        }
    }

    public int? LabelCount
    {
        get => _labelCount;
        set
        {
            if (!SetProperty(ref _labelCount, value))
            {
                return;
            }

            // The end is derived only when count, start and step are all valid. For example,
            // numeric start 5, step 2 and count 4 give start incremented by 6. Setting EndValue
            // runs its setter, which recomputes _labelCount from start, end and step.
            if (LabelCountValid && StartValueValid && StepValueValid)
            {
                var newEndValue = CalculateNewEndValueBasedOnStartIncrementTotal();
                if(EndValue != newEndValue)
                {
                    EndValue = newEndValue;
                }
            }

            ValidateUpdateTotalAndApplySequenceDataToPreview();
        }
    }

    public bool CanAddTextBeforeAfter
    {
        get => _canAddTextBeforeAfter;
        set
        {
            if (_canAddTextBeforeAfter == value)
            {
                return;
            }

            _canAddTextBeforeAfter = value;
            OnPropertyChanged(nameof(CanAddTextBeforeAfter));
        }
    }

    public string? PrefixText
    {
        get => _prefixText;
        set
        {
            if (SetProperty(ref _prefixText, value))
            {
                ValidateUpdateTotalAndApplySequenceDataToPreview();
            }
        }
    }

    public string? SuffixText
    {
        get => _suffixText;
        set
        {
            if (SetProperty(ref _suffixText, value))
            {
                ValidateUpdateTotalAndApplySequenceDataToPreview();
            }
        }
    }

    public bool StartValueValid
    {
        get
        {
            if (string.IsNullOrEmpty(StartValue))
            {
                return false;
            }

            // The value is upper-cased before it is checked against the base string.
            return StringMath.IsValidValueAgainstBase(StartValue.ToUpper(), BaseSequenceString);
        }
    }

    public bool EndValueValid
    {
        get
        {
            if (string.IsNullOrEmpty(EndValue))
            {
                return false;
            }

            return StringMath.IsValidValueAgainstBase(EndValue.ToUpper(), BaseSequenceString);
        }
    }

    /// <summary>
    /// Valid range is 1..9999; null fails.
    /// </summary>
    public bool StepValueValid => _stepValue is > 0 and <= MaxLabelCount;

    public bool LabelCountValid => _labelCount is > 0 and <= MaxLabelCount;

    /// <summary>
    /// High means 101..9999, so a count of 100 is not flagged.
    /// </summary>
    public bool IsLabelCountHigh => _labelCount is > 100 and <= MaxLabelCount;

    private string? CalculateNewEndValueBasedOnStartIncrementTotal()
    {
        // The padding length is the end's length when end is valid and less than start, and the
        // start's length otherwise. PadLeft only adds leading zeros to a shorter result and never
        // shortens it.
        var truncateStringToEndValueLength = !string.IsNullOrWhiteSpace(EndValue) && StringMath.IsValidValueAgainstBase(EndValue.ToUpper(), BaseSequenceString)
            ? StringMath.LessThan(EndValue.ToUpper(), StartValue.ToUpper(), BaseSequenceString) ? EndValue.Length : StartValue.Length
            : StartValue.Length;
        // Offset = step × (count − 1), so step 3 with count 5 increments start by 12. A null step
        // or count counts as 0.
        return StringMath
            .Increment(StartValue.ToUpper(), _stepValue.GetValueOrDefault() * (_labelCount.GetValueOrDefault() - 1), BaseSequenceString)
            .PadLeft(truncateStringToEndValueLength, '0');
    }

    private int CalculateNewLabelCountBasedOnStartIncrementEnd()
    {
        // A null step is passed as 0. Callers reach this only when step is valid, that is,
        // 1..9999.
        return StringMath.CalculateNumberOfStepsFromStartEndStep(StartValue.ToUpper(),
            EndValue.ToUpper(),
            _stepValue ?? default(int),
            BaseSequenceString,
            MaxLabelCount);
    }

    /// <summary>
    /// Raises every field and validity flag, including LabelCount after _labelCount was written
    /// directly. This is how a recomputed count reaches the UI and, through SequenceData, the
    /// change message.
    /// </summary>
    private void NotifyFieldPropertiesAndValidityHasChanged()
    {
        OnPropertyChanged(nameof(StartValue));
        OnPropertyChanged(nameof(EndValue));
        OnPropertyChanged(nameof(StepValue));
        OnPropertyChanged(nameof(LabelCount));
        OnPropertyChanged(nameof(PrefixText));
        OnPropertyChanged(nameof(SuffixText));
        OnPropertyChanged(nameof(StartValueValid));
        OnPropertyChanged(nameof(EndValueValid));
        OnPropertyChanged(nameof(StepValueValid));
        OnPropertyChanged(nameof(LabelCountValid));
        OnPropertyChanged(nameof(IsLabelCountHigh));
    }

    private void ValidateUpdateTotalAndApplySequenceDataToPreview()
    {
        if (StartValueValid && EndValueValid && StepValueValid)
        {
            // Written to the field rather than the property, so the LabelCount setter does not
            // derive EndValue again and re-enter this method.
            _labelCount = CalculateNewLabelCountBasedOnStartIncrementEnd();
        }

        NotifyFieldPropertiesAndValidityHasChanged();
    }
}
