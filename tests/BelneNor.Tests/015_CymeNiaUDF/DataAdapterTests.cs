/*
 * Checks the data-binding adapters by their output. Serialized counters step, pad, wrap and carry,
 * and a helper saves and restores their positions. A multi-scheme adapter joins literal text with
 * counter rows, and a date-time expression applies increments. The adapter factory reads its
 * config resource, a scheme lists the labels it affects, and column metadata survives a round trip
 * and a clone. The class is in the DI collection, so xUnit runs it one test at a time with the
 * other classes of that collection. The factory tests set static DataBindingFactory properties
 * that stay set after them.
 */
using CymeNia.Common;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.CombinedFields;
using CymeNia.UDF.Databinding.DateTimeData;
using CymeNia.UDF.Databinding.SerializedData;
using CymeNia.UDF.Enumerations;
using Xunit;

namespace BelneNor.Tests.Udf;

[Collection(nameof(DI))]
public class DataAdapterTests
{
    /// <summary>
    /// Adds the counters in the order given and calls ResetCounter only after all are in. The tests
    /// then expect the first value to be built from every StartValue.
    /// </summary>
    private static SerializedCounterDataAdapter MakeCounters(params SerializedCounter[] counters)
    {
        var adapter = new SerializedCounterDataAdapter();
        foreach (SerializedCounter counter in counters)
            adapter.Counters.Add(counter);
        adapter.ResetCounter();
        return adapter;
    }

    /// <summary>
    /// Calls AddNextValue count times and returns the values in call order. Each call also adds a
    /// CounterTable row, as the first counter test checks with seven calls giving seven rows.
    /// </summary>
    private static string[] NextValues(SerializedCounterDataAdapter adapter, int count)
    {
        return Enumerable.Range(0, count).Select(_ => adapter.AddNextValue()).ToArray();
    }

    [Fact]
    public void Counters_FirstAdvancesAndCarriesIntoTheNext()
    {
        // The priority-1 digit changes fastest, running 1 to 3. Its wrap carries into the
        // priority-2 letter, moving it from A to B. After 3B both wrap together, so the seventh
        // value is 1A again.
        SerializedCounterDataAdapter adapter = MakeCounters(
            new SerializedCounter { StartValue = "1", EndValue = "3", Priority = 1 },
            new SerializedCounter { StartValue = "A", EndValue = "B", BaseSequenceType = BaseSequenceType.Alphabetic, Priority = 2 });

        Assert.Equal(new[] { "1A", "2A", "3A", "1B", "2B", "3B", "1A" }, NextValues(adapter, 7));
        Assert.Equal(7, adapter.CounterTable.RowCount);
    }

    [Fact]
    public void Counters_IndependentOnesAdvanceTogether()
    {
        // With equal priority both counters step on every call and each wraps on its own. The
        // first goes 1,2,3,1 while the second goes 1,2,1,2, giving 11, 22, 31, 12.
        SerializedCounterDataAdapter adapter = MakeCounters(
            new SerializedCounter { StartValue = "1", EndValue = "3", Priority = 0 },
            new SerializedCounter { StartValue = "1", EndValue = "2", Priority = 0 });

        Assert.Equal(new[] { "11", "22", "31", "12" }, NextValues(adapter, 4));
    }

    /// <summary>
    /// The output keeps the start value's width, so 008 to 011 stays three digits. A start above
    /// the end counts down, 9 to 7. An empty end sets no bound, so steps of 5 keep climbing past
    /// any wrap.
    /// </summary>
    [Theory]
    [InlineData("008", "011", 1, "008,009,010,011,008")]
    [InlineData("9", "7", 1, "9,8,7,9,8")]
    [InlineData("1", "", 5, "1,6,11,16,21")]
    public void Counter_StepsPadsAndWraps(string start, string end, int step, string expected)
    {
        SerializedCounterDataAdapter adapter = MakeCounters(
            new SerializedCounter { StartValue = start, EndValue = end, StepValue = step, Priority = 1 });

        Assert.Equal(expected.Split(','), NextValues(adapter, 5));
    }

    [Fact]
    public void Counter_ShortValuesInABaseWithoutZeroStayInItsSymbols()
    {
        // AB counts down across a change of length. Letters have no zero, so AA is followed by Z,
        // then the end Y is reached and the counter wraps back to AB.
        SerializedCounterDataAdapter adapter = MakeCounters(
            new SerializedCounter { StartValue = "AB", EndValue = "Y", BaseSequenceType = BaseSequenceType.Alphabetic, Priority = 1 });

        Assert.Equal(new[] { "AB", "AA", "Z", "Y", "AB" }, NextValues(adapter, 5));
    }

