/*
 * Builds pipe markers for several standards on fresh regions and checks the colours, entities and
 * positions each builder lays down. Each test takes sizes and colours from PipemarkerTestData
 * through PipemarkerDataAccessFactory, or sets them directly. It then fills a builder, builds onto
 * a region from NewRegion, and finds the region's label entities by the names in the builder's
 * naming convention. The constructor registers the rendering test services before each test. The
 * DI collection keeps these tests from running in parallel with other tests in that collection,
 * since they share the container.
 */
using System.Drawing;
using BelneNor.Tests.Renderers;
using CymeNia.Common;
using CymeNia.UDF;
using Pipemarkers;
using Pipemarkers.ArrowTape;
using Pipemarkers.PipemarkerDataAccessLayer;
using Pipemarkers.UkPipemarker;
using Xunit;

namespace BelneNor.Tests.Pipemarkers;

[Collection(nameof(DI))]
public class PipemarkerStandardsTests
{
    public PipemarkerStandardsTests()
    {
        // xUnit creates a new instance for each test, so the services are registered again before
        // every one.
        RenderTestServices.Register();
    }

    /// <summary>
    /// The label a marker is built on, as the app makes it from the supply: as wide as the tape
    /// and as long as the marker.
    /// </summary>
    private static Region NewRegion(double width, double length)
    {
        // Links the region and a new design both ways: through OwnerDesign, and through the
        // design's region list.
        var design = new Design();
        Region region = MakeCoreEntities.CreateNewRegion();
        MakeCoreEntities.SetupDefaultRegion(width, length, region);
        region.OwnerDesign = design;
        design.Regions.Add(region);
        return region;
    }

    /// <summary>
    /// Copies the label entities into a list so a test can filter and index them more than once.
    /// </summary>
    private static List<EntityBase> Entities(Region region) => region.LabelEntities.GetAllEntities().ToList();

    [Fact]
    public void ArrowTape_RepeatsTheFlowArrowAlongTheTapeInTheContentsColours()
    {
        // The factory picks the data access layer for the standard and reports problems through
        // error; an empty error means the data loaded.
        var dataAccess = (SymbolArrowmarkerDataAccessLayer)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.EuropeanCLP, PipemarkerTestData.OpenSymbolArrow(), out string error);
        Assert.Equal(string.Empty, error);
        // The US table in the symbol and arrow data gives Cooling Water green tape (0,122,61) and
        // a white ribbon.
        SymbolArrowmarkerClassification classification = dataAccess.GetClasificationFromChemicalName("Cooling Water", dataAccess.USColorNormStandard).Value;
        SymbolArrowmarkerColorScheme colours = classification.ColorNorms.Single().ColorScheme;
        // The US table has a single size row: width 2, length 10, text height 0.75.
        StandardSymbolArrowmarkerDimension size = dataAccess.USColorNormStandard.StandardDimensions.Single();

        var builder = new SymbolArrowmarkerBuilderUsStandard
        {
            TapeColor = colours.TapeColor,
            RibbonColor = colours.RibbonColor,
            ImagePathCollection = new List<string> { "ImagesControl_Arrow.png" },
            SymbolArrowmarkerNamingConvention = SymbolArrowmarkerEntitiesNames.DeserializeSymbolArrowmarkerEntitiesNames(),
            PipemarkerWidth = size.SymbolArrowmarkerWidth,
            PipemarkerHeight = size.SymbolArrowmarkerWidth,
            PipemarkerLength = size.SymbolArrowmarkerLength,
            TextHeight = size.TextHeight,
            ImageHeight = 1,
            LeftImageMargin = 0.25,
            ArrowDirection = global::Pipemarkers.ArrowTape.ArrowDirection.Right,
        };
        Region region = NewRegion(size.SymbolArrowmarkerWidth, size.SymbolArrowmarkerLength);

        builder.Build(region);

