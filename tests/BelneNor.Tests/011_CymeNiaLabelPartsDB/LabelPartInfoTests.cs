/*
 * Tests LabelPartInfo against parts from the shared PartsFixture database. It covers
 * round-tripping through basic-data XML, cloning, clamping a label position, page length, copying
 * layout into a Region, and computing printable zones. The Round helper trims rectangles to four
 * decimal places so float arithmetic does not break equality.
 */
using System.Drawing;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using Xunit;

namespace BelneNor.Tests.LabelPartsDb;

public class LabelPartInfoTests
{
    [Fact]
    public void BasicDataKeepsThePartWithItsFamilyPrinterAndColours()
    {
        LabelPartInfo tape = PartsFixture.Load().GetLabelPartById(PartsFixture.Tape);

        string xml = tape.GetBasicDataXmlString();
        LabelPartInfo copy = LabelPartInfo.CreateFromBasicData(xml);

        // The Tags element must be present under Parts/Part in the XML. The copy keeps the family,
        // the single printer and the yellow colour of the second related part.
        Assert.NotNull(System.Xml.Linq.XDocument.Parse(xml).Root?.Element("Parts")?.Element("Part")?.Element("Tags"));
        Assert.Equal((tape.Id, tape.Name, tape.Height, tape.IsContinuous), (copy.Id, copy.Name, copy.Height, copy.IsContinuous));
        Assert.Equal("Continuous", copy.FamilyInfo.Name);
        Assert.Equal("M611", copy.PrinterTypes.Single().Name);
        Assert.Equal(Color.FromArgb(255, 255, 0), copy.RelatedParts[1].Color.Color);
    }

    [Fact]
    public void CloneCopiesZonesSoTheOriginalKeepsItsOwn()
    {
        LabelPartInfo flag = PartsFixture.Load().GetLabelPartById(PartsFixture.Flag);

        // Zones and related parts are copied, so editing the clone leaves the flag's zone height
        // at 5000 and its YNumber at 200001. Each copied zone points back to the clone, while
        // printer types remain the same shared instances.
        LabelPartInfo clone = flag.Clone();
        clone.Zones[0].Height = 1;
        clone.RelatedParts[0].YNumber = "X";

        Assert.Equal(5000, flag.Zones[0].Height);
        Assert.Equal("200001", flag.RelatedParts[0].YNumber);
        Assert.Same(clone, clone.Zones[0].ParentLabelPart);
        Assert.Same(flag.PrinterTypes[0], clone.PrinterTypes[0]);
    }

    /// <summary>
    /// With a part 5000 wide and UnPrintableLeft 400, offset 0 moves to 400 and width 5000 shrinks
    /// to 4600, so the label ends at 5000. Offset 3000 with width 4000 would end at 7000, so width
    /// is cut to 2000. Height stays 3000 in each case.
    /// </summary>
    [Theory]
    [InlineData(0, 5000, 400, 4600)]      // pushed off the unprintable strip, kept inside the edge
    [InlineData(1000, 2000, 1000, 2000)]  // inside the printable band: unchanged
    [InlineData(3000, 4000, 3000, 2000)]  // cut at the part's edge
    public void AdjustLabelPositionKeepsThePositionInThePrintableBand(int offsetX, int width, int expectedX, int expectedWidth)
    {
        var part = new LabelPartInfo { Width = 5000, Height = 20000, UnPrintableLeft = 400 };
        var position = new LabelPosition { offsetX = offsetX, width = width, height = 3000 };

        part.AdjustLabelPosition(ref position);

        Assert.Equal((expectedX, expectedWidth, 3000), (position.offsetX, position.width, position.height));
    }

    [Fact]
    public void PageLengthAddsLeaderAndTrailerUnlessTheTrailerIsLeftOff()
    {
        LabelPartInfo tape = PartsFixture.Load().GetLabelPartById(PartsFixture.Tape);

        // Leaving off the trailer shortens the tape's page length from 2.3 to 2.15. The printable
        // width reads 0.46 with the trailer off.
        Assert.Equal(2.3, tape.LabelPageLength, 6);
        tape.DontPrintTrailer = true;
        Assert.Equal(2.15, tape.LabelPageLength, 6);
        Assert.Equal(0.46, tape.LabelPagePrintableWidth, 6);
    }

