/*
 * Ordered list of combined-field pieces. Clone builds a new collection from each field's Clone, so
 * changing the copy's fields leaves these alone. Serialize writes an Int32 count and then each
 * field, and Deserialize reads that many back, so the count must match the fields that follow.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System;

namespace CymeNia.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class SerializedCombinedFields : Collection<SerializedCombinedField>, ICloneable, IUdfSerializable
    {
        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual SerializedCombinedFields Clone()
        {
            SerializedCombinedFields returnFields = new SerializedCombinedFields();
            foreach (SerializedCombinedField field in this)
            {
                returnFields.Add(field.Clone());
            }

            return returnFields;
        }

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Without clearing, reading into a filled collection would append to its old fields.
            Clear();
            int tmp = reader.ReadInt32();
            for (int i = 0; i < tmp; i++)
            {
                SerializedCombinedField scf = new SerializedCombinedField();
                scf.Deserialize(reader, context);
                Add(scf);
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Count);
            foreach (SerializedCombinedField field in this)
            {
                field.Serialize(writer, context);
            }
        }
    }
}