    [Fact]
    public void CounterHelper_RestoresTheCurrentValuesAfterAReset()
    {
        // After four values the counter stands at 5. The helper saves that position, and the
        // restore leaves the counter table empty. The next value then resumes at 5 instead of
        // restarting at 1.
        SerializedCounterDataAdapter adapter = MakeCounters(new SerializedCounter { StartValue = "1", EndValue = "9", Priority = 1 });
        var scheme = new UdfDataScheme(BoundDataTypeGuids.SerializedData) { DataAdapter = adapter };
        NextValues(adapter, 4);

        List<KeyValuePair<int, string>> values = CounterHelper.GetCounterCurrentValues(scheme);
        CounterHelper.RestoreCounterCurrentValues(scheme, values);

        Assert.Equal(0, adapter.CounterTable.RowCount);
        Assert.Equal("5", adapter.AddNextValue());
    }

    [Fact]
    public void MultiSchemeAdapter_JoinsLiteralTextWithEachCounterRow()
    {
        SerializedCounterDataAdapter counters = MakeCounters(new SerializedCounter { StartValue = "1", EndValue = "3", Priority = 1 });
        // Three values are drawn first. The joined table then has one row for each, 1 to 3.
        NextValues(counters, 3);
        var counterScheme = new UdfDataScheme(BoundDataTypeGuids.SerializedData) { DataAdapter = counters };
        var adapter = new MultiSchemeAdapter();
        adapter.Schemes.Add(counterScheme);
        // A combined field with a Value is literal text, and one with a SchemeId takes that
        // scheme's value in each row. They join in the order added, giving "No. " plus the
        // counter.
        adapter.CombineFields.Add(new SerializedCombinedField { Value = "No. " });
        adapter.CombineFields.Add(new SerializedCombinedField { SchemeId = counterScheme.SchemeId });

        UdfDataTable table = adapter.GetDataTable(null, null);

        Assert.Equal(new[] { "No. 1", "No. 2", "No. 3" }, table.RowData.Select(r => r.GetData(0).Text));
        // Building the rows leaves the counters where they were.
        Assert.Equal("1", counters.Counters[0].CurrentValue);
    }

    [Fact]
    public void DateTimeDataAdapter_AppliesTheIncrementsToEachCommand()
    {
        var adapter = new DateTimeDataAdapter();
        adapter.Expression.AddToken(new LiteralToken("Use by ", 0));
        // The second argument is the token's start index: "Use by " is 7 characters, so the
        // command starts at 7. 20.12.2023 plus two weeks gives 03.01.2024 in the table, while the
        // expression's own Value keeps the original date.
        adapter.Expression.AddToken(new CommandToken("dd.MM.yyyy", false, new DateTime(2023, 12, 20), 7));
        adapter.DateTimeIncrements.Add(new DateTimeIncrement(DateTimeUnits.Weeks, 2));

        UdfDataTable table = adapter.GetDataTable(null, null);

        Assert.Equal("Use by 03.01.2024", table.GetRecord(0, 0).Text);
        Assert.Equal("Use by 20.12.2023", adapter.Expression.Value);
    }

    [Fact]
    public void DataBindingFactory_MakesTheAdaptersOfTheConfig()
    {
        // The adapter config is found through these two static settings, as an embedded resource
        // of the named assembly. The Lotus type id gives null rather than an exception.
        DataBindingFactory.DataAdapterConfigAssemblyName = "BelneNor";
        DataBindingFactory.DataAdapterConfigResourceName = "BelneNor.Data.DataAdapters.xml";

        Assert.IsType<DateTimeDataAdapter>(DataBindingFactory.GetAdapter(DataBindingConstants.DateTimeDataAdapterTypeId));
        Assert.IsType<MultiSchemeAdapter>(DataBindingFactory.GetAdapter(DataBindingConstants.MultiSchemeAdapterTypeId));
        Assert.IsType<SerializedCounterDataAdapter>(DataBindingFactory.GetAdapter(DataBindingConstants.SerializedCounterDataAdapterTypeId));
        Assert.Null(DataBindingFactory.GetAdapter(DataBindingConstants.LotusAdapterTypeId));

        // Without a resource name the lookup throws. Assert.Throws matches the exact type
        // Exception, not a subclass.
        DataBindingFactory.DataAdapterConfigResourceName = null;
        Assert.Throws<Exception>(() => DataBindingFactory.GetAdapter(DataBindingConstants.DateTimeDataAdapterTypeId));
    }

