/*
 * Describes one data-source column: its name, data type text, the ColumnFormats that place it on a
 * template, an optional date-time format expression and dynamic properties. AddColumnFormat
 * attaches each format and points it back at this column. Clone makes deep copies of the formats,
 * the expression and the properties, and Deserialize reads the layout Serialize writes, with parts
 * added at schema versions 44 and 57.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CymeNia.UDF.Databinding.DateTimeData;

namespace CymeNia.UDF.Databinding
{
    public class DataSourceColumnMetadata: ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Add formats through AddColumnFormat so each one keeps its Column back-reference.
        /// </summary>
        private readonly List<ColumnFormat> columnFormats;

        public DataSourceColumnMetadata()
        {
            columnFormats = new List<ColumnFormat>();
            this.DynamicProperties = new DynamicPropertiesHolder();
        }

        public IEnumerable<ColumnFormat> ColumnFormats
        {
            get { return columnFormats; }
        }

        public string Name { get; set; }
        public string DataType { get; set; }


        public DynamicPropertiesHolder DynamicProperties { get; private set; }

        public DateTimeExpression DateTimeFormatExpression { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Formats are cloned and attached through AddColumnFormat, so every copied format points
        /// at the new instance rather than this one.
        /// </summary>
        public DataSourceColumnMetadata Clone()
        {
            DataSourceColumnMetadata instance = new DataSourceColumnMetadata();
            instance.Name = Name;
            instance.DataType = DataType;
            if (DateTimeFormatExpression != null)
            {
                instance.DateTimeFormatExpression = DateTimeFormatExpression.Clone();
            }

            foreach (ColumnFormat format in ColumnFormats)
            {
                instance.AddColumnFormat(format.Clone());
            }
            instance.DynamicProperties = DynamicProperties.Clone();

            return instance;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Name = reader.ReadString();
            DataType = reader.ReadString();
            // Formats are appended to any already present; the list is not cleared first.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                ColumnFormat columnFormat = new ColumnFormat();
                columnFormat.Deserialize(reader, context);
                AddColumnFormat(columnFormat);
            }

            // From schema 44 each token is stored as its type GUID followed by its own data; a
            // count of 0 sets the expression to null.
            if (context.UdfSchemaVersion >= 44)
            {
                int tokenCount = reader.ReadInt32();

                if (tokenCount > 0)
                    DateTimeFormatExpression = new DateTimeExpression();
                else
                    DateTimeFormatExpression = null;

                for (int i = 0; i < tokenCount; ++i)
                {
                    DateTimeToken token = null;
                    Guid typeId = reader.ReadGuid();

                    if (typeId == CommandToken.TokenGuid)
                    {
                        // Each token is built with the summed Length of the tokens already added,
                        // e.g. after tokens of length 4 and 1 the next token gets 5.
                        token = new CommandToken(string.Empty, false, DateTimeFormatExpression.Sum(t => t.Length));
                    }
                    else if (typeId == LiteralToken.TokenGuid)
                    {
                        token = new LiteralToken(string.Empty, DateTimeFormatExpression.Sum(t => t.Length));
                    }

                    // An unknown type GUID throws InvalidFileFormatException and stops the read.
                    if (token == null)
                    {
                        throw new InvalidFileFormatException("invalid command token id: " + typeId.ToString());
                    }

                    token.Deserialize(reader, context);
                    DateTimeFormatExpression.AddToken(token);
                }
            }

            // Dynamic properties exist from schema 57 on; older files keep the holder the
            // constructor created.
            if (context.UdfSchemaVersion >= 57)
            {
                DynamicProperties.Deserialize(reader, context);
            }

        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Name);
            writer.Write(DataType);
            writer.Write(columnFormats.Count);
            foreach (ColumnFormat format in ColumnFormats)
            {
                format.Serialize(writer, context);
            }

            // A missing expression is written as a token count of 0, which Deserialize turns back
            // into null.
            int tokenCount = DateTimeFormatExpression != null ? DateTimeFormatExpression.Tokens.Count : 0;
            writer.Write(tokenCount);
            for (int i = 0; i < tokenCount; ++i)
            {
                writer.Write(DateTimeFormatExpression.Tokens[i].TypeId);
                DateTimeFormatExpression.Tokens[i].Serialize(writer, context);
            }
            
            DynamicProperties.Serialize(writer, context);
        }

        /// <summary>
        /// The format is not removed from any column it already belonged to; it is only re-pointed
        /// at this one.
        /// </summary>
        public void AddColumnFormat(ColumnFormat columnFormat)
        {
            columnFormats.Add(columnFormat);
            columnFormat.Column = this;
        }

        /// <summary>
        /// The removed format keeps its Column reference to this instance.
        /// </summary>
        public void RemoveColumnFormat(ColumnFormat columnFormat)
        {
            columnFormats.Remove(columnFormat);
        }

        public void ClearColumnFormats()
        {
            columnFormats.Clear();
        }

        /// <summary>
        /// Returns -1 when the format is not in the list.
        /// </summary>
        public int GetFormatIndex(ColumnFormat columnFormat)
        {
            return columnFormats.IndexOf(columnFormat);
        }
    }
}