        // The region's background takes the tape colour.
        Assert.Equal(Color.FromArgb(255, 0, 122, 61), region.BackColor);
        List<EntityBase> arrows = Entities(region);
        // A 2 inch tape, 10 inches long, with 1 inch arrows: ten divided by one and a half inches
        // gives six arrows, centred across the tape and spread evenly along it.
        Assert.Equal(6, arrows.Count);
        // Each arrow is the single right-pointing arrow, drawn in the ribbon colour, at X 0.5.
        // That is (2 - 1) / 2, which centres a 1 inch arrow on a 2 inch tape.
        Assert.All(arrows, a =>
        {
            Assert.Equal(builder.SymbolArrowmarkerNamingConvention.SingleRightRightSideArrow, a.Name);
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), a.ForeColor);
            Assert.Equal(0.5, a.Position.X, 4);
        });
        // The step between arrows is one arrow length plus an even share of what is left of the
        // length: 1 + (10 - 6 - 4/12) / 6 = 1 + 3.6667 / 6 ≈ 1.6111.
        double step = arrows[1].Position.Y - arrows[0].Position.Y;
        Assert.Equal(1 + (10 - 6 - 4 / 12.0) / 6, step, 4);
    }

    [Fact]
    public void UkMarker_TakesTheBasicIdentificationColourAndTheSafetyColourBand()
    {
        var dataAccess = (IUKPipemarkerDataAccess)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.UK, PipemarkerTestData.Open(), out string error);
        Assert.Equal(string.Empty, error);
        // The UK classification resolves its basic identification colour id to the green norm and
        // its safety colour id to the red norm in the test data.
        var classification = (global::Pipemarkers.UKStandard.UKPipemarkerClassification)dataAccess.GetClasificationFromChemicalName("Fire Extinguishing Water");
        Assert.Equal(Color.FromArgb(255, 0, 122, 61), classification.DefaultColorScheme.TapeColor);
        Assert.Equal(Color.FromArgb(255, 200, 16, 46), classification.SafetyAndCodeColorOne.ColorScheme.TapeColor);

        Region region = NewRegion(2, 12);
        // Both safety colours are the same red, so every band comes out red and can be found by
        // colour. SafetyColorWidth 3 is split into the bands checked below.
        var builder = new PipemarkerBuilderUKLengthwiseStandard
        {
            Region = region,
            FirstLegendLine = "FIRE EXTINGUISHING WATER",
            TapeColor = classification.DefaultColorScheme.TapeColor,
            RibbonColor = classification.DefaultColorScheme.RibbonColor,
            BasicIdentificationColor = classification.DefaultColorScheme.TapeColor,
            FirstUniqueSafetyColor = classification.SafetyAndCodeColorOne.ColorScheme.TapeColor,
            SecondUniqueSafetyColor = classification.SafetyAndCodeColorOne.ColorScheme.TapeColor,
            BuildSafetyColorCodeRect = true,
            SafetyColorWidth = 3,
            ImagePathCollection = new List<string>(),
            PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = 2,
            PipemarkerHeight = 2,
            PipemarkerLength = 12,
            PipemarkerMaximumLength = 24,
            TextHeight = 0.7,
            ImageHeight = 1.5,
            LeftImageMargin = 0.25,
            ArrowDirection = global::Pipemarkers.ArrowDirection.Right,
            IncludeRightArrow = true,
        };

        // This builder takes its region from the Region property instead of an argument.
        builder.Build();

        List<EntityBase> entities = Entities(region);
        var legend = entities.OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.FirstLegendLine);
        Assert.Equal("FIRE EXTINGUISHING WATER", legend.Value.Text);
        // The legend is white, the ribbon colour that goes with the green basic identification
        // colour.
        Assert.Equal(Color.FromArgb(255, 255, 255, 255), legend.ForeColor);
        // The basic identification colour fills the marker inside the printer's margins.
        RectangleEntity background = entities.OfType<RectangleEntity>().First();
        Assert.Equal(Color.FromArgb(255, 0, 122, 61), background.BackColor);
        // The background is 0.1 shorter than the 12 inch length and 0.15 narrower than the 2 inch
        // width.
        Assert.Equal(12 - 0.1, background.Width, 4);
        Assert.Equal(2 - 0.15, background.Height, 4);
        // The safety colour stands as three bands of a third of its width each, after the legend.
        RectangleEntity[] bands = entities.OfType<RectangleEntity>().Where(r => r.BackColor == Color.FromArgb(255, 200, 16, 46)).ToArray();
        // Only three rectangles are red because the background is green, so the bands alone carry
        // the safety colour.
        Assert.Equal(3, bands.Length);
        Assert.All(bands, b => Assert.Equal(1.0, b.Width, 4));
        Assert.True(bands[0].Position.X >= legend.Position.X + legend.Width);
        // The bands are 1 inch each and lie edge to edge, so the third starts 2 inches after the
        // first.
        Assert.Equal(bands[0].Position.X + 2, bands[2].Position.X, 4);
        // The flow runs right: the arrow stands at the right end, after the bands.
        EntityBase arrow = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleRightRightSideArrow);
        // The arrow starts at or after the end of the third band (its X plus 1) and ends within
        // the 12 inch length.
        Assert.True(arrow.Position.X >= bands[2].Position.X + 1 && arrow.Position.X + arrow.Width <= 12);
    }

    [Fact]
    public void UkMarker_ShowsASecondLegendLineGivenWithoutAFirst()
    {
        Region region = NewRegion(2, 12);
        // No first legend line and no safety colours are set; the second legend line must still be
        // placed, in the ribbon colour.
        var builder = new PipemarkerBuilderUKLengthwiseStandard
        {
            Region = region,
            SecondLegendLine = "CHILLED WATER",
            TapeColor = Color.FromArgb(255, 0, 122, 61),
            RibbonColor = Color.FromArgb(255, 255, 255, 255),
            ImagePathCollection = new List<string>(),
            PipemarkerNamingConvention = PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = 2,
            PipemarkerHeight = 2,
            PipemarkerLength = 12,
            PipemarkerMaximumLength = 24,
            TextHeight = 0.7,
            ImageHeight = 1.5,
            LeftImageMargin = 0.25,
            ArrowDirection = global::Pipemarkers.ArrowDirection.Right,
            IncludeRightArrow = true,
        };

        builder.Build();

        var legend = Entities(region).OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.SecondLegendLine);
        Assert.Equal("CHILLED WATER", legend.Value.Text);
        Assert.Equal(builder.RibbonColor, legend.ForeColor);
    }

    [Fact]
    public void Rollform_RepeatsBothTheSecondLegendAndTheSupplementalLineInEveryFrame()
    {
        // The rollform builder gets its region as a Build argument, and the region is made after
        // the builder.
        var builder = new global::Pipemarkers.ClpRollform.PipemarkerBuilderUsRollform
        {
            FirstLegendLine = "STEAM",
            SecondLegendLine = "TO BOILER",
            SupplementalDataLine = "LINE 7",
            TapeColor = Color.FromArgb(255, 255, 210, 0),
            RibbonColor = Color.FromArgb(255, 0, 0, 0),
            ImagePathCollection = new List<string>(),
            PipemarkerNamingConvention = global::Pipemarkers.ClpRollform.PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = 4,
            PipemarkerLength = 30,
            SymbolClpRollformLength = 30,
            TextHeight = 1.1,
        };
        Region region = NewRegion(4, 30);

        builder.Build(region);

        // Reads the region again on each call and matches rich text entities by their exact text.
        RichTextEntity[] Copies(string text) => Entities(region).OfType<RichTextEntity>().Where(e => e.Value.Text == text).ToArray();
        RichTextEntity[] second = Copies("TO BOILER"), supplemental = Copies("LINE 7");
        // Two frames, each with an upright and a turned copy; the supplemental line stands right
        // under the second line, and above it once turned.
        Assert.Equal(2, Copies("STEAM").Length);
        Assert.Equal(2, second.Length);
        Assert.Equal(2, supplemental.Length);
        // In the first copy, the supplemental line's top equals the second line's bottom (Y plus
        // Height), to three decimals.
        Assert.Equal(second[0].Position.Y + second[0].Height, supplemental[0].Position.Y, 3);
        // This relies on the turned copy being listed second: there the supplemental line's bottom
        // meets the second line's top.
        Assert.Equal(supplemental[1].Position.Y + supplemental[1].Height, second[1].Position.Y, 3);
    }

