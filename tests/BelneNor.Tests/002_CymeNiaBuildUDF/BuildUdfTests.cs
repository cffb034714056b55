/*
 * Tests the design-building helpers on regions, designs, entities and polylines. A part from the
 * parts fixture sizes a region, and texts and frames are placed on it. Each shape builder must
 * give a fixed point count inside its bounds. A star's tips must lie farther from the centre than
 * its notches, and an arrow drawn at an angle must move its tip. Template texts carry a prompt
 * shown as an italic hint, and pick lists are kept per locale.
 */
using System.Drawing;
using BelneNor.Tests.LabelPartsDb;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using Xunit;
using Build = CymeNia.BuildUDF.BuildUDF;
using BuildTemplate = CymeNia.BuildUDF.TemplateObjectHelper;

namespace BelneNor.Tests.BuildUdf;

public class BuildUdfTests
{
    [Fact]
    public void BuildsALabelDesignOnAPart()
    {
        LabelPartInfo part = PartsFixture.Load().GetLabelPartByName("M61-FLAG-1");
        Region region = Build.CreateNewRegion();
        // The part's size goes onto the region; the asserts below expect 1 by 1.5 for both the
        // region and its sub-label.
        part.UpdateRegionFromPartInfo(region);
        Design design = Build.CreateNewDesign(region);

        // The true argument is what the IsWrapText assertion checks.
        RichTextEntity text = Build.CreateText(region, new RectangleF(0.1f, 0.1f, 0.8f, 0.3f), new UdfFont { Size = 12 }, "CABLE 7", true, new LabelPlacementParam());
        region.AddLabelEntity(text, 0);
        // No AddLabelEntity follows, so the assertion on LabelEntities expects CreateRectangle
        // itself to place the frame on the region.
        RectangleEntity frame = Build.CreateRectangle(region, new RectangleF(0, 0, 1, 1.5f));

        Assert.Same(design, region.OwnerDesign);
        Assert.Equal((1.0, 1.5), (region.Width, region.Height));
        Assert.Equal((1.0, 1.5), (region.PageProperties.SubLabelWidth, region.PageProperties.SubLabelHeight));
        Assert.Equal("CABLE 7", text.Value.Text);
        Assert.True(text.IsWrapText);
        // Width and Height are doubles, so they are cast to float to compare position and size as
        // one rectangle.
        Assert.Equal(new RectangleF(0.1f, 0.1f, 0.8f, 0.3f), new RectangleF(text.Position, new SizeF((float)text.Width, (float)text.Height)));
        Assert.Contains(text, region.LabelContents.Find(0).LabelEntities);
        Assert.Contains(frame, region.LabelEntities);
    }

    [Fact]
    public void DefaultRegionIsOneLandscapeLabelFillingThePage()
    {
        Region region = Build.CreateNewRegion();

        // A 2 by 0.5 label is wider than tall, and the asserts expect landscape with one label
        // across and one down.
        Build.SetupDefaultRegion(2, 0.5, region);

        Assert.Equal(PageOrientation.Landscape, region.PageProperties.PageOrientation);
        Assert.Equal((2.0, 0.5, 1, 1), (region.PageProperties.SubLabelWidth, region.PageProperties.SubLabelHeight, region.PageProperties.HorizontalQty, region.PageProperties.VerticalQty));
    }

    /// <summary>
    /// Each shape's name is paired with the point count its polyline must have, such as 6 for a
    /// six-sided polygon.
    /// </summary>
    public static TheoryData<string, int> Shapes => new()
    {
        { "star", 10 }, { "seal", 32 }, { "arrow", 9 }, { "arrow30", 10 }, { "cross", 12 }, { "polygon6", 6 }, { "diamond", 5 },
    };

