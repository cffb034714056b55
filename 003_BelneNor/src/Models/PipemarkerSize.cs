/*
 * Describes a pipemarker size as a label part, copied from an existing LabelPartInfo with its left
 * margin set to zero. Minimum and maximum lengths are stored in inches. When UnitOfMeasure is
 * Millimeters they are converted on read and rounded to DecimalPlaces. IsLengthValid parses user
 * text, checks it against those converted limits and returns a localized message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System;
using System.Linq;
using BelneNor.ExtensionMethods;
using CommunityToolkit.Maui.Converters;
using BelneNor.Enumeration;

namespace BelneNor.Models
{
    public class PipemarkerSize : LabelPartInfo
    {
        /// <summary>
        /// The base constructor copies the source part, then the left margin is forced to 0
        /// whatever the source held.
        /// </summary>
        public PipemarkerSize(LabelPartInfo from) : base(from)
        {
            this.MarginLeft = 0;
        }

        public string Title { get; set; }

        bool _isAnsiCompliant = false;

        public double TextHeight { get; set; }

        public double ImageHeight { get; set; }

        /// <summary>
        /// param to define a group of pipe marker sizes
        /// it is used in ui to highlight sizes of the same name
        /// </summary>
        public string SizeGroup { get; set; }

        public string Image { get; set; }

        /// <summary>
        /// Stored in inches; the public getter converts it to the current unit.
        /// </summary>
        double _maxLength;
        public bool IsAnsiCompliant
        {
            get
            {
                return _isAnsiCompliant;
            }
            set
            {
                _isAnsiCompliant = value;
                OnPropertyChanged(nameof(IsAnsiCompliant));
            }
        }

        /// <summary>
        /// The setter takes inches. The getter converts: for example, 10 with Millimeters and
        /// DecimalPlaces 1 reads back as 254.0.
        /// </summary>
        public double PipemarkerMaximumLength
        {
            get
            {
                return GetAsUnitsAccordingly(_maxLength);
            }
            set
            {
                _maxLength = value;
                OnPropertyChanged(nameof(PipemarkerMaximumLength));
            }
        }

        double _minLength;
        /// <summary>
        /// In inches
        /// </summary>
        public double PipemarkerMinimumLength
        {
            // Returns the stored inch value converted by the same rule as the maximum, so in
            // millimeter mode it reads in millimeters.
            get
            {
                return GetAsUnitsAccordingly(_minLength);
            }
            set
            {
                _minLength = value;
                OnPropertyChanged(nameof(PipemarkerMinimumLength));
            }
        }

        double _pipemarkerLength;
        /// <summary>
        /// in inches
        /// </summary>
        public double PipemarkerLength
        {
            get
            {
                // Unlike the minimum and maximum, this value is returned as stored, with no unit
                // conversion.
                return _pipemarkerLength;
            }
            set
            {
                _pipemarkerLength = value;
                OnPropertyChanged(nameof(PipemarkerLength));
            }
        }

        /// <summary>
        /// in inches
        /// </summary>
        public double PipemarkerWidth { get; set; }

        /// <summary>
        /// in inches
        /// </summary>
        public double PipemarkerHeight { get; set; }

        /// <summary>
        /// in inches
        /// </summary>
        public double PipemarkerMaterialSize { get; set; }

        public double LeftImageMargin { get; set; }

        UnitOfMeasurement _unitOfMeasure;

        public UnitOfMeasurement UnitOfMeasure
        {
            get => _unitOfMeasure;
            set
            {
                _unitOfMeasure = value;
                // Only this property is announced; the converted minimum and maximum raise no
                // notification when the unit changes.
                OnPropertyChanged(nameof(UnitOfMeasure));
            }
        }


        /// <summary>
        /// When null, neither parsing nor millimeter conversion rounds.
        /// </summary>
        public int? DecimalPlaces { get; set; }

        /// <summary>
        /// Returns the stored minimum unconverted, in inches.
        /// </summary>
        public double MinLengthUnits => _minLength;

        /// <summary>
        /// Checks the input in this order: whether it parses, whether it is above the maximum, and
        /// whether it is below the minimum. For example, with inches, DecimalPlaces 0 and a maximum
        /// of 48, "48.4" rounds to 48 and passes. The non-ANSI branch fills message with the
        /// maximum-length text but still returns true, so a true result can come with a non-empty
        /// message.
        /// </summary>
        public bool IsLengthValid(string tapeLength, out string message)
        {
            message = string.Empty;
            double maximimumLength;
            double minimumLength;
            double value;
            if (!TryParse(tapeLength, out value))
            {
                // This text is returned for any input that fails to parse, not only empty input.
                message = "Tape Length is empty";
                return false;
            }

            maximimumLength = this.PipemarkerMaximumLength;

            // Compared after Parse, which keeps the value rounded to DecimalPlaces when that is set,
            // so 254.9 is checked as 254.9.
            if (this.Parse(tapeLength) > maximimumLength)
            {
                message = string.Format("Pipemarker_MaxLengthMessage".Localize(), maximimumLength);
                return false;
            }

            // Gives the same value as the PipemarkerMinimumLength getter.
            minimumLength = this.GetAsUnitsAccordingly(this._minLength);

            if (this.Parse(tapeLength) < minimumLength)
            {
                message = string.Format("Pipemarker_MinLengthMessage".Localize(), minimumLength);
                return false;
            }

            if (!this.IsAnsiCompliant)
            {
                message = string.Format("Pipemarker_MaxLengthMessage".Localize(), maximimumLength);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when parsing fails; in IsLengthValid it runs only after TryParse has already
        /// succeeded.
        /// </summary>
        private double ParseFrom(string tapeLength)
        {
            double result;
            if (TryParse(tapeLength, out result))
            {
                return  result;
            }

            return 0;
        }

        private bool TryParse(string value, out double result)
        {
            // Uses NumberStyles.Number with the current culture, so group separators and the local
            // decimal mark are accepted, for example "1,5" under a comma-decimal culture.
            if (!double.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.CurrentInfo, out result))
            {
                return false;
            }

            if (!DecimalPlaces.HasValue)
            {
                return true;
            }
            // Math.Round here rounds midpoints to even, so 2.5 with 0 places gives 2.
            result = Math.Round(result, DecimalPlaces.Value);
            return true;
        }

        /// <summary>
        /// Returns the parsed value on both branches, since any rounding has already been done.
        /// </summary>
        private double Parse(string tapeLength)
        {
            var numberValue = ParseFrom(tapeLength);
            if (!DecimalPlaces.HasValue)
            {
                return numberValue;
            }

            // Already rounded to DecimalPlaces by TryParse: 12.7 stays 12.7.
            return numberValue;
        }

        /// <summary>
        /// Only Millimeters triggers conversion and rounding; any other unit returns the inch value
        /// unchanged.
        /// </summary>
        private double GetAsUnitsAccordingly(double number)
        {
            if (this.UnitOfMeasure == UnitOfMeasurement.Millimeters)
            {
                var value = number.InchesToMM();
                if (this.DecimalPlaces.HasValue)
                {
                    return Math.Round(value, DecimalPlaces.Value);
                }
                return value;
            }

            return number;
        }
    }
}
