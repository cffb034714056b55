/*
 * Checks that a two-label design comes back intact after UdfSerializer writes it and reads it
 * back, and also covers cloning, rejected input, reading only the thumbnail, rewriting the header
 * and reading an image in the schema 49 layout. BuildSample builds one design with every kind of
 * content these checks need and keeps references to what it made. Most tests pass the design
 * through Write to get the file's bytes, then read them back with a new UdfSerializer. Each test
 * first runs the constructor, which sets the static data-binding settings that the date scheme
 * needs before the design is built or read.
 */
using System.Drawing;
using CymeNia.Common;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.DateTimeData;
using Xunit;

namespace BelneNor.Tests.Udf;

/// <summary>
/// Tests in the collection named after DI run one at a time with the others in that collection,
/// because the constructor changes static state.
/// </summary>
[Collection(nameof(DI))]
public class UdfSerializerTests
{
    /// <summary>
    /// A fixed zone ID ties the zone container to its two lines, and it is compared after reading.
    /// </summary>
    private static readonly Guid ZoneId = new("6B7D1C3E-2F4A-4B5C-9D8E-1A2B3C4D5E6F");

    /// <summary>
    /// xUnit creates a new instance for each test, so this setup runs before every test.
    /// </summary>
    public UdfSerializerTests()
    {
        UdfTestServices.Register();
        // Tells DataBindingFactory which assembly and embedded resource to load adapter settings
        // from; GetAdapter in BuildSample depends on these being set.
        DataBindingFactory.DataAdapterConfigAssemblyName = "BelneNor";
        DataBindingFactory.DataAdapterConfigResourceName = "BelneNor.Data.DataAdapters.xml";
    }

    /// <summary>
    /// Holds the objects that were built, so a test can find the copy that was read back by ID and
    /// compare it with the original.
    /// </summary>
    private sealed class Sample
    {
        public Design Design;
        public RichTextEntity Text;
        public BarcodeEntity Barcode;
        public LineEntity Line;
        public ImageEntity Image;
        public ZoneContainerEntity Zone;
        public UdfDataScheme Scheme;
    }

    /// <summary>
    /// A two-label design made the way the program makes one: text on both labels, a barcode that
    /// names the text as its caption, a line, an image, a zone of two lines on label 1, a template
    /// side, a date scheme bound to the text, module data and a thumbnail.
    /// </summary>
    private static Sample BuildSample()
    {
        var design = new Design();
        Region region = MakeCoreEntities.CreateNewRegion();
        // Region setup takes the dimensions 4 and 2; the zone below is given width 4 and height 1.
        MakeCoreEntities.SetupDefaultRegion(4, 2, region);
        region.OwnerDesign = design;
        // The round-trip test compares this colour through ToArgb.
        region.BackColor = Color.FromArgb(255, 255, 255, 0);
        design.Regions.Add(region);

        var placement = new LabelPlacementParam();
        placement.SetDefaults();
        // With this placement the text goes on labels 0 and 1, and the test reads back label
        // numbers { 0, 1 }. The barcode, line and image are added without a placement and end up
        // on label 0 only.
        placement.EndLabelNumber = 1;

        RichTextEntity text = MakeCoreEntities.CreateRichText(region, new PointF(0.1f, 0.2f), "Cable 12\nRoom 3");
        // The "\n" splits the text into two paragraphs, so index 1 is "Room 3"; the bold flag on
        // its first run must survive the round trip.
        text.Value.Paragraphs[1].Runs[0].Font.Bold = true;
        text.SetProperty("TEMPLATE_PROMPT", "Cable");
        MakeCoreEntities.AddEntityToRegion(text, region, placement);

        BarcodeEntity barcode = MakeCoreEntities.CreateBarcode(region, new RectangleF(1, 0.5f, 2, 0.5f));
        barcode.Value = "ABC-123";
        barcode.BarcodeType = BarcodeType.Code128;
        // The caption link is stored as the text's ID; after reading, GetAllHumanReadableEntities
        // must resolve it to the text that was read back.
        barcode.HumanReadableEntities = new List<Guid> { text.ID };
        MakeCoreEntities.AddEntityToRegion(barcode, region);

        LineEntity line = MakeCoreEntities.CreateLine(region, new PointF(0, 1.5f), new PointF(3.5f, 1.75f));
        MakeCoreEntities.AddEntityToRegion(line, region);

        ImageEntity image;
        // The same MakeImage arguments are used again later to rebuild the expected picture bytes.
        using (var stream = new MemoryStream(UdfTestServices.MakeImage(200, 100, 7)))
            image = MakeCoreEntities.CreateImage(region, new RectangleF(3, 0, 1, 1), stream, false);
        MakeCoreEntities.AddEntityToRegion(image, region);

        var zone = (ZoneContainerEntity)EntityFactory.GetLabelObject(UDFGuids.ZoneContainer);
        zone.ZoneId = ZoneId;
        zone.Position = new PointF(0, 0);
        zone.Width = 4;
        zone.Height = 1;
        // The zone is added to label 1 only.
        region.AddLabelEntity(zone, 1);
        for (int lineNumber = 0; lineNumber < 2; lineNumber++)
        {
            RichTextEntity zoneLine = MakeCoreEntities.CreateRichText(region, new PointF(0, 0), "line " + lineNumber);
            zoneLine.LineNumber = lineNumber;
            region.AddLabelEntity(zoneLine, 1, ZoneId);
        }

        // The template side is a clone of the region with one extra text, and it is read back as
        // the design's single template region.
        Region template = region.Clone(false);
        design.TemplateRegions.Add(template);
        MakeCoreEntities.AddEntityToRegion(MakeCoreEntities.CreateRichText(template, new PointF(0, 0), "Template"), template);

        var adapter = (DateTimeDataAdapter)DataBindingFactory.GetAdapter(DataBindingConstants.DateTimeDataAdapterTypeId);
        // The date expression starts on 2024-02-28 and increases by two days. Since 2024 is a leap
        // year, two days after 28 February is 1 March, which is the "2024-03-01" the test expects
        // at record 0, 0.
        adapter.Expression.AddToken(new CommandToken("yyyy-MM-dd", false, new DateTime(2024, 2, 28), 0));
        adapter.DateTimeIncrements.Add(new DateTimeIncrement(DateTimeUnits.Days, 2));
        var scheme = new UdfDataScheme(BoundDataTypeGuids.DateTimeData) { DataAdapter = adapter };
        design.AddDataScheme(scheme);
        // Binds the text to column 0, row 0 of the scheme, so IsDateTimeEntity holds after
        // reading.
        text.DataSchemeId = scheme.SchemeId;
        text.DataColumn = 0;
        text.DataRow = 0;

        design.AppData.Add(Guid.Parse("0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0"), ApplicationData.CreateInstance(Guid.Parse("0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0")));
        // Three thumbnail bytes, which the round-trip, thumbnail and header tests compare exactly.
        design.ThumbnailView = new MemoryStream(new byte[] { 1, 2, 3 });

        return new Sample { Design = design, Text = text, Barcode = barcode, Line = line, Image = image, Zone = zone, Scheme = scheme };
    }

