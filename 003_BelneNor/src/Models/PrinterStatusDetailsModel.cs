/*
 * Carries a printer's status and its message texts, with value equality over all six properties.
 * Equals, GetHashCode and both operators use the same field set. The operators route through
 * object.Equals, which handles nulls before calling the typed Equals.
 */
using System;
using System.Linq;

namespace BelneNor.Models
{
    public class PrinterStatusDetailsModel : IEquatable<PrinterStatusDetailsModel>
    {
        /// <summary>
        /// Gets and sets the current printer status as a type from this class.
        /// ex: NoPrinter, Disconnected, Connecting, Connected, Warning, Error.
        /// </summary>
        public PrinterStatus CurrentStatus { get; set; }
        public string MessageTitle { get; set; }
        public string Message { get; set; }
        public string RemedyExplanationMessage { get; set; }
        /// <summary>
        /// Defaults to an empty string, and IsAeppPrinter defaults to true, so new instances differ
        /// from ones where these are null or false.
        /// </summary>
        public string RawSeverity { get; set; } = string.Empty;
        public bool IsAeppPrinter { get; set; } = true;

        public enum PrinterStatus
        {
            NoPrinter,
            Disconnected,
            Connecting,
            Connected,
            Warning,
            Error,
        }

        /// <summary>
        /// Strings are compared ordinally with ==, so differences in case make two instances
        /// unequal.
        /// </summary>
        public bool Equals(PrinterStatusDetailsModel? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other)) return true;

            return RawSeverity == other.RawSeverity &&
                IsAeppPrinter == other.IsAeppPrinter &&
                CurrentStatus == other.CurrentStatus &&
                MessageTitle == other.MessageTitle &&
                Message == other.Message &&
                RemedyExplanationMessage == other.RemedyExplanationMessage;
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PrinterStatusDetailsModel)obj);
        }

        /// <summary>
        /// Combines the same six fields Equals compares, so equal instances hash alike; changing a
        /// property changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(RawSeverity, IsAeppPrinter, CurrentStatus, MessageTitle, Message, RemedyExplanationMessage);
        }

        public static bool operator ==(PrinterStatusDetailsModel left, PrinterStatusDetailsModel right)
        {
            // The static object.Equals returns true when both are null and false when only one is,
            // and otherwise calls left.Equals(right).
            return Equals(left, right);
        }

        public static bool operator !=(PrinterStatusDetailsModel left, PrinterStatusDetailsModel right)
        {
            return !Equals(left, right);
        }
    }
}
