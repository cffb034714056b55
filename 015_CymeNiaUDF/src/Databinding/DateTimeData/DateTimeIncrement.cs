/*
 * Moves a date by a signed amount of one unit; ApplyTo returns a new DateTime and negative values
 * move it back.
 */
using System;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// An amount of time added to the date a date/time entity shows, e.g. 30 days for a use-by
    /// date.
    /// </summary>
    public class DateTimeIncrement
    {
        public DateTimeIncrement(DateTimeUnits unit, int value)
        {
            Unit = unit;
            Value = value;
        }

        public DateTimeUnits Unit { get; set; }

        public int Value { get; set; }

        public DateTime ApplyTo(DateTime date)
        {
            switch (Unit)
            {
                case DateTimeUnits.Seconds: return date.AddSeconds(Value);
                case DateTimeUnits.Minutes: return date.AddMinutes(Value);
                case DateTimeUnits.Hours: return date.AddHours(Value);
                case DateTimeUnits.Days: return date.AddDays(Value);
                // Weeks count as 7 days, e.g. Value 2 adds 14 days.
                case DateTimeUnits.Weeks: return date.AddDays(7.0 * Value);
                // AddMonths keeps the day when the target month has it, otherwise it uses that
                // month's last day.
                case DateTimeUnits.Months: return date.AddMonths(Value);
                case DateTimeUnits.Years: return date.AddYears(Value);
                // A unit outside the listed ones throws instead of leaving the date unchanged.
                default: throw new ArgumentOutOfRangeException(nameof(Unit));
            }
        }
    }
}
