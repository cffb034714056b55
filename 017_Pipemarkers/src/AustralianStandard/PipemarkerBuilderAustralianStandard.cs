/*
 * Draws an Australian-style pipemarker into a Region: a frame, optional arrow blocks at either
 * end, up to four images split around the text, and one to three legend text lines. BuildContents
 * is the entry point. It sets the region colours and frame width, grows or shrinks
 * PipemarkerLength when the image count changes, computes the frame rectangle, then calls
 * BuildArrowsAndText. BuildArrowsAndText builds the arrows first and then calls BuildImages, which
 * writes TextBoundingRectangle and returns where the text starts. It then calls BuildText, which
 * places each line through the overridden layout hooks, and finally AdjustFrameToText, which reads
 * the TextLines that BuildText produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using CymeNia.Common;
using Pipemarkers.Standards.AustralianStandard;

namespace Pipemarkers.AustralianStandard
{
    [Obsolete]
    public class PipemarkerBuilderAustralianStandard : PipemarkerBuilderStandard
    {
        /// <summary>
        /// Passed as the graphic name when the embedded arrow SVG bytes are converted into an
        /// entity.
        /// </summary>
        private const string AUSTRALIAN_GRAPHIC_NAME = "Australian_Arrow.svg";
        protected const double TEXT_MARGIN = 0.984251969;

        public PipemarkerBuilderAustralianStandard()
        {
            // Default only: BuildContents overwrites this with GetFrameWidth(PipemarkerHeight)
            // before anything is drawn.
            _frameWidth = 0.15;
        }

        /// <summary>
        /// Places the images in one of two ways. With no text they are centred as a single row;
        /// with text they are split into a left group and a right group. Returns the text start X
        /// in slot 0, or null when there is no text, and always null in slot 1.
        /// </summary>
        protected override double?[] BuildImages(Region region)
        {
            double? textStartPoint = null;
            bool isTextExist = IsTextExist();
            var entityNames = new[] { PipemarkerNamingConvention.FirstImage, PipemarkerNamingConvention.SecondImage, PipemarkerNamingConvention.ThirdImage, PipemarkerNamingConvention.FourthImage };
            // Horizontal slot taken by one image or one arrow. For example, ImageHeight 2 plus
            // LeftImageMargin 0.5 gives 2.5.
            var imageMarginX = ImageHeight + LeftImageMargin;
            const int MAX_IMAGE_COUNT = 4;
            var imageCount = Math.Min(this.ImagePathCollection.Count, MAX_IMAGE_COUNT);
            var imageDelatX = IncludeLeftArrow ? imageMarginX : 0;
            // The left group gets the larger half; rounding away from zero sends 3 images to 2 on
            // the left and 1 on the right. Example with length 20, slot 2.5 and both arrows: the
            // text starts at 2.5+2*2.5=7.5, ends at 20-2.5-2.5=15, and is 7.5 long.
            var leftImageCount = Convert.ToInt32(Math.Round(imageCount / 2d, MidpointRounding.AwayFromZero));
            imageDelatX += leftImageCount * imageMarginX;
            var textEndPoint = PipemarkerLength - (this.IncludeRightArrow ? imageMarginX : 0);
            textEndPoint -= (imageCount - leftImageCount) * imageMarginX;
            var textLength = textEndPoint - imageDelatX;

            // If images and arrows overrun the length, the text width is clamped to zero rather
            // than going negative.
            if (IsLowerOrEqual(textLength, 0))
            {
                textLength = 0;
            }
            TextBoundingRectangle = new RectangleF(new PointF((float)imageDelatX, 0f), new SizeF((float)textLength, (float)PipemarkerHeight));

            // The gap between images is 0.4 of the marker width, and half that gap (marginRatio)
            // is also used as the offset from the arrow or edge. For example, width 2 gives a gap
            // of 0.8 and a half-gap of 0.4.
            double imagesBetweenMargin = 0.4 * PipemarkerWidth;
            var marginRatio = imagesBetweenMargin / 2;
            var imageSide = ImageHeight;
            SizeF granmarkerSquareSize = new SizeF((float)imageSide, (float)imageSide);
            // Its width is the full row of images plus half-gaps, and it is used only to centre
            // the row when there is no text.
            var boundingRect = new RectangleF(new PointF((IncludeLeftArrow) ? (float)imageMarginX : 0, 0),
                            new SizeF((float)(imageCount * (granmarkerSquareSize.Width + marginRatio)), granmarkerSquareSize.Height));

            var imageSize = imageCount * (imageSide);
            imageSize += imageCount == 1 ? marginRatio : 0;
            imageSize += imageCount > 2 ? ((imageCount - 2) * marginRatio) : 0;
            imageSize += imageCount > 1 ? imagesBetweenMargin : 0;
            // Centres the square images vertically within the marker height.
            var imageMarginY = (PipemarkerHeight - imageSide) / 2;
            //calculate image position
            var xPositionStart = IncludeLeftArrow ? imageMarginX + marginRatio : marginRatio;
            // Equals ceil(count/2), which matches leftImageCount. The "top" images go left of the
            // text and the "bottom" ones go right of it, so 3 images give 2 and 1.
            var topCount = (imageCount % 2) == 0 ? imageCount / 2 : (imageCount / 2) + 1;
            var bottomCount = imageCount - topCount;
            if (!isTextExist)
            {
                // Centre of the marker minus half the row width, so the images sit in the middle
                // of the length.
                var xStart = PipemarkerLength / 2 - boundingRect.Width / 2;
                for (int i = 0; i < imageCount; i++)
                {
                    var boundingRectangle = new RectangleF((float)(xStart + i * (granmarkerSquareSize.Width + marginRatio)), (float)imageMarginY, granmarkerSquareSize.Width, granmarkerSquareSize.Height);
                    CreateImages(this.ImagePathCollection[i], entityNames[i], boundingRectangle, region);
                }
            }
            else
            {
                var rectangle = new RectangleF((float)xPositionStart, (float)imageMarginY, (float)((topCount) * (imageSide + marginRatio)), granmarkerSquareSize.Height);

                for (int i = 0; i < topCount; i++)
                {
                    var boundingRectangle = new RectangleF((float)(xPositionStart + i * (granmarkerSquareSize.Width + marginRatio)), (float)imageMarginY, granmarkerSquareSize.Width, granmarkerSquareSize.Height);
                    CreateImages(this.ImagePathCollection[i], entityNames[i], boundingRectangle, region);
                }

                // Set only in this branch, so callers get null when there is no text.
                textStartPoint = TextBoundingRectangle.Left;

                // Packs the right group against the right end, leaving room for the right arrow.
                // Example: 20-2.5-1*(2+0.4)=15.1.
                xPositionStart = this.IncludeRightArrow ? PipemarkerLength - imageMarginX - bottomCount * (imageSide + marginRatio) : PipemarkerLength - (bottomCount * (imageSide + marginRatio));
                for (int i = 0; i < bottomCount; i++)
                {
                    var boundingRectangle = new RectangleF((float)(xPositionStart + i * (granmarkerSquareSize.Width + marginRatio)), (float)imageMarginY, granmarkerSquareSize.Width, granmarkerSquareSize.Height);
                    // Indexes continue from topCount, so each path and entity name is used exactly
                    // once.
                    CreateImages(this.ImagePathCollection[topCount + i], entityNames[topCount + i], boundingRectangle, region);
                }
            }

            return new double?[] { textStartPoint, null };
        }

        /// <summary>
        /// Fits, centres and colours each text line, then adds it to the region.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildText(Region region, RectangleF boundingRect, StandardAustralianPipemarkerLayout layout)
        {
            // Materialised so that the position and colour changes land on the same instances that
            // are returned.
            var entities = GetTextEntities(region, boundingRect).ToArray();

            foreach (var entity in entities)
            {
                // Width limit is the full pipemarker length minus the margins, arrow blocks and
                // image block.
                FitTextInBounds(entity, GetMaxAllowedTextBoundingRectangle(0, false));

                var entitySize = MeasureTextEntitySize(entity);

                // When the box starts at X 0, the line is centred in the box itself. Otherwise it
                // is centred in TextBoundingRectangle's width and shifted by the box's X; the
                // caller sets both to the same rectangle just before this call.
                var xCoord = boundingRect.X == 0 ? (boundingRect.Width - entitySize.Width) / 2 : (TextBoundingRectangle.Width - entitySize.Width) / 2 + boundingRect.X;
                entity.Position = new PointF((float)xCoord, entity.Position.Y);
                entity.ForeColor = RibbonColor;
            
                MakeCoreEntities.AddEntityToRegion(entity, region);
            }
            return entities;
        }

        /// <summary>
        /// Forwards to the base overload that takes its arguments in the other order.
        /// </summary>
        protected override List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            return GetTextEntities(boundingRect, region);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
        {
            // Per-line scale factors handed to the base three-line layout.
            var corection = new double[] { 0.20, 0.20, 0.15 };

            return BuildAndLayoutThreeLines(region, boundingRect, corection);
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region)
        {
            // Factors for the first legend line, the second legend line and the supplemental line;
            // each is multiplied by TextHeight for that line's size.
            var corection = new double[] { 0.40, 0.20, 0.10 };

            // Estimates the two-line block height from the first line's height times (c0+c2)/c0,
            // then centres that block vertically. Example: height 0.4 gives a block of 0.5, and a
            // box height of 1.5 at Y 0 gives (1.5-0.5)/2=0.5.
            Func<RichTextEntity, double> firstLineVertAlign = (entity) => boundingRect.Y + (boundingRect.Height - entity.Height * (corection[0] + corection[2]) / corection[0]) / 2;

            List<RichTextEntity> entities = new List<RichTextEntity>();

            // The first legend line takes priority; the second legend line is used only when the
            // first is null or empty.
            entities.Add(!String.IsNullOrEmpty(this.FirstLegendLine)
                ? MakeTextEntity(CreateRichTextEntity(region, boundingRect), this.FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, TextHeight * corection[0], entity => new PointF(0, (float)firstLineVertAlign(entity)), true)
                : MakeTextEntity(CreateRichTextEntity(region, boundingRect), this.SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, TextHeight * corection[1], entity => new PointF(0, (float)firstLineVertAlign(entity)), true));

            // Placed directly beneath the first entry, which relies on that entry already being in
            // the list.
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), this.SupplementalDataLine, PipemarkerNamingConvention.SupplementalDataLine, TextHeight * corection[2], entity => new PointF(0, (float)(entities.First().Height + entities.First().Position.Y)), false));

            return entities;
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect, Region region)
        {
            double[] corection = new double[] { 0.40, 0.20 };

            List<RichTextEntity> entities = new List<RichTextEntity>();

            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), this.FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, TextHeight * corection[0], entity => new PointF(0, (float)(PipemarkerHeight - entity.Height * corection.Sum() / corection[0]) / 2), true));
            // The second line starts where the first line ends.
            entities.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect), this.SecondLegendLine, PipemarkerNamingConvention.SecondLegendLine, TextHeight * corection[1], entity => new PointF(0, (float)(entities.First().Position.Y + entities.First().Height)), true));

            return entities;
        }

        protected override RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect, Region region)
        {
            // Factors handed to the base supplemental-only layout.
            var corection = new double[] { 0.50, 2.0 };

            return BuildAndLayoutSupplementalSingleLine(region, boundingRect, corection);
        }

        protected override RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
        {
            // Scale factor handed to the base second-line-only layout.
            return BuildAndLayoutSecondSingleLine(region, boundingRect, 0.6);
        }

        /// <summary>
        /// When getPipemarkerLength is true, it starts from the given text length and adds margins,
        /// arrows and images to get the needed marker length. Otherwise it starts from
        /// PipemarkerLength and subtracts them, never going below zero.
        /// </summary>
        protected override RectangleF GetMaxAllowedTextBoundingRectangle(double pipemarkerTextLength, bool getPipemarkerLength)
        {
            double frameWidth = 0.25 * PipemarkerWidth;
            var result = getPipemarkerLength ? RectangleExtensions.CreateFromSize(new SizeF((float)pipemarkerTextLength, (float)PipemarkerLength)) : RectangleExtensions.CreateFromSize(new SizeF((float)PipemarkerLength, (float)PipemarkerWidth));
            // Each call reads the width left by the previous call, so the adjustments add up.
            Func<double, double> widthCalcMethod = (value) => getPipemarkerLength ? result.Width + value : result.Width < value ? 0 : result.Width - value;
            result.Width = (float)widthCalcMethod(LeftImageMargin * 2);

            if (IncludeLeftArrow || IncludeRightArrow)
            {
                // Reserves room for two arrow blocks even when only one arrow is on. Example:
                // width 2, ImageHeight 2, length 20: 20-1=19, then 19-(1+4)=14.
                result.Width = (float)widthCalcMethod(frameWidth * 2 + ImageHeight * 2);
            }

            var boundingImageRect = GetImagesBoundingRect();
            result.Width = (float)widthCalcMethod(boundingImageRect.Width);

            return result;
        }

        /// <summary>
        /// Returns an empty rectangle when there are no images, so the subtraction in the caller
        /// changes nothing.
        /// </summary>
        protected override RectangleF GetImagesBoundingRect()
        {
            RectangleF result = new RectangleF();

            if (ImagePathCollection.Count > 0)
            {
                // The gap here is 0.2 of the marker width. For 3 images with ImageHeight 2 and
                // width 2: 6+0.8+0.4=7.2.
                var imageSideLength = PipemarkerWidth * 0.2;
                var width = ImagePathCollection.Count * ImageHeight + imageSideLength * 2;

                if (ImagePathCollection.Count > 2)
                    width += (ImagePathCollection.Count - 2) * imageSideLength;

                result = RectangleExtensions.CreateFromSize(new SizeF((float)width, (float)LeftImageMargin));
            }

            return result;
        }

        public double MarginTop { get; set; }
        public double MarginLeft { get; set; }
        /// <summary>
        /// The image count seen by the previous BuildContents call, used to detect images being
        /// added or removed.
        /// </summary>
        public double lastImagesCount { get; set; }

        public RectangleF BuildContents(Region region, StandardAustralianPipemarkerLayout layout)
        {
            IsElementsDraggable = true;
            // Must come before the arrows are built, because the arrow and square colours are read
            // from the region.
            SetColors(region);
            _frameWidth = GetFrameWidth(PipemarkerHeight);

            // On a change in image count, the length moves by ImageWidth+MarginImages*newCount.
            // Example: going from 1 to 2 images with ImageWidth 2 and MarginImages 0.5 adds 3;
            // going from 2 to 1 removes 2.5.
            if (ImagePathCollection.Any() && !AreEquals(ImagePathCollection.Count(), lastImagesCount))
            {
                if (ImagePathCollection.Count() > lastImagesCount)
                {
                    PipemarkerLength += layout.ImageWidth + (layout.MarginImages * ImagePathCollection.Count());
                    lastImagesCount = ImagePathCollection.Count();
                }
                else
                {
                    PipemarkerLength -= layout.ImageWidth + (layout.MarginImages * ImagePathCollection.Count());
                    lastImagesCount = ImagePathCollection.Count();
                }
            }
            else if (lastImagesCount > 0 && !ImagePathCollection.Any())
            {
                PipemarkerLength -= layout.ImageWidth + (layout.MarginImages * ImagePathCollection.Count());
                lastImagesCount = ImagePathCollection.Count();
            }

            double textStartPoint;
            var frameRectangle = BuildFrame(PipemarkerLength, PipemarkerHeight);
            var result = BuildArrowsAndText(region, layout, frameRectangle, out textStartPoint);

            return result;
        }

        private RectangleF BuildArrowsAndText(Region region, StandardAustralianPipemarkerLayout layout, RectangleF frameRectangle, out double textStartPoint)
        {
            // Arrows are built first because they are looked up below by name to shift and trim
            // the text area.
            EntityBase[] firstArrowCollection = BuildArrowGraphics(region).ToArray();

            double textInetMargins = PipemarkerWidth * 0.05;
            textStartPoint = frameRectangle.X;
            // Starting text width before the arrow widths are taken off.
            var textLength = frameRectangle.Width - layout.LeftMargin;

            if (ImagePathCollection.Any())
            {
                // Also sets TextBoundingRectangle as a side effect. A null return (no text) leaves
                // textStartPoint at the frame's X.
                TextStartPoint = BuildImages(region)[0];
                if (TextStartPoint.HasValue)
                {
                    textStartPoint = TextStartPoint.Value;
                }
            }
            else
            {
                TextStartPoint = frameRectangle.Left;
            }

            // A text area with no width clears TextStartPoint, which forces the early return
            // below.
            if (IsLowerOrEqual(textLength, 0))
            {
                textLength = 0;
                TextStartPoint = null;
            }

            LeftSideArrow = firstArrowCollection.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleLeftLeftSideArrow);
            RightSideArrow = firstArrowCollection.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleRightRightSideArrow);


            if (LeftSideArrow != null)
            {
                var rectangle = new RectangleF(LeftSideArrow.Position, new SizeF((float)LeftSideArrow.Width, (float)LeftSideArrow.Height));
                // Text starts past the left arrow's right edge plus a fixed gap.
                textStartPoint += rectangle.TopRight().X + 1.968503938;
                textLength -= rectangle.TopRight().X;
            }

            // Clears TextLines so that earlier lines are not kept when there is nothing to draw.
            if (!IsTextExist() || TextStartPoint == null)
            {
                TextLines = new RichTextEntity[0];
                return frameRectangle;
            }

            if (RightSideArrow != null)
            {
                textLength -= RightSideArrow.Width;
            }

            TextBoundingRectangle = new RectangleF(new PointF((float)textStartPoint, (float)textInetMargins), new SizeF((float)textLength, (float)frameRectangle.Height));
            TextLines = BuildText(region, TextBoundingRectangle, layout).ToArray();
            // Needs the TextLines assigned on the previous line, since it measures the widest of
            // them.
            TextBoundingRectangle = AdjustFrameToText(TextBoundingRectangle, textStartPoint, frameRectangle);
            // Saved because the union can enlarge the height; it is restored before returning.
            var yValue = frameRectangle.Height;

            frameRectangle = RectangleF.Union(frameRectangle, TextBoundingRectangle);

            if (TextBoundingRectangle.Width > PipemarkerLength)
            {
                frameRectangle = RectangleF.Union(frameRectangle, TextBoundingRectangle);

                if (RightSideArrow != null)
                {
                    // Moves the right arrow relative to the widened frame.
                    double xCoord = frameRectangle.Width - PipemarkerWidth + _frameWidth + RightSideArrow.Width;
                    RightSideArrow.Position = new PointF((float)xCoord, RightSideArrow.Position.Y);
                }
            }
            frameRectangle.Height = yValue;

            return frameRectangle;
        }

        private void SetColors(Region region)
        {
            region.BackColor = TapeColor;
            region.ForeColor = RibbonColor;
        }

        /// <summary>
        /// Gives every line the width of the widest line, then returns the text box at that width
        /// and at the frame's height.
        /// </summary>
        private RectangleF AdjustFrameToText(RectangleF textBoundingRect, double textStartPoint, RectangleF frameRectangle)
        {
            var longestLineSizePair = PipemarkerBuilderStandard.GetWidestTextLine(this.TextLines);
            var longestLineWidth = longestLineSizePair.Value.Width;

            foreach (var line in this.TextLines)
            {
                line.Width = longestLineWidth;
            }

            return new RectangleF(textBoundingRect.Location, new SizeF(longestLineWidth, (float)frameRectangle.Height));
        }

        /// <summary>
        /// Insets by half the stroke width, so a stroke of that width stays inside the length and
        /// height. Example: height 1.5 gives stroke 0.125, and length 20 gives (0.0625, 0.0625,
        /// 19.875, 1.375).
        /// </summary>
        protected static RectangleF BuildFrame(double pipemarkerLength, double pipemarkerHeight)
        {
            double frameWidth = GetFrameWidth(pipemarkerHeight);
            var xCoord = frameWidth / 2;
            var yCoord = frameWidth / 2;
            var width = pipemarkerLength - frameWidth;
            var height = pipemarkerHeight - frameWidth;
            var rect = new RectangleF((float)xCoord, (float)yCoord, (float)width, (float)height);

            return rect;
        }

        /// <summary>
        /// Each arrow is a filled square of the ribbon colour at ZOrder 1, with the SVG arrow drawn
        /// above it at ZOrder 2.
        /// </summary>
        private IEnumerable<EntityBase> BuildArrowGraphics(Region region)
        {
            var result = new List<EntityBase>();

            if (IncludeLeftArrow)
            {
                var imageBytes = Images.Australian_Arrow;
                // A square inset by the frame width at the left end, with side
                // PipemarkerWidth-2*_frameWidth.
                var leftRectData = new RectangleF((float)_frameWidth, (float)_frameWidth, (float)(PipemarkerWidth - _frameWidth * 2), (float)(PipemarkerWidth - _frameWidth * 2));
                var squareEntity = CymeNia.BuildUDF.BuildUDF.CreateSquareEntity(region, leftRectData);
                squareEntity.ForeColor = region.ForeColor;
                squareEntity.BackColor = region.ForeColor;
                squareEntity.IsFilled = true;
                squareEntity.ZOrder = 1;

                MakeCoreEntities.AddEntityToRegion(squareEntity, region);
                // Converts the embedded SVG bytes into an entity sized to the same square.
                var arrow = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(new MemoryStream(imageBytes), AUSTRALIAN_GRAPHIC_NAME, region.ForeColor, leftRectData, region.BackColor, true, false, true);
                arrow.ForeColor = region.ForeColor;
                arrow.BackColor = region.ForeColor;
                // The same graphic is used for both ends; it is rotated 180 degrees to point the
                // other way on the left.
                arrow.Rotation = 180;
                arrow.Name = PipemarkerNamingConvention.SingleLeftLeftSideArrow;
                arrow.ZOrder = 2;

                MakeCoreEntities.AddEntityToRegion(arrow, region);
                // For the left end only the arrow is returned and named; the square is added to
                // the region separately.
                result.Add(arrow);
            }

            if (IncludeRightArrow)
            {
                var imageBytes = Images.Australian_Arrow;
                // Mirrors the left square, measured back from PipemarkerLength.
                var rightRectData = new RectangleF((float)(PipemarkerLength - PipemarkerWidth + _frameWidth), (float)_frameWidth, (float)(PipemarkerWidth - _frameWidth * 2), (float)(PipemarkerWidth - _frameWidth * 2));
                var squareEntity = CymeNia.BuildUDF.BuildUDF.CreateSquareEntity(region, rightRectData);
                squareEntity.ForeColor = region.ForeColor;
                squareEntity.BackColor = region.ForeColor;
                squareEntity.IsFilled = true;
                squareEntity.ZOrder = 1;
                var arrow = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(new MemoryStream(imageBytes), AUSTRALIAN_GRAPHIC_NAME, region.ForeColor, rightRectData, region.BackColor, true, false, true);
                arrow.ZOrder = 2;

                // For the right end the square and arrow are grouped, and the named group is what
                // gets returned and added to the region.
                var wholeArrow = new GroupEntity();
                wholeArrow.Name = PipemarkerNamingConvention.SingleRightRightSideArrow;
                arrow.ZOrder = 2;
                wholeArrow.ForeColor = region.ForeColor;
                wholeArrow.BackColor = region.ForeColor;
                wholeArrow.AddEntity(squareEntity);
                wholeArrow.AddEntity(arrow);
                MakeCoreEntities.AddEntityToRegion(wholeArrow, region);
                result.Add(wholeArrow);
            }

            return result;
        }

        /// <summary>
        /// Chooses the stroke width from the marker height in steps. Example: a height of 2 falls
        /// in the second band and gives 0.125.
        /// </summary>
        private static double GetFrameWidth(double pipemarkerHeight)
        {
            if (pipemarkerHeight <= 1.125)
                return 0.0625;
            else if (pipemarkerHeight <= 2.25)
                return 0.125;
            else
                return 0.16666666666666666;
        }

        /// <summary>
        /// Creates a rectangle named as the frame, with its line thickness taken from GetFrameWidth
        /// of its own height; a height of 1.0 gives 0.0625.
        /// </summary>
        protected void BuildRect(Region region, RectangleF frameRectangle, string entityName, Color color)
        {
            var rect = CymeNia.BuildUDF.BuildUDF.CreateRectangle(region, frameRectangle);
            rect.ForeColor = region.ForeColor;
            rect.LineThickness = GetFrameWidth(frameRectangle.Height);
            rect.Name = PipemarkerNamingConvention.Frame;
        }
    }
}
