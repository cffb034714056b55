/*
 * Builds US pipe markers, a general one from the shipped tables and ammonia ones, into new
 * regions, then checks the colours, sizes, order and positions of the entities created. The
 * constructor registers the rendering services that Build uses. Tests in the DI collection run one
 * at a time with the others in that collection. NewAmmoniaBuilder and BuildOnA24InchMarker share
 * the ammonia setup: a right-hand arrow on a 2.25 by 24 region.
 */
using System.Drawing;
using BelneNor.Tests.Renderers;
using CymeNia.Common;
using CymeNia.UDF;
using Pipemarkers;
using Pipemarkers.PipemarkerDataAccessLayer;
using Pipemarkers.UsPipemarker;
using Xunit;

namespace BelneNor.Tests.Pipemarkers;

[Collection(nameof(DI))]
public class UsPipemarkerTests
{
    public UsPipemarkerTests()
    {
        RenderTestServices.Register();
    }

    [Fact]
    public void UsMarker_TakesItsSizeFromThePipeDiameterAndItsColoursFromTheContent()
    {
        // Finds the classification by chemical name, its colours under the named norm, and the
        // size row by its diameter-range text; Single fails if a lookup matches no row or more
        // than one.
        var dataAccess = (IPipeMarkerDataAccess)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.US, PipemarkerTestData.Open(), out string error);
        Assert.Equal(string.Empty, error);
        PipemarkerClassification classification = dataAccess.GetClasificationFromChemicalName("Acetone");
        PipemarkerColorScheme colours = classification.ColorNorms.Single(n => n.Name == "ASME A13.1").ColorScheme;
        StandardPipemarkerDimension size = dataAccess.ColorNormStandard.StandardDimensions.Single(d => d.PipeDiameter == "2 1/2\" - 6\"");

        var builder = new PipemarkerBuilderUsStandard
        {
            FirstLegendLine = "ACETONE",
            TapeColor = colours.TapeColor,
            RibbonColor = colours.RibbonColor,
            ImagePathCollection = new List<string>(),
            PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = size.PipemarkerWidth,
            PipemarkerHeight = size.PipemarkerWidth,
            PipemarkerLength = size.PipemarkerLength,
            TextHeight = size.TextHeight,
            ImageHeight = 1.5,
            LeftImageMargin = 0.25,
            ArrowDirection = ArrowDirection.Right,
            IncludeRightArrow = true,
            IsBackgroundColorPrinted = true,
        };
        Region region = MakeCoreEntities.CreateNewRegion();
        // The region is sized from the same table row that the builder's dimensions come from.
        MakeCoreEntities.SetupDefaultRegion(size.PipemarkerWidth, size.PipemarkerLength, region);

        builder.Build(region);

        Assert.Equal("Flammable fluids", classification.ContentsCategory);
        // After Build, the region carries the acetone scheme's colours: 255, 210, 0 behind black.
        Assert.Equal(Color.FromArgb(255, 255, 210, 0), region.BackColor);
        Assert.Equal(Color.FromArgb(255, 0, 0, 0), region.ForeColor);
        var entities = region.LabelEntities.GetAllEntities().ToList();
        var background = entities.OfType<RectangleEntity>().Single();
        // The background rectangle is inset from the full marker: 12 − 0.1 = 11.9 long and 2.25 −
        // 0.125 = 2.125 high. This requires the size row to give length 12 and width 2.25.
        Assert.Equal(12 - 0.1, background.Width, 4);
        Assert.Equal(2.25 - 0.125, background.Height, 4);
        Assert.Equal(region.BackColor, background.BackColor);