    [Fact]
    public void RegionTakesThePartLayoutAndThePrinterAdjustment()
    {
        LabelPartInfo twin = PartsFixture.Load().GetLabelPartById(PartsFixture.FlagTwin);
        var region = new Region();

        twin.UpdateRegionFromPartInfo(region, "M610");

        // The FlagTwin's M610 printer adjustment has MarginLeft 500, seen here as 0.05. The region
        // width of 1.05 is therefore that margin plus the 1.0 sub-label width. Called without a
        // printer name, the margin goes back to 0.
        Assert.Equal((0.05, 1.0, 1.5), (region.PageProperties.LeftMargin, region.PageProperties.SubLabelWidth, region.PageProperties.SubLabelHeight));
        Assert.Equal((1.05, 1.5), (region.Width, region.Height));
        Assert.Equal(PageOrientation.Portrait, region.PageProperties.PageOrientation);

        twin.UpdateRegionFromPartInfo(region);
        Assert.Equal(0.0, region.PageProperties.LeftMargin);
    }

    [Fact]
    public void PrintableZonesOfALandscapePartAreTurnedAndFollowTheLabelLength()
    {
        LabelPartInfo tape = PartsFixture.Load().GetLabelPartById(PartsFixture.Tape);
        var content = new LabelContent(0) { OverrideLabelLength = 30000 };

        // For this landscape tape the zone is turned: the overridden label length of 30000 becomes
        // a width of 3, and the printable width 0.46 becomes the height. The zone id is the empty
        // Guid.
        ZoneInfo zone = tape.GetPrintableZoneBoundsInInchesForLabelContent(false, content).Single();

        Assert.Equal(Guid.Empty, zone.ZoneID);
        Assert.Equal(new RectangleF(0, 0.04f, 3f, 0.46f), Round(zone.Bounds));
    }

    [Fact]
    public void OnlyPrintableZonesCountAndPreprintedGraphicsAreCutOut()
    {
        LabelPartInfo flag = PartsFixture.Load().GetLabelPartById(PartsFixture.Flag);
        var content = new LabelContent(0);
        var graphic = new RectangleEntity { Position = new PointF(0, 0), Width = 1, Height = 0.2 };
        graphic.SetProperty("IsPrePrintedImage", true);
        content.LabelEntities.Add(graphic);

        // Only the flag's printable zone, 1 by 0.5, is returned. With the cut-out flag set, the
        // preprinted 0.2-high graphic at the top moves the zone's start down to 0.2 and leaves a
        // height of 0.3.
        Assert.Equal(new[] { new RectangleF(0, 0, 1, 0.5f) }, flag.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(false, content).Select(Round));
        Assert.Equal(new[] { new RectangleF(0, 0.2f, 1, 0.3f) }, flag.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(true, content).Select(Round));
    }

    [Theory]
    [InlineData("M61-C-342-YL", null, true, "M61-C-342-YL")]
    [InlineData("OTHER", "100001", true, "M61-C-342")]
    [InlineData("OTHER", "999", false, null)]
    public void PrinterPartNamesMatchThePartOrItsRelatedParts(string name, string yNumber, bool matches, string related)
    {
        LabelPartInfo tape = PartsFixture.Load().GetLabelPartById(PartsFixture.Tape);

        Assert.Equal(matches, tape.MatchesPrinterPartName(name, yNumber, out string relatedName));
        Assert.Equal(related, relatedName);
    }

    private static RectangleF Round(RectangleF r) =>
        new((float)Math.Round(r.X, 4), (float)Math.Round(r.Y, 4), (float)Math.Round(r.Width, 4), (float)Math.Round(r.Height, 4));
}
