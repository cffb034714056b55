/*
 * Tests PartsDatabase lookups by name, related name, YNumber, id and printer. It also checks that
 * both the binary optimized records and the saved XML load back into equivalent parts. Shared
 * objects such as families, colours and printer types must resolve to the reloaded database's own
 * instances. The last test checks that lookups follow the current Parts list after a reload or a
 * replaced part.
 */
using CymeNia.LabelPartsDB;
using Xunit;

namespace BelneNor.Tests.LabelPartsDb;

public class PartsDatabaseTests
{
    /// <summary>
    /// Name lookup ignores case, and a related part's name such as M61-C-342-YL resolves to the
    /// part that owns it.
    /// </summary>
    [Theory]
    [InlineData("m61-flag-1", "M61-FLAG-1")]
    [InlineData("M61-C-342-YL", "M61-C-342")]
    public void LooksPartsUpByOwnOrRelatedName(string name, string expected)
    {
        Assert.Equal(expected, PartsFixture.Load().GetLabelPartByName(name).Name);
    }

    [Fact]
    public void NameLookupInTheXmlReadsTheNamedPart()
    {
        var database = new PartsDatabase(System.Xml.Linq.XDocument.Parse(PartsFixture.Xml));
        // With loadParts false, the named part is still read from the XML on request, complete
        // with both of its zones.
        database.Load(loadParts: false);

        LabelPartInfo part = database.GetLabelPartByName("M61-FLAG-1");

        Assert.Equal(PartsFixture.Flag, part.Id);
        Assert.Equal(2, part.Zones.Count);
    }

    /// <summary>
    /// YNumber 200001 is the flag's related part number, yet the M610 part is the one expected
    /// back.
    /// </summary>
    [Theory]
    [InlineData("100002", "M61-C-342")]
    [InlineData("200001", "M610-FLAG-1")]
    public void LooksPartsUpByYNumberPreferringTheM610Part(string yNumber, string expected)
    {
        Assert.Equal(expected, PartsFixture.Load().GetLabelPartByYNumber(yNumber).Name);
    }

    [Fact]
    public void UnknownYNumberGivesNull()
    {
        Assert.Null(PartsFixture.Load().GetLabelPartByYNumber("999999"));
    }

    [Fact]
    public void LooksPartsUpByIdAndPrinter()
    {
        PartsDatabase database = PartsFixture.Load();

        Assert.Equal("M61-FLAG-1", database.GetLabelPartById(PartsFixture.Flag).Name);
        // Parts for a printer come back in the order shown. The tape's printer type is the very
        // instance the database holds for that id.
        Assert.Equal(new[] { "M61-C-342", "M61-FLAG-1" }, database.GetLabelPartsByPrinterId(PartsFixture.M611).Select(p => p.Name));
        Assert.Same(database.GetPrinterTypeInfoById(PartsFixture.M611), database.GetLabelPartById(PartsFixture.Tape).PrinterTypes.Single());
    }

    [Fact]
    public void SharedPrinterNamesFindTheirPartsDatabaseEntry()
    {
        var database = new PartsDatabase();
        database.PrinterTypes.Add(new PrinterTypeInfo(Guid.NewGuid(), "BMP51(53)"));

        // A printer entry named BMP51(53) answers both to that name and to BMP53.
        Assert.Equal("BMP51(53)", database.GetPrinterTypeInfoByName("BMP53").Name);
        Assert.Equal("BMP51(53)", database.GetPrinterTypeInfoByName("BMP51(53)").Name);
    }