    [Fact]
    public void DataScheme_WithUnknownAdapter_IsMarkedUnsupported()
    {
        DataBindingFactory.DataAdapterConfigAssemblyName = "BelneNor";
        DataBindingFactory.DataAdapterConfigResourceName = "BelneNor.Data.DataAdapters.xml";
        // The flag is static and may be left set by earlier tests, so it is cleared to prove this
        // deserialization sets it.
        DataBindingFactory.HasUnsupportedSchemeOrAdapter = false;
        var stream = new MemoryStream();
        var writer = new UdfBinaryWriter(stream);
        // The stream holds only a new Guid followed by the Lotus adapter type id. Reading it as a
        // scheme throws and raises the unsupported flag.
        writer.Write(Guid.NewGuid());
        writer.Write(DataBindingConstants.LotusAdapterTypeId);
        stream.Position = 0;

        var scheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
        Assert.Throws<Exception>(() => scheme.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion }));
        Assert.True(DataBindingFactory.HasUnsupportedSchemeOrAdapter);
    }

    [Theory]
    // One label per sheet row: start 1, 3 rows, 4 columns.
    [InlineData(true, LabelProcessingDirection.Horizontal, 1, 1, 1, 1, 4, "1,5,9")]
    // Horizontal: start 2, every second label.
    [InlineData(false, LabelProcessingDirection.Horizontal, 2, 2, 1, 1, 4, "2,4,6")]
    // Two copies of each record.
    [InlineData(false, LabelProcessingDirection.Horizontal, 0, 1, 2, 1, 4, "0,1,2,3,4,5")]
    // Vertical, two labels down a sheet of three columns: down the column, then to the next one.
    [InlineData(false, LabelProcessingDirection.Vertical, 0, 1, 1, 2, 3, "0,3,1")]
    public void BuildListOfAffectedLabelNumbers_FollowsThePlacement(bool rowMode, LabelProcessingDirection direction, int start, int step,
        int copies, int labelsDown, int columnsPerSheet, string expected)
    {
        // The scheme is asked about 3 records on a sheet of columnsPerSheet labels. In row mode
        // each record moves a whole sheet row, so start 1 with 4 columns gives 1, 5, 9. Two copies
        // double every record, giving 0 to 5. In the vertical case two labels fill down a column
        // first, 0 then 0+3, before moving to column 1.
        var scheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData) { DataAdapter = new DateTimeDataAdapter() };
        scheme.DataPlacement.RowMode = rowMode;
        scheme.DataPlacement.ProcessingDirection = direction;
        scheme.DataPlacement.StartLabelNumber = start;
        scheme.DataPlacement.LabelStep = step;
        scheme.DataPlacement.NumberOfCopies = copies;
        scheme.DataPlacement.VerticalLabelsDown = labelsDown;

        Assert.Equal(expected.Split(',').Select(int.Parse), scheme.BuildListOfAffectedLabelNumbers(3, columnsPerSheet));
    }

    [Fact]
    public void ColumnMetadata_WrittenReadAndCloned_KeepsFormatsAndDateExpression()
    {
        // DataType is stored as the type's full name text.
        var column = new DataSourceColumnMetadata { Name = "Made", DataType = typeof(DateTime).ToString() };
        column.AddColumnFormat(new ColumnFormat { ZoneId = Guid.NewGuid(), LineNumber = 2, RotationAnchor = PositionPoint.TopLeft, LabelNumberOffset = 1 });
        column.DateTimeFormatExpression = new DateTimeExpression();
        column.DateTimeFormatExpression.AddToken(new LiteralToken("made ", 0));
        column.DateTimeFormatExpression.AddToken(new CommandToken("yyyy", false, new DateTime(2020, 5, 1), 5));
        var context = new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion };
        var stream = new MemoryStream();
        // One context of the current schema version is used to write and read, and the read copy
        // is then cloned. The checks cover both the round trip and Clone.
        column.Serialize(new UdfBinaryWriter(stream), context);
        stream.Position = 0;
        var read = new DataSourceColumnMetadata();
        read.Deserialize(new UdfBinaryReader(stream), context);

        DataSourceColumnMetadata clone = read.Clone();

        ColumnFormat format = Assert.Single(clone.ColumnFormats);
        Assert.Equal(column.ColumnFormats.Single().ZoneId, format.ZoneId);
        Assert.Equal(2, format.LineNumber);
        Assert.Equal(PositionPoint.TopLeft, format.RotationAnchor);
        Assert.Equal(1, format.LabelNumberOffset);
        Assert.Equal("made 2020", clone.DateTimeFormatExpression.Value);
        // Token start indexes survive the round trip: "made " is five characters, so the year
        // command starts at 5.
        Assert.Equal(new[] { 0, 5 }, read.DateTimeFormatExpression.Select(t => t.StartIndex));
    }
}
