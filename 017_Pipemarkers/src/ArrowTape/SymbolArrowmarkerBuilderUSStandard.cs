/*
 * Lays out a US-standard arrow marker. It paints the tape background, repeats one image or arrow
 * glyph along the marker length and sizes legend text in fixed US proportions. Build paints the
 * background, sets shared static builder options and then places images; the
 * BuildArrows/BuildStandaloneArrows chain draws the arrow glyph when the image path names the
 * arrow image. The text-layout overrides supply correction arrays to the base class's generic
 * layouts. The bounding-rectangle overrides shrink the available text width by image and arrow
 * margins.
 */
namespace Pipemarkers.ArrowTape;

using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System.Drawing;

public class SymbolArrowmarkerBuilderUsStandard : SymbolArrowmarkerBuilderStandard
{
    public override void Build(Region region)
    {
        // Either draws a filled rectangle inset from the edges as the background or, when not
        // printed, just colours the region itself.
        if (IsBackgroundColorPrinted)
        {
            var bounds = new System.Drawing.RectangleF(new System.Drawing.PointF(0.05f, 0.05f), new System.Drawing.SizeF(Convert.ToSingle(PipemarkerWidth - 0.125), Convert.ToSingle(PipemarkerLength - 0.1)));
            var background = CymeNia.UDF.MakeCoreEntities.CreateRectangle(region, bounds);

            background.BackColor = TapeColor;
            background.IsFilled = true;
            background.LineThickness = 0;

            CymeNia.UDF.MakeCoreEntities.AddEntityToRegion(background, region);
        }

        // These are static members of the base builder, so setting them here affects every builder
        // that reads them afterwards.
        SymbolArrowmarkerBuilderBase.RichTextProperties = 25;
        SymbolArrowmarkerBuilderBase.IsElementsDraggable = true;

        if (!IsBackgroundColorPrinted)
            region.BackColor = TapeColor;

        region.ForeColor = RibbonColor;

        // Images are placed only when the collection exists and holds at least one path.
        if (ImagePathCollection != null)
            if (ImagePathCollection.Count > 0)
                BuildImages(region);
    }

    private void BuildArrows(RectangleF boundRect, Region region)
    {
        var entities = BuildStandaloneArrows(boundRect);

        foreach (var entity in entities)
        {
            entity.ParentRegion = region;
            // A fully transparent ribbon colour is replaced by opaque black, and the change is
            // written back to RibbonColor, so later text also uses it.
            if (RibbonColor == Color.FromArgb(0, 0, 0, 0))
                RibbonColor = Color.FromArgb(255, 0, 0, 0);
            entity.ForeColor = RibbonColor;
            entity.BackColor = RibbonColor;
            MakeCoreEntities.AddEntityToRegion(entity, region);
        }
    }

    /// <summary>
    /// Returns a single arrow; any direction other than Left gets the right-arrow name.
    /// </summary>
    private IEnumerable<EntityBase> BuildStandaloneArrows(RectangleF boundRect)
    {
        ArrowData data = GetArrowData(ArrowDirection, ImageHeight, LeftImageMargin, boundRect);
        var entities = new List<EntityBase>();
        var entity = CreateArrowEntity(data);
        entity.Name = ArrowDirection is ArrowDirection.Left ? SymbolArrowmarkerNamingConvention.SingleLeftRightSideArrow : SymbolArrowmarkerNamingConvention.SingleRightRightSideArrow;
        entities.Add(entity);
        return entities;
    }