    /// <summary>
    /// Writes the design and header to memory and returns the bytes; some tests pass a null header.
    /// </summary>
    private static byte[] Write(Design design, Dictionary<string, string> header)
    {
        using var stream = new MemoryStream();
        new UdfSerializer().Serialize(stream, design, header);
        return stream.ToArray();
    }

    [Fact]
    public void DesignWrittenAndReadBack_IsEqual()
    {
        Sample sample = BuildSample();
        byte[] bytes = Write(sample.Design, new Dictionary<string, string> { ["Name"] = "Sample" });

        // The header comes back through the out parameter, and writing it again with the design
        // must reproduce the bytes.
        Design read = new UdfSerializer().Deserialize(new MemoryStream(bytes), out Dictionary<string, string> header);

        // Everything read is written again to the same bytes.
        Assert.Equal(bytes, Write(read, header));

        Assert.Equal("Sample", header["Name"]);
        Region region = Assert.Single(read.Regions);
        Assert.Single(read.TemplateRegions);
        Assert.Equal(Color.FromArgb(255, 255, 255, 0).ToArgb(), region.BackColor.ToArgb());
        // Label contents come back in label order, 0 then 1.
        Assert.Equal(new[] { 0, 1 }, region.LabelContents.Select(c => c.LabelNumber));

        Guid[] label0 = { sample.Text.ID, sample.Barcode.ID, sample.Line.ID, sample.Image.ID };
        // Label 0 keeps the order in which entities were added: text, barcode, line, image.
        Assert.Equal(label0, region.LabelContents.Find(0).LabelEntities.Select(e => e.ID));
        // Label 1 holds the text and the zone at top level; the zone's own lines are checked
        // through the zone below.
        Assert.Equal(new[] { sample.Text.ID, sample.Zone.ID }, region.LabelContents.Find(1).LabelEntities.Select(e => e.ID));

        var text = (RichTextEntity)region.Find(sample.Text.ID);
        Assert.Equal(sample.Text.Value, text.Value);
        Assert.True(text.Value.Paragraphs[1].Runs[0].Font.Bold);
        Assert.Equal("Cable", text.GetStringProperty("TEMPLATE_PROMPT"));
        Assert.Equal(new[] { 0, 1 }, text.Contents.Select(c => c.LabelNumber));

        var barcode = (BarcodeEntity)region.Find(sample.Barcode.ID);
        Assert.Equal("ABC-123", barcode.Value);
        Assert.Equal(BarcodeType.Code128, barcode.BarcodeType);
        Assert.Equal(sample.Barcode.GetBounds(), barcode.GetBounds());
        // The barcode's one caption must resolve to the text as it was read back.
        Assert.Equal(text, Assert.Single(barcode.GetAllHumanReadableEntities()));

        var line = (LineEntity)region.Find(sample.Line.ID);
        Assert.Equal(sample.Line.Point1, line.Point1);
        Assert.Equal(sample.Line.Point2, line.Point2);
        Assert.True(line.IsVisuallyEquivalent(sample.Line));

        var image = (ImageEntity)region.Find(sample.Image.ID);
        Assert.False(image.IsEmpty);
        Assert.Equal(sample.Image.GetBounds(), image.GetBounds());
        // The picture stored after reading must match bytes rebuilt from the same size and seed.
        Assert.Equal(UdfTestServices.MakeImage(200, 100, 7), image.GetBitmapImage(false, null, null).ImageAsPng);

        var zone = (ZoneContainerEntity)region.Find(sample.Zone.ID);
        Assert.Equal(ZoneId, zone.ZoneId);
        Assert.Equal(new[] { "line 0", "line 1" }, zone.LabelEntities.Cast<RichTextEntity>().Select(l => l.Value.Text));
        // Each zone line must be parented to the zone read back, not to the region.
        Assert.All(zone.LabelEntities, l => Assert.Same(zone, l.Parent));
        Assert.All(zone.LabelEntities, l => Assert.Equal(new[] { 1 }, l.Contents.Select(c => c.LabelNumber)));

        UdfDataScheme scheme = read.GetDataScheme(sample.Scheme.SchemeId);
        // The record is read after RefreshData.
        scheme.RefreshData();
        Assert.Equal("2024-03-01", scheme.GetRecordValue(0, 0).Text);
        Assert.True(text.IsDateTimeEntity(read));

        Assert.Equal(new byte[] { 1, 2, 3 }, read.ThumbnailView.ToArray());
        Assert.Single(read.AppData);
    }

