namespace CymeNia.UDF.DataValidation
{
    /// <summary>
    /// Defines types of accepted input
    /// </summary>
    public enum ValidInputCharactersEnum {
        // Only alphabetical characters
        Alphabetic,

        // Only numeric characters
        Numeric,

        // Only alphabetical and numeric characters
        AlphaNumeric,

        // All input characters accepted
        Any,

        // input is constrained by mask defines
        Mask
    };
}
