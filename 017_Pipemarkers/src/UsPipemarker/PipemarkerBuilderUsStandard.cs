/*
 * Builds a US-standard pipe marker into a region: a coloured background, arrows at either end, up
 * to four images and centred legend text. Build runs these steps in order, and the order matters.
 * BuildImages, or Build itself when there are no images, writes the shared static
 * TextBoundingRectangle that the text step reads for its width. The text area is the tape length
 * minus one ImageHeight + LeftImageMargin slot per end arrow and per image, with the larger half
 * of the images on the left. Overridden layout hooks supply the factors that size and stack each
 * legend line.
 */
using System;
using CymeNia.UDF;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using CymeNia.Common.ExtensionMethods;
using StringExtensions = CymeNia.Common.ExtensionMethods.StringExtensions;

namespace Pipemarkers.UsPipemarker
{
    public class PipemarkerBuilderUsStandard : PipemarkerBuilderStandard
    {
        public override void Build(Region region)
        {
            // These are static members of the base class, so the values are shared across all
            // instances rather than set per builder.
            PipemarkerBuilderBase.RichTextProperties = 25;
            PipemarkerBuilderBase.IsElementsDraggable = true;
            double? imageWidth = null;
            region.BackColor = this.TapeColor;
            region.ForeColor = this.RibbonColor;

            if (IsBackgroundColorPrinted)
            {
                // Insets the background 0.05 from the left and right, 0.075 from the top and 0.05
                // from the bottom (0.075 + height - 0.125). ZOrder -1 places it beneath entities
                // with a higher order.
                var backgroundRect = new RectangleF(new PointF(0.05f, 0.075f),
                    new SizeF((float)(this.PipemarkerLength - 0.1), (float)(this.PipemarkerHeight - 0.125)));
                var backgroundEntity = CymeNia.UDF.MakeCoreEntities.CreateRectangle(region, backgroundRect);
                backgroundEntity.IsFilled = true;
                backgroundEntity.LineThickness = 0d;
                backgroundEntity.ZOrder = -1;
                backgroundEntity.CanSelect = false;
                backgroundEntity.BackColor = this.TapeColor;
                CymeNia.UDF.MakeCoreEntities.AddEntityToRegion(backgroundEntity, region);
            }

            BuildArrows(region);

            // imageWidth receives the first element BuildImages returns, which is the text box's
            // left edge when text exists and null otherwise.
            if (this.ImagePathCollection != null)
                if (this.ImagePathCollection.Count > 0) imageWidth = BuildImages(region)[0];
            if (IsTextExist())
            {
                var calcedLeftOffset = (ImageHeight + LeftImageMargin);
                // BuildImages did not run here, so the text box is computed with the same formula,
                // and imageCount is 0, leaving only the arrow slots. Example: ImageHeight 1 and
                // LeftImageMargin 0.25 give a slot of 1.25. With both arrows and length 10, the
                // left edge is 1.25, the right edge 8.75 and the width 7.5.
                if (!imageWidth.HasValue)
                {
                    var leftOffset = IncludeLeftArrow ? calcedLeftOffset : 0;
                    // textillä parilliset määrä tilaa kuvista ja suunnista.
                    var imageCount = Math.Min(ImagePathCollection?.Count ?? 0, 4);
                    var evenImageCount = Convert.ToInt32(Math.Round(imageCount / 2.0, MidpointRounding.AwayFromZero));
                    leftOffset += evenImageCount * calcedLeftOffset;

                    var RightOffset = PipemarkerLength - (IncludeRightArrow ? calcedLeftOffset : 0);
                    RightOffset -= (imageCount - evenImageCount) * calcedLeftOffset;

                    PipemarkerBuilderBase.TextBoundingRectangle = new RectangleF(new PointF((float)leftOffset, 0), new SizeF((float)(RightOffset - leftOffset), (float)PipemarkerHeight));
                }

                // X is the left edge from BuildImages when images were placed, otherwise just past
                // the left arrow slot. The size always comes from the shared
                // TextBoundingRectangle.
                var boundingRect = new RectangleF(
                    new PointF((float)(imageWidth ?? (IncludeLeftArrow ? calcedLeftOffset : 0)), 0),
                    TextBoundingRectangle.Size);

                BuildText(region, boundingRect);
            }
        }