    [Fact]
    public void TextWith300Properties_IsReadBackWithAllOfThem()
    {
        Sample sample = BuildSample();
        for (int i = 0; i < 300; i++)
            sample.Text.SetProperty("Key" + i, i);

        // Writes with no header at all.
        Design read = new UdfSerializer().Deserialize(new MemoryStream(Write(sample.Design, null)), out _);

        var text = (RichTextEntity)read.FirstSide.Find(sample.Text.ID);
        Assert.Equal(299, text.GetIntProperty("Key299"));
        Assert.Equal("Cable", text.GetStringProperty("TEMPLATE_PROMPT"));
    }

    [Fact]
    public void Clone_IsADesignOfItsOwnWithTheSameEntities()
    {
        Sample sample = BuildSample();

        // Changes the clone's text to show that the clone does not share the original's text
        // value.
        var clone = (Design)sample.Design.Clone();
        ((RichTextEntity)clone.FirstSide.Find(sample.Text.ID)).Value.Text = "changed";

        // Paragraphs of the original text read back joined by Environment.NewLine.
        Assert.Equal("Cable 12" + Environment.NewLine + "Room 3", sample.Text.Value.Text);
        // The clone keeps the same entity IDs, in the same order, on a separate region object.
        Assert.Equal(sample.Design.FirstSide.LabelEntities.Select(e => e.ID), clone.FirstSide.LabelEntities.Select(e => e.ID));
        Assert.NotSame(sample.Design.FirstSide, clone.FirstSide);
    }

    [Fact]
    public void Deserialize_StreamWithoutMarker_IsRejected()
    {
        var stream = new MemoryStream();
        // The stream holds only one length-prefixed string written by BinaryWriter, not a design
        // file.
        new BinaryWriter(stream).Write("not a label");

        Assert.Throws<InvalidFileFormatException>(() => new UdfSerializer().Deserialize(stream, out _));
    }

    [Fact]
    public void Deserialize_LabelNamingAnEntityThatIsNotInTheFile_IsRejected()
    {
        Sample sample = BuildSample();
        // The line stays on label 0 but no longer belongs to the region, so no object is written
        // for it.
        sample.Design.FirstSide.LabelEntities.Remove(sample.Line);
        byte[] bytes = Write(sample.Design, null);

        // Label 0 still lists the line's ID, but no object for it was written, so reading must
        // fail with InvalidFileFormatException.
        Assert.Throws<InvalidFileFormatException>(() => new UdfSerializer().Deserialize(new MemoryStream(bytes), out _));
    }

