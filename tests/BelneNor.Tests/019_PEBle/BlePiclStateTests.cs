/*
 * Feeds BlePiclState lists of property responses and checks what it keeps and which label part it
 * identifies. Responses turns "ID=value" pairs into successful CompactPropertyGetResponse entries,
 * so each test states the printer's reports as one string. Each theory row adds a property that
 * lets an earlier rule in the identification order win. The facts cover typed reads, Clone,
 * removal by status, and the analytics size that comes back as the return value.
 */
using PE.Ble;
using Xunit;

namespace BelneNor.Tests.Ble;

/// <summary>
/// The state a compact BLE printer reports by property ID, and the labels worked out from it: invalid media first,
/// then the cartridge id, then the Y number, then the size and kind against the known parts.
/// </summary>
public class BlePiclStateTests
{
    /// <summary>
    /// Splits on spaces and then on '='; every token must hold one '=', or p[1] is out of range.
    /// </summary>
    static List<CompactPropertyGetResponse> Responses(string properties) =>
        properties.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('='))
            .Select(p => new CompactPropertyGetResponse(p[0], p[1], "Successful"))
            .ToList();

    /// <summary>
    /// The rows step down the rules. 000A=True beats everything. 002A gives "#77" even with 004D
    /// present. 004D alone gives the Y number. Otherwise 000C, 000D, 000E and 0013 are matched to a
    /// part or to none: 000D=9 with 000E=100 and 0013=True finds nothing, while 000D=7 finds
    /// M21-131-461.
    /// </summary>
    [Theory]
    [InlineData("000A=True 002A=77 000C=50 000D=9", IdentifiedPartInfoType.MediaInvalid, null)]
    [InlineData("000A=False 002A=77 004D=4900634 000C=50 000D=9", IdentifiedPartInfoType.PartWasFound, "#77")]
    [InlineData("004D=4900634 000C=50 000D=9", IdentifiedPartInfoType.PartWasFoundWithYNumber, "4900634")]
    [InlineData("000C=50 000D=9 000E=0 0013=False", IdentifiedPartInfoType.PartWasFound, "M21-500-403")]
    [InlineData("000C=50 000D=9 000E=100 0013=True", IdentifiedPartInfoType.PartNotFound, null)]
    [InlineData("000C=50 000D=7 000E=100 0013=True", IdentifiedPartInfoType.PartWasFound, "M21-131-461")]
    public void The_loaded_labels_are_identified_by_the_first_rule_that_applies(string properties, IdentifiedPartInfoType type, string part)
    {
        var state = new BlePiclState();

        state.AddOrUpdatePiclValues(Responses(properties));

        var identified = state.IdentifiedPart;
        Assert.Equal(type, identified.PartInfoType);
        // A part with an ID is named "#" plus that ID; otherwise the name is the Y number, then
        // the first part name. A null name therefore stands for MediaInvalid or PartNotFound.
        var name = identified.HasID ? "#" + identified.PartNames[0].ID
            : identified.YNumber ?? identified.PartNames?.FirstOrDefault()?.PartName;
        Assert.Equal(part, name);
    }

    [Fact]
    public void Values_are_read_by_their_declared_type_and_a_property_no_longer_there_is_forgotten()
    {
        var state = new BlePiclState();
        state.AddOrUpdatePiclValues(Responses("0006=True 0026=30 0020=1.2.3 0012=1 0005=1"));

        // The clone is taken before the removal and still reports FatalError (0006), so it doesn't
        // share the state's value store.
        var copy = state.Clone();
        // A null value with this status removes 0006 instead of setting it.
        state.AddOrUpdatePiclValues(new List<CompactPropertyGetResponse> { new CompactPropertyGetResponse("0006", null, "Property No Longer Available") });

        Assert.True(copy.IsPropertyTrue(BlePiclState.PropertyKey.FatalError));
        Assert.False(state.IsPropertyTrue(BlePiclState.PropertyKey.FatalError));
        // TryGetValue fails as well, so the key is gone rather than set to false.
        Assert.False(state.TryGetValue(BlePiclState.PropertyKey.FatalError, out BlePiclState.BoolPiclValue _));
        Assert.Equal(30, state.IntegerValueOf(BlePiclState.PropertyKey.ShutdownTimeoutInMins));
        Assert.Equal("1.2.3", state.StringValueOf(BlePiclState.PropertyKey.FirmwareVersion));
        // Black stripes are an int flag, and "1" is no bool.
        Assert.False(state.IsPropertyTrue(BlePiclState.PropertyKey.SubstrateIsBlackStriped));
        // 0005 was given "1", which IsPropertyTrue doesn't take as true either.
        Assert.False(state.IsPropertyTrue(BlePiclState.PropertyKey.CutError));
    }

    [Fact]
    public void An_analytics_size_is_returned_and_the_values_after_it_are_still_taken()
    {
        var state = new BlePiclState();

        // The value of 009A comes back as the return value, and the 000C to 0013 entries after it
        // in the same list are still applied.
        Assert.Equal(512, state.AddOrUpdatePiclValues(Responses("009A=512 000C=50 000D=9 000E=0 0013=False")));

        Assert.Equal(50, state.IntegerValueOf(BlePiclState.PropertyKey.SubstratePrintableWidth));
        Assert.Equal("M21-500-403", state.IdentifiedPart.PartNames?.FirstOrDefault()?.PartName);
    }
}