    /// <summary>
    /// Each included side gets two arrows: a top one and a 180°-rotated copy shifted down by half
    /// ArrowSize. Right-side arrows mirror the left margin from the far end at PipemarkerLength -
    /// ArrowSize - LeftMargin.
    /// </summary>
    private List<EntityBase> BuildPairedArrows(RectangleF boundRect)
    {
        ArrowData data = GetArrowData(ArrowDirection, ImageHeight, LeftImageMargin, boundRect);
        var entities = new List<EntityBase>();

        if (IncludeLeftArrow)
        {
            //Top arrow
            var entity = CreateArrowEntity(data);
            entity.Position = new PointF(Convert.ToSingle(data.LeftMargin), Convert.ToSingle(data.TopMargin));
            entity.Name = SymbolArrowmarkerNamingConvention.PairedTopLeftArrow;
            entities.Add(entity);
            //Bottom
            entity = CreateArrowEntity(data);
            entity.Rotation = 180;
            entity.Position = new PointF(Convert.ToSingle(data.LeftMargin), Convert.ToSingle(data.TopMargin + (data.ArrowSize / 2)));
            entity.Name = SymbolArrowmarkerNamingConvention.PairedBottomLeftArrow;
            entities.Add(entity);
        }

        if (IncludeRightArrow)
        {
            //Top arrow
            var entity = CreateArrowEntity(data);
            entity.Position = new PointF(Convert.ToSingle(PipemarkerLength - data.ArrowSize - data.LeftMargin), Convert.ToSingle(data.TopMargin));
            entity.Name = SymbolArrowmarkerNamingConvention.PairedTopRightArrow;
            entities.Add(entity);
            //Bottom
            entity = CreateArrowEntity(data);
            entity.Rotation = 180;
            entity.Position = new PointF(Convert.ToSingle(PipemarkerLength - data.ArrowSize - data.LeftMargin), Convert.ToSingle(data.TopMargin + (data.ArrowSize / 2)));
            entity.Name = SymbolArrowmarkerNamingConvention.PairedBottomRightArrow;
            entities.Add(entity);
        }

        return entities;
    }

    /// <summary>
    /// Derives arrow proportions from the image height. Example ImageHeight 1, direction Left:
    /// BarHeight 0.5, head 0.6, tail 0.4, LeftMargin 0.25. With Both, the bar halves to 0.25 and
    /// LeftMargin becomes 0.125.
    /// </summary>
    private static ArrowData GetArrowData(ArrowDirection direction, double ImageHeight, double LeftImageMargin, RectangleF boundRect)
    {
        double ArrowSize = ImageHeight;
        double BarHeight = direction != ArrowDirection.Both ? ArrowSize / 2 : ArrowSize / 4;
        double ArrowheadHieght = ArrowSize * 0.60;
        double ArrowTailHeight = ArrowSize * 0.40;
        double LeftMargin = BarHeight / 2;
        double TopArrowY = boundRect.Top;
        double LeftArrowX = boundRect.Left;
        var data = new ArrowData(ArrowSize, BarHeight, ArrowheadHieght, ArrowTailHeight, LeftMargin, LeftArrowX, TopArrowY);
        return data;
    }

    /// <summary>
    /// Repeats the first image as square tiles along the marker length, centred across
    /// PipemarkerHeight. Example Length 10, Height 2, size 1: left 0.5, count trunc(10/1.5)=6,
    /// imgMargin (10-6)/6/2≈0.333. marginControl (10-6-0.333)/6≈0.611, so tiles start at 0.611 and
    /// step 1.611, the last ending near 9.67.
    /// </summary>
    protected void BuildImages(Region region)
    {
        string[] vectorImageFiles = { ImagePathCollection[0] };
        double Size = ImageHeight;
        SizeF ImageSize = new(Convert.ToSingle(Size), Convert.ToSingle(Size));

        var left = (PipemarkerHeight - ImageSize.Width) / 2;

        var imgMarginWidth = Math.Truncate(PipemarkerLength / (left + ImageSize.Width));
        // Guarantees at least one tile when the marker is shorter than one tile plus margin,
        // avoiding a zero divisor below.
        if (imgMarginWidth == 0) imgMarginWidth = 1;
        var imgMargin = (PipemarkerLength - (ImageSize.Width * imgMarginWidth)) / imgMarginWidth / 2;
        var marginControl = (PipemarkerLength - (ImageSize.Width * imgMarginWidth) - imgMargin) / imgMarginWidth;

        var top = marginControl;

        for (int index = 0; index < imgMarginWidth; index++)
        {
            RectangleF rect = new((float)left, (float)top, ImageSize.Width, ImageSize.Height);

            // A path containing the arrow image name is drawn as a vector arrow; any other path is
            // placed as an image.
            if (ImagePathCollection[0].Contains("ImagesControl_Arrow.png"))
            {
                BuildArrows(rect, region);
            }
            else
            {
                CreateImages(ImagePathCollection[0], vectorImageFiles[0], rect, region);
            }
            top += (marginControl + ImageSize.Width); ;
        }
    }