        EntityBase arrow = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleRightRightSideArrow);
        // The arrow starts at 12 − 1.5 − 0.25 = 10.25, the marker length less the builder's
        // ImageHeight and LeftImageMargin, and it is not rotated.
        Assert.Equal(12 - 1.5 - 0.25, arrow.Position.X, 4);
        Assert.Equal(0, arrow.Rotation);

        var legend = entities.OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.FirstLegendLine);
        Assert.Equal("ACETONE", legend.Value.Text);
        // The legend is drawn in the region's fore colour. The font-size check below works out to
        // 1.25 × 96 × 100 / 72 ≈ 166.67.
        Assert.Equal(region.ForeColor, legend.ForeColor);
        // The letters are the table's text height: a font whose capitals stand 1.25 inches tall.
        Assert.Equal(1.25 * 96 * 100 / 72, legend.Value.Paragraphs[0].Runs[0].Font.Size, 4);
        // The legend is centred between the marker's left end and the arrow, and stays on the band.
        Assert.True(legend.Position.X > 0 && legend.Position.X + legend.Width < arrow.Position.X);
        // The legend must fit vertically inside the 2.25 band.
        Assert.True(legend.Position.Y >= 0 && legend.Position.Y + legend.Height <= 2.25);
    }

    [Fact]
    public void AmmoniaMarker_ShowsTheStateAndPressureBoxesInTheirColours()
    {
        var builder = NewAmmoniaBuilder();
        Region region = BuildOnA24InchMarker(builder);

        // Group entities are listed first, followed by their members, so boxes and texts inside
        // groups are searched too.
        var entities = region.LabelEntities.GetAllEntities().SelectMany(e => e is GroupEntity g ? g.EntityList.Prepend(e) : new[] { e }).ToList();
        // Keeps only the letters, so spacing, punctuation and line breaks inside a box do not
        // affect the check.
        string Letters(string name) => string.Concat(entities.OfType<RichTextEntity>().Single(e => e.Name == name).Value.Text.Where(char.IsLetter));
        // Finds the one rectangle filled with a given colour, and fails if there is none or more
        // than one.
        RectangleEntity Box(Color colour) => entities.OfType<RectangleEntity>().Single(r => r.BackColor == colour);

        // The ammonia standard: black on orange, the liquid state in a yellow box before the
        // legend and the high pressure in a red box after it, the flow arrow at the right end.
        Assert.Equal(Color.FromArgb(255, 255, 100, 0), region.BackColor);
        Assert.Equal(Color.FromArgb(255, 0, 0, 0), region.ForeColor);
        Assert.Equal("L", Letters("state2"));
        Assert.Equal("HP", Letters("pressure"));
        RectangleEntity state = Box(Color.FromArgb(255, 255, 205, 0));
        RectangleEntity pressure = Box(Color.FromArgb(255, 200, 31, 31));
        var legend = entities.OfType<RichTextEntity>().Single(e => e.Name == "ammonia");
        Assert.Equal(global::Pipemarkers.UsPipemarker.Chemicals.Ammonia, legend.Value.Text);
        // Left to right: the state box ends before the legend, the legend before the pressure box,
        // and the arrow lies after the pressure box within the 24-inch length.
        Assert.True(state.Position.X + state.Width <= legend.Position.X);
        Assert.True(legend.Position.X + legend.Width <= pressure.Position.X);
        EntityBase arrow = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleRightRightSideArrow);
        Assert.True(arrow.Position.X > pressure.Position.X + pressure.Width && arrow.Position.X + arrow.Width <= 24);
    }

    [Fact]
    public void AmmoniaMarker_WithArrowsAtBothEndsShowsTheAbbreviationsOnceAndALeftArrowOnTheLeft()
    {
        var builder = NewAmmoniaBuilder();
        builder.Abbreviations = "HTD";
        // Adds a left arrow and an abbreviation to the standard ammonia marker.
        builder.IncludeLeftArrow = true;
        Region region = BuildOnA24InchMarker(builder);

        var entities = region.LabelEntities.GetAllEntities().ToList();
        // With arrows at both ends, the abbreviations text still appears only once.
        Assert.Single(entities.OfType<RichTextEntity>(), e => e.Name == "abbreviations");
        EntityBase right = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleRightRightSideArrow);
        // The left arrow is the other PolyPolyLineEntity; this relies on the marker holding
        // exactly two of them.
        EntityBase left = entities.OfType<PolyPolyLineEntity>().Single(e => e != right);
        Assert.Equal(180, left.Rotation);
        Assert.True(left.Position.X + left.Width < right.Position.X);
    }

    [Fact]
    public void UsMarkerWithLegendAndNoImageCollection_IsBuiltWithItsLegend()
    {
        var builder = new PipemarkerBuilderUsStandard
        {
            FirstLegendLine = "ACETONE",
            PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = 2.25,
            PipemarkerHeight = 2.25,
            PipemarkerLength = 12,
            TextHeight = 1.25,
            ImageHeight = 1.5,
            LeftImageMargin = 0.25,
            ArrowDirection = ArrowDirection.Right,
            IncludeRightArrow = true,
        };
        Region region = MakeCoreEntities.CreateNewRegion();
        MakeCoreEntities.SetupDefaultRegion(2.25, 12, region);

        builder.Build(region);

        var legend = region.LabelEntities.GetAllEntities().OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.FirstLegendLine);
        Assert.Equal("ACETONE", legend.Value.Text);
    }

    /// <summary>An ammonia marker for a high-pressure liquid, its flow arrow at the right end.</summary>
    private static global::Pipemarkers.UsPipemarker.AmmoniaStandard.PipemarkerAmmoniaBuilder NewAmmoniaBuilder() => new()
    {
        State = global::Pipemarkers.UsPipemarker.AmmoniaStandard.PhysicalStates.Liquid,
        PressureLevel = global::Pipemarkers.UsPipemarker.AmmoniaStandard.PressureLevels.High,
        SizeGroup = "2-7",
        IsInchesMeasure = true,
        ImagePathCollection = new List<string>(),
        PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
        PipemarkerWidth = 2.25,
        PipemarkerHeight = 2.25,
        PipemarkerLength = 24,
        TextHeight = 1.25,
        ImageHeight = 1.5,
        LeftImageMargin = 0.25,
        ArrowDirection = ArrowDirection.Right,
        IncludeRightArrow = true,
    };

    /// <summary>
    /// Builds the ammonia marker on a 2.25 by 24 region and returns that region for inspection.
    /// </summary>
    private static Region BuildOnA24InchMarker(global::Pipemarkers.UsPipemarker.AmmoniaStandard.PipemarkerAmmoniaBuilder builder)
    {
        Region region = MakeCoreEntities.CreateNewRegion();
        MakeCoreEntities.SetupDefaultRegion(2.25, 24, region);
        builder.Build(region);
        return region;
    }
}