#pragma warning disable CS0612 // the Australian builder is marked obsolete and is the one there is
    [Fact]
    public void AustralianMarker_TakesItsSizeFromThePipeDiameterAndItsColoursFromTheContent()
    {
        var dataAccess = (IPipeMarkerDataAccess)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.Australian, PipemarkerTestData.Open(), out string error);
        Assert.Equal(string.Empty, error);
        // Fire Water in the Australian table has red tape (200,16,46) and a white ribbon. The 40 -
        // 150 mm row gives width 2, length 12 and text height 0.8.
        PipemarkerColorScheme colours = dataAccess.GetClasificationFromChemicalName("Fire Water").ColorNorms.Single().ColorScheme;
        StandardPipemarkerDimension size = dataAccess.ColorNormStandard.StandardDimensions.Single(d => d.PipeDiameter == "40 - 150 mm");

        var builder = new global::Pipemarkers.AustralianStandard.PipemarkerBuilderAustralianStandard
        {
            FirstLegendLine = "FIRE WATER",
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
            ArrowDirection = global::Pipemarkers.ArrowDirection.Left,
            IncludeLeftArrow = true,
        };
        Region region = NewRegion(size.PipemarkerWidth, size.PipemarkerLength);

        // BuildContents is called directly, with a layout built from the tape width, instead of a
        // top-level build method.
        builder.BuildContents(region, new global::Pipemarkers.AustralianStandard.StandardAustralianPipemarkerLayout(size.PipemarkerWidth, true, false));

        Assert.Equal(Color.FromArgb(255, 200, 16, 46), region.BackColor);
        Assert.Equal(Color.FromArgb(255, 255, 255, 255), region.ForeColor);
        List<EntityBase> entities = Entities(region);
        // The flow runs left: the arrow block stands at the left end, a square inside the frame.
        EntityBase arrow = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleLeftLeftSideArrow);
        // A rotation of 180 turns the single arrow so it points left.
        Assert.Equal(180, arrow.Rotation);
        // The 0.125 inset on both axes plus a width of 2 - 0.25 leaves the same 0.125 on the far
        // side: 0.125 + 1.75 + 0.125 = 2.
        Assert.Equal(new PointF(0.125f, 0.125f), arrow.Position);
        Assert.Equal(2 - 0.25, arrow.Width, 4);
        var legend = entities.OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.FirstLegendLine);
        Assert.Equal("FIRE WATER", legend.Value.Text);
        Assert.Equal(region.ForeColor, legend.ForeColor);
        // The legend lies between the arrow's right edge and the 12 inch end.
        Assert.True(legend.Position.X >= arrow.Position.X + arrow.Width && legend.Position.X + legend.Width <= 12);
    }
