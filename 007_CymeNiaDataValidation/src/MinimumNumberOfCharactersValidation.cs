/*
 * Checks that one entity's rich-text or barcode value has at least a configured number of
 * characters, and reports MinimumCharError when it is shorter.
 */
namespace CymeNia.DataValidation
{
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;
    using System.Collections.Generic;

    public class MinimumNumberOfCharactersValidation : IDataValidation
    {
        private readonly MinimumNumberOfCharactersValidationProperties _dataValidation;

        public EntityBase EntityForValidation { get; }

        public IDataValidationProperties? UDFDataValidation => _dataValidation;

        /// <summary>
        /// With no properties object held this reports 0, a minimum that every length meets.
        /// </summary>
        public int MinimumNumberOfCharacters => _dataValidation?.MinimumNumberOfCharacters ?? 0;

        internal MinimumNumberOfCharactersValidation(MinimumNumberOfCharactersValidationProperties validation, EntityBase entity)
        {
            EntityForValidation = entity;

            _dataValidation = validation;
        }

        public bool IsValid(out IList<ValidationErrorType> errors)
        {
            errors = new List<ValidationErrorType>();

            // A missing entity, or one whose ID and TemplateObjectId both differ from the
            // properties' EntityId, returns false with an empty error list.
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

            // With a minimum of 3, "ab" adds MinimumCharError and "abc" passes; an empty string
            // fails any minimum above 0.
            if (value.Length < _dataValidation.MinimumNumberOfCharacters)
            {
                errors.Add(ValidationErrorType.MinimumCharError);

                return false;
            }

            return true;
        }
    }
}
