/*
 * Serves a date/time entity's text as a table of one row and one column, whose cell GetDataTable
 * fills from GetValue. GetValue walks the expression's tokens left to right: literals pass
 * through, and each command takes its own date (or the current time), moves it by every increment
 * in list order and formats it. Serialize and Deserialize share one layout: token count, then each
 * token's type id and fields, then increment count with unit/value pairs, then the date and the
 * custom-date flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding.DateTimeData
{
    /// <summary>
    /// The data source of date/time entities: a table of one cell, the expression applied to the
    /// date (the token dates moved on by the increments).
    /// </summary>
    public class DateTimeDataAdapter : IUdfDataAdapter
    {
        /// <summary>
        /// The single table and column that CreateTableInfo reports.
        /// </summary>
        private const string TableName = "DateTime";
        private const string ColumnName = "Value";

        public DateTimeDataAdapter()
        {
            // Expression and the increment list are never null after construction, so GetValue and
            // Serialize can start from them.
            Expression = new DateTimeExpression();
            DateTimeIncrements = new List<DateTimeIncrement>();
            DateTimeValue = DateTime.Now;
        }

        public Guid TypeId
        {
            get { return DataBindingConstants.DateTimeDataAdapterTypeId; }
        }

        public DateTimeExpression Expression { get; set; }

        public List<DateTimeIncrement> DateTimeIncrements { get; private set; }

        /// <summary>
        /// The date the expression was last given.
        /// </summary>
        public DateTime DateTimeValue { get; set; }

        /// <summary>
        /// Set when the user fixed the date; it is then not moved to the current time.
        /// </summary>
        public bool UseCustomDateTimeValue { get; set; }

        /// <summary>
        /// Set when the user wrote the format rather than picking one of the standard ones.
        /// </summary>
        public bool UseCustomFormat { get; set; }

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            // Always one table, built fresh on each call.
            return new[] { CreateTableInfo() };
        }

        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // A null tableInfo falls back to the fixed metadata, so callers may pass none.
            var table = new UdfDataTable { TableInfo = tableInfo ?? CreateTableInfo() };
            UdfDataRow row = table.AddNewRow();
            // Cell 0 is the only column.
            row.SetData(0, new RichTextDocument { Text = GetValue() });
            return table;
        }

        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // A null or empty expression counts as no data rather than throwing.
            return Expression != null && Expression.Tokens.Any();
        }

        /// <summary>
        /// The expression's text with every command applied to its date plus the increments.
        /// </summary>
        public string GetValue()
        {
            if (Expression == null)
                return string.Empty;

            // Example: tokens "HH", ":" and "mm" on a time of 22:15, with one Hours increment of
            // 3, give "01:15".
            return string.Concat(Expression.Tokens.Select(token =>
            {
                // Literals get no increments; only commands carry a date.
                if (!(token is CommandToken command))
                    return token.Value;

                // Each command moves its own date, so commands holding different dates stay apart
                // after the increments.
                DateTime date = command.UseSystemDateTime ? DateTime.Now : command.Date;
                foreach (DateTimeIncrement increment in DateTimeIncrements)
                    date = increment.ApplyTo(date);
                return command.GetValue(date);
            }));
        }

        public object Clone()
        {
            var clone = new DateTimeDataAdapter
            {
                Expression = Expression?.Clone(),
                DateTimeValue = DateTimeValue,
                UseCustomDateTimeValue = UseCustomDateTimeValue,
                UseCustomFormat = UseCustomFormat
            };
            // New increment objects, so editing the copy's increments leaves the original's alone.
            clone.DateTimeIncrements.AddRange(DateTimeIncrements.Select(i => new DateTimeIncrement(i.Unit, i.Value)));
            return clone;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Loading replaces the expression instead of adding to the current one.
            Expression = new DateTimeExpression();
            int tokenCount = reader.ReadInt32();
            for (int i = 0; i < tokenCount; i++)
            {
                Guid typeId = reader.ReadGuid();
                // Starts where the earlier tokens end; e.g. after "dd" and "/" the next token
                // starts at 3.
                int startIndex = Expression.Sum(t => t.Length);
                DateTimeToken token;
                // The type id chooses the class; the token starts with empty text and its
                // Deserialize fills in the text and fields.
                if (typeId == CommandToken.TokenGuid)
                    token = new CommandToken(string.Empty, false, startIndex);
                else if (typeId == LiteralToken.TokenGuid)
                    token = new LiteralToken(string.Empty, startIndex);
                else
                    throw new InvalidFileFormatException("invalid command token id: " + typeId);

                token.Deserialize(reader, context);
                Expression.AddToken(token);
            }

            // Cleared first so loading into a used adapter keeps none of its old increments.
            DateTimeIncrements.Clear();
            int incrementCount = reader.ReadInt32();
            for (int i = 0; i < incrementCount; i++)
                DateTimeIncrements.Add(new DateTimeIncrement((DateTimeUnits)reader.ReadInt32(), reader.ReadInt32()));

            // Read back from the ToBinary value that Serialize writes.
            DateTimeValue = reader.ReadBinaryDateTime();
            UseCustomDateTimeValue = reader.ReadBoolean();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // A null expression is written as zero tokens and comes back as an empty expression.
            List<DateTimeToken> tokens = Expression?.Tokens ?? new List<DateTimeToken>();
            writer.Write(tokens.Count);
            foreach (DateTimeToken token in tokens)
            {
                // The id goes before the token's fields so Deserialize knows which class to make.
                writer.Write(token.TypeId);
                token.Serialize(writer, context);
            }

            writer.Write(DateTimeIncrements.Count);
            foreach (DateTimeIncrement increment in DateTimeIncrements)
            {
                writer.Write((int)increment.Unit);
                writer.Write(increment.Value);
            }

            writer.Write(DateTimeValue.ToBinary());
            writer.Write(UseCustomDateTimeValue);
        }

        private static DataSourceTableMetadata CreateTableInfo()
        {
            // The column type is stored as the type's name.
            var column = new DataSourceColumnMetadata { Name = ColumnName, DataType = typeof(string).ToString() };
            return new DataSourceTableMetadata(TableName, string.Empty, new List<DataSourceColumnMetadata> { column });
        }
    }
}
