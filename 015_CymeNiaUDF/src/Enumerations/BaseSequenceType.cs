namespace CymeNia.UDF.Enumerations
{
    /// <summary>
    /// None (0) is a counter that does not count. Hex continues as 4, Octal as 5, and Custom ends
    /// at 8.
    /// </summary>
    public enum BaseSequenceType
    {
        None = 0,
        Numeric = 1,
        Alphabetic = 2,
        AlphaNumeric = 3,
        Hex,
        Octal,
        Binary,
        Constant,
        Custom
    }
}
