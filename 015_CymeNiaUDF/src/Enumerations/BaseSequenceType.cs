namespace CymeNia.UDF.Enumerations
{
    /// <summary>
    /// Numbering starts at 1, so 0 is not a defined member. Hex continues as 4, Octal as 5, and
    /// Custom ends at 8.
    /// </summary>
    public enum BaseSequenceType
    {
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