        /// <summary>
        /// ArrowDirection.Both gets a pair of arrows per end and any other direction a single arrow
        /// per end. Every arrow takes RibbonColor as both its fore and back colour before being
        /// added.
        /// </summary>
        private void BuildArrows(Region region)
        {
            var entities = this.ArrowDirection == ArrowDirection.Both ? BuildPairedArrows() : BuildStandaloneArrows();

            foreach (var entity in entities)
            {
                entity.ParentRegion = region;
                entity.ForeColor = RibbonColor;
                entity.BackColor = RibbonColor;
                CymeNia.UDF.MakeCoreEntities.AddEntityToRegion(entity, region);
            }
        }

        private List<EntityBase> BuildStandaloneArrows()
        {
            var data = GetArrowData(this.ArrowDirection, this.PipemarkerWidth, this.PipemarkerHeight, this.ImageHeight, this.LeftImageMargin);

            var entities = new List<EntityBase>();

            if (IncludeRightArrow)
            {
                var arrow = CreateArrowEntity(data);
                // The right-end arrow mirrors the left one: its X is the tape length minus the
                // arrow size minus the same left margin used at the left end.
                arrow.Position = new PointF((float)(PipemarkerLength - data.ArrowSize - data.LeftMargin), (float)data.TopMargin);
                arrow.Name = this.ArrowDirection == ArrowDirection.Left
                    ? PipemarkerNamingConvention.SingleLeftRightSideArrow
                    : PipemarkerNamingConvention.SingleRightRightSideArrow;
                entities.Add(arrow);
            }

            if (IncludeLeftArrow)
            {
                var arrow = CreateArrowEntity(data);
                arrow.Position = new PointF((float)data.LeftMargin, (float)data.TopMargin);
                arrow.Name = this.ArrowDirection == ArrowDirection.Left
                    ? PipemarkerNamingConvention.SingleLeftLeftSideArrow
                    : PipemarkerNamingConvention.SingleRightLeftSideArrow;
                entities.Add(arrow);
            }

            return entities;
        }

        private List<EntityBase> BuildPairedArrows()
        {
            var data = GetArrowData(this.ArrowDirection, this.PipemarkerWidth, this.PipemarkerHeight, this.ImageHeight, this.LeftImageMargin);
            var entities = new List<EntityBase>();

            if (IncludeLeftArrow)
            {
                var arrow = CreateArrowEntity(data);
                arrow.Position = new PointF((float)data.LeftMargin, (float)data.TopMargin);
                arrow.Name = PipemarkerNamingConvention.PairedTopLeftArrow; ;
                entities.Add(arrow);

                arrow = CreateArrowEntity(data);
                // The lower arrow of each pair is rotated 180 degrees and dropped by half the
                // arrow size, so the two point opposite ways, one above the other.
                arrow.Rotation = 180;
                arrow.Position = new PointF((float)data.LeftMargin, (float)(data.TopMargin + data.ArrowSize / 2));
                arrow.Name = PipemarkerNamingConvention.PairedBottomLeftArrow; ;
                entities.Add(arrow);
            }

            if (IncludeRightArrow)
            {
                var arrow = CreateArrowEntity(data);
                arrow.Position = new PointF((float)(PipemarkerLength - data.ArrowSize - data.LeftMargin), (float)data.TopMargin);
                arrow.Name = PipemarkerNamingConvention.PairedTopRightArrow; ;
                entities.Add(arrow);

                arrow = CreateArrowEntity(data);
                arrow.Rotation = 180;
                arrow.Position = new PointF((float)(PipemarkerLength - data.ArrowSize - data.LeftMargin), (float)(data.TopMargin + data.ArrowSize / 2));
                arrow.Name = PipemarkerNamingConvention.PairedBottomRightArrow; ;
                entities.Add(arrow);
            }

            return entities;
        }

