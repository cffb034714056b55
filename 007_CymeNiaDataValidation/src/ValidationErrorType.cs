/*
 * Lists why a validator can fail; LocalizedStringErrorHelper maps each value to a message.
 */
namespace CymeNia.DataValidation
{
    public enum ValidationErrorType
    {
        MinimumCharError,
        MaximumCharError,
        AlphaNumericError,
        NumericError,
        AlphabeticError,
        DoesNotMatchMaskError,
        DoesNotMeetMaskLengthError,
    }
}
