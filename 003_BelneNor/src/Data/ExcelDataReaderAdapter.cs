/*
 * Reads tables from an Excel workbook, opened through the local file service and parsed with
 * ExcelDataReader into a DataSet whose sheets stand for tables. GetTablesInformation lists each
 * sheet with string-typed columns, and GetDataTable fills the rows of one named sheet as rich text
 * cells. GetDataTable can instead reuse a result table already held by the scheme when the table
 * shape and reader settings match. TableHasData uses the same reading path to check a sheet for
 * any content. Serialize and Deserialize save and restore the location, header flag and row order.
 */
using ExcelDataReader;
using CymeNia.Logging;
using CymeNia.UDF;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CymeNia.UDF.DataAdapters;
using CymeNia.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace BelneNor.Data;

public class ExcelDataReaderAdapter : IUdfDataAdapter
    {

        /// <summary>
        /// Path handed to the local file service each time the workbook is opened; every reading
        /// method opens the file again.
        /// </summary>
        public string FileLocation {get; set;}

        public bool FirstRowIsColumnHeader { get; set; }

        public FieldSortOrder Order { get; set; }

        /// <summary>
        /// GetDataTable reuses a scheme's cached result table only while this is false.
        /// </summary>
        public bool FileExists {get; set;}

        /// <summary>
        /// Fixed identifier for this adapter type, taken from the data binding constants rather
        /// than stored per instance.
        /// </summary>
        public Guid TypeId { get { return DataBindingConstants.ExcelDataReaderAdapterTypeId; } }

        public bool ExcludeEmptyRows { get; set; }

        #region ICloneable

        /// <summary>
        /// Copies the location, header flag, order and empty-row setting; FileExists is not set on
        /// the copy, so the copy has false.
        /// </summary>
        public object Clone()
        {

            return new ExcelDataReaderAdapter
            {
                FileLocation = this.FileLocation,
                FirstRowIsColumnHeader = this.FirstRowIsColumnHeader,
                Order = this.Order,
                ExcludeEmptyRows = ExcludeEmptyRows
            };
        }

        #endregion


        #region IUdfDataAdapter
        /// <summary>
        /// Gets a populated UdfDataTable for the specifed table represented by TableInfo
        /// </summary>
        /// <param name="tableInfo"></param>
        /// <returns>A UdfDataTable representing the requested table. Null if the data is unavailable.</returns>
        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // A null table yields null, the same value returned on a read failure, so callers
            // cannot tell the two apart.
            if (tableInfo == null)
            {
                return null;
            }

            UdfDataTable result = new UdfDataTable();

            try

            {
                //check if optimization for shared datasets is applicable
                if (scheme != null
                    && scheme.ResultTable != null
                    && scheme.TableToUse.Name == tableInfo.Name
                    && !scheme.TableToUse.ColumnNames.Except(tableInfo.ColumnNames).Any()
                    && !tableInfo.ColumnNames.Except(scheme.TableToUse.ColumnNames).Any()
                    && scheme.TableToUse.Columns.Count == tableInfo.Columns.Count)
                {
                    var adapter = scheme.DataAdapter as ExcelDataReaderAdapter;
                    // The cached rows are reused only if they were read with the same header and
                    // empty-row settings, since either setting changes which rows exist.
                    if (adapter != null
                        && adapter.FirstRowIsColumnHeader == this.FirstRowIsColumnHeader
                        && adapter.ExcludeEmptyRows == this.ExcludeEmptyRows
                        && this.FileExists == false) //resultTable is valid
                    {
                        result = scheme.ResultTable;
                        // The cached rows are in the cached adapter's order, so they are reversed
                        // when this adapter's order differs.
                        if (adapter.Order != this.Order)
                        {
                            UdfDataTable temp = new UdfDataTable
                            {
                                TableInfo = result.TableInfo
                            };
                            // Each cell is copied by index into a fresh table; for example, cached
                            // rows A, B, C become C, B, A.
                            foreach (UdfDataRow rowData in result.RowData.Reverse())
                            {
                                UdfDataRow row = temp.AddNewRow();
                                for (int i = 0; i < rowData.ColumnData.Count(); i++)
                                {
                                    row.SetData(i, rowData.GetData(i));
                                }
                            }

                            result = temp;
                        }


                        return result;
                    }
                }

                result.TableInfo = tableInfo;
                
                var localFileService = Common.GetInstance<ILocalFileService>();
                var pathRequest = new PathRequest
                {
                    Path = this.FileLocation // The path to the file to open
                };

                // Result blocks until the file service's task finishes; both the stream and the
                // reader are disposed when the block ends.
                using (var stream = localFileService.OpenFile(pathRequest).Result)
                using (var excelReader = ExcelReaderFactory.CreateReader(stream))
                {
                    // With UseHeaderRow, the sheet's first row becomes column names and is not
                    // returned as a data row.
                    var dataSet = excelReader.AsDataSet(new ExcelDataSetConfiguration
                    {
                        ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                        {
                            UseHeaderRow = FirstRowIsColumnHeader
                        }
                    });

                    foreach (DataTable excelTable in dataSet.Tables)
                    {
                        // Only the sheet whose name equals the requested table name is read; if no
                        // sheet matches, the table stays empty.
                        if (excelTable.TableName != tableInfo.Name)
                            continue;

                        // The column count comes from the metadata, not the sheet; if it exceeds
                        // the sheet's width, ItemArray indexing throws and the catch returns null.
                        var columnCount = result.TableInfo.Columns.Count;
                        foreach (var row in excelTable.Rows.Cast<DataRow>())
                        {
                            // A row is dropped only when every cell is DBNull; a cell holding an
                            // empty string still keeps the row.
                            if (!ExcludeEmptyRows || row.ItemArray.Any(o => !(o is DBNull))) {
                                UdfDataRow udfRow = result.AddNewRow();
                                for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                                {
                                    //RICH TEXT
                                    RichTextDocument docText = new RichTextDocument
                                    {
                                        Text = row.ItemArray[columnIndex].ToString() ?? string.Empty
                                    };

                                    udfRow.SetData(columnIndex, docText);
                                }
                            }
                        }
                    }

                    // Rows are read in sheet order, so descending order is produced by reversing
                    // afterwards; sheet rows 1, 2, 3 come out as 3, 2, 1.
                    if (Order == FieldSortOrder.Descending)
                    {
                        UdfDataTable temp = new UdfDataTable
                        {
                            TableInfo = result.TableInfo
                        };
                        foreach (UdfDataRow rowData in result.RowData.Reverse())
                        {
                            UdfDataRow row = temp.AddNewRow();
                            for (int i = 0; i < rowData.ColumnData.Count(); i++)
                            {
                                row.SetData(i, rowData.GetData(i));
                            }
                        }

                        result = temp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or an unreadable format, is logged and
                // turned into a null result.
                ProxyLogger.Instance.Error(this.GetType(), ex, "An error occurred while parsing Excel data.");
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Gets the table list for the current excel file
        /// </summary>
        /// <returns>The table list.</returns>
        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme) 
        {
            List<DataSourceTableMetadata> tables = new List<DataSourceTableMetadata>();
            try
            {
                var localFileService = Common.GetInstance<ILocalFileService>();
                var pathRequest = new PathRequest
                {
                    Path = this.FileLocation // The path to the file to open
                };
                using (var stream = localFileService.OpenFile(pathRequest).Result)
                using (var excelReader = ExcelReaderFactory.CreateReader(stream))
                {
                    var dataSet = excelReader.AsDataSet(new ExcelDataSetConfiguration
                    {
                        ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                        {
                            UseHeaderRow = FirstRowIsColumnHeader
                        }
                    });

                    // i tracks the index of the metadata entry just added for the current sheet,
                    // so columns are attached to the right table.
                    int i = 0;
                    foreach (DataTable excelTable in dataSet.Tables)
                    {
                        tables.Add(new DataSourceTableMetadata(excelTable.TableName, string.Empty));

                        int columnIndex = 0;
                        foreach (DataColumn column in excelTable.Columns)
                        {
                            var dataSourceColumn = new DataSourceColumnMetadata
                            {
                                DataType = "System.String" // The type "String" is quite predefined as far as a data source is concerned. It is the equivalent to the type "String"
                                // in the .NET Framework.                                    
                            };

                            if (FirstRowIsColumnHeader)
                            {
                                dataSourceColumn.Name = column.ColumnName;
                            }
                            else
                            {
                                // Without a header row, columns are named by 1-based position, so
                                // the third column becomes F3.
                                dataSourceColumn.Name = "F" + (columnIndex + 1).ToString(); //F1 F2 etc
                            }

                            tables[i].Columns.Add(dataSourceColumn);

                            columnIndex++;
                        }

                        i++;
                    }
                }

                return tables;
            }
            catch (Exception ex)
            {
                // Unlike GetDataTable, failures here are rethrown with the original as the inner
                // exception instead of returning an empty list.
                throw new InvalidOperationException(ex.Message, ex);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Writes the location, the header flag and the order's name, in that order; the
            // non-conversion branch of Deserialize reads the same three values in the same order.
            writer.Write(FileLocation);
            writer.Write(FirstRowIsColumnHeader);
            writer.Write(Order.ToString());
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // The conversion layout differs from the one Serialize writes, so the factory flag
            // chooses which layout the reader expects.
            if (DataBindingFactory.ConvertFromBwsExcelAdapter)
            {
                FileLocation = reader.ReadString();
                // These two strings sit between the location and the header flag in this layout;
                // they are read only to advance the reader and are not kept.
                var fillEmpty = reader.ReadString();
                var removeUdsWhenEmpty = reader.ReadString();
                FirstRowIsColumnHeader = reader.ReadBoolean();
                QueryDefinition queryDef = new QueryDefinition();
                queryDef.Deserialize(reader, context);
                // Order comes from the first sort criterion of the embedded query definition; with
                // none, it defaults to ascending.
                if (queryDef.SortCriteria.Count > 0)
                {
                    Order = queryDef.SortCriteria.FirstOrDefault().SortOrder;
                }
                else
                {
                    Order = FieldSortOrder.Ascending;
                }
            }
            else
            {
                FileLocation = reader.ReadString();
                FirstRowIsColumnHeader = reader.ReadBoolean();
                // Parses the name written by Serialize; a name that does not match a
                // FieldSortOrder member throws.
                Order = (FieldSortOrder)Enum.Parse(typeof(FieldSortOrder), reader.ReadString());
            }
        }
        #endregion
        /// <summary>
        /// Checks the named sheet for any content, reading it the same way GetDataTable does but
        /// stopping at the first non-empty cell.
        /// </summary>
        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            UdfDataTable result = new UdfDataTable();
            try
            {
                // The table is built only to carry the metadata's column count; no rows are added
                // to it.
                result.TableInfo = tableInfo;
                var localFileService = Common.GetInstance<ILocalFileService>();
                var pathRequest = new PathRequest
                {
                    Path = this.FileLocation // The path to the file to open
                };
                using (var stream = localFileService.OpenFile(pathRequest).Result)
                using (var excelReader = ExcelReaderFactory.CreateReader(stream))
                {
                    var dataSet = excelReader.AsDataSet(new ExcelDataSetConfiguration
                    {
                        ConfigureDataTable = (_) => new ExcelDataTableConfiguration
                        {
                            UseHeaderRow = FirstRowIsColumnHeader
                        }
                    });

                    foreach (DataTable excelTable in dataSet.Tables)
                    {
                        if (excelTable.TableName != tableInfo.Name)
                            continue;

                        var columnCount = result.TableInfo.Columns.Count;
                        foreach (var row in excelTable.Rows.Cast<DataRow>())
                        {
                            for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                            {
                                // DBNull and empty strings both convert to empty text, so only a
                                // cell with visible content counts.
                                if (!string.IsNullOrEmpty(row.ItemArray[columnIndex].ToString()))
                                {
                                    return true;
                                }
                            }
                        }
                        // A sheet with no non-empty data cells still counts as having data when a
                        // header row is in use and a column name is non-empty.
                        foreach (var column in excelTable.Columns.Cast<DataColumn>())
                        {
                            if (FirstRowIsColumnHeader && !string.IsNullOrEmpty(column.ColumnName))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as no data rather than thrown.
                ProxyLogger.Instance.Error(this.GetType(), ex, "An error occurred while parsing Excel data.");
            }

            return false;
        }
    }
