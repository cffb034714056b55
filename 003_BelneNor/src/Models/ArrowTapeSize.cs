/*
 * Describes one arrow tape size built from a label part. It stores lengths and marker width in
 * inches and, when the unit of measure is millimeters, reports them converted and rounded to
 * DecimalPlaces. Pipe diameter is not stored; it is worked out from the marker length with a fixed
 * factor. Length input is checked against the printer's minimum and maximum in the units shown.
 */
using BelneNor.Enumeration;
using BelneNor.Helpers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;

namespace BelneNor.Models;

public class ArrowTapeSize : LabelPartInfo
{
    private double? _materialSize;
    private double? _unitOfMeasureMaterialSize;
    private string _unitMeasure;
    public string Title { get; set; }
    public double TextHeight { get; set; }
    public double ImageHeight
    {
        get
        {
            // For example, a MarkerHeight of 3.4 gives 2. With no MarkerHeight the result is 1.
            if (MarkerHeight.HasValue)
            {
                return MarkerHeight.Value / 1.7;
            }

            return 1;
        }
    }
    public double? MaterialSize
    {
        get
        {
            return _materialSize;
        }
        set
        {
            _materialSize = value;
            OnPropertyChanged(nameof(MaterialSize));
        }
    }
    public double? UnitOfMeasureMaterialSize
    {
        get
        {
            return _unitOfMeasureMaterialSize;
        }
        set
        {
            _unitOfMeasureMaterialSize = value;
            OnPropertyChanged(nameof(UnitOfMeasureMaterialSize));
        }
    }
    public string UnitMeasure
    {
        get
        {
            return _unitMeasure;
        }
        set
        {
            _unitMeasure = value;
            OnPropertyChanged(nameof(UnitMeasure));
        }
    }
    public double LeftImageMargin { get; set; }
    public string Image { get; set; }
    private double? _markerWidth;
    public double? MarkerWidth
    {
        get
        {
            // The stored value stays in inches; only the value this getter returns is converted.
            return GetAsUnitsAccordingly(_markerWidth);
        }
        set
        {
            if (_markerWidth != value)
            {
                _markerWidth = value;
                OnPropertyChanged(nameof(MarkerWidth));
            }
        }
    }

    public double? MarkerHeight { get; set; }
    public double? MarkerMaterialSize { get; set; }
    private double? _maxLength;
    private double? _minLength;
    private double? _defaultLength;
    public double? MaxLength
    {
        get
        {
            return GetAsUnitsAccordingly(_maxLength);
        }
        set
        {
            _maxLength = value;
            OnPropertyChanged(nameof(MaxLength));
        }
    }
    public double? MinLength
    {
        get
        {
            return GetAsUnitsAccordingly(_minLength);
        }
        set
        {
            _minLength = value;
            OnPropertyChanged(nameof(MinLength));
        }
    }
    /// <summary>
    /// Returns the stored minimum in inches, unconverted, unlike MinLength.
    /// </summary>
    public double? MinLengthUnits
    {
        get
        {
            return _minLength;
        }
    }
    public double? DefaultLength
    {
        get
        {
            return _defaultLength;
        }
        set
        {
            _defaultLength = value;
            OnPropertyChanged(nameof(DefaultLength));
        }
    }
    private double? _markerLength;
    public double? MarkerLength
    {
        get
        {
            return _markerLength;
        }
        set
        {
            _markerLength = value;
            OnPropertyChanged(nameof(MarkerLength));
            // PipeDiameter is derived from the marker length, so bindings are told to read it
            // again.
            OnPropertyChanged(nameof(PipeDiameter));//refresh pipe diameter
        }
    }
    private const int _defaultMinimumRoundingDecimals = 2;
    public double? PipeDiameter
    {
        get
        {
            if (_markerLength.HasValue)
            {
                return GetPipeDiameterFromLength(_markerLength.Value);
            }

            // Here _markerLength has no value, so this returns null.
            return _markerLength;
        }
        set
        {
            // Only a change in length is assigned, so setting an equal diameter raises no
            // notifications.
            var newLength = value.HasValue == true ? GetPipeLengthFromDiameter(value.Value) : (double?)null;
            if (MarkerLength != newLength)
            {
                MarkerLength = newLength;
            }
        }
    }

    public double? MinPipeDiameter
    {
        get
        {
            return MinLength.HasValue == true ? GetPipeDiameterFromLength(MinLength.Value) : (double?)null;
        }
    }
    public double? MaxPipeDiameter
    {
        get
        {
            return MaxLength.HasValue == true ? GetPipeDiameterFromLength(MaxLength.Value) : (double?)null;
        }
    }
    private UnitOfMeasurement _unitOfMeasure;
    public UnitOfMeasurement UnitOfMeasure
    {
        get
        {
            return _unitOfMeasure;
        }
        set
        {
            _unitOfMeasure = value;
            // These getters convert according to the unit, so their shown values change with it.
            OnPropertyChanged(nameof(MinLength));
            OnPropertyChanged(nameof(MaxLength));
        }
    }
    public int? DecimalPlaces { get; set; }
    /// <summary>
    /// Copies the part through the base constructor, then clears the left margin and turns off the
    /// trailer.
    /// </summary>
    public ArrowTapeSize(LabelPartInfo from) : base(from)
    {
        MarginLeft = 0;
        DontPrintTrailer = true;
    }
    public static double GetPipeDiameterFromLength(double length)
    {
        // Length equals diameter times pi times 1.15. For example, a length of 36.13 gives a
        // diameter of about 10, and a diameter of 10 gives a length of about 36.13.
        return length / Math.PI / 1.15;
    }
    public static double GetPipeLengthFromDiameter(double diameter)
    {
        return diameter * Math.PI * 1.15;
    }
    public bool IsLengthValid(double number)
    {
        return IsLengthValid(number, out var _);
    }
    /// <summary>
    /// Any text that does not parse, blank or not, returns the "Tape Length is empty" message.
    /// </summary>
    public bool IsLengthValid(string tapeLength, out string message)
    {
        if (!TryParse(tapeLength, out var value))
        {
            message = "Tape Length is empty";
            return false;
        }
        else
        {
            return IsLengthValid(value, out message);
        }
    }
    public bool IsLengthValid(double number, out string message)
    {
        message = string.Empty;
        // Both limits are converted to the current unit first, so the number must be in the same
        // unit the user sees. The maximum is checked before the minimum.
        var minLength = GetAsUnitsAccordingly(_maxLength);
        if (minLength.HasValue && number > minLength.Value)
        {
            message = "Maximum for the selected printer is {0}";
            // The limit in the message uses the current UI culture.
            message = string.Format(message, minLength.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture));
            return false;
        }
        minLength = GetAsUnitsAccordingly(_minLength);
        if (minLength.HasValue && number < minLength.Value)
        {
            message = "Minimum for the selected printer is {0}";
            message = string.Format(message, minLength.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture));
            return false;
        }

        return true;
    }

    internal static bool TryParse(string value, out double result)
    {
        // Uses NumberStyles.Number with the current culture, so group separators are accepted and
        // exponent notation is not.
        return double.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.CurrentInfo, out result);
    }
    private double? GetAsUnitsAccordingly(double? number)
    {
        if (!number.HasValue)
        {
            return null;
        }
        if (UnitOfMeasure == UnitOfMeasurement.Millimeters)
        {
            var mms = number.Value.InchesToMM();
            // The value is rounded only when DecimalPlaces is set. The parts model sets it to 2.
            return DecimalPlaces.HasValue == true ? Math.Round(mms, DecimalPlaces.Value) : mms;
        }
        return number;
    }
}
