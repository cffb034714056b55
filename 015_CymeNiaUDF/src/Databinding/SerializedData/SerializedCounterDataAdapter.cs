using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding.SerializedData
{
    /// <summary>
    /// A data source of counter values: each AddNextValue puts the counters' current values, joined,
    /// into a new row of <see cref="CounterTable"/> and advances the counters by one step. A scheme
    /// whose "UseCurrentDataTable" property is set gets the rows made so far; otherwise the counters
    /// start over.
    /// </summary>
    public class SerializedCounterDataAdapter : IUdfDataAdapter
    {
        public const string UseCurrentDataTableProperty = "UseCurrentDataTable";

        private const string TableName = "Counter";
        private const string ColumnName = "Value";

        public SerializedCounterDataAdapter()
        {
            Counters = new SerializedCounters();
            CounterTable = new UdfDataTable { TableInfo = CreateTableInfo() };
        }

        public Guid TypeId
        {
            get { return DataBindingConstants.SerializedCounterDataAdapterTypeId; }
        }

        public SerializedCounters Counters { get; private set; }

        public UdfDataTable CounterTable { get; private set; }

        /// <summary>
        /// Every counter back at its start value, and no rows.
        /// </summary>
        public void ResetCounter()
        {
            foreach (SerializedCounter counter in Counters)
                counter.CurrentValue = counter.StartValue;

            CounterTable = new UdfDataTable { TableInfo = CounterTable.TableInfo };
        }

        /// <summary>
        /// Adds a row with the current value and advances the counters; returns the value added.
        /// </summary>
        public string AddNextValue()
        {
            foreach (SerializedCounter counter in Counters.Where(c => c.CurrentValue == null))
                counter.CurrentValue = counter.StartValue;

            string value = string.Concat(Counters.Select(c => c.CurrentValue));
            UdfDataRow row = CounterTable.AddNewRow();
            row.SetData(0, new RichTextDocument { Text = value });

            CounterHelper.Increment(Counters.OrderBy(c => c.Priority).ToList(), 1);
            return value;
        }

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            return new[] { CounterTable.TableInfo };
        }

        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            bool useCurrentTable = scheme != null
                && scheme.DynamicProperties.ContainsBooleanPropertyKey(UseCurrentDataTableProperty)
                && scheme.DynamicProperties.GetBoolProperty(UseCurrentDataTableProperty);
            if (!useCurrentTable)
                ResetCounter();

            return CounterTable.Clone();
        }

        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return Counters.Any();
        }

        public object Clone()
        {
            return new SerializedCounterDataAdapter
            {
                Counters = Counters.Clone(),
                CounterTable = CounterTable.Clone()
            };
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Counters.Deserialize(reader, context);
            CounterTable = new UdfDataTable();
            CounterTable.Deserialize(reader, context);
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Counters.Serialize(writer, context);
            CounterTable.Serialize(writer, context);
        }

        private static DataSourceTableMetadata CreateTableInfo()
        {
            var column = new DataSourceColumnMetadata { Name = ColumnName, DataType = typeof(string).ToString() };
            return new DataSourceTableMetadata(TableName, string.Empty, new List<DataSourceColumnMetadata> { column });
        }
    }
}
