/*
 * Tests check the rows the serialized sequence adapter makes, its round trip through the UDF
 * binary writer and reader, the order in which the CSV and Excel adapters return rows held in a
 * scheme's results table, delimiter detection for a CSV file, and how label contents renumber when
 * labels are inserted or deleted. MakeSequence fixes the prefix "P-" and suffix "/X". Rows reads
 * column 0 of every row, so each expected string is the prefix, the counter values and the suffix
 * joined together. One test sets static DataBindingFactory properties and another replaces the DI
 * container.
 */
using CymeNia.Common;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;
using Xunit;

namespace BelneNor.Tests.App;

/// <summary>
/// The sequence and spreadsheet data sources the app binds fields to, and the label insertions and
/// deletions its label-setup models and their undo make.
/// </summary>
[Collection(nameof(DI))]
public class SequenceAndLabelsTests
{
    /// <summary>
    /// The counters are added in the order given, and the theory's "first" and "second" priorities
    /// refer to that order.
    /// </summary>
    private static SerializedDataAdapter MakeSequence(int numberOfLabels, params SerializedCounter[] counters)
    {
        var adapter = new SerializedDataAdapter { Prefix = "P-", Suffix = "/X", NumberOfLabels = numberOfLabels };
        foreach (SerializedCounter counter in counters)
            adapter.Counters.Add(counter);
        return adapter;
    }

    /// <summary>
    /// Neither table metadata nor a scheme is passed. The text of column 0 is read for every row
    /// the table reports, and in these tests that count matches NumberOfLabels.
    /// </summary>
    private static string[] Rows(IUdfDataAdapter adapter)
    {
        UdfDataTable table = adapter.GetDataTable(null, null);
        return Enumerable.Range(0, table.RowCount).Select(row => table.GetRecord(0, row).Text).ToArray();
    }

    [Fact]
    public void AppAdapterConfig_MakesTheSequenceAdapter()
    {
        // These are static settings, so they stay in place for every later test in the process.
        // They point the factory at the adapter list embedded in the BelneNor assembly.
        DataBindingFactory.DataAdapterConfigAssemblyName = "BelneNor";
        DataBindingFactory.DataAdapterConfigResourceName = "BelneNor.Data.DataAdapters.xml";

        Assert.IsType<SerializedDataAdapter>(DataBindingFactory.GetAdapter(DataBindingConstants.SerializedDataAdapterTypeId));
    }

    /// <summary>
    /// Traced with priorities 1 and 2 over 5 labels: the digit goes 1, 2 and wraps, carrying A to
    /// B, which gives 1A, 2A, 1B, 2B. The fifth label wraps both counters back to 1A. With both
    /// priorities at 0, both counters step on each label: 1A, 2B, 1A.
    /// </summary>
    [Theory]
    // element 1 first: the first counter advances and carries into the second
    [InlineData(1, 2, 5, "P-1A/X,P-2A/X,P-1B/X,P-2B/X,P-1A/X")]
    // element 2 first
    [InlineData(2, 1, 3, "P-1A/X,P-1B/X,P-2A/X")]
    // independently: both advance every label
    [InlineData(0, 0, 3, "P-1A/X,P-2B/X,P-1A/X")]
    public void Sequence_RowsJoinPrefixCountersAndSuffix_InPriorityOrder(int firstPriority, int secondPriority, int labels, string expected)
    {
        SerializedDataAdapter adapter = MakeSequence(labels,
            new SerializedCounter { StartValue = "1", EndValue = "2", StepValue = 1, Priority = firstPriority },
            new SerializedCounter { StartValue = "A", EndValue = "B", StepValue = 1, BaseSequenceType = BaseSequenceType.Alphabetic, Priority = secondPriority });

        // Asking twice shows that a second GetDataTable starts the sequence again instead of
        // carrying on from where the first one stopped.
        Assert.Equal(expected.Split(','), Rows(adapter));
        Assert.Equal(expected.Split(','), Rows(adapter));
    }

