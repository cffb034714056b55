using System;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Extensions;

namespace CymeNia.UDF
{
    /// <summary>
    /// Filter criteria used to determine if certain digital records should be included with a database sheet.
    /// </summary>
    public class FilterCriteria: ICloneable, IUdfSerializable
    {
        /// <summary>
        /// The column name that this criteria applies to.
        /// </summary>
        public string Field { get; set; }
        /// <summary>
        /// The type of column data that this criteria applies to.  Supported types currently 
        /// include string, int, double, DateTime, and bool.
        /// </summary>
        public Type FieldType { get; set; }
        /// <summary>
        /// The criteria operator to be used when evaluating the filter.
        /// </summary>
        public FilterOperator Operator { get; set; }
        /// <summary>
        /// The constant value used in the comparison when evaluating the criteria.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Indicates the boolean logic (AND, OR) to use when combining this criteria with
        /// another filtering criteria.
        /// </summary>
        public FilterCriteriaBoolean AndOr { get; set; }

        public FilterCriteria()
        {
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        public FilterCriteria Clone()
        {
            FilterCriteria clone = new FilterCriteria();
            // Copies string values; FieldType is shared since Type instances are not cloned.
            if (Field != null) clone.Field = new string(Field.ToCharArray());
            clone.FieldType = FieldType;
            clone.Operator = Operator;
            if (Value != null) clone.Value = new string(Value.ToCharArray());
            clone.AndOr = AndOr;

            return clone;
        }

        #region IUdfSerializable Members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.Field = reader.ReadString();
            string typeName = reader.ReadString();
            // Returns null when the stored type name cannot be resolved, leaving FieldType null,
            // which Serialize would then fail on.
            this.FieldType = Type.GetType(typeName);
            // Operator and AndOr are stored as single bytes, so their enum values must fit in 0 to
            // 255.
            this.Operator = (FilterOperator)reader.ReadByte();
            this.Value = reader.ReadString();
            this.AndOr = (FilterCriteriaBoolean)reader.ReadByte();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Field);
            // Stores Type.ToString, which must resolve back through Type.GetType; this works for
            // core types like string, int, double, DateTime and bool.
            writer.Write(FieldType.ToString());
            writer.Write((byte)Operator);
            writer.Write(Value);
            writer.Write((byte)AndOr);
        }
        #endregion
    }
}