#pragma warning restore CS0612

    [Fact]
    public void ClpMarker_TakesItsSizeAndColoursFromTheEuropeanTables()
    {
        var dataAccess = (SymbolArrowmarkerDataAccessLayer)PipemarkerDataAccessFactory.GetPipemarkerDataAccess(PipemarkerStandard.EuropeanCLP, PipemarkerTestData.OpenSymbolArrow(), out string error);
        Assert.Equal(string.Empty, error);
        // Methane in the European table gives yellow tape and a black ribbon. The 50 - 150 mm row
        // gives a 2 by 12 marker with text height 0.7.
        SymbolArrowmarkerColorScheme colours = dataAccess.GetClasificationFromChemicalName("Methane", dataAccess.EuropeanColorNormStandard).Value.ColorNorms.Single().ColorScheme;
        StandardSymbolArrowmarkerDimension size = dataAccess.EuropeanColorNormStandard.StandardDimensions.Single(d => d.PipeDiameter == "50 - 150 mm");

        var builder = new global::Pipemarkers.ClpStandard.PipemarkerBuilderClpStandard
        {
            FirstLegendLine = "METHANE",
            TapeColor = colours.TapeColor,
            RibbonColor = colours.RibbonColor,
            ImagePathCollection = new List<string>(),
            PipemarkerNamingConvention = global::Pipemarkers.ClpStandard.PipemarkerEntitiesNames.DeserializePipemarkerEntitiesNames(),
            PipemarkerWidth = size.SymbolArrowmarkerWidth,
            PipemarkerHeight = size.SymbolArrowmarkerWidth,
            PipemarkerLength = size.SymbolArrowmarkerLength,
            TextHeight = size.TextHeight,
            ImageHeight = 1.5,
            LeftImageMargin = 0.25,
            ArrowDirection = global::Pipemarkers.ArrowDirection.Right,
            IncludeRightArrow = true,
        };
        Region region = NewRegion(size.SymbolArrowmarkerWidth, size.SymbolArrowmarkerLength);

        builder.Build(region);

        Assert.Equal(Color.FromArgb(255, 255, 210, 0), region.BackColor);
        Assert.Equal(Color.FromArgb(255, 0, 0, 0), region.ForeColor);
        List<EntityBase> entities = Entities(region);
        var legend = entities.OfType<RichTextEntity>().Single(e => e.Name == builder.PipemarkerNamingConvention.FirstLegendLine);
        Assert.Equal("METHANE", legend.Value.Text);
        // The legend height equals the table's TextHeight of 0.7.
        Assert.Equal(0.7, legend.Height, 4);
        // The legend stands in the outline frame and the flow arrow after it at the right end.
        EntityBase frame = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.Frame);
        EntityBase arrow = entities.Single(e => e.Name == builder.PipemarkerNamingConvention.SingleRightRightSideArrow);
        Assert.True(legend.Position.X >= frame.Position.X && legend.Position.X + legend.Width <= frame.Position.X + frame.Width);
        // The arrow starts at or after the frame's right edge, ends within the 12 inch length, and
        // is drawn in the region's foreground colour.
        Assert.True(arrow.Position.X >= frame.Position.X + frame.Width && arrow.Position.X + arrow.Width <= 12);
        Assert.Equal(region.ForeColor, arrow.ForeColor);
    }
}
