/*
 * Produces a one-column table by joining, row by row, literal text pieces and values from several
 * child data schemes, in CombineFields order. GetDataTable refreshes the children through
 * RefreshData. GetCombinedStringRows then picks the row count, has GenerateCounterTemporalTable
 * step counter schemes for it, and concatenates each row's pieces. A combined field with an empty
 * SchemeId is literal text; any other links to a scheme in Schemes by id. Serialize writes the
 * combined fields, then the schemes, and Deserialize reads them back in that order.
 */
using SharedCommonUtilities;

using System.Xml.Serialization;


using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Databinding.DateTimeData;

namespace CymeNia.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class MultiSchemeAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        /// <summary>
        /// EditorId of schemes whose rows RefreshData cuts to one column and GetCombinedStringRows
        /// reads by SchemeIndex.
        /// </summary>
        private const string ADVANCED_IMPORT_ID = "AdvancedImport";
        /// <summary>
        /// Holds the default T1 table with one string column C1; GetTablesInformation returns it
        /// and GetDataTable copies its layout.
        /// </summary>
        private readonly List<DataSourceTableMetadata> _tables;
        /// <summary>
        /// Schemes returns this list itself, so Deserialize's Clear and Add change it directly.
        /// </summary>
        private readonly List<UdfDataScheme> _schemes;

        // These values are only used as "defaults" for the user interface when configuring this table.
        private const string _defaultTableName = "T1";
        private const string _defaultColumnName = "C1";

        public MultiSchemeAdapter()
        {
            DataSourceColumnMetadata columnDef = new DataSourceColumnMetadata()
            {
                Name = _defaultColumnName,
                DataType = typeof(string).ToString()
            };

            var colArray = new List<DataSourceColumnMetadata> { columnDef };

            var tableDef = new DataSourceTableMetadata(_defaultTableName, string.Empty, colArray);


            _tables = new List<DataSourceTableMetadata>() { tableDef };

            CombineFields = new SerializedCombinedFields();
            _schemes = new List<UdfDataScheme>();
        }

        public IList<UdfDataScheme> Schemes
        {
            get { return _schemes; }
        }

        public SerializedCombinedFields CombineFields { get; private set; }

        public Guid TypeId
        {
            get
            {
                return DataBindingConstants.MultiSchemeAdapterTypeId;
            }
        }

        /// <summary>
        /// The copy takes its default table from the constructor, a field-by-field clone of
        /// CombineFields, and each scheme's own Clone in the same order, so SchemeIndex values
        /// still line up.
        /// </summary>
        public object Clone()
        {
            MultiSchemeAdapter multiSchemeAdapter = new MultiSchemeAdapter
            {
                CombineFields = CombineFields.Clone(),
            };

            multiSchemeAdapter._schemes.AddRange( this.Schemes.Select(item => item.Clone()));
            return multiSchemeAdapter;
        }
        /// <summary>
        /// Ignores both arguments. Returns one row per combined string, never fewer than one; with
        /// no schemes that single row holds only the literal pieces.
        /// </summary>
        public UdfDataTable GetDataTable( DataSourceTableMetadata tableInfo,  UdfDataScheme scheme)
        {
            // Runs first so child result tables are current and advanced-import tables are one
            // column wide before rows are counted; a failure surfaces as
            // MultiSchemeAdapterException.
            RefreshData();

            UdfDataTable dataTable = new UdfDataTable();
            List<DataSourceColumnMetadata> newColumns = this._tables.First().Columns.Select(col => col.Clone()).ToList();
            DataSourceTableMetadata newTableInfo = new DataSourceTableMetadata(this._tables.First().Name, this._tables.First().Schema, newColumns);
            dataTable.TableInfo = newTableInfo;

            var combinedStringRows = GetCombinedStringRows();
            foreach (string combinedText in combinedStringRows)
            {
                UdfDataRow dataRow = dataTable.AddNewRow();

                RichTextDocument text = new RichTextDocument
                {
                    Text = combinedText
                };

                dataRow.SetData(0, text);
            }

            return dataTable;
        }


        public IEnumerable<DataSourceTableMetadata> GetTablesInformation( UdfDataScheme scheme)
        {
            return _tables;
        }

        /// <summary>
        /// True once any child scheme exists, whatever the arguments and even if those schemes have
        /// no rows.
        /// </summary>
        public bool TableHasData( DataSourceTableMetadata tableInfo,  UdfDataScheme scheme)
        {
            return Schemes.Any();
        }
        /// <summary>
        /// Refreshes every child, counter schemes included, and puts each date/time scheme's
        /// expression value into the first combined field with its SchemeId; exceptions pass
        /// through unwrapped.
        /// </summary>
        public void RefreshCombinedFieldsData()
        {
            foreach( var childScheme in this.Schemes)
            {
                childScheme.RefreshData();

                if (childScheme.DataAdapter is DateTimeDataAdapter)
                {
                    SerializedCombinedField field = CombineFields.Where(a => a.SchemeId == childScheme.SchemeId).FirstOrDefault();

                    if (field != null)
                        field.Value = (childScheme.DataAdapter as DateTimeDataAdapter).Expression.Value;
                }
            }
        }
        /// <summary>
        /// Reads in Serialize's order: combined fields, an Int32 scheme count, then each scheme,
        /// which starts blank and fills itself from the reader.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.CombineFields.Deserialize(reader, context);
            int count = reader.ReadInt32();
            this.Schemes.Clear();

            for (int i = 0; i < count; i++)
            {
                UdfDataScheme newScheme = new UdfDataScheme(Guid.Empty, null);
                newScheme.Deserialize(reader, context);
                this.Schemes.Add(newScheme);
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            this.CombineFields.Serialize(writer, context);
            writer.Write(this.Schemes.Count);

            foreach (UdfDataScheme scheme in this.Schemes)
            {
                scheme.Serialize(writer, context);
            }
        }
        /// <summary>
        /// Counter schemes are skipped because GenerateCounterTemporalTable refreshes them later;
        /// the first scheme that throws ends the loop, rethrown wrapped with this adapter.
        /// </summary>
        private void RefreshData()
        {
            foreach (var childScheme in this.Schemes)
            {
                try
                {
                    if (!(childScheme.DataAdapter is SerializedCounterDataAdapter))
                        childScheme.RefreshData();

                    if (childScheme.EditorId.Equals(ADVANCED_IMPORT_ID))
                    {
                        // Finds the TableToUse column whose trimmed name equals the scheme's first
                        // column's trimmed name; with columns Id and " Code " and scheme column
                        // Code it yields 1.
                        int columnIndexToValue = childScheme.TableToUse.Columns.IndexOf(childScheme.TableToUse.Columns.Where(c => c.Name.Trim().Equals(childScheme.Columns.FirstOrDefault().Name.Trim())).FirstOrDefault());
                        int maxRowDefined = childScheme.ResultTable.RowCount;
                        var newRows = new List<UdfDataRow>();
                        for (int indexRow = 0; indexRow < maxRowDefined; indexRow++)
                        {
                            var currentRow = new UdfDataRow(1);
                            RichTextDocument currentValue = childScheme.ResultTable.RowData.ElementAtOrDefault(indexRow).ColumnData.ElementAtOrDefault(columnIndexToValue);
                            currentRow.SetData(0, currentValue);
                            // Rows with no value in that column are dropped: values A, null, C
                            // become two rows, A and C, and later rows move up.
                            if (currentValue != null)
                                newRows.Add(currentRow);
                        }

                        childScheme.ResultTable.RowData = newRows;
                    }
                }
                catch (Exception ex)
                {
                    throw new MultiSchemeAdapterException("Cannot get tables information", this, ex);
                }
            }
        }
        /// <summary>
        /// Row count is the largest of 1, the biggest ResultTable.RowCount among non-counter
        /// schemes and the biggest CounterTable.RowCount among counter schemes; schemes of 3 and 5
        /// rows plus a counter table of 4 give 5.
        /// </summary>
        private IEnumerable<string> GetCombinedStringRows()
        {
            int maxRows = 1;///Start in one in cas of nothing defined 
            if (this.Schemes.Count > 0)
            {
                var countResultTable = this.Schemes.Where(s => !(s.DataAdapter is SerializedCounterDataAdapter));
                if (countResultTable.Count() > 0)
                {
                    var maxResultTable = countResultTable.Max(s => s.ResultTable.RowCount);
                    maxRows = maxRows < maxResultTable ? maxResultTable : maxRows;
                }
            }

            var counterTable = this.Schemes.Where(s => s.DataAdapter is SerializedCounterDataAdapter);
            if (counterTable.Count() > 0)
            {
                var maxCounter = counterTable.Max(s => ((SerializedCounterDataAdapter)s.DataAdapter).CounterTable.RowCount);
                maxRows = maxRows < maxCounter ? maxCounter : maxRows;
            }

            // Counter schemes are stepped for maxRows values before any rows are read below.
            GenerateCounterTemporalTable(this.Schemes, maxRows);

            // Kept in Schemes order; an advanced-import field's SchemeIndex must be a valid
            // position in this list.
            IList<IEnumerable<UdfDataRow>> resultSchemesRows = new List<IEnumerable<UdfDataRow>>();
            foreach (var scheme in this.Schemes)
            {
                resultSchemesRows.Add(scheme.ResultTable.RowData);
            }

            List<string> resultCombined = new List<string>();

            for (int index = 0; index < maxRows; index++)
            {
                StringBuilder item = new StringBuilder();

                foreach (var field in this.CombineFields)
                {
                    // An empty SchemeId marks literal text, repeated unchanged in every row.
                    if (field.SchemeId == Guid.Empty)
                    {
                        item.Append(field.Value);
                    }
                    else
                    {
                        var scheme = this.Schemes.FirstOrDefault(s => s.SchemeId == field.SchemeId);

                        if (scheme != null)
                        {
                            // A date/time scheme always supplies its first row, so its value
                            // repeats in every combined row.
                            if (scheme.DataAdapter is DateTimeDataAdapter)
                            {
                                var currentRow = scheme.ResultTable.RowData.ElementAtOrDefault(0);
                                if (currentRow != null)
                                {
                                    string valueInRow = currentRow.GetData(0).Text;
                                    item.Append(valueInRow);
                                }
                            }
                            else
                            {
                                // Past the end of a shorter scheme the row is null and the field
                                // adds nothing; a 2-row scheme among 5 output rows fills only rows
                                // 1 and 2.
                                var currentRow = scheme.ResultTable.RowData.ElementAtOrDefault(index);
                                if (scheme.EditorId == ADVANCED_IMPORT_ID && resultSchemesRows.Any())
                                    currentRow = resultSchemesRows[field.SchemeIndex].ElementAtOrDefault(index);

                                if (currentRow != null)
                                {
                                    string valueInRow = currentRow.GetData(0).Text;
                                    // Overwrites the field's Value on every row, so afterwards it
                                    // holds the last value found.
                                    field.Value = valueInRow;
                                    item.Append(valueInRow);
                                }
                            }
                        }
                    }
                }

                resultCombined.Add(item.ToString());
            }

            return resultCombined;
        }

        /// <summary>
        /// For each counter scheme, the values read by CounterHelper.GetCounterCurrentValues are
        /// handed back through RestoreCounterCurrentValues before stepping and again after the
        /// refresh; AddNextValue runs once per output row and the scheme is refreshed with
        /// UseCurrentDataTable set.
        /// </summary>
        private void GenerateCounterTemporalTable(IList<UdfDataScheme> schemesInMultiScheme, int maxRows)
        {
            foreach (UdfDataScheme scheme in schemesInMultiScheme)
            {
                if (scheme.DataAdapter is SerializedCounterDataAdapter)
                {
                    List<KeyValuePair<int, string>> values = CounterHelper.GetCounterCurrentValues(scheme);
                    CounterHelper.RestoreCounterCurrentValues(scheme, values);
                    for (int section = 0; section < maxRows; section++)
                    {
                        var data = (scheme.DataAdapter as SerializedCounterDataAdapter);
                        string value = data.AddNextValue();
                    }
                    scheme.DynamicProperties.SetProperty("UseCurrentDataTable", true);
                    scheme.RefreshData();

                    CounterHelper.RestoreCounterCurrentValues(scheme, values);

                }
            }
        }
    }
}
