/*
 * Builds a European-style pipemarker into a region: arrows at either end, a frame between them
 * when any arrow is present, optional images, and centred legend text lines. Every size comes from
 * StandardEuroPipemarkerLayout, which each method rebuilds from the same width, standard and arrow
 * flags, so arrows, frame, images and text line up. Build draws arrows, then the frame, then the
 * images, and places the text in the space left between image bounds or arrow padding.
 * GetImagesBoundingRect and GetMaxAllowedTextBoundingRectangle give the base class the space that
 * images and text may take, and the line-layout overrides pass fixed text-height ratios to base
 * builders.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;

namespace Pipemarkers.ClpRollform
{
    /// <summary>
    /// Builds Standard pipemarkers required by EU that at least contain 3 text lines: Legend, Flow, and PipemarkerLabel.
    /// And have the following properties: a.) Arrow(s) at the left and/or right ; b.) Tape background with a outline frame;
    /// </summary>
    public abstract class PipemarkerBuilderEuroStandard : PipemarkerBuilderStandard
    {
        /// <summary>
        /// The surface treatment of the tape the marker is printed on, as the caller names it; null
        /// for an untreated tape.
        /// </summary>
        public string SurfaceTreatType { get; set; }

        /// <summary>
        /// Adapts a fitted legend line to <see cref="SurfaceTreatType"/> (the line, the treatment, the
        /// text height); by default the line is left as it is.
        /// </summary>
        public Action<RichTextEntity, string, double> SurfaceTreatHandler { get; set; } = (entity, surfaceTreatType, textHeight) => { };

        public override void Build(Region region)
        {
            RichTextProperties = 60;
            IsElementsDraggable = true;

            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
            // Both bounds start null; a side that BuildImages leaves null falls back to the arrow
            // padding in the text rectangle below.
            var imagesHorBounds = new double?[2];
            // Five percent of the marker width, e.g. 0.015 for a width of 0.3, the same offset as
            // the layout's TopMargin.
            var verticalBounds = PipemarkerWidth * .05;

            region.BackColor = TapeColor;
            region.ForeColor = RibbonColor;

            BuildArrows(region);
            // The outline frame is drawn only when at least one arrow is present.
            if (IncludeLeftArrow || IncludeRightArrow) BuildFrame(region);
            if (ImagePathCollection.Count > 0) imagesHorBounds = BuildImages(region);

            if (IsTextExist())
            {
                var padding = layout.PaddingFrame + layout.MarginArrowFrame;
                // Each side reserves its arrow and its margin only if that arrow exists, plus the
                // gap and frame padding on both sides; the right side reuses LeftMargin, matching
                // where CreateArrow puts the right arrow.
                var leftPadding = (IncludeLeftArrow ? layout.LeftMargin + layout.ArrowWidth : 0) + padding;
                var rightPadding = (IncludeRightArrow ? layout.LeftMargin + layout.ArrowWidth : 0) + padding;

                // Width is right bound minus left bound, so image bounds and padding can mix per
                // side; height is ArrowHeight, which is the full marker width when no arrow is
                // drawn.
                var textRect = new RectangleF(
                    new PointF((float)(imagesHorBounds[0] ?? leftPadding),
                        (float)verticalBounds),
                    new SizeF((float)((imagesHorBounds[1] ?? (PipemarkerLength - rightPadding)) - (imagesHorBounds[0] ?? leftPadding))
                        , (float)layout.ArrowHeight));

                BuildText(region, textRect);
            }
        }

        private void BuildArrows(Region region)
        {
            if (IncludeLeftArrow) CreateArrow(region, ArrowDirection.Left);
            if (IncludeRightArrow) CreateArrow(region, ArrowDirection.Right);
        }

        private void CreateArrow(Region region, ArrowDirection arrowDirection)
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
            var arrowRect = RectangleExtensions.CreateFromSize(new SizeF((float) layout.ArrowWidth, (float) layout.ArrowHeight));
            var arrow = BuildUDF.CreateEuropeanArrowEntity(region, arrowRect, layout.ArrowWidth, layout.ArrowHeight, layout.TopMargin, RibbonColor, layout.LineThickness);
            // The left arrow sits LeftMargin in from the start; the right arrow is offset so its
            // far edge sits LeftMargin from the end of the marker.
            var arrowHorPosition = arrowDirection == ArrowDirection.Left ? layout.LeftMargin : PipemarkerLength - layout.ArrowWidth - layout.LeftMargin;
            // Centres the arrow across the width: width 0.3 and ArrowHeight 0.27 give (0.3 - 0.27)
            // / 2 = 0.015.
            var vertPosition = (PipemarkerWidth - layout.ArrowHeight) / 2;
            arrow.Position = new PointF((float) arrowHorPosition, (float) vertPosition);
            // The right arrow is the left one turned by 180 degrees.
            arrow.Rotation = arrowDirection == ArrowDirection.Left ? 0 : 180;
            arrow.ParentRegion = region;
            arrow.Name = arrowDirection == ArrowDirection.Left
                    ? PipemarkerNamingConvention.SingleLeftLeftSideArrow
                    : PipemarkerNamingConvention.SingleRightRightSideArrow;

            MakeCoreEntities.AddEntityToRegion(arrow, region);
        }

        private void BuildFrame(Region region)
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
            // Counts the drawn arrows, from 0 to 2.
            var arrowsNumber = IncludeLeftArrow && IncludeRightArrow
                ? 2
                : IncludeLeftArrow || IncludeRightArrow ? 1 : 0;
            // The frame starts after the left arrow and its margin plus the arrow-frame gap, or
            // just after the gap when there is no left arrow.
            var leftPadding = IncludeLeftArrow
                ? layout.ArrowWidth + layout.LeftMargin + layout.MarginArrowFrame
                : layout.MarginArrowFrame;
            // Example with length 10 and width 0.3 with both arrows: 10 - 2 * (0.3375 + 0.039) =
            // 9.247, then minus 2 * 0.1 gives 9.047.
            var fullWidth = PipemarkerLength - arrowsNumber * (layout.ArrowWidth + layout.LeftMargin);
                fullWidth -= 2 * layout.MarginArrowFrame;
            // A negative width is clamped to 0 for very short markers; top and height match the
            // arrows so the frame spans them.
            var frameRect = new RectangleF(
                (float) leftPadding, 
                (float) layout.TopMargin, 
                fullWidth < 0 ? 0 : (float) fullWidth, 
                (float) layout.ArrowHeight);

            BuildRect(region, frameRect, layout.LineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
        }

        protected override RectangleF GetImagesBoundingRect()
        {
            // With no images an empty rectangle of zero width is returned, so callers subtract
            // nothing.
            var rect = new RectangleF();

            if (ImagePathCollection.Count > 0)
            {
                var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
                // CLP allows up to 6 images, every other standard up to 4; extra paths are not
                // counted.
                var maxImagesNumber = PipemarkerLayoutStandard == PipemarkerStandard.EuropeanCLP ? 6 : 4;
                var imagesNumber = Math.Min(ImagePathCollection.Count, maxImagesNumber);

                if (PipemarkerLayoutStandard == PipemarkerStandard.EuropeanHSID)
                {
                    // HSID rounds an odd count up to even, e.g. 3 images reserve room for 4.
                    if (imagesNumber % 2 != 0) imagesNumber++;
                }

                var maxAllowedImagesWidth = imagesNumber * (layout.ImageWidth + layout.MarginImages);

                if (PipemarkerStandard.EuropeanHSID == PipemarkerLayoutStandard)
                {
                    // HSID adds four frame paddings and removes two image margins; other standards
                    // add two paddings and drop the trailing margin.
                    maxAllowedImagesWidth += (layout.PaddingFrame * 4) - (layout.MarginImages * 2);
                }
                else
                {
                    // Example for CLP, width 0.3, two images: 2 * (0.22 + 0.06) = 0.56, plus 0.1,
                    // minus 0.06 gives 0.6.
                    maxAllowedImagesWidth += (layout.PaddingFrame * 2) - layout.MarginImages;
                }

                // Only the size matters to callers; the rectangle sits at the origin.
                rect = RectangleExtensions.CreateFromSize(new SizeF((float) maxAllowedImagesWidth, (float) layout.ImageHeight));
            }

            return rect;
        }

        private void BuildText(Region region, RectangleF boundingRect)
        {
            var entities = GetTextEntities(region, boundingRect);
            foreach (var entity in entities)
            {
                // Fitting comes first so the surface handler sees the fitted line, and the width
                // is measured after the handler so centring uses the final size.
                FitTextInBounds(entity, boundingRect);

                SurfaceTreatHandler(entity, SurfaceTreatType, TextHeight);

                var actualWidth = MeasureTextEntitySize(entity).Width;
                // Centres within the bounds: X 1, bound width 8 and text width 3 give (8 - 3) / 2
                // + 1 = 3.5.
                var centralHorizontalPosition = (boundingRect.Width - actualWidth) / 2 + boundingRect.X;
                entity.Position = new PointF((float)centralHorizontalPosition, entity.Position.Y);
                entity.ForeColor = RibbonColor;

                MakeCoreEntities.AddEntityToRegion(entity, region);
            }
        }

        protected override List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            // Forwards to the base overload that takes the bounds first.
            return GetTextEntities(boundingRect, region);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
        {
            // Fractions of TextHeight for the three lines in order; the first line gets twice the
            // share of each of the others.
            var width = new[] { 0.46, 0.23, 0.23 };
            return BuildAndLayoutThreeLines(region, boundingRect, width);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect, CymeNia.UDF.Region region)
        {
            var width = new[] { 0.66, 0.22 };
            var textEntities = new List<RichTextEntity>();

            // X is 0 here because BuildText centres each line later; the first line sits at the
            // top of the bounds at 0.66 of TextHeight.
            textEntities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, TextHeight * width[0], entity => new PointF(0, (float)boundingRect.Y), true));
            // The second line sits 1.5 of its own heights above the bottom: Y 0.015, height 0.27,
            // line height 0.05 give 0.21.
            textEntities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, TextHeight * width[1], entity => new PointF(0, (float)(boundingRect.Y + boundingRect.Height - entity.Height * 1.5)), true));

            return textEntities;
        }

        protected override RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect, Region region)
        {
            var width = new[] { 0.25, 1.1 };
            return BuildAndLayoutSupplementalSingleLine(region, boundingRect, width);
        }

        protected override RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
        {
            return BuildAndLayoutSecondSingleLine(region, boundingRect, 0.23);
        }

        protected override RectangleF GetMaxAllowedTextBoundingRectangle(double textLength, bool getPipemarkerLength)
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
            // In length mode the rectangle starts as the text length and grows into the marker
            // length needed; otherwise it starts as the marker and shrinks to the room left for
            // text.
            var initRect = getPipemarkerLength
                ? RectangleExtensions.CreateFromSize(new SizeF((float) textLength, (float) PipemarkerLength))
                : RectangleExtensions.CreateFromSize(new SizeF((float) PipemarkerLength, (float) PipemarkerWidth));
            var arrowsNumber = IncludeRightArrow ? IncludeLeftArrow ? 2 : 1 : IncludeLeftArrow ? 1 : 0;
            // Length mode adds each amount; otherwise the amount is subtracted and the width stops
            // at 0 rather than going negative.
            Func<double, double> substractOrMaxLen = value => getPipemarkerLength ? initRect.Width + value : initRect.Width < value ? 0 : (initRect.Width - value);

            // Frame padding is reserved only when there is text to pad.
            if (IsTextExist()) initRect.Width = (float) substractOrMaxLen(layout.PaddingFrame * 2);
            initRect.Width = (float) substractOrMaxLen(layout.MarginArrowFrame * 2);
            if (PipemarkerType == PipemarkerType.Standard)
            {
                // Arrow space is reserved only for the Standard pipemarker type.
                initRect.Width = (float)substractOrMaxLen((layout.LeftMargin + layout.ArrowWidth) * arrowsNumber);
            }

            var imagesBoundRect = GetImagesBoundingRect();
            // The negative amount reverses the usual step: it gives back one padding for CLP or
            // two otherwise when shrinking, and removes them in length mode.
            if (ImagePathCollection.Any() && IsTextExist()) initRect.Width = (float)substractOrMaxLen(-layout.PaddingFrame * (PipemarkerLayoutStandard == PipemarkerStandard.EuropeanCLP ? 1 : 2));
            initRect.Width = (float)substractOrMaxLen(imagesBoundRect.Width);

            return initRect;
        }

        protected static void AlignEntities(List<RichTextEntity> entities)
        {
            // The size is read from the first run of the first paragraph of each line.
            Func<RichTextEntity, double> fontSize = entity => entity.Value.Paragraphs.First().Runs.First().Font.Size;

            // Acts only when there are at least two lines and their sizes differ.
            if (entities.Count >= 2 && entities.Select(fontSize).Distinct().Count() > 1)
            {
                var minFontSize = entities.Min(fontSize);
                entities.ForEach(e =>
                {
                    e.IsWrapText = true;
                    // Every line drops to the smallest size with wrapping on, and only the width
                    // is recomputed, so the line heights stay as they were.
                    e.Value.Paragraphs.First().Runs.First().Font.Size = minFontSize;
                    UpdateTextEntitySize(e, updateHeight: false);
                });
            }
        }

        protected struct StandardEuroPipemarkerLayout
        {
            public readonly double ArrowHeight;
            public readonly double ArrowWidth;
            public readonly double LeftMargin;
            public readonly double TopMargin;
            public readonly double LineThickness;
            public readonly double MarginArrowFrame;
            public readonly double ImageWidth;
            public readonly double ImageHeight;
            public readonly double PaddingFrame;
            public readonly double MarginImages;
            public readonly double MarginBorderImage;

            public StandardEuroPipemarkerLayout(double pipemarkerWidth, PipemarkerStandard pipemarkerLayoutStandard, bool includeLeftArrow, bool includeRightArrow)
            {
                // The ratio is 1 at a width of 0.3, so the gaps, paddings and line thickness that
                // use it scale with the width, e.g. 2 at 0.6.
                var indent = pipemarkerWidth / .3;
                var isArrowIncluded = includeLeftArrow || includeRightArrow;

                if (isArrowIncluded)
                {
                    // With an arrow, arrow and frame are 90% of the width, and the arrow is 1.25
                    // times as wide as it is tall.
                    ArrowHeight = pipemarkerWidth * .9;
                    ArrowWidth = ArrowHeight * 1.25;
                    MarginArrowFrame = .1 * (indent);
                }
                else
                {
                    // Without arrows the frame height equals the full width and no arrow width or
                    // arrow-frame gap is reserved.
                    ArrowHeight = pipemarkerWidth;
                    ArrowWidth = 0;
                    MarginArrowFrame = 0;
                }

                LineThickness = .015 * (indent);
                TopMargin = pipemarkerWidth * .05;
                // Grows with the square root of the ratio: width 0.6 gives 0.6 * 0.13 * 1.414,
                // about 0.110.
                LeftMargin = pipemarkerWidth * .13 * Math.Sqrt(indent);
                MarginImages = pipemarkerWidth * .2;
                PaddingFrame = .05 * (indent);
                // Images are square, one frame padding less than the arrow height.
                ImageHeight = ArrowHeight - PaddingFrame;
                ImageWidth = ArrowHeight - PaddingFrame;

                // HSID images are narrowed to 68% for every width other than exactly 0.3.
                if (pipemarkerWidth != .3 && pipemarkerLayoutStandard == PipemarkerStandard.EuropeanHSID) ImageWidth *= .68;

                // Sums the left margin, arrow, arrow-frame gap and frame padding, the distance
                // from the marker edge to the inside of the frame.
                MarginBorderImage = LeftMargin + ArrowWidth + MarginArrowFrame + PaddingFrame;
            }
        }
    }
}
