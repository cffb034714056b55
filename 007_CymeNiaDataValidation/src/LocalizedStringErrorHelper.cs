/*
 * Maps each validation error value to its message text from the localized resource class.
 */
namespace CymeNia.DataValidation
{
    using PE.DataValidation.Properties;
    using System.Globalization;

    public static class LocalizedStringErrorHelper
    {
        public static string GetErrorMessageFromError(ValidationErrorType error, CultureInfo culture = null)
        {
            if (culture is not null)
            {
                // Culture is a static setting on the resource class, so this assignment stays in
                // effect for later calls that pass no culture.
                Resources.Culture = culture;
            }

            switch (error)
            {
                case ValidationErrorType.AlphabeticError:
                    return Resources.ValidationError_MustBeAlphabetic;
                case ValidationErrorType.AlphaNumericError:
                    return Resources.ValidationError_MustBeAlphaNumeric;
                case ValidationErrorType.DoesNotMeetMaskLengthError:
                    return Resources.ValidationError_MaskDoesNotMeetLength;
                case ValidationErrorType.MaximumCharError:
                    return Resources.ValidationError_ExceedsMax;
                case ValidationErrorType.MinimumCharError:
                    return Resources.ValidationError_DoesNotMeetMin;
                case ValidationErrorType.NumericError:
                    return Resources.ValidationError_MustBeNumeric;
                case ValidationErrorType.DoesNotMatchMaskError:
                    return Resources.ValidationError_DoesNotMatchMaskError;
                // Every current enum member has a case, so this is reached only for values outside
                // the enum, such as an integer cast to it.
                default:
                    return string.Empty;
            }
        }
    }
}
