using System;

namespace CymeNia.UDF.DataValidation
{
    /// <summary>
    /// Valid input characters validation properties
    /// </summary>
    [Serializable]
    public class ValidInputCharactersValidationProperties : AbstractDataValidationProperties
    {
        /// <summary>
        /// This is stored as its underlying Int32; reordering the enum members would change what
        /// existing data means.
        /// </summary>
        public ValidInputCharactersEnum ValidInputCharacterType { get; private set; }

        public override Guid TypeId => DataValidationGuids.ValidInputTypeValidation;

        protected override int CurrentSchemeVersion => 1;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="entity">Entity's ID we add validation to</param>
        /// <param name="validInputcharcterType">a type of valid chcarcters for input</param>
        public ValidInputCharactersValidationProperties(EntityBase entity, ValidInputCharactersEnum validInputcharcterType)
        {
            // The entity must not be null, because its ID is read at once.
            EntityId = entity.ID;
            ValidInputCharacterType = validInputcharcterType;
        }

        /// <summary>
        ///     Internal constructor for SDK purpose. We need it to support factories. 
        ///     End users should not use it directly.
        /// </summary>
        internal ValidInputCharactersValidationProperties() { }

        public override object Clone()
        {
            var clone = new ValidInputCharactersValidationProperties();
            CopyFields(clone);
            clone.ValidInputCharacterType = ValidInputCharacterType;
            return clone;
        }


        protected override void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context)
        {
            // An integer with no matching member is not rejected and becomes an undefined enum
            // value.
            ValidInputCharacterType = (ValidInputCharactersEnum)reader.ReadInt32();
        }

        protected override void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context)
        {
            writer.Write((int)ValidInputCharacterType);
        }
    }
}
