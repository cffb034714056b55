/*
 * Checks an entity's rich-text or barcode value against an input mask, with one value character
 * for each mask character that is not an escape. In the mask, '#' needs a number, '@' a letter,
 * '*' any non-whitespace character and '!' punctuation. A '\' makes the next mask character
 * literal, and any other mask character must appear exactly as written. The value's length is
 * checked first against the mask length with escapes removed. Then the mask and value are walked
 * in step, stopping at the first mismatch.
 */
namespace CymeNia.DataValidation
{
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ValueMaskValidation : IDataValidation
    {
        private readonly ValueMaskValidationProperties _dataValidation;

        public EntityBase EntityForValidation { get; }

        public IDataValidationProperties? UDFDataValidation => _dataValidation;

        internal ValueMaskValidation(ValueMaskValidationProperties validation, EntityBase entity)
        {
            _dataValidation = validation;

            EntityForValidation = entity;
        }

        public bool IsValid(out IList<ValidationErrorType> errors)
        {
            errors = new List<ValidationErrorType>();

            // A missing properties object or an empty mask fails with an empty error list, before
            // the entity is examined.
            if (_dataValidation is null || string.IsNullOrEmpty(_dataValidation.InputMask))
            {
                return false;
            }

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

            // A null value, from an entity that is neither rich text nor barcode, compares unequal
            // here and so reports a length error. Example: mask "##-@@" needs 5 characters, so
            // "12-A" fails at this check.
            if (value?.Length != GetLengthWithoutEscapeCharacters(_dataValidation.InputMask))
            {
                errors.Add(ValidationErrorType.DoesNotMeetMaskLengthError);

                return false;
            }

            // A backslash sets specialCharacter, and the next mask character clears it.
            // valueCounter advances only for mask characters that consume a value character, so it
            // trails i by the number of escapes seen so far.
            var specialCharacter = false;
            var valueCounter = 0;
            for (var i = 0; i < _dataValidation.InputMask.Length; i++)
            {
                var mask = _dataValidation.InputMask[i];
                var valueCharacter = value[valueCounter];
                var isValid = true;

                if (specialCharacter == false)
                {
                    // check special masks
                    switch (mask)
                    {
                        case '#':
                            isValid = char.IsNumber(valueCharacter);
                            valueCounter++;
                            break;
                        case '@':
                            isValid = char.IsLetter(valueCharacter);
                            valueCounter++;
                            break;
                        case '*':
                            isValid = !char.IsWhiteSpace(valueCharacter);
                            valueCounter++;
                            break;
                        case '!':
                            isValid = char.IsPunctuation(valueCharacter);
                            valueCounter++;
                            break;
                        // The backslash consumes no value character and leaves isValid true, so
                        // the loop simply moves on to the escaped character.
                        case '\\':
                            {
                                specialCharacter = true;
                                break;
                            }

                        default:
                            isValid = mask == valueCharacter;
                            valueCounter++;
                            break;
                    }
                }
                else
                {
                    // After an escape, the value character must equal the escaped mask
                    // character literally.
                    specialCharacter = false;
                    isValid = mask == valueCharacter;
                    valueCounter++;
                }

                // Trace: mask "##-@@" with "12-AB" passes; with "12-A5" the last '@' meets '5',
                // which adds DoesNotMatchMaskError and returns false.
                if (isValid == false)
                {
                    errors.Add(ValidationErrorType.DoesNotMatchMaskError);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the length of a string ignoring any \ character used to escape
        /// a special character
        /// </summary>
        private int GetLengthWithoutEscapeCharacters(string value)
        {
            // Counts the mask characters that consume a value character. A single backslash is
            // dropped, and a double backslash counts once as a literal backslash. Example: the
            // mask made of backslash, '#', '9' gives 2, so the value "#9" matches. Only the
            // builder's length is used, so the character appended for a pair has no effect on the
            // result.
            StringBuilder stringBuilder = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var inputChar = value[i];
                if (inputChar != '\\')
                {
                    //If the character isn't an escape character, then adding it to string builder
                    stringBuilder.Append(inputChar);
                    continue;
                }

                //If the character is an escape character, we need to check what is being escaped
                if (i + 1 < value.Length)
                {
                    if (value[i + 1] == '\\')
                    {
                        //If the next character is a \, we need to handle this
                        i++;
                        stringBuilder.Append('/');
                        continue;
                    }
                }
                //If the next character isn't a \, then we can ignore this character
            }
            return stringBuilder.Length;
        }
    }
}
