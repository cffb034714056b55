/*
 * One piece of a combined field: literal text when SchemeId is empty, otherwise a link to a child
 * scheme by SchemeId and, for advanced-import schemes, by SchemeIndex. Clone copies every
 * property, but Serialize and Deserialize carry only eight of them in one fixed order. IsUnique,
 * UniqueValue and LabelNumber are not written, and Deserialize leaves them untouched.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System;

namespace CymeNia.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class SerializedCombinedField : ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Literal text for unlinked fields; MultiSchemeAdapter overwrites it with row values for
        /// linked ones.
        /// </summary>
        public string Value { get; set; }
        public CombinedFieldObjectType Type { get; set; }
        public string Description { get; set; }
        public bool IsReadOnly { get; set; }
        public string EditorId { get; set; }
        public int SchemeIndex { get; set; }
        public Guid SchemeId { get; set; }
        public Guid LabelEntityId { get; set; }
        public bool IsUnique { get; set; }
        public string UniqueValue { get; set; }

        public int LabelNumber { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual SerializedCombinedField Clone()
        {
            SerializedCombinedField field = new SerializedCombinedField
            {
                Value = Value,
                Type = Type,
                IsReadOnly = IsReadOnly,
                Description = Description

                , LabelEntityId = LabelEntityId
                , SchemeIndex = this.SchemeIndex
                , EditorId = this.EditorId
                , SchemeId = this.SchemeId
                , IsUnique = this.IsUnique
                , UniqueValue = this.UniqueValue,
                LabelNumber = LabelNumber
            };

            return field;
        }

        /// <summary>
        /// Must read the same types in the same order Serialize writes them: string, Int32, bool,
        /// string, Guid, string, Int32, Guid.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Value = reader.ReadString();
            Type = (CombinedFieldObjectType)reader.ReadInt32();
            IsReadOnly = reader.ReadBoolean();
            Description = reader.ReadString();
            SchemeId = reader.ReadGuid();
            EditorId = reader.ReadString();
            SchemeIndex = reader.ReadInt32();
            LabelEntityId = reader.ReadGuid();
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Value);
            writer.Write((int)Type);
            writer.Write(IsReadOnly);
            // A null Description is written as an empty string, so it reads back empty rather than
            // null.
            writer.Write(Description ?? string.Empty);
            writer.Write(SchemeId);
            writer.Write(EditorId);
            writer.Write(SchemeIndex);
            writer.Write(LabelEntityId);
        }
    }
}
