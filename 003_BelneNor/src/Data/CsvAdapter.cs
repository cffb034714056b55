/*
 * Exposes a local CSV file as a UDF data source. It reads the first record to describe the
 * columns, parses every row into a UdfDataTable of RichTextDocument cells, and reports whether the
 * file has any data. Files are opened through the ILocalFileService resolved from
 * Common.GetInstance, and CsvHelper parses them with the current culture and the adapter's
 * Delimiter. When AutoDetectDelimiter is set, GetTablesInformation and GetDataTable overwrite
 * Delimiter before parsing. TableHasData uses Delimiter as it already stands. Serialize and
 * Deserialize persist the settings, and Clone copies them into a new adapter.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using CsvHelper;
using CsvHelper.Configuration;
using CymeNia.Common;
using CymeNia.Logging;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;

namespace BelneNor.Data;

public class CsvAdapter : IUdfDataAdapter
{
    /// <summary>
    /// Defaults to a comma. It is replaced by DetectDelimiter's choice whenever AutoDetectDelimiter
    /// is true and the file is read.
    /// </summary>
    public string Delimiter { get; set; } = ",";
    public bool AutoDetectDelimiter { get; set; }
    /// <summary>
    /// DetectDelimiter calls First() on this sequence, so it must be non-null and non-empty
    /// whenever AutoDetectDelimiter is true. Its order also breaks ties between candidates.
    /// </summary>
    public IEnumerable<char> SupportedAutoDetectDelimiters { get; set; }
    public string FileLocation { get; set; }
    public bool FirstRowIsColumnHeader { get; set; }

    public FieldSortOrder Order
    {
        get;
        set;
    }
    /// <summary>
    /// When true, GetDataTable skips the scheme's cached result table and parses the file again.
    /// </summary>
    public bool FileExists { get; set; }

    public System.Guid TypeId
    {
        get
        {
            return DataBindingConstants.CsvAdapterTypeId;
        }
    }

    public int MaxSupportedRecordsCount { get; set; } = 9999999;
    public bool ExcludeEmptyRows { get; set; }

    #region IUdfDataAdapter Members

    /// <summary>
    /// FileExists is not copied, so the clone starts with it false. The delimiter candidate
    /// sequence is shared by reference, not duplicated.
    /// </summary>
    public object Clone()
    {
        return new CsvAdapter
        {
            Delimiter = this.Delimiter,
            AutoDetectDelimiter = this.AutoDetectDelimiter,
            FileLocation = this.FileLocation,
            FirstRowIsColumnHeader = this.FirstRowIsColumnHeader,
            SupportedAutoDetectDelimiters = this.SupportedAutoDetectDelimiters,
            MaxSupportedRecordsCount = this.MaxSupportedRecordsCount,
            Order = this.Order,
            ExcludeEmptyRows = this.ExcludeEmptyRows
        };
    }

    /// <summary>
    /// When DataBindingFactory.ConvertFromDelimitedTextAdapter is set, the reader consumes a
    /// different layout: location, path, delimiter, header flag, a query definition, query text and
    /// an expand-lists flag. Only the location, delimiter, header flag and sort order are kept.
    /// Otherwise it reads exactly the fields Serialize writes, in the same order.
    /// </summary>
    public void Deserialize(UdfBinaryReader reader, CymeNia.UDF.UdfSerializationContext context)
    {
        if (DataBindingFactory.ConvertFromDelimitedTextAdapter)
        {
            FileLocation = reader.ReadString();
            reader.ReadString(); //FilePath
            Delimiter = reader.ReadString();
            FirstRowIsColumnHeader = reader.ReadBoolean();
            var queryDefinition = new CymeNia.UDF.DataAdapters.QueryDefinition();
            queryDefinition.Deserialize(reader, context);
            reader.ReadString(); //Query Text
            reader.ReadBoolean(); //Expand Lists Option
            // The sort order comes from the first sort criterion. With no criteria, the order
            // defaults to Ascending.
            if (queryDefinition.SortCriteria.Count > 0)
            {
                Order = this.Order = queryDefinition.SortCriteria.FirstOrDefault().SortOrder;
            }
            else
            {
                Order = FieldSortOrder.Ascending;
            }
            return;
        }
        AutoDetectDelimiter = reader.ReadBoolean();
        FileLocation = reader.ReadString();
        Delimiter = reader.ReadString();
        FirstRowIsColumnHeader = reader.ReadBoolean();
        MaxSupportedRecordsCount = reader.ReadInt32();
        // Order is stored as its enum name text. Enum.Parse throws if the stored name is not a
        // FieldSortOrder member.
        this.Order = (FieldSortOrder)System.Enum.Parse(typeof(FieldSortOrder), reader.ReadString());

    }

    /// <summary>
    /// ExcludeEmptyRows and FileExists are not part of this layout, so Deserialize never sets them.
    /// </summary>
    public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
    {
        writer.Write(AutoDetectDelimiter);
        writer.Write(FileLocation);
        writer.Write(Delimiter);
        writer.Write(FirstRowIsColumnHeader);
        writer.Write(MaxSupportedRecordsCount);
        writer.Write(Order.ToString());
    }

    /// <summary>
    /// Returns a single table whose name is FileLocation, with one System.String column per field
    /// of the first record. With FirstRowIsColumnHeader the header texts become the column names.
    /// Otherwise columns are named by position, so a first line "x,y,z" gives F1, F2, F3. Any
    /// failure is rethrown as InvalidOperationException carrying the same message.
    /// </summary>
    public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
    {
        var tables = new List<DataSourceTableMetadata> { new(this.FileLocation, string.Empty) };

        try
        {

            var fileService = Common.GetInstance<ILocalFileService>();
            // OpenFile is asynchronous, and .Result blocks until the stream is available.
            using (var stream = fileService.OpenFile(new PathRequest { Path = FileLocation }).Result)
            {
                // The columns are split with the delimiter GetDataTable will read the rows with.
                if (AutoDetectDelimiter)
                {
                    Delimiter = DetectDelimiter(stream);
                }
                using (var reader = new StreamReader(stream, true))
                {
                    // Unlike GetDataTable, this configuration leaves blank-line handling at
                    // CsvHelper's default.
                    var config = new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture) { HasHeaderRecord = FirstRowIsColumnHeader, Delimiter = Delimiter };

                    using (var csv = new CsvReader(reader, config))
                    {
                        //Parse the header row only
                        csv.Read();
                        string[] headerKeys;
                        // If ReadHeader returns false, the raw first record supplies the keys
                        // instead.
                        if (FirstRowIsColumnHeader && csv.ReadHeader())
                        {
                            headerKeys = csv.HeaderRecord;
                        }
                        else
                        {
                            headerKeys = csv.Parser.Record;
                        }


                        for (var curKeyIndex = 0; curKeyIndex < headerKeys.Length; curKeyIndex++)
                        {
                            var newField = new DataSourceColumnMetadata { DataType = "System.String" };
                            if (FirstRowIsColumnHeader)
                            {
                                newField.Name = headerKeys[curKeyIndex];
                            }
                            else
                            {
                                newField.Name = "F" + (curKeyIndex + 1);
                            }
                            tables[0].Columns.Add(newField);
                        }
                    }
                }
            }

            return tables;
        }
        catch (System.Exception ex)
        {
            throw new System.InvalidOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Returns null when tableInfo is null or when parsing fails. FileLocation is overwritten with
    /// tableInfo.Name, so the table name must be the file path.
    /// </summary>
    public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
    {
        if (tableInfo == null)
        {
            return null;
        }
        FileLocation = tableInfo?.Name;


        UdfDataTable dt = new UdfDataTable();
        try
        {
            if (scheme != null && tableInfo != null)
            {
                // if the scheme already has a table created with the necessary columns and rows then reuse it to reduce parsing time
                if (scheme?.ResultTable != null && scheme.TableToUse.Name == tableInfo?.Name && !scheme.TableToUse.ColumnNames.Except(tableInfo.ColumnNames).Any() && !tableInfo.ColumnNames.Except(scheme.TableToUse.ColumnNames).Any() && scheme?.TableToUse.Columns.Count() == tableInfo.Columns.Count)
                {
                    var localCsvAdapter = scheme.DataAdapter as CsvAdapter;
                    //check if adapter settings changed to use regenerate the table
                    if (localCsvAdapter != null && localCsvAdapter.AutoDetectDelimiter == AutoDetectDelimiter && localCsvAdapter.FirstRowIsColumnHeader == FirstRowIsColumnHeader && localCsvAdapter.ExcludeEmptyRows == ExcludeEmptyRows && localCsvAdapter.Delimiter == Delimiter && !FileExists)
                    {
                        dt = scheme.ResultTable;
                        // The cached table is in the cached adapter's order, so it is reversed when
                        // this adapter's order differs.
                        if (localCsvAdapter.Order != Order)
                        {

                            var reverseResult = new UdfDataTable { TableInfo = dt.TableInfo };
                            foreach (var row in dt.RowData.Reverse())
                            {
                                var newRow = reverseResult.AddNewRow();
                                for (var i = 0; i < row.ColumnData.Count(); i++)
                                {
                                    newRow.SetData(i, row.GetData(i));
                                }
                            }
                            dt = reverseResult;
                        }
                        return dt;
                    }
                }
            }

            dt.TableInfo = tableInfo;
            var fileService = Common.GetInstance<ILocalFileService>();

            using (var stream = fileService.OpenFile(new PathRequest { Path = FileLocation }).Result)
            {
                if (AutoDetectDelimiter)
                {
                    Delimiter = DetectDelimiter(stream);
                }
                using (var reader = new StreamReader(stream, true))
                {
                    var config = new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture)
                    {
                        HasHeaderRecord = FirstRowIsColumnHeader,
                        Delimiter = Delimiter,
                        IgnoreBlankLines=ExcludeEmptyRows
                    };

                    using (var csv = new CsvReader(reader, config))
                    {
                        // The first record, whether header or data, fixes columnCount. Each later
                        // row is padded or truncated to that width. With header "A,B,C", the row
                        // "1,2" becomes "1","2","", and "1,2,3,4" drops "4".
                        var columnCount = 0;
                        var hasReadHeader = false;
                        while (csv.Read())
                        {
                            string[] recordColumns;
                            if (hasReadHeader)
                            {
                                recordColumns = csv.Parser.Record;
                            }
                            else
                            {
                                hasReadHeader = true;
                                if (FirstRowIsColumnHeader)
                                {
                                    // The header is consumed for its width only. The continue
                                    // skips adding it as a data row.
                                    csv.ReadHeader();
                                    recordColumns = csv.HeaderRecord;
                                    columnCount = recordColumns.Length;
                                    continue;
                                }
                                recordColumns = csv.Parser.Record;
                                columnCount = recordColumns.Length;
                            }
                            var newRow = dt.AddNewRow();
                            //we need to know how many columns there are before we start reading the rows
                            for (var i = 0; i < columnCount; i++)
                            {
                                // Null fields and missing trailing fields become empty text.
                                var value = i < recordColumns.Length ? recordColumns[i] ?? string.Empty : string.Empty;
                                var data = new RichTextDocument { Text = value };
                                newRow.SetData(i, data);
                            }
                        }
                    }
                }
            }
            // Rows are parsed in file order, which counts as Ascending. Descending copies them
            // into a new table in reverse, cell by cell, keeping the same TableInfo.
            if (Order == FieldSortOrder.Descending)
            {
                var reverseResult = new UdfDataTable { TableInfo = dt.TableInfo };
                foreach(var row in dt.RowData.Reverse())
                {
                    var newRow = reverseResult.AddNewRow();
                    for(var i = 0;i<row.ColumnData.Count();i++)
                    {
                        newRow.SetData(i, row.GetData(i));
                    }
                }
                dt = reverseResult;
            }
        }
        catch (System.Exception e)
        {
            // Parse errors are logged and turned into a null result. GetTablesInformation and
            // TableHasData throw instead.
            ProxyLogger.Instance.Error(GetType(), e, "An error occurred while parsing csv data.");
            dt = null;
        }
        return dt;
    }

    /// <summary>
    /// Ignores both arguments and reads FileLocation with the current Delimiter, without
    /// auto-detection. With a header row, a file holding only a header still returns true. Without
    /// one, the first record must have at least one field.
    /// </summary>
    public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
    {
        try
        {
            var fileService = Common.GetInstance<ILocalFileService>();
            using (var stream = fileService.OpenFile(new PathRequest { Path = FileLocation }).Result)
            {
                using (var reader = new StreamReader(stream, true))
                {
                    var config = new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture) { HasHeaderRecord = FirstRowIsColumnHeader, Delimiter = Delimiter };

                    using var csv = new CsvReader(reader, config);
                    if (!csv.Read())
                    {
                        return false;
                    }
                    if (FirstRowIsColumnHeader)
                    {
                        return csv.ReadHeader();
                    }

                    return csv.Parser.Record != null && csv.Parser.Record.Length > 0;
                }
            }
        }
        catch (System.Exception e)
        {
            throw new System.InvalidOperationException(e.Message, e);
        }
    }


    /// <summary>
    /// Reads the first line and picks the candidate character that splits it into the most fields.
    /// Ties keep the earlier candidate. For "a;b;c,d" with candidates ',' and ';', the comma gives
    /// 2 fields and the semicolon 3, so ";" is returned. The reader leaves the stream open, and the
    /// stream must be seekable.
    /// </summary>
    private string DetectDelimiter(Stream stream)
    {
        var currentDelimiter = SupportedAutoDetectDelimiters.First();
        var maxColumnsCount = 0;
        using (var streamReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
        {
            var lineText = streamReader.ReadLine();
            // Rewinds the stream so the caller's CSV reader starts at the beginning, including the
            // first line just inspected.
            stream.Seek(0, SeekOrigin.Begin);

            foreach (var delimiterChar in SupportedAutoDetectDelimiters)
            {
                var columnLength = lineText.Split(delimiterChar).Length;
                if (columnLength > maxColumnsCount)
                {
                    maxColumnsCount = columnLength;
                    currentDelimiter = delimiterChar;
                }
            }
        }

        return currentDelimiter.ToString();
    }
    #endregion
}