    [Theory]
    [MemberData(nameof(Shapes))]
    public void ShapesHaveTheirPointsInsideTheirBounds(string shape, int points)
    {
        // The bounds span x from 1 to 4 and y from 2 to 4.
        var bounds = new RectangleF(1, 2, 3, 2);
        PolyLine line = shape switch
        {
            "star" => Build.BuildStarPolyline(bounds),
            "seal" => Build.BuildSealPolyline(bounds),
            "arrow" => Build.BuildArrowPolyline(bounds),
            "arrow30" => Build.BuildArrowPolyline(bounds, 30),
            "cross" => Build.BuildCrossPolyline(bounds),
            "polygon6" => Build.CreatePolygonLine(bounds, 6, 0),
            _ => Build.BuildDiamondPolyline(bounds),
        };

        Assert.Equal(points, line.Points.Count);
        // RectangleF.Contains excludes the right and bottom edges, so a point exactly at x = 4
        // would fail. Growing by 0.001 on each side gives 0.999 to 4.001 and allows for float
        // rounding.
        var grown = RectangleF.Inflate(bounds, 0.001f, 0.001f);
        Assert.All(line.Points, p => Assert.True(grown.Contains(p), $"{p} outside {bounds}"));
    }

    [Fact]
    public void StarTipsAndNotchesAlternateOnTwoEllipses()
    {
        PolyLine star = Build.BuildStarPolyline(new RectangleF(0, 0, 2, 2));
        var center = new PointF(1, 1);
        double Distance(PointF p) => Math.Sqrt(Math.Pow(p.X - center.X, 2) + Math.Pow(p.Y - center.Y, 2));

        // Even indices are taken as tips and odd ones as notches; every tip must be farther from
        // (1, 1) than any notch.
        double[] tips = star.Points.Where((_, i) => i % 2 == 0).Select(Distance).ToArray();
        double[] notches = star.Points.Where((_, i) => i % 2 == 1).Select(Distance).ToArray();

        Assert.True(tips.Min() > notches.Max());
    }

    [Fact]
    public void ArrowAtAnAngleTurnsItsHeadOnly()
    {
        var bounds = new RectangleF(0, 0, 4, 2);

        PolyLine straight = Build.BuildArrowPolyline(bounds, 0);
        PolyLine bent = Build.BuildArrowPolyline(bounds, 30);

        // On the 4 by 2 bounds, (4, 1) is the middle of the right edge, where the straight arrow's
        // seventh point lies.
        Assert.Equal(new PointF(4, 1), straight.Points[6]);
        Assert.NotEqual(straight.Points[6], bent.Points[6]);
    }

    [Fact]
    public void TemplateTextAsksItsPromptAndShowsItAsItalicHint()
    {
        Region region = Build.CreateNewRegion();
        Build.CreateNewDesign(region);

        // The text is empty and not wrapped, with the prompt as its one meaningful argument.
        RichTextEntity text = Build.CreateTemplateText(region, new RectangleF(0, 0, 1, 0.2f), new UdfFont { Size = 10 }, "", false, "Cable number?", new LabelPlacementParam());

        Assert.True(BuildTemplate.IsTemplateText(text));
        Assert.Equal("Cable number?", BuildTemplate.GetTemplatePrompt(text));
        Assert.Equal("Cable number?", text.HintText.Text);
        // The hint must be exactly one paragraph with one run, and that run must be italic.
        Assert.True(text.HintText.Paragraphs.Single().Runs.Single().Font.Italic);
    }

    [Fact]
    public void PickListKeepsItsValuesPerLocaleAndClearsThemAll()
    {
        var entity = new RectangleEntity();
        BuildTemplate.SetHasPickList(entity, true);

        BuildTemplate.SetPickList(entity, new Dictionary<string, IEnumerable<string>> { ["en"] = new[] { "A", "B" }, ["de"] = new[] { "C" } });
        IDictionary<string, IEnumerable<string>> read = BuildTemplate.GetPickList(entity);
        // Passing null clears every locale. The asserts on read come after this, so they expect
        // the earlier result to be unaffected by the clear.
        BuildTemplate.SetPickList(entity, null);

        Assert.Equal(new[] { "A", "B" }, read["en"]);
        Assert.Equal(new[] { "C" }, read["de"]);
        Assert.Empty(BuildTemplate.GetPickList(entity));
        // Each locale's values are checked as a string property named PICKLIST_ plus the locale.
        Assert.False(entity.ContainsStringPropertyKey("PICKLIST_en"));
    }
}
