using System;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF
{
    /// <summary>
    /// Defines sort criterion to be used when sorting any kind of a collection.
    /// </summary>
    public class SortCriteria : ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Name of the column that is to be used for sorting.
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// Order to apply when sorting (ascending, descending).
        /// </summary>
        public FieldSortOrder SortOrder { get; set; }

        public SortCriteria()
        {
            // Defaults to an empty field and ascending order.
            this.Field = string.Empty;
            this.SortOrder = FieldSortOrder.Ascending;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        public SortCriteria Clone()
        {
            SortCriteria clone = new SortCriteria();
            if (Field != null) clone.Field = new string(Field.ToCharArray());
            clone.SortOrder = SortOrder;
            return clone;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.Field = reader.ReadString();
            // Stored as a 32-bit int, unlike the byte-sized enums in FilterCriteria; the writer
            // must use the same width.
            this.SortOrder = (FieldSortOrder)reader.ReadInt32();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Field);
            writer.Write((Int32)SortOrder);
        }
    }
}