    [Fact]
    public void Sequence_SavedAndReadBack_MakesTheSameRows()
    {
        // With start "08", end "10" and 4 labels, the rows run 08, 09, 10 and then wrap to 08,
        // keeping the leading zero. MaxLabels is set so the round trip can be checked to keep it.
        SerializedDataAdapter adapter = MakeSequence(4,
            new SerializedCounter { StartValue = "08", EndValue = "10", StepValue = 1, Priority = 1, MaxLabels = 1000 });
        var stream = new MemoryStream();
        adapter.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion });
        // The stream is rewound so the reader starts at the first byte written. Both sides use the
        // same schema version.
        stream.Position = 0;

        var readBack = new SerializedDataAdapter();
        readBack.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion });

        Assert.Equal(new[] { "P-08/X", "P-09/X", "P-10/X", "P-08/X" }, Rows(readBack));
        Assert.Equal(1000, readBack.Counters.Single().MaxLabels);
    }

    /// <summary>
    /// In all four cases the asked order is Descending and the answer is C,B,A, whichever order the
    /// kept rows were stored in. The asking adapter's Order wins over the order of the stored rows.
    /// </summary>
    [Theory]
    [InlineData(false, FieldSortOrder.Ascending, FieldSortOrder.Descending, "C,B,A")]
    [InlineData(false, FieldSortOrder.Descending, FieldSortOrder.Descending, "C,B,A")]
    [InlineData(true, FieldSortOrder.Ascending, FieldSortOrder.Descending, "C,B,A")]
    [InlineData(true, FieldSortOrder.Descending, FieldSortOrder.Descending, "C,B,A")]
    public void Spreadsheet_RowsKeptWhileTheFileIsGone_ComeInTheOrderAsked(bool excel, FieldSortOrder keptOrder, FieldSortOrder order, string expected)
    {
        // the scheme's rows as its adapter read them from the file, in its order
        var column = new DataSourceColumnMetadata { Name = "Name", DataType = "System.String" };
        // The metadata declares two columns, but only Name is added to the scheme and only column
        // 0 of each row is filled.
        var sheet = new DataSourceTableMetadata("cables", string.Empty, new List<DataSourceColumnMetadata> { column, new() { Name = "Rack", DataType = "System.String" } });
        var kept = new UdfDataTable { TableInfo = sheet };
        foreach (var name in keptOrder == FieldSortOrder.Ascending ? new[] { "A", "B", "C" } : new[] { "C", "B", "A" })
            kept.AddNewRow().SetData(0, new RichTextDocument { Text = name });
        IUdfDataAdapter Adapter(FieldSortOrder o) => excel ? new BelneNor.Data.ExcelDataReaderAdapter { Order = o } : new BelneNor.Data.CsvAdapter { Order = o };
        // No file is written in this test, so the only rows GetDataTable can draw on are those set
        // as the scheme's results table.
        var scheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData) { DataAdapter = Adapter(keptOrder), TableToUse = sheet };
        scheme.AddUdfDataColumnInfo(column);
        scheme.SetResultsTable(kept);

        // This is a fresh adapter, separate from the one on the scheme, carrying the order being
        // asked for.
        UdfDataTable table = Adapter(order).GetDataTable(sheet, scheme);

        Assert.Equal(expected.Split(','), table.RowData.Select(row => row.GetData(0).Text));
    }

    [Fact]
    public void Spreadsheet_DetectedDelimiter_SplitsTheColumnNames()
    {
        // The header and the one data row are separated by semicolons, so the two column names
        // come back only if the adapter detects ';' as the delimiter.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "cables.csv");
        File.WriteAllText(file, "Name;Rack\nA;1\n");
        var container = new SimpleInjector.Container();
        container.Register<CloudFileProvider.ServiceProxy.ILocalFileService, BelneNor.Droid.PlatformDependencies.LocalFileService>();
        // The local file service is registered before CreateCsvAdapterDefault runs.
        DI.Init(container);
        var adapter = BelneNor.Data.SerializedDataUtilities.CreateCsvAdapterDefault(file);

        Assert.Equal(new[] { "Name", "Rack" }, adapter.GetTablesInformation(null).Single().ColumnNames);
    }

    [Fact]
    public void LabelContents_InsertAndDeleteLabel_RenumberTheLabelsAfter()
    {
        // Traced: labels 0, 1 and 2 exist, and second holds label 1. InsertLabel(1) shifts it to
        // 2, and the new label takes 1. DeleteLabel(1) removes that new label, and the same object
        // is back at number 1.
        var region = new Region();
        foreach (int number in new[] { 0, 1, 2 })
            region.LabelContents.CreateLabelContent(number);
        LabelContent second = region.LabelContents.Find(1);

        region.LabelContents.InsertLabel(1);
        Assert.Equal(new[] { 0, 1, 2, 3 }, region.LabelContents.Select(c => c.LabelNumber));
        Assert.Equal(2, second.LabelNumber);

        region.LabelContents.DeleteLabel(1);
        Assert.Equal(new[] { 0, 1, 2 }, region.LabelContents.Select(c => c.LabelNumber));
        Assert.Same(second, region.LabelContents.Find(1));
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void Region_DeleteLabel_KeepsTheLabelsOnlyEntity_OnlyWhenAsked(bool removeOrphanedEntities, bool entityStays)
    {
        // The entity is placed on label 0 and label 1 exists without one. After label 0 is
        // deleted, the remaining label is renumbered 0. The entity is kept only when
        // removeOrphanedEntities is false.
        var region = new Region();
        var entity = new RichTextEntity();
        region.AddLabelEntity(entity, 0);
        region.CreateLabelContent(1);

        region.DeleteLabel(0, removeOrphanedEntities);

        Assert.Equal(new[] { 0 }, region.LabelContents.Select(c => c.LabelNumber));
        Assert.Equal(entityStays, region.LabelEntities.Contains(entity));
    }
}
