using System;

namespace CymeNia.UDF.DataValidation
{
    /// <summary>
    /// Single input mask properties
    /// </summary>
    [Serializable]
    public class ValueMaskValidationProperties : AbstractDataValidationProperties
    {
        /// <summary>
        /// This array is public and can be changed; it is not used in this class.
        /// </summary>
        public static readonly char[] ValidSpecialMaskCharacters = new[]
        {
            '#', '@', '!', '*', '\\'
        };

        public string InputMask { get; private set; }

        public override Guid TypeId => DataValidationGuids.MaskValidation;

        protected override int CurrentSchemeVersion => 1;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="entity">Entity's ID we add maks validation to</param>
        /// <param name="mask">a mask for input value</param>
        public ValueMaskValidationProperties(EntityBase entity, string mask)
        {
            EntityId = entity.ID;
            // A null mask is accepted here, although WriteProperties passes it on to the writer.
            InputMask = mask;
        }

        /// <summary>
        ///     Internal constructor for SDK purpose. We need it to support factories. 
        ///     End users should not use it directly.
        /// </summary>
        internal ValueMaskValidationProperties() {}

        public override object Clone()
        {
            var clone = new ValueMaskValidationProperties();
            CopyFields(clone);
            clone.InputMask = InputMask;
            return clone;
        }

        protected override void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context)
        {
            // Scheme version 1 stores only the mask string after the common fields.
            InputMask = reader.ReadString();
        }

        protected override void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context)
        {
            writer.Write(InputMask);
        }
    }
}
