namespace CymeNia.UDF
{
    // Represents the unit a value is increased by in the date/time generator
    public enum DateTimeUnits
    {
        /// <summary>
        /// Seconds is 0, the value of an unset field. Units rise in declaration order.
        /// </summary>
        Seconds,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
