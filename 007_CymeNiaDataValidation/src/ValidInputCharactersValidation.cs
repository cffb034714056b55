/*
 * Checks that every character of an entity's rich-text or barcode value belongs to the class
 * chosen by ValidInputCharacterType (letters, digits, or both), and adds the matching error type
 * on failure. The entity match and the value extraction follow the same steps as the length
 * validators.
 */
namespace CymeNia.DataValidation
{
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;
    using System.Collections.Generic;
    using System.Linq;

    public class ValidInputCharactersValidation : IDataValidation
    {
        private readonly ValidInputCharactersValidationProperties _dataValidation;

        public EntityBase EntityForValidation { get; }

        public IDataValidationProperties? UDFDataValidation => _dataValidation;

        internal ValidInputCharactersValidation(ValidInputCharactersValidationProperties validation, EntityBase entity)
        {
            EntityForValidation = entity;

            _dataValidation = validation;
        }

        public bool IsValid(out IList<ValidationErrorType> errors)
        {
            errors = new List<ValidationErrorType>();

            // Fails with an empty error list when the entity is missing or when neither its ID nor
            // its TemplateObjectId equals the properties' EntityId.
            if (EntityForValidation == null || (EntityForValidation.ID != _dataValidation.EntityId && EntityForValidation.TemplateObjectId != _dataValidation.EntityId))
            {
                return false;
            }

            string value = null;

            switch (EntityForValidation)
            {
                case RichTextEntity richTextEntity:
                    value = richTextEntity.Value.Text;
                    break;
                case BarcodeEntity barcodeEntity:
                    value = barcodeEntity.Value;
                    break;
            }

            // Entity types other than rich text and barcode yield no value and fail without
            // recording an error.
            if (value is null)
            {
                return false;
            }

            // Each checked class adds exactly one error on failure and returns its own check
            // result directly.
            switch (_dataValidation.ValidInputCharacterType)
            {
                case ValidInputCharactersEnum.Alphabetic:
                    {
                        var isAlphabetic = ValidateAlphabetic(value);
                        if (!isAlphabetic)
                        {
                            errors.Add(ValidationErrorType.AlphabeticError);
                        }

                        return isAlphabetic;
                    }

                case ValidInputCharactersEnum.AlphaNumeric:
                    {
                        var isAlphaNumeric = ValidateAlphaNumeric(value);
                        if (!isAlphaNumeric)
                        {
                            errors.Add(ValidationErrorType.AlphaNumericError);
                        }

                        return isAlphaNumeric;
                    }

                case ValidInputCharactersEnum.Numeric:
                    {
                        var isNumeric = ValidateNumeric(value);
                        if (!isNumeric)
                        {
                            errors.Add(ValidationErrorType.NumericError);
                        }

                        return isNumeric;
                    }

                // Any and Mask put no character restriction on the value here, so every value
                // passes.
                case ValidInputCharactersEnum.Any:
                case ValidInputCharactersEnum.Mask:
                    return true;
            }

            // Reached only for enum values not listed above; these fail and record no error.
            return false;
        }

        /// <summary>
        /// All returns true for an empty sequence, so an empty value passes every character-class
        /// check.
        /// </summary>
        private bool ValidateAlphaNumeric(string value)
        {
            return value.All(c => char.IsLetterOrDigit(c));
        }

        private bool ValidateNumeric(string value)
        {
            // char.IsNumber accepts any Unicode number character, so '²' and '½' pass as well as
            // '0' through '9'.
            return value.All(c => char.IsNumber(c));
        }

        private bool ValidateAlphabetic(string value)
        {
            return value.All(c => char.IsLetter(c));
        }
    }
}
