/*
 * Builds a pipe-marker drawing into a Region: a centre frame, optional left and right arrows, up
 * to six images and rich-text lines, all sized from a StandardEuroPipemarkerLayout computed from
 * the marker's width, standard and arrow flags. Build drives the order: colours first, then
 * BuildFrame, then BuildArrowsAndText, which places arrows, images and text and widens or trims
 * the frame; the resulting rectangle is drawn last as the frame. Shared state passes between steps
 * through properties: BuildFrame may grow PipemarkerLength before the arrows read it, and
 * BuildImages sets TextStartPoint, which decides whether text is built at all. LeftSideArrow,
 * RightSideArrow and TextLines are reset on each build and then read by the frame-length
 * adjustment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PE.UDF.Enumerations;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace Pipemarkers.ClpStandard
{
    public class PipemarkerBuilderClpStandard : PipemarkerBuilderStandard
    {
        /// <summary>
        /// Used both as the numeric zero and as the "equal" result of CompareTo in the comparison
        /// helpers at the end of the class.
        /// </summary>
        protected const int ZERO = 0;
        /// <summary>
        /// Fraction of PipemarkerWidth used as the top offset of the text bounding rectangle; for a
        /// width of 40 the text box starts at y = 2.
        /// </summary>
        public const double BACKGROUND_COLOR_MARGIN = 0.05;
        #region Properties

        private RichTextEntity[] _textLines;
        protected RectangleEntity BackgroundEntity { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets base-class defaults so that every marker built by this class starts with
        /// RichTextProperties of 100 and draggable elements.
        /// </summary>
        public PipemarkerBuilderClpStandard()
        {
            RichTextProperties = 100d;
            IsElementsDraggable = true;
        }

        /// <summary>
        /// The frame rectangle is drawn after the contents because its final size depends on where
        /// the images and text ended up.
        /// </summary>
        public virtual void Build(Region region)
        {
            var layout = ComputeLayout();
            var rectangle = BuildContents(region, layout);

            BuildRect(region, rectangle, layout.LineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
        }

        #endregion

        #region Private methods

        protected StandardEuroPipemarkerLayout ComputeLayout()
        {
            return new StandardEuroPipemarkerLayout(PipemarkerWidth,
                PipemarkerLayoutStandard,
                IncludeLeftArrow,
                IncludeRightArrow);
        }

        /// <summary>
        /// BuildFrame runs before the arrows are created, so any growth it applies to
        /// PipemarkerLength is already in place when the right arrow is positioned from that
        /// length.
        /// </summary>
        protected RectangleF BuildContents(Region region, StandardEuroPipemarkerLayout layout)
        {
            SetColors(region);
            var frameRectangle = BuildFrame();
            // The text start point returned through the out parameter is discarded here; only the
            // final frame rectangle is used.
            return BuildArrowsAndText(region, layout, frameRectangle, out _);
        }

        private void SetColors(Region region)
        {
            region.BackColor = TapeColor;
            region.ForeColor = RibbonColor;
        }

        /// <summary>
        /// Returns the frame rectangle after images and text are placed; textStartPoint starts at
        /// the frame's X and moves to TextStartPoint only when text will be built.
        /// </summary>
        private RectangleF BuildArrowsAndText(Region region, StandardEuroPipemarkerLayout layout, RectangleF frameRectangle, out double textStartPoint)
        {
            EntityBase[] arrows = BuildArrows(region);

            var backgroundColorMarginWidth = PipemarkerWidth * BACKGROUND_COLOR_MARGIN;
            textStartPoint = frameRectangle.X;
            double textLength = frameRectangle.Width - layout.LeftMargin;

            // With images, BuildImages sets TextStartPoint to the right edge of the last image;
            // without them, text starts at the frame's left edge.
            if (ImagePathCollection.Any())
            {
                BuildImages(region);
            }
            else
            {
                TextStartPoint = frameRectangle.Left;
            }

            // A frame with no room left after the left margin cannot hold text, so the start point
            // is cleared and the images-only path is taken below.
            if (IsLowerOrEqual(textLength, ZERO))
            {
                textLength = ZERO;
                TextStartPoint = null; //zeroes the element to recalculate
            }

            if (IsTextExist() && TextStartPoint != null)
            {
                textStartPoint = TextStartPoint.Value;
            }

            LeftSideArrow = null; //zeroes objects to recalculate size and position
            RightSideArrow = null; //zeroes objects to recalculate size and position

            // Arrows are found by the names CreateArrow gave them, so renaming either side in
            // PipemarkerNamingConvention must stay consistent between the two methods.
            if (arrows.Any())
            {
                LeftSideArrow = arrows.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleLeftLeftSideArrow);
                RightSideArrow = arrows.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleRightRightSideArrow);
            }

            // TextLines is emptied so that later readers such as AdjustFrameToText never see lines
            // from a previous build.
            if (!IsTextExist() || TextStartPoint == null)
            {
                TextLines = Array.Empty<RichTextEntity>();
                return BuildImagesOnly(frameRectangle, layout, region);
            }

            //Resize textRectangle if needed
            RectangleF textBoundingRect = new RectangleF(new PointF((float)textStartPoint, (float)backgroundColorMarginWidth), new SizeF((float)textLength, frameRectangle.Height));
            textBoundingRect = new RectangleF(textBoundingRect.X, textBoundingRect.Y, (float)textLength, textBoundingRect.Height);

            TextLines = BuildText(region, textBoundingRect, layout, TextAlignment.Center).ToArray();
            // All text lines are widened to the widest line, and the frame is then grown by union
            // to cover the text box before its length is rounded.
            textBoundingRect = AdjustFrameToText(textBoundingRect, textStartPoint, frameRectangle);

            frameRectangle = RectangleF.Union(frameRectangle, textBoundingRect);

            return AdjustFrameRectangleLength(frameRectangle, layout, region);
        }

        /// <summary>
        /// The getter never returns null: before the first build it yields an empty array.
        /// </summary>
        protected RichTextEntity[] TextLines
        {
            get => _textLines ?? Array.Empty<RichTextEntity>();
            private set => _textLines = value;
        }

        /// <summary>
        /// Keeps the text box's location and height and replaces its width with the measured width
        /// of the widest line, which is also written to every line so they align.
        /// </summary>
        private RectangleF AdjustFrameToText(RectangleF textBoundingRect, double textStartPoint, RectangleF frameRectangle)
        {
            var widestTextLine = GetWidestTextLine(TextLines);
            var widestMeasureLine = widestTextLine.Value;
            var lineWidth = widestMeasureLine.Width;

            foreach (var line in TextLines)
            {
                line.Width = lineWidth;
            }

            textBoundingRect = new RectangleF(textBoundingRect.Location, new SizeF((float)lineWidth, textBoundingRect.Height));
            return textBoundingRect;
        }

        /// <summary>
        /// For a null or empty array a new, empty entity paired with a zero size is returned
        /// instead of throwing, so callers can read .Value.Width safely.
        /// </summary>
        protected static KeyValuePair<RichTextEntity, SizeF> GetWidestTextLine(RichTextEntity[] textLines)
        {
            if (textLines == null || !textLines.Any())
            {
                return new KeyValuePair<RichTextEntity, SizeF>(new RichTextEntity(), new SizeF(ZERO, ZERO));
            }

            // Measure the text size of each line and find the line with the largest width
            var widestLine = textLines
                .Select(line => new { line, measure = new KeyValuePair<RichTextEntity, SizeF>(line, MeasureTextEntitySize(line)) })
                .Select(measurements => measurements.measure)
                .MaxBy(item => item.Value.Width);

            return widestLine;
        }

        /// <summary>
        /// Without a right arrow the frame is returned as is. Otherwise, if the images reach past
        /// the frame's right edge, the frame is stretched to TextStartPoint plus MarginImages; e.g.
        /// X 15, width 20 (right 35), TextStartPoint 50 and MarginImages 2 give width 37.
        /// </summary>
        private RectangleF BuildImagesOnly(RectangleF frameRectangle, StandardEuroPipemarkerLayout layout, Region region)
        {
            if (RightSideArrow == null)
            {
                return frameRectangle;
            }

            if (TextStartPoint != null && frameRectangle.TopRight().X < TextStartPoint.Value)
            {
                double width = frameRectangle.Width + TextStartPoint.Value - frameRectangle.TopRight().X; //to adjust image starting x coordinate
                width += layout.MarginImages;
                frameRectangle = new RectangleF(frameRectangle.X, frameRectangle.Y, (float)width, frameRectangle.Height);
                frameRectangle = AdjustFrameRectangleLength(frameRectangle, layout, region);
            }

            return frameRectangle;
        }

        /// <summary>
        /// With no arrows or no right arrow the right edge is rounded by RoundLength and the
        /// leading margin is taken off the width: X 15, width 37.3 (right 52.3) rounds to 53, delta
        /// 0.7, and with LeftMargin 2 the width becomes 36.
        /// </summary>
        protected RectangleF AdjustFrameRectangleLength(RectangleF frameRectangle, StandardEuroPipemarkerLayout layout, Region region)
        {
            if (!IncludeLeftArrow && !IncludeRightArrow)
            {
                var topRightPointX = frameRectangle.Right;
                double topRightX = RoundLength(topRightPointX);
                double deltaX = topRightX - topRightPointX;
                double trailingMargin = layout.LeftMargin;
                topRightX = frameRectangle.Width + deltaX - trailingMargin;
                return new RectangleF(frameRectangle.X, frameRectangle.Y, (float)topRightX, frameRectangle.Height);
            }

            if (RightSideArrow == null)
            {
                var topRightPointX = frameRectangle.Right;
                double topRightX = RoundLength(topRightPointX);
                double deltaX = topRightX - topRightPointX;
                double trailingMargin = layout.LeftMargin;
                topRightX = frameRectangle.Width + deltaX - trailingMargin;
                return new RectangleF(frameRectangle.X, frameRectangle.Y, (float)topRightX, frameRectangle.Height);
            }

            // From here on the frame is returned as given; only the right arrow is moved to sit
            // MarginArrowFrame past the frame's right edge.
            CheckSecondArrowPosition(frameRectangle, layout);

            var rightArrowRect = new RectangleF(RightSideArrow.Position, new SizeF((float)RightSideArrow.Width, (float)RightSideArrow.Height));
            var topRightPoint = rightArrowRect.TopRight();
            var arrowTopRightPointX = topRightPoint.X;

            if (OverridenLength.HasValue)
            {
                var decimalPart = arrowTopRightPointX % 1;
                if (decimalPart.CompareTo(OverridenLength.Value) >= 0.125)
                {
                    return frameRectangle;
                }

                decimalPart = arrowTopRightPointX % 1;
                if (decimalPart.CompareTo(ZERO) != ZERO)
                {
                    CheckSecondArrowPosition(frameRectangle, layout);

                    rightArrowRect = new RectangleF(RightSideArrow.Position, new SizeF((float)RightSideArrow.Width, (float)RightSideArrow.Height));
                    var selectedLength = OverridenLength.Value;
                    if (selectedLength - rightArrowRect.TopRight().X > 1)
                    {
                        CheckSecondArrowPosition(frameRectangle, layout);
                    }
                }

                return frameRectangle;
            }

            return frameRectangle;
        }

        protected void CheckSecondArrowPosition(RectangleF frameRectangle, StandardEuroPipemarkerLayout layout)
        {
            CheckSecondArrowPosition(frameRectangle, RightSideArrow, layout.MarginArrowFrame);
        }

        /// <summary>
        /// Rounds up to the next whole number when the fractional part is at least 0.1, otherwise
        /// truncates: 52.3 becomes 53 and 52.05 becomes 52. For negatives the fraction is negative,
        /// so -2.3 becomes -2.
        /// </summary>
        protected static double RoundLength(double width)
        {
            var digitParts = width % 1;
            if (IsHigherOrEqual(digitParts, 0.1))
            {
                return width + (1 - digitParts);
            }

            return width - digitParts;
        }
        /// <summary>
        /// Does nothing for a null arrow; otherwise the arrow is aligned to the frame's top and
        /// placed margin units right of it.
        /// </summary>
        private static void CheckSecondArrowPosition(RectangleF frameRectangle, EntityBase? secondArrow, double margin)
        {
            if (secondArrow == null)
                return;

            var xPoint = frameRectangle.TopRight().X + margin;

            secondArrow.Position = new PointF((float)xPoint, (float)frameRectangle.Y);
        }

        /// <summary>
        /// Left is added before right; BuildArrowsAndText looks both up by name, so this order is
        /// not relied on.
        /// </summary>
        private EntityBase[] BuildArrows(Region region)
        {
            var result = new List<EntityBase>();

            if (IncludeLeftArrow) { result.Add(CreateArrow(region, ArrowDirection.Left)); }
            if (IncludeRightArrow) { result.Add(CreateArrow(region, ArrowDirection.Right)); }
            return result.ToArray();
        }

        /// <summary>
        /// The left arrow is placed LeftMargin from the start; the right one ends LeftMargin before
        /// PipemarkerLength and is rotated 180 degrees. Both are centred vertically, e.g. width 40
        /// and ArrowHeight 20 give y = 10.
        /// </summary>
        private EntityBase CreateArrow(Region region, ArrowDirection arrowDirection)
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);

            var arrowRect = new SizeF((float)layout.ArrowWidth, (float)layout.ArrowHeight).CreateFromSize();
            EntityBase arrowEntityBase = BuildUDF.CreateEuropeanArrowEntity(region,
                arrowRect,
                layout.ArrowWidth,
                layout.ArrowHeight,
                layout.TopMargin,
                RibbonColor,
                layout.LineThickness);

            double x = arrowDirection == ArrowDirection.Left
                ? layout.LeftMargin :
                PipemarkerLength - layout.ArrowWidth - layout.LeftMargin;
            double y = (PipemarkerWidth - layout.ArrowHeight) / 2;
            arrowEntityBase.Position = new PointF((float)x, (float)y);
            arrowEntityBase.Rotation = arrowDirection == ArrowDirection.Left ? 0 : 180;
            arrowEntityBase.ParentRegion = region;
            arrowEntityBase.Name = arrowDirection == ArrowDirection.Left ? PipemarkerNamingConvention.SingleLeftLeftSideArrow : PipemarkerNamingConvention.SingleRightRightSideArrow;

            arrowEntityBase.AddEntityToRegion(region);

            return arrowEntityBase;
        }

        /// <summary>
        /// sidesMultiplier counts the arrows (0, 1 or 2), and each one takes ArrowWidth plus
        /// LeftMargin from the length. For example, length 100, ArrowWidth 10, LeftMargin 2,
        /// MarginArrowFrame 3 and two arrows give x = 15 and width = 100 - 24 - 6 = 70.
        /// </summary>
        private RectangleF BuildFrame()
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);

            //Calculate sides Left|Top|Width|Height
            int sidesMultiplier = IncludeLeftArrow ? IncludeRightArrow ? 2 : 1 : (IncludeRightArrow ? 1 : 0);
            double x = IncludeLeftArrow ? layout.ArrowWidth + layout.LeftMargin + layout.MarginArrowFrame : layout.MarginArrowFrame;// (marginleft)
            double width = PipemarkerLength - sidesMultiplier * (layout.ArrowWidth + layout.LeftMargin) - 2 * layout.MarginArrowFrame;

            // When the arrows leave no room, PipemarkerLength itself is grown once by one arrow
            // plus its margin; if the width is still negative it is clamped to zero below.
            if (width <= ZERO)
            {
                PipemarkerLength += layout.ArrowWidth + layout.MarginArrowFrame;
                width = PipemarkerLength - sidesMultiplier * (layout.ArrowWidth + layout.LeftMargin) - 2 * layout.MarginArrowFrame;
            }

            var rectangle = new RectangleF((float)x, (float)layout.TopMargin, (float)(width < ZERO ? ZERO : width), (float)layout.ArrowHeight);

            return rectangle;
        }

        /// <summary>
        /// Returns an empty rectangle when there are no images. Otherwise CLP allows six images and
        /// other standards four, and HSID rounds an odd count up to even. For example, CLP with 3
        /// images, ImageWidth 10, MarginImages 2 and PaddingFrame 3 gives 3*12 + 6 - 2 = 40, while
        /// HSID with 3 gives 4*12 + 12 - 4 = 56.
        /// </summary>
        protected RectangleF GetImagesBoundingRect()
        {
            RectangleF boundingRect = new RectangleF();

            if (ImagePathCollection.Any())
            {
                StandardEuroPipemarkerLayout layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);

                int IMAGES_LIMIT = PipemarkerLayoutStandard == PipemarkerStandard.EuropeanCLP ? 6 : 4;

                int numberOfMaximumLimitedImages = Math.Min(ImagePathCollection.Count, IMAGES_LIMIT);
                if (PipemarkerLayoutStandard == PipemarkerStandard.EuropeanHSID && numberOfMaximumLimitedImages % 2 != 0) numberOfMaximumLimitedImages++;
                double length = numberOfMaximumLimitedImages * (layout.ImageWidth + layout.MarginImages);

                if (PipemarkerStandard.EuropeanHSID == PipemarkerLayoutStandard)
                {
                    length += layout.PaddingFrame * 4 - layout.MarginImages * 2;
                }
                else
                {
                    length += layout.PaddingFrame * 2 - layout.MarginImages;
                }

                boundingRect = new SizeF((float)length, (float)layout.ImageHeight).CreateFromSize();
            }

            return boundingRect;
        }

        /// <summary>
        /// The lines are centred vertically as a block below TopMargin: height 30, line heights 10
        /// and 8 and TopMargin 2 start at y = 8. Each line then advances by the smaller of its
        /// stored and measured height.
        /// </summary>
        private IEnumerable<RichTextEntity> BuildText(Region region, RectangleF boundingRect, StandardEuroPipemarkerLayout layout, TextAlignment textAlignment)
        {
            var entities = GetTextEntities(region, boundingRect, textAlignment).ToArray();
            double y = 0;
            if (entities.Any())
            {
                y = layout.TopMargin + (boundingRect.Height - entities.Sum(item => item.Height)) / 2;
            }

            foreach (var e in entities)
            {
                e.ForeColor = RibbonColor;
                double x = layout.LeftMargin + boundingRect.Left;
                var measureTextEntity = MeasureTextEntitySize(e);
                e.Position = new(x: (float)x, y: (float)y);
                e.AddEntityToRegion(region);
                y += Math.Min(e.Height, measureTextEntity.Height);
            }

            return entities;
        }

        /// <summary>
        /// Works in two modes: with getPipemarkerLength the width starts at textLength and each
        /// item is added, giving the total length the text needs; otherwise it starts at
        /// PipemarkerLength and each item is subtracted, giving the room left for text. A
        /// subtraction that would go negative yields zero instead.
        /// </summary>
        protected RectangleF GetMaxAllowedTextBoundingRectangle(double textLength, bool getPipemarkerLength)
        {
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);
            RectangleF boundingRect = getPipemarkerLength ?
                                      new SizeF((float)textLength, (float)PipemarkerLength).CreateFromSize() :
                                      new SizeF((float)PipemarkerLength, (float)PipemarkerWidth).CreateFromSize();

            int numberOfArrows = 0;
            if (IncludeRightArrow) numberOfArrows++;
            if (IncludeLeftArrow) numberOfArrows++;

            Func<double, double> callback = (value) => getPipemarkerLength
                                                     ? boundingRect.Width + value
                                                     : boundingRect.Width < value
                                                     ? ZERO
                                                     : boundingRect.Width - value;

            if (IsTextExist()) boundingRect.Width = (float)callback(layout.PaddingFrame * 2);

            // Subtract-mode example: length 100, padding 3, margin 3, two arrows (LeftMargin 2,
            // ArrowWidth 10), CLP, images 40 wide and text present gives 100-6=94, 94-6=88,
            // 88-24=64, 64+3=67 and 67-40=27.
            boundingRect.Width = (float)callback(layout.MarginArrowFrame * 2);
            if (PipemarkerType == PipemarkerType.Standard)
            {
                boundingRect.Width = (float)callback((layout.LeftMargin + layout.ArrowWidth) * numberOfArrows);
            }

            RectangleF imagesRectSize = GetImagesBoundingRect();

            // The negative value reverses the step, giving back one padding (CLP) or two (other
            // standards) when images and text share the marker.
            if (ImagePathCollection.Any() && IsTextExist()) boundingRect.Width = (float)callback(-layout.PaddingFrame * (PipemarkerLayoutStandard == PipemarkerStandard.EuropeanCLP ? 1 : 2));
            boundingRect.Width = (float)callback(imagesRectSize.Width);

            return boundingRect;
        }

        /// <summary>
        /// Only the first run of the first paragraph is read and changed, so each entity needs at
        /// least one paragraph with one run, because First throws otherwise. Entities are changed
        /// only when there are two or more and their sizes differ; all of them then take the
        /// smallest size, are set to wrap and are re-measured.
        /// </summary>
        protected static void AlignEntities(List<RichTextEntity> entities)
        {
            Func<RichTextEntity, double> minFontSizePredicate = entity => entity.Value.Paragraphs.First().Runs.First().Font.Size;

            if (entities.Count >= 2 && entities.Select(minFontSizePredicate).Distinct().Count() > 1)
            {
                var minFontSize = entities.Min(minFontSizePredicate);
                entities.ForEach(e =>
                {
                    e.IsWrapText = true;
                    e.Value.Paragraphs.First().Runs.First().Font.Size = minFontSize;
                    UpdateTextEntitySize(e, false, false);
                });
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read only by AdjustFrameRectangleLength, where a value causes the right arrow to be
        /// positioned again; the frame it returns is the same either way.
        /// </summary>
        protected double? OverridenLength { get; set; }

        /// <summary>
        /// Entries beyond the sixth path are ignored, which matches the six names below. Images are
        /// placed edge to edge after a lead-in of MarginBorderImage (left arrow present) or
        /// MarginImages. For 3 images 10 wide with MarginImages 2, the last starts at 22 and
        /// TextStartPoint becomes 32.
        /// </summary>
        protected void BuildImages(Region region)
        {
            string[] imageNames = new[]
            {
                PipemarkerNamingConvention.FirstImage,
                PipemarkerNamingConvention.SecondImage,
                PipemarkerNamingConvention.ThirdImage,
                PipemarkerNamingConvention.FourthImage,
                PipemarkerNamingConvention.FifthImage,
                PipemarkerNamingConvention.SixthImage
            };
            var layout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);

            int numberOfMaximumLimitedImages = Math.Min(ImagePathCollection.Count, 6);

            SizeF sizeF = new SizeF((float)layout.ImageWidth, (float)layout.ImageHeight);
            double y = (PipemarkerWidth - layout.ImageHeight) / 2;

            RectangleF boundRect = new RectangleF();
            double x = ZERO;

            for (int i = 0; i < numberOfMaximumLimitedImages; i++)
            {
                x = i * layout.ImageWidth;
                if (IncludeLeftArrow)
                {
                    x += layout.MarginBorderImage;
                }
                else
                {
                    x += layout.MarginImages;
                }

                boundRect = GetBoundRect(x, y, sizeF);

                CreateImages(ImagePathCollection[i], imageNames[i], boundRect, region);
            }

            x += layout.ImageWidth;
            TextStartPoint = x;
        }

        /// <summary>
        /// Null means text should not be built; set from the end of the images or from the frame's
        /// left edge.
        /// </summary>
        protected double? TextStartPoint { get; set; }

        /// <summary>
        /// Based on CompareTo, so both 0 and -0 count as zero.
        /// </summary>
        protected static bool IsEqualsZero(double value)
        {
            return value.CompareTo(ZERO) == ZERO;
        }

        /// <summary>
        /// double.CompareTo(object) returns a positive value for null, so a null value2 is never
        /// equal.
        /// </summary>
        protected static bool AreEquals(double value1, double? value2)
        {
            return value1.CompareTo(value2) == ZERO;
        }

        /// <summary>
        /// With CompareTo, NaN sorts below every number, so a NaN value counts as lower than any
        /// thanValue.
        /// </summary>
        protected static bool IsLowerOrEqual(double value, double thanValue)
        {
            return value.CompareTo(thanValue) <= ZERO;
        }

        protected static bool IsHigherOrEqual(double current, double toWidth)
        {
            return current.CompareTo(toWidth) >= ZERO;
        }
        #endregion
    }
}
