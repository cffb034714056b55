/*
 * Tests how a Region spreads entities over numbered labels. LabelContents holds one content per
 * label number, each entity's Contents lists the labels it is on, and region.LabelEntities lists
 * each entity once. Zone tests add a ZoneContainerEntity and rich text lines tied to it by ZoneId;
 * the lines are ordered by LineNumber. Other tests cover deletion and restore, wire mark
 * repetition, label insertion, template items and labels for data rows. Each test builds its own 4
 * x 2 region in a new design, so no state is shared.
 */
using System.Drawing;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using PE.UDF.Extension_Methods;
using Xunit;

namespace BelneNor.Tests.Udf;

public class RegionTests
{
    /// <summary>
    /// Ties AddZone and AddLine together. Copies of the zone on other labels keep this id.
    /// </summary>
    private static readonly Guid ZoneId = new("0B8F0C2D-6E1A-4D3B-A5C7-9E2F4D6B8A10");

    /// <summary>
    /// The region is added to a design so that design-level calls (templates, data labels) reach it
    /// through OwnerDesign.
    /// </summary>
    private static Region NewRegion()
    {
        var design = new Design();
        Region region = MakeCoreEntities.CreateNewRegion();
        MakeCoreEntities.SetupDefaultRegion(4, 2, region);
        region.OwnerDesign = design;
        design.Regions.Add(region);
        return region;
    }

    /// <summary>
    /// The zone spans the 4-inch label width at the given height and is created through
    /// EntityFactory.
    /// </summary>
    private static ZoneContainerEntity AddZone(Region region, int labelNumber, double height)
    {
        var zone = (ZoneContainerEntity)EntityFactory.GetLabelObject(UDFGuids.ZoneContainer);
        zone.ZoneId = ZoneId;
        zone.Width = 4;
        zone.Height = height;
        region.AddLabelEntity(zone, labelNumber);
        return zone;
    }

    /// <summary>
    /// Each line is 0.5 high and is placed by ZoneId rather than by position. LineNumber, not call
    /// order, sets its place in the zone.
    /// </summary>
    private static RichTextEntity AddLine(Region region, int labelNumber, int lineNumber, string text)
    {
        RichTextEntity line = MakeCoreEntities.CreateRichText(region, new PointF(), text);
        line.LineNumber = lineNumber;
        line.Height = 0.5;
        region.AddLabelEntity(line, labelNumber, ZoneId);
        return line;
    }

    [Fact]
    public void AddLabelEntity_EveryNthLabel_PutsOneEntityOnEachOfThem()
    {
        Region region = NewRegion();
        LineEntity line = MakeCoreEntities.CreateLine(region, new PointF(0, 0), new PointF(1, 1));

        // Labels 0 to 6 every third label gives 0, 3 and 6.
        region.AddLabelEntity(line, 0, 6, 3, LabelProcessingDirection.Horizontal, 1);

        Assert.Equal(new[] { 0, 3, 6 }, line.Contents.Select(c => c.LabelNumber));
        Assert.Equal(new[] { 0, 3, 6 }, region.LabelContents.Select(c => c.LabelNumber));
        // The entity is on three labels yet appears once in the region's list.
        Assert.Same(line, Assert.Single(region.LabelEntities));
        Assert.Equal(6, region.LabelContents.LastPrintableLabelNbr);
    }

    [Fact]
    public void RemoveLabelEntity_FromItsLastLabel_TakesItOutOfTheRegion()
    {
        Region region = NewRegion();
        LineEntity line = MakeCoreEntities.CreateLine(region, new PointF(0, 0), new PointF(1, 1));
        region.AddLabelEntity(line, new[] { 0, 1 });

        // Removing the line from label 1 also drops label 1's content, but the line stays in the
        // region while label 0 holds it.
        region.RemoveLabelEntity(line, 1, true, false);
        Assert.Equal(new[] { 0 }, region.LabelContents.Select(c => c.LabelNumber));
        Assert.Contains(line, region.LabelEntities);

        // After its last label is removed, the line has no contents and leaves the region's list,
        // but label 0's content remains.
        region.RemoveLabelEntity(line, 0, false, false);
        Assert.Empty(line.Contents);
        Assert.Empty(region.LabelEntities);
        Assert.Single(region.LabelContents);
    }

    [Fact]
    public void ZoneLines_StandInLineOrderOnTheLabelsOfTheirZone()
    {
        Region region = NewRegion();
        ZoneContainerEntity zone = AddZone(region, 0, 2);
        // Added second-first to show that LineNumber sets the order.
        RichTextEntity second = AddLine(region, 0, 1, "second");
        RichTextEntity first = AddLine(region, 0, 0, "first");

        Assert.Equal(new[] { first, second }, zone.LabelEntities);
        Assert.All(zone.LabelEntities, l => Assert.Same(zone, l.Parent));
        // The zone id can be found from a line alone.
        Assert.Equal(ZoneId, region.LabelContents.FindZoneIdByLabelEntity(first));

        // A label without the zone gets an empty copy of it.
        RichTextEntity other = AddLine(region, 1, 0, "other");
        // Label 1's copy of the zone, holding only the line added there.
        ZoneContainerEntity copy = region.GetZoneContainer(ZoneId, 1, false);
        Assert.NotSame(zone, copy);
        Assert.Equal(new[] { other }, copy.LabelEntities);
        Assert.Equal(new[] { 1 }, other.Contents.Select(c => c.LabelNumber));
    }

