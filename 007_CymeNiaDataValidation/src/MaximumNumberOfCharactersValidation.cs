/*
 * Checks that one entity's rich-text or barcode value is no longer than a configured maximum, and
 * reports MaximumCharError when it is longer.
 */
namespace CymeNia.DataValidation
{
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;
    using System.Collections.Generic;

    public class MaximumNumberOfCharactersValidation : IDataValidation
    {
        private readonly MaximumNumberOfCharactersValidationProperties _dataValidation;

        public EntityBase EntityForValidation { get; }

        public IDataValidationProperties? UDFDataValidation => _dataValidation;

        /// <summary>
        /// With no properties object held this reports int.MaxValue, the largest possible limit.
        /// </summary>
        public int MaximumNumberOfCharacters => _dataValidation?.MaximumNumberOfCharacters ?? int.MaxValue;

        internal MaximumNumberOfCharactersValidation(MaximumNumberOfCharactersValidationProperties dataValidation, EntityBase entity)
        {
            EntityForValidation = entity;

            _dataValidation = dataValidation;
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

            // Entities that are neither rich text nor barcode leave the value null and also fail
            // without an error.
            if (value is null)
            {
                return false;
            }

            // A length equal to the maximum passes: with a maximum of 5, "abcde" is valid and
            // "abcdef" (6 characters) adds MaximumCharError.
            if (value.Length > _dataValidation.MaximumNumberOfCharacters)
            {
                errors.Add(ValidationErrorType.MaximumCharError);

                return false;
            }

            return true;
        }
    }
}