        /// <summary>
        /// Derives all arrow dimensions from ImageHeight, so an arrow fills the same slot as an
        /// image. For Both, heightOfArrows is a quarter of arrowSize instead of a half, and X
        /// shifts right by arrowHeight / 2 - heightOfArrows / 2. Example, ImageHeight 1,
        /// LeftImageMargin 0.25, Both: heightOfArrows 0.25, arrowHeight 0.6, lineHeight 0.4, gap
        /// 0.125, X = 0.3 - 0.125 + 0.25 = 0.425, Y = (PipemarkerHeight - 1) / 2.
        /// </summary>
        private static CymeNia.BuildUDF.ArrowData GetArrowData(ArrowDirection direction, double pipemarkerWidth, double PipemarkerHeight, double ImageHeight, double LeftImageMargin)
        {
            var arrowSize = ImageHeight;

            var heightOfArrows = direction != ArrowDirection.Both ? arrowSize / 2 : arrowSize / 4;

            var arrowHeight = arrowSize * 0.6;
            var lineHeight = arrowSize * 0.4;
            var gap = heightOfArrows / 2;

            var arrowY = (PipemarkerHeight - arrowSize) / 2;
            var arrowX = direction != ArrowDirection.Both ? LeftImageMargin : arrowHeight / 2 - heightOfArrows / 2 + LeftImageMargin;

            return new CymeNia.BuildUDF.ArrowData(arrowSize, heightOfArrows, arrowHeight, lineHeight, gap, arrowX, arrowY);
        }

        /// <summary>
        /// Places up to four images and, as a side effect, writes the shared TextBoundingRectangle
        /// that Build and BuildText read. Images step by ImageHeight plus half of 0.4 *
        /// PipemarkerWidth and are centred vertically.
        /// </summary>
        protected override double?[] BuildImages(Region region)
        {
            double? recalculatedLeft = null;
            const int MaxImagesCount = 4;

            var textExist = IsTextExist();
            string[] imageNames = { PipemarkerNamingConvention.FirstImage, PipemarkerNamingConvention.SecondImage, PipemarkerNamingConvention.ThirdImage, PipemarkerNamingConvention.FourthImage };
            var calcedLeftOffset = (ImageHeight + LeftImageMargin);

            var imageCount = Math.Min(ImagePathCollection.Count, MaxImagesCount);
            var leftOffset = IncludeLeftArrow ? calcedLeftOffset : 0;
            // textillä parilliset määrä tilaa kuvista ja suunnista.
            var evenImageCount = Convert.ToInt32(Math.Round(imageCount / 2.0, MidpointRounding.AwayFromZero));
            // The left side reserves the rounded-up half of the images. With 3 images,
            // Math.Round(1.5, AwayFromZero) gives 2, so the left offset grows by 2 slots and the
            // right edge shrinks by 1. With ImageHeight 1, LeftImageMargin 0.25 and a left arrow,
            // the text starts at 1.25 + 2 * 1.25 = 3.75.
            leftOffset += evenImageCount * calcedLeftOffset;

            var RightOffset = PipemarkerLength - (IncludeRightArrow ? calcedLeftOffset : 0);
            RightOffset -= (imageCount - evenImageCount) * calcedLeftOffset;
            PipemarkerBuilderBase.TextBoundingRectangle = new RectangleF(new PointF((float)leftOffset, 0), new SizeF((float)(RightOffset - leftOffset), (float)PipemarkerHeight));

            var imageMargin = 0.4 * PipemarkerWidth;
            var halfMargin = imageMargin / 2;
            var imageHeightWidth = ImageHeight;
            var imageSize = new SizeF((float)imageHeightWidth, (float)imageHeightWidth);

            var imagesBoundingRect = new RectangleF(new PointF(IncludeLeftArrow ? (float)calcedLeftOffset : 0, 0), new SizeF((float)(imageCount * (imageSize.Width + halfMargin)), imageSize.Height));

            var topMargin = (PipemarkerHeight - imageHeightWidth) / 2;

            var leftMargin = IncludeLeftArrow ? calcedLeftOffset + halfMargin : halfMargin;

            // Uses the same split as evenImageCount: the first ceil(n/2) images go to the left of
            // the text and the rest to the right.
            var firstImageCount = imageCount % 2 == 0 ? imageCount / 2 : imageCount / 2 + 1;
            var secondImageCount = imageCount - firstImageCount;

            if (!textExist)
            {
                // With no text, the images form one row centred on the tape length, ignoring the
                // arrow slots.
                var imagesLeftMargin = PipemarkerLength / 2 - imagesBoundingRect.Width / 2;
                for (int index = 0; index < imageCount; index++)
                {
                    var imageRect = new RectangleF((float)(imagesLeftMargin + index * (imageSize.Width + halfMargin)), (float)topMargin, imageSize.Width, imageSize.Height);
                    CreateImages(ImagePathCollection[index], imageNames[index], imageRect, region);
                }
            }
            else
            {
                for (int index = 0; index < firstImageCount; index++)
                {
                    var imageRect = new RectangleF((float)(leftMargin + index * (imageSize.Width + halfMargin)), (float)topMargin, imageSize.Width, imageSize.Height);
                    CreateImages(ImagePathCollection[index], imageNames[index], imageRect, region);
                }

                recalculatedLeft = PipemarkerBuilderBase.TextBoundingRectangle.Left;
                // The right-hand group is right-aligned, starting that many image steps before the
                // tape end, or before the right arrow slot when there is one.
                leftMargin = IncludeRightArrow ? PipemarkerLength - calcedLeftOffset - (secondImageCount * (imageHeightWidth + halfMargin)) : PipemarkerLength - (secondImageCount * (imageHeightWidth + halfMargin));
                for (int index = 0; index < secondImageCount; index++)
                {
                    var imageRect = new RectangleF((float)(leftMargin + index * (imageSize.Width + halfMargin)), (float)topMargin, imageSize.Width, imageSize.Height);
                    CreateImages(ImagePathCollection[firstImageCount + index], imageNames[firstImageCount + index], imageRect, region);
                }
            }

            // Index 0 is the text box's left edge when text exists and null when it does not.
            // Index 1 is always null.
            return new double?[] { recalculatedLeft, null };
        }

