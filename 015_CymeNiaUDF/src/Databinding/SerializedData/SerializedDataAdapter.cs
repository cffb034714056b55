/*
 * GetDataTable builds a new table on every call from copies of the counters, so the stored
 * counters and their CurrentValue never change and repeated calls give the same rows. Settings and
 * counters are streamed in a fixed order that Serialize and Deserialize share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding.SerializedData
{
    /// <summary>
    /// A sequence as a data source: NumberOfLabels rows, each the counters' values joined between
    /// Prefix and Suffix; the counters start at their start values and advance one step a row,
    /// in order of Priority.
    /// </summary>
    public class SerializedDataAdapter : IUdfDataAdapter
    {
        /// <summary>
        /// The most labels a sequence may make.
        /// </summary>
        public const int MaxLabelNumber = 10000;

        private const string TableName = "Sequence";
        private const string ColumnName = "Value";

        public SerializedDataAdapter()
        {
            Counters = new SerializedCounters();
            Prefix = string.Empty;
            Suffix = string.Empty;
        }

        public Guid TypeId
        {
            get { return DataBindingConstants.SerializedDataAdapterTypeId; }
        }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public SerializedCounters Counters { get; private set; }

        public int NumberOfLabels { get; set; }

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            return new[] { CreateTableInfo() };
        }

        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // A null tableInfo falls back to the same one-column "Sequence" table that
            // GetTablesInformation reports.
            var table = new UdfDataTable { TableInfo = tableInfo ?? CreateTableInfo() };
            // Each call resets the clones to their start values, so it starts from the same point
            // and leaves the stored counters untouched.
            List<SerializedCounter> counters = Counters.Select(c => c.Clone()).ToList();
            foreach (SerializedCounter counter in counters)
                counter.CurrentValue = counter.StartValue;

            // The sorted list holds the same clone objects, so Increment changes the values the
            // join below reads, while the join keeps collection order rather than priority order.
            List<SerializedCounter> byPriority = counters.OrderBy(c => c.Priority).ToList();
            // The row count is capped: a NumberOfLabels of 20000 gives 10000 rows, and 0 or less
            // gives an empty table.
            for (int i = 0; i < Math.Min(NumberOfLabels, MaxLabelNumber); i++)
            {
                string value = Prefix + string.Concat(counters.Select(c => c.CurrentValue)) + Suffix;
                table.AddNewRow().SetData(0, new RichTextDocument { Text = value });
                // Advancing after the row is added makes the first row show the start values.
                CounterHelper.Increment(byPriority, 1);
            }

            return table;
        }

        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return Counters.Any() && NumberOfLabels > 0;
        }

        public object Clone()
        {
            // Each counter is copied, so edits to the clone's counters do not reach this adapter.
            return new SerializedDataAdapter
            {
                Prefix = Prefix,
                Suffix = Suffix,
                NumberOfLabels = NumberOfLabels,
                Counters = Counters.Clone()
            };
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // The order here must match Serialize: prefix, suffix, label count, then the counters.
            Prefix = reader.ReadString();
            Suffix = reader.ReadString();
            NumberOfLabels = reader.ReadInt32();
            Counters.Deserialize(reader, context);
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // A null prefix or suffix is written as empty, so it reads back as an empty string.
            writer.Write(Prefix ?? string.Empty);
            writer.Write(Suffix ?? string.Empty);
            writer.Write(NumberOfLabels);
            Counters.Serialize(writer, context);
        }

        private static DataSourceTableMetadata CreateTableInfo()
        {
            var column = new DataSourceColumnMetadata { Name = ColumnName, DataType = typeof(string).ToString() };
            return new DataSourceTableMetadata(TableName, string.Empty, new List<DataSourceColumnMetadata> { column });
        }
    }
}