    [Fact]
    public void OptimizedRecordsReadBackWhatWasWritten()
    {
        PartsDatabase written = PartsFixture.Load();
        using var stream = new MemoryStream();
        // The stream is rewound before reading because writing leaves its position at the end.
        written.WriteOptimizedPartsDbRecords(stream);
        stream.Position = 0;

        var read = new PartsDatabase();
        read.ReadOptimizedPartsDbRecords(stream);

        Assert.True(read.IsPartsFileLoaded);
        Assert.Equal(written.Parts.Select(p => p.Name), read.Parts.Select(p => p.Name));
        LabelPartInfo tape = read.GetLabelPartByName("M61-C-342");
        // After reading, references such as the family and tape colour are the reading database's
        // own objects, and zone parents point back to their part.
        Assert.Same(read.GetLabelFamilyInfoById(LabelFamilyInfo.ContinuousPartFamilyId), tape.FamilyInfo);
        Assert.Same(read.GetTapeColorById(PartsFixture.Yellow), tape.RelatedParts[1].Color);
        Assert.Equal(new[] { "elm-wrap" }, tape.Tags);
        Assert.Equal((400, 1500, LabelOutputOrientation.Landscape), (tape.UnPrintableLeft, tape.UnPrintableTop, tape.OutputOrientation));
        LabelPartInfo flag = read.GetLabelPartById(PartsFixture.Flag);
        Assert.Equal(new[] { ZoneType.Printable, ZoneType.Nonprintable }, flag.Zones.Select(z => z.ZoneType));
        Assert.Same(flag, flag.Zones[1].ParentLabelPart);
        Assert.Equal(500, read.GetLabelPartById(PartsFixture.FlagTwin).PrinterAdjustments.Single().MarginLeft);
        Assert.Equal("M610", read.GetLabelPartById(PartsFixture.FlagTwin).PrinterTypes.Single().Name);
    }

    [Fact]
    public void SavedXmlLoadsIntoTheSameParts()
    {
        PartsDatabase database = PartsFixture.Load();
        using var stream = new MemoryStream();
        database.SaveToStream(stream);

        var reloaded = new PartsDatabase(System.Xml.Linq.XDocument.Load(stream));
        reloaded.Load();

        LabelPartInfo flag = reloaded.GetLabelPartById(PartsFixture.Flag);
        Assert.Equal(3, reloaded.Parts.Count);
        Assert.Equal((10000, 15000, 2), (flag.Width, flag.Height, flag.Zones.Count));
        Assert.Same(reloaded.GetTapeColorById(PartsFixture.White), flag.RelatedParts.Single().Color);
    }

    [Fact]
    public void APrinterTypesTapeColoursSurviveSavingAndReloading()
    {
        PartsDatabase database = PartsFixture.Load();
        var lightBlue = new TapeColor { Id = Guid.NewGuid(), Name = "Light Blue" };
        database.TapeColors.Add(lightBlue);
        // The new colour is added both to the database's list and to the M610 printer type. The
        // reload must keep the printer's link to it.
        database.GetPrinterTypeInfoById(PartsFixture.M610).TapeColors.Add(lightBlue);
        using var stream = new MemoryStream();
        database.SaveToStream(stream);

        var reloaded = new PartsDatabase(System.Xml.Linq.XDocument.Load(stream));
        reloaded.Load();

        Assert.Equal("Light Blue", reloaded.GetPrinterTypeInfoById(PartsFixture.M610).TapeColors.Single().Name);
    }

    [Fact]
    public void AYNumberLookedUpAgainAfterAReloadOrAReplacedPartGivesThePartNowHeld()
    {
        PartsDatabase database = PartsFixture.Load();
        // These lookups run before Load, so any lookup state built from the old parts already
        // exists. Afterwards the results must be the newly loaded instances.
        database.GetLabelPartByYNumber("100002");
        database.GetLabelPartById(PartsFixture.Tape);
        database.Load();
        Assert.Same(database.Parts[0], database.GetLabelPartByYNumber("100002"));
        Assert.Same(database.Parts[0], database.GetLabelPartById(PartsFixture.Tape));

        // Replacing the part at index 0 with a clone must also redirect YNumber and id lookups to
        // the replacement.
        LabelPartInfo replacement = database.Parts[0].Clone();
        database.Parts.RemoveAt(0);
        database.Parts.Add(replacement);
        Assert.Same(replacement, database.GetLabelPartByYNumber("100002"));
        Assert.Same(replacement, database.GetLabelPartById(PartsFixture.Tape));
    }
}