    [Fact]
    public void DeletedZoneLine_IsRemovedAndPutBack()
    {
        Region region = NewRegion();
        ZoneContainerEntity zone = AddZone(region, 0, 2);
        AddLine(region, 0, 0, "first");
        RichTextEntity second = AddLine(region, 0, 1, "second");
        DeletedEntity deleted = second.CreateDeletedEntity();

        deleted.RemoveEntityFromRegion();
        Assert.Single(zone.LabelEntities);
        Assert.Empty(second.Contents);

        deleted.AddEntityToRegion();
        Assert.Equal(new[] { "first", "second" }, zone.LabelEntities.Cast<RichTextEntity>().Select(l => l.Value.Text));
        Assert.Equal(new[] { 0 }, second.Contents.Select(c => c.LabelNumber));
    }

    [Fact]
    public void StartWireMark_RepeatsTheUsedLinesDownTheZone()
    {
        Region region = NewRegion();
        ZoneContainerEntity zone = AddZone(region, 0, 2);
        RichTextEntity original = AddLine(region, 0, 0, "W-12");
        // The second line is empty, so only "W-12" is a used line.
        AddLine(region, 0, 1, string.Empty);

        // The zone height 2 holds four 0.5 lines at Y 0, 0.5, 1 and 1.5. The empty line is
        // replaced, and each copy gets its own ID.
        zone.StartWireMark();

        List<RichTextEntity> lines = zone.LabelEntities.Cast<RichTextEntity>().ToList();
        Assert.Equal(new[] { "W-12", "W-12", "W-12", "W-12" }, lines.Select(l => l.Value.Text));
        Assert.Equal(4, lines.Select(l => l.ID).Distinct().Count());
        Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f }, lines.Select(l => l.Position.Y));
        Assert.All(lines.Skip(1), l => Assert.True(l.IsWiremarkGenerated()));
        // The generated lines point back to the line they repeat.
        Assert.Same(original, lines[3].GetOriginalEntity());
    }

    [Fact]
    public void InsertLabelFromLabel_MovesLaterLabelsAndCopiesTheZonesBlank()
    {
        Region region = NewRegion();
        AddZone(region, 0, 2);
        AddLine(region, 0, 0, "text");
        LineEntity onLabel1 = MakeCoreEntities.CreateLine(region, new PointF(0, 0), new PointF(1, 1));
        region.AddLabelEntity(onLabel1, 1);

        // A label is inserted at 1 from label 0. The label that was 1 becomes 2, and the new label
        // gets a copy of label 0's zone whose line is blank.
        LabelContent inserted = region.LabelContents.InsertLabelFromLabel(region, 0, 1);

        Assert.Equal(new[] { 0, 1, 2 }, region.LabelContents.Select(c => c.LabelNumber));
        Assert.Equal(new[] { 2 }, onLabel1.Contents.Select(c => c.LabelNumber));
        ZoneContainerEntity zoneCopy = inserted.LabelEntities.OfType<ZoneContainerEntity>().Single();
        Assert.Equal(ZoneId, zoneCopy.ZoneId);
        Assert.Equal(string.Empty, ((RichTextEntity)Assert.Single(zoneCopy.LabelEntities)).Value.Text);
    }

    [Fact]
    public void TemplateItemsAddedToANewLabel_ComeWithTheZonesOfLabel0()
    {
        Region region = NewRegion();
        AddZone(region, 0, 2);
        AddLine(region, 0, 0, "text");
        Region template = MakeCoreEntities.CreateNewRegion();
        template.OwnerDesign = region.OwnerDesign;
        // The template region sits in the same design and holds one line on its label 0.
        region.OwnerDesign.TemplateRegions.Add(template);
        template.AddLabelEntity(MakeCoreEntities.CreateLine(template, new PointF(0, 0), new PointF(1, 1)), 0);

        // The new label 1 gets the template's line plus the zones of label 0.
        region.OwnerDesign.AddTemplateItemsToNewLabels(1, 1, false);

        LabelContent label1 = region.LabelContents.Find(1);
        Assert.Equal(ZoneId, label1.LabelEntities.OfType<ZoneContainerEntity>().Single().ZoneId);
        Assert.Single(label1.LabelEntities.OfType<LineEntity>());
    }

    [Fact]
    public void LabelsForDataFromLabel1WithStep2_StartAtLabel0()
    {
        Region region = NewRegion();

        // Asking for label 1 with 2 gives contents 0 and 1, read sorted: the run starts at label
        // 0, not at 1.
        region.OwnerDesign.CreateLabelContentsForData(new List<int> { 1 }, 2);

        Assert.Equal(new[] { 0, 1 }, region.LabelContents.Select(c => c.LabelNumber).OrderBy(n => n));
    }
}