    [Fact]
    public void GetDesignThumbnail_ReadsTheThumbnailAlone()
    {
        byte[] bytes = Write(BuildSample().Design, new Dictionary<string, string> { ["Name"] = "x" });

        // Reads only the thumbnail: the design that comes back has the thumbnail bytes and no
        // regions.
        Design thumbnail = new UdfSerializer().GetDesignThumbnail(new MemoryStream(bytes));

        Assert.Equal(new byte[] { 1, 2, 3 }, thumbnail.ThumbnailView.ToArray());
        Assert.Empty(thumbnail.Regions);
        // The file's schema version can also be read on its own, and it matches the current
        // Design.UdfSchemaVersion.
        Assert.Equal(Design.UdfSchemaVersion, new UdfSerializer().GetFileUDFSchemaVersion(new MemoryStream(bytes)));
    }

    [Fact]
    public void UpdateHeaderData_LongerHeader_FileStillReads()
    {
        byte[] bytes = Write(BuildSample().Design, new Dictionary<string, string> { ["Name"] = "x" });
        var serializer = new UdfSerializer();

        // Both a longer value and a new key enlarge the header, so the thumbnail and the body must
        // still be found after it in the stream that is returned.
        Stream updated = serializer.UpdateHeaderData(new MemoryStream(bytes), new Dictionary<string, string> { ["Name"] = "a much longer name", ["Part"] = "M21-750" });

        Assert.Equal(new byte[] { 1, 2, 3 }, serializer.GetDesignThumbnail(updated).ThumbnailView.ToArray());
        Design read = serializer.Deserialize(updated, out Dictionary<string, string> header);
        Assert.Equal("M21-750", header["Part"]);
        // Label 0 must still hold its four entities after the header rewrite.
        Assert.Equal(4, read.FirstSide.LabelContents.Find(0).LabelEntities.Count);
    }

    [Fact]
    public void ImageOfASchema49File_KeepsItsInlinePicture()
    {
        ImageEntity image = BuildSample().Image;
        byte[] picture = UdfTestServices.MakeImage(200, 100, 7);
        var current = new MemoryStream();
        // Writes the image in the current layout first, then turns it into the schema 49 layout
        // below.
        image.Serialize(new UdfBinaryWriter(current), new UdfSerializationContext { UdfSchemaVersion = Design.UdfSchemaVersion });
        // Schema 49 ends the image with the picture's bytes where a newer file has the hash and
        // the binding fields.
        var newTail = new MemoryStream();
        // Writes the newer tail fields in the same order and encoding only to measure their
        // length.
        var tail = new UdfBinaryWriter(newTail);
        tail.Write(image.GetHashes().Single());
        tail.Write(image.DataSchemeId);
        tail.Write(image.DataColumn);
        tail.Write(image.DataRow);
        tail.Write(image.ColumnFormatIndex);
        tail.Write(image.IsUnique);
        var old = new MemoryStream();
        // Keeps everything before the tail: if the current image takes N bytes and the tail T, the
        // first N − T bytes are copied, and the picture stream is written after them.
        old.Write(current.ToArray(), 0, (int)(current.Length - newTail.Length));
        new UdfBinaryWriter(old).Write(new MemoryStream(picture));
        old.Position = 0;

        Region region = MakeCoreEntities.CreateNewRegion();
        region.OwnerDesign = new Design();
        // A new image in a region owned by a design is initialized before reading, then read as
        // schema 49.
        var read = new ImageEntity { ParentRegion = region };
        read.Initialize();
        read.Deserialize(new UdfBinaryReader(old), new UdfSerializationContext { UdfSchemaVersion = 49 });

        Assert.False(read.IsEmpty);
        Assert.Equal(picture, read.GetBitmapImage(false, null, null).ImageAsPng);
    }

    [Fact]
    public void CopyOfAnImageAtItsOriginalSize_KeepsThatSize()
    {
        // 200 x 100 pixels at 100 dpi.
        ImageEntity image = BuildSample().Image;
        // Keeping the original size makes the image's size come from its pixels, not from the 1 by
        // 1 rectangle it was created with.
        image.SizeType = SizingType.KeepOriginalSize;

        var copy = (ImageEntity)image.Clone();

        // 200 pixels / 100 dpi = 2.0 wide, and 100 / 100 = 1.0 high.
        Assert.Equal((2.0, 1.0), (copy.Width, copy.Height));
    }
}