    /// <summary>
    /// Shrinks each line to the maximum text rectangle, then centres it horizontally while keeping
    /// the Y set by the layout methods. When boundingRect.X is non-zero it centres within the
    /// static TextBoundingRectangle width, offset by X.
    /// </summary>
    private void BuildText(Region region, RectangleF boundingRect)
    {
        var entities = GetTextEntities(region, boundingRect);

        foreach (var entity in entities)
        {
            SymbolArrowmarkerBuilderBase.FitTextInBounds(entity, GetMaxAllowedTextBoundingRectangle(0, false));
            var textSize = SymbolArrowmarkerBuilderBase.MeasureTextEntitySize(entity);

            var x = boundingRect.X == 0 ?
                ((boundingRect.Width - textSize.Width) / 2) :
                (((SymbolArrowmarkerBuilderBase.TextBoundingRectangle.Width - textSize.Width) / 2) + boundingRect.X);
            entity.Position = new PointF(Convert.ToSingle(x), entity.Position.Y);

            entity.ForeColor = RibbonColor;
            MakeCoreEntities.AddEntityToRegion(entity, region);
        }
    }

    /// <summary>
    /// Only reorders the arguments to reach the base class's dispatching method.
    /// </summary>
    protected override List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
    {
        return GetTextEntities(boundingRect, region);
    }

    protected override IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
    {
        //implementation 37.5% | 37.5% | 25%
        double[] corection = new double[] { 0.375, 0.375, 0.25 };
        return BuildAndLayoutThreeLines(region, boundingRect, corection);
    }

    protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region)
    {
        #region implementation 66% | 33%
        // Font sizes are 2/3 and 1/3 of TextHeight; the block height is estimated as the first
        // line height times (2/3+1/3)/(2/3) = 1.5 and centred. Example H=2, Y=0, first height 0.8
        // → block 1.2, first Y 0.4, supplemental directly below at 1.2.
        double[] corection = new double[] { 2 / 3d, 2 / 3d, 1 / 3d };
        Func<RichTextEntity, double> firstLineVertAlign = entity => boundingRect.Y + ((boundingRect.Height - (entity.Height * (corection[0] + corection[2]) / corection[0])) / 2);
        var entities = new List<RichTextEntity>();
        entities.Add(!string.IsNullOrEmpty(FirstLegendLine) ?
            MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, SymbolArrowmarkerNamingConvention.FirstLegendLine, TextHeight * corection[0], entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(firstLineVertAlign(entity))), isFontBold: true) :
            MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, SymbolArrowmarkerNamingConvention.SecondLegendLine, TextHeight * corection[1], entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(firstLineVertAlign(entity))), isFontBold: true));


        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SupplementalDataLine, SymbolArrowmarkerNamingConvention.SupplementalDataLine, TextHeight * corection[2],
            entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(entities.First().Height + entities.First().Position.Y))));
        #endregion

        return entities;
    }

    protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect, Region region)
    {
        #region implementation 50% | 50%
        // Each line is half TextHeight; the block is estimated as twice the first line's height
        // and centred in PipemarkerHeight, not in boundingRect. Example PipemarkerHeight 2, height
        // 0.5 → first Y 0.5, second Y 1.0.
        double[] corection = new double[] { .5, .5 };
        var entities = new List<RichTextEntity>();
        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, SymbolArrowmarkerNamingConvention.FirstLegendLine, TextHeight * corection[0],
                    entity => new PointF(Convert.ToSingle(0), Convert.ToSingle((PipemarkerHeight - (entity.Height * corection.Sum() / corection[0])) / 2)), isFontBold: true));

        entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, SymbolArrowmarkerNamingConvention.SecondLegendLine, TextHeight * corection[1],
            entity => new PointF(Convert.ToSingle(0), Convert.ToSingle(entities.First().Position.Y + entities.First().Height)), isFontBold: true));
        #endregion
        return entities;
    }

    protected override RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect, Region region)
    {
        #region implementation
        // The supplemental line alone is a third of TextHeight; the divisor 2 centres it
        // vertically.
        double[] corection = new double[] { 2 / 6d, 2d };

        return BuildAndLayoutSupplementalSingleLine(region, boundingRect, corection);

        #endregion
    }

    protected override RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
    {
        #region implementation
        return BuildAndLayoutSecondSingleLine(region, boundingRect, 1);
        #endregion
    }

    /// <summary>
    /// Starts from either a text-length-by-marker-length rect or the marker's length-by-width rect.
    /// The boundingRect captured by computeWidth is the same variable being reassigned, so each
    /// call builds on the previous width. In length mode values are added; otherwise they are
    /// subtracted, clamping at 0. Example Length 10, Width 2, LeftImageMargin 0.5, no arrows, one
    /// image of height 1: 10-1=9, then 9-1.8=7.2.
    /// </summary>
    protected override RectangleF GetMaxAllowedTextBoundingRectangle(double symbolarrowmarkerTextLength, bool getSymbolArrowmarkerLength)
    {
        double d = (0.2 * PipemarkerWidth);
        RectangleF boundingRect = getSymbolArrowmarkerLength ? RectangleExtensions.CreateFromSize(new SizeF(Convert.ToSingle(symbolarrowmarkerTextLength), Convert.ToSingle(PipemarkerLength))) :
            RectangleExtensions.CreateFromSize(new SizeF(Convert.ToSingle(PipemarkerLength), Convert.ToSingle(PipemarkerWidth)));

        Func<double, double> computeWidth = value => getSymbolArrowmarkerLength ? boundingRect.Width + value : boundingRect.Width < value ? 0 : boundingRect.Width - value;

        boundingRect.Width = Convert.ToSingle(computeWidth(LeftImageMargin * 2));

        if (SymbolArrowmarkerType == SymbolArrowmarkerType.Standard)
        {
            if (IncludeLeftArrow || IncludeRightArrow)
            {
                boundingRect.Width = Convert.ToSingle(computeWidth((d * 2) + (ImageHeight * 2)));
            }
        }

        var imagesBoundingRectangle = GetImagesBoundingRect();
        boundingRect.Width = Convert.ToSingle(computeWidth(imagesBoundingRectangle.Width));
        return boundingRect;
    }

    /// <summary>
    /// Width is one ImageHeight per image plus 2d, plus d more per image beyond two; example 3
    /// images, height 1, d 0.4 → 4.2. Height is LeftImageMargin; with no images the rectangle is
    /// empty.
    /// </summary>
    protected override RectangleF GetImagesBoundingRect()
    {
        RectangleF imagesBoundingRect = new();
        if (ImagePathCollection.Count > 0)
        {
            double d = (0.2 * PipemarkerWidth);
            double width = ImagePathCollection.Count * ImageHeight + (d * 2);
            if (ImagePathCollection.Count > 2)
                width += (ImagePathCollection.Count - 2) * d;

            imagesBoundingRect = RectangleExtensions.CreateFromSize(new SizeF(Convert.ToSingle(width), Convert.ToSingle(LeftImageMargin)));
        }

        return imagesBoundingRect;
    }
    /// <summary>
    /// SymbolArrowmarkerStandard Type
    /// </summary>
    public override SymbolArrowmarkerStandard SymbolArrowmarkerLayoutStandard => SymbolArrowmarkerStandard.US;

    /// <summary>
    /// SymbolArrowmarkerType
    /// </summary>
    public override SymbolArrowmarkerType SymbolArrowmarkerType => SymbolArrowmarkerType.Standard;
}