        /// <summary>
        /// Each line is first fitted to the widest allowed text area, then measured and centred
        /// horizontally, keeping the Y set by the layout lambdas.
        /// </summary>
        protected void BuildText(Region region, RectangleF boundingRect)
        {
            var legendTextEntities = GetTextEntities(region, boundingRect);

            foreach (var entity in legendTextEntities)
            {
                FitTextInBounds(entity, GetMaxAllowedTextBoundingRectangle(0, false));
                var entitySize = MeasureTextEntitySize(entity);
                double xPos;
                // X 0 means no left arrow or image offset, so the line centres within boundingRect
                // alone. Otherwise it centres within the shared text box, shifted by
                // boundingRect.X.
                if (boundingRect.X == 0)
                    xPos = (boundingRect.Width - entitySize.Width) / 2;
                else
                    xPos = (TextBoundingRectangle.Width - entitySize.Width) / 2 + boundingRect.X;

                entity.Position = new PointF((float)xPos, entity.Position.Y);
                entity.ForeColor = this.RibbonColor;
                CymeNia.UDF.MakeCoreEntities.AddEntityToRegion(entity, region);
            }
        }

        /// <summary>
        /// Bridges the region-first signature to the dispatcher in PipemarkerBuilderStandard, which
        /// takes the rectangle first.
        /// </summary>
        protected override List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            return GetTextEntities(boundingRect, region);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
        {
            // Draws the first and second lines at 27.5% of TextHeight and the supplemental line at
            // 15%.
            double[] corections = {0.275, 0.275, 0.15};
            return BuildAndLayoutThreeLines(region, boundingRect, corections);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(
            RectangleF boundingRect,
            Region region)
        {
            // Both legend factors are 0.5, so the stack ratio (0.5 + 0.2) / 0.5 = 1.4 holds for
            // whichever legend line is used. A 1.0-high legend line is placed at Y + (Height -
            // 1.4) / 2, with the supplemental line directly beneath it.
            double[] corection = {0.5, 0.5, 0.2};

            Func<RichTextEntity, double> firstLineVertAlign =
                entity => boundingRect.Y + (boundingRect.Height - entity.Height*(corection[0] + corection[2])/corection[0])/2;

            var entities = new List<RichTextEntity>();

            entities.Add(!string.IsNullOrEmpty(FirstLegendLine) ? MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                FirstLegendLine, 
                PipemarkerNamingConvention.FirstLegendLine,
                    TextHeight * corection[0], entity => new PointF(0, (float)firstLineVertAlign(entity)), true) : 
                MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                    SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine,
                    TextHeight * corection[1], entity => new PointF(0, (float)firstLineVertAlign(entity)), true));

            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SupplementalDataLine,
                PipemarkerNamingConvention.SupplementalDataLine,
                TextHeight * corection[2],
                entity => new PointF(0, (float)(entities.First().Height + entities.First().Position.Y)),
                false));
            
            return entities;
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect,
            Region region)
        {

            double[] corection = { 0.35, 0.35 }; // we assume that by defaut there are two text lines present

            var entities = new List<RichTextEntity>();

            // Centres the pair against PipemarkerHeight rather than the box. Since sum / first =
            // 2, a first line of height h starts at (PipemarkerHeight - 2h) / 2, and the second
            // follows at its bottom edge.
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), 
                FirstLegendLine, 
                PipemarkerNamingConvention.FirstLegendLine,
                 TextHeight * corection[0], entity => new PointF(0,
                (float)((PipemarkerHeight - entity.Height * corection.Sum() / corection[0]) / 2)),
                true));
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect),
                SecondLegendLine, 
                PipemarkerNamingConvention.SecondLegendLine,
                TextHeight * corection[1],
                entity => new PointF(0, (float)(entities.First().Position.Y + entities.First().Height)),
                true));

            return entities;
        }

        protected override RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect,
            Region region)
        {
            // Uses half the text height, and the divisor 2 centres the line vertically.
            double[] correction = { 0.5, 2 };
            return BuildAndLayoutSupplementalSingleLine(region, boundingRect, correction);
        }

        protected override RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
        {

            double correction = 1;
            return BuildAndLayoutSecondSingleLine(region, boundingRect, correction);
        }

        /// <summary>
        /// Subtracts reservations from the marker length in turn: twice LeftImageMargin, then two
        /// arrow sizes (0.2 * PipemarkerWidth) plus two ImageHeights when any arrow exists, then
        /// the image block width. Example: length 10, width 1, ImageHeight 0.8, LeftImageMargin
        /// 0.1, one arrow, two images gives 10 - 0.2 - 2.0 - 2.0 = 5.8.
        /// </summary>
        protected override RectangleF GetMaxAllowedTextBoundingRectangle(double pipemarkerTextLength, bool getPipemarkerLength)
        {
            var arrowSize = 0.2 * this.PipemarkerWidth;

            var boundingRect = getPipemarkerLength ? new SizeF((float)pipemarkerTextLength, (float)this.PipemarkerLength).CreateFromSize() : new SizeF((float)this.PipemarkerLength, (float)this.PipemarkerWidth).CreateFromSize();

            // When getPipemarkerLength is true, the rectangle starts from the given text length
            // and each reservation is added, giving the length the marker would need. Otherwise, a
            // reservation larger than the remaining width clamps the width to 0.
            Func<double, double> Margin = (value) => getPipemarkerLength ? boundingRect.Width + value : boundingRect.Width < value ? 0 : boundingRect.Width - value;

            boundingRect.Width = (float)Margin(this.LeftImageMargin * 2);

            if (this.IncludeLeftArrow || this.IncludeRightArrow)
            {
                boundingRect.Width = (float)Margin(arrowSize * 2 + this.ImageHeight * 2);
            }

            var imagesBoundingRect = GetImagesBoundingRect();

            boundingRect.Width = (float)Margin(imagesBoundingRect.Width);

            return boundingRect;
        }

        /// <summary>
        /// Width is one ImageHeight per path plus two margins of 0.2 * PipemarkerWidth, and one
        /// more margin for each image beyond two; height is LeftImageMargin. It counts every path,
        /// not only the first four, and a null or empty collection gives an empty rectangle.
        /// </summary>
        protected override RectangleF GetImagesBoundingRect()
        {
            var imagesBoundingRect = new RectangleF();

            if (this.ImagePathCollection?.Count > 0)
            {
                var arrowSize = 0.2 * this.PipemarkerWidth;

                var imagesBoundingRectWidth = this.ImagePathCollection.Count * this.ImageHeight + arrowSize * 2;

                // default margin existing for two images if there are more images total margin will expand
                if (this.ImagePathCollection.Count > 2)
                    imagesBoundingRectWidth += (this.ImagePathCollection.Count - 2) * arrowSize;

                imagesBoundingRect = new SizeF((float)imagesBoundingRectWidth,
                    (float)this.LeftImageMargin).CreateFromSize();
            }

            return imagesBoundingRect;
        }
    }
}
