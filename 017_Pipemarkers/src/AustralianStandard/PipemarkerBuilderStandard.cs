/*
 * Lays out the text lines and arrows of a pipemarker to a fixed set of proportions.
 * GetTextEntities looks at which of the three text lines hold text and hands the bounding
 * rectangle to one layout routine for that mix. Derived builders supply most of those routines by
 * overriding the virtual hooks; the base versions return an empty list or null. The protected
 * overloads that take correction arrays do the shared vertical maths.
 * StandardAustralianPipemarkerLayout turns the marker width into arrow, margin and image sizes,
 * and Utilities.MaxBy picks the widest measured line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using MultiLanguageDataAccessLayer;
using PE.UDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PE.Renderers;
using Region = CymeNia.UDF.Region;
namespace Pipemarkers.AustralianStandard
{
    public abstract class PipemarkerBuilderStandard : PipemarkerBuilderBase
    {
        protected double _frameWidth;
        private RichTextEntity[] _textLines;

        /// <summary>
        /// Never yields null: an unset array reads as an empty one, so callers such as
        /// CheckSecondArrowPosition can call Any() without a null check.
        /// </summary>
        protected RichTextEntity[] TextLines
        {
            get { return _textLines ?? new RichTextEntity[0]; }
            set { _textLines = value; }
        }

        protected double? OverridenLength { get; set; }

        /// <summary>
        /// This is only used for background images, overlapping test etc, whereby the second image needs to know what the start point is
        /// </summary>
        protected double? TextStartPoint { get; set; }

        /// <summary>
        /// The six tests cover every mix of present lines, and at most one of them matches. When
        /// all three lines are empty, none match and the list comes back empty.
        /// </summary>
        protected List<RichTextEntity> GetTextEntities(RectangleF boundingRect, Region region)
        {
            var isFirstLegendLinePresent = !string.IsNullOrEmpty(FirstLegendLine);
            var isSecondLegendLinePresent = !string.IsNullOrEmpty(SecondLegendLine);
            var isSupplementalDataLine = !string.IsNullOrEmpty(SupplementalDataLine);

            var hasThreeLines = isFirstLegendLinePresent && isSecondLegendLinePresent && isSupplementalDataLine;

            var textEntities = new List<RichTextEntity>();

            if (isFirstLegendLinePresent && !isSecondLegendLinePresent && !isSupplementalDataLine)
            {
                textEntities.Add(BuildAndLayoutFirstSingleLine(boundingRect, region));
            }
            if (!isFirstLegendLinePresent && isSecondLegendLinePresent && !isSupplementalDataLine)
            {
                textEntities.Add(BuildAndLayoutSecondSingleLine(boundingRect, region));
            }
            if (!isFirstLegendLinePresent && !isSecondLegendLinePresent && isSupplementalDataLine)
            {
                textEntities.Add(BuildAndLayoutSupplementalSingleLine(boundingRect, region));
            }
            if (isFirstLegendLinePresent && isSecondLegendLinePresent && !isSupplementalDataLine)
            {
                textEntities.AddRange(BuildAndLayoutFirstAndSecondLineOnly(boundingRect, region));
            }
            // Matches first-only plus supplemental, or second-only plus supplemental. The
            // hasThreeLines test keeps it from also firing when all three lines are present.
            if ((isFirstLegendLinePresent || isSecondLegendLinePresent) && isSupplementalDataLine && !hasThreeLines)
            {
                textEntities.AddRange(BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region));
            }
            if (hasThreeLines)
            {
                textEntities.AddRange(BuildAndLayoutThreeLines(boundingRect, region));
            }
            return textEntities;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }
        /// <summary>
        /// corection must hold at least three factors, for the first, second and supplemental lines
        /// in that order. Each factor scales TextHeight for its line.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(Region region, RectangleF boundingRect, double[] corection)
        {
            var entities = new List<RichTextEntity>();
            // The first line's height is divided by its own factor and multiplied by the sum of
            // all factors to estimate the height of the whole block, which is then centred.
            // Example: factors 0.8, 0.6 and 0.6 sum to 2.0, so a first line of height 8 gives a
            // block of 8 × 2.0 / 0.8 = 20. In a frame at Y 0 with height 30, the first line's top
            // is at (30 − 20) / 2 = 5.
            entities.Add(
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    FirstLegendLine,
                    PipemarkerNamingConvention.FirstLegendLine,
                    TextHeight * corection[0],
                    entity =>
                    new PointF(
                        0,
                        (float)(boundingRect.Y + (boundingRect.Height - (entity.Height * corection.Sum()) / corection[0]) / 2)),
                    true));

            // Sits directly under the first line, using the position and height already set on the
            // first entity.
            entities.Add(
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    SecondLegendLine,
                    PipemarkerNamingConvention.SecondLegendLine,
                    TextHeight * corection[1],
                    e =>
                    new PointF(0,
                (float)(entities.First().Position.Y + entities.First().Height)),
                    true));

            // Stacks below the block: the first line's Y plus the summed heights of the entities
            // in the list when the position function runs.
            entities.Add(
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    SupplementalDataLine,
                    PipemarkerNamingConvention.SupplementalDataLine,
                    TextHeight * corection[2],
                    entity =>
                    new PointF(0,
                    (float)(entities.First().Position.Y + entities.Sum(x => x.Height))),
                    false));

            return entities;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }
        /// <summary>
        /// Only one legend line is placed, the first if it has text and the second otherwise. The
        /// supplemental line then goes into the space left below it.
        /// </summary>
        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region, double[] corection)
        {
            // The first legend line is pinned to the top of the frame.
            Func<RichTextEntity, double> firstLineVertAlign = (entity) => boundingRect.Y;
            // The second legend line starts at the frame's vertical midpoint, not the top.
            Func<RichTextEntity, double> secondLineVertAlign = (enity) => boundingRect.Y + boundingRect.Height / 2;

            var list = new List<RichTextEntity>();

            //X will be layed out in DoLayout            
            list.Add(
                (!string.IsNullOrEmpty(FirstLegendLine)) ?
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    FirstLegendLine,
                    PipemarkerNamingConvention.FirstLegendLine,
                    TextHeight * corection[0],
                    entity =>
                    new PointF(
                        0,
                        (float)firstLineVertAlign(entity)),
                        true)
                :
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    SecondLegendLine,
                    PipemarkerNamingConvention.SecondLegendLine,
                    TextHeight * corection[1],
                    entity =>
                    new PointF(0,
                    (float)secondLineVertAlign(entity)),
                         true));

            // Bottom edge of the legend line just placed. This relies on MakeTextEntity having
            // already set its Position and Height.
            var entityMargin = list.First().Position.Y + list.First().Height;
            var leftSpace = boundingRect.Y + boundingRect.Height - entityMargin;

            // Example: frame Y 0 and height 30, legend line height 12. Then entityMargin is 12 and
            // leftSpace is 18, so a supplemental line of height 6 sits at 12 + (18 − 6) / 2 = 18.
            Func<RichTextEntity, double> suppLineVertAlign = entity => entityMargin + (leftSpace - entity.Height) / 2;
            //Layout the supp line in the middle of the leftover frame
            list.Add(
                MakeTextEntity(
                    CreateRichTextEntity(region, boundingRect),
                    SupplementalDataLine,
                    PipemarkerNamingConvention.SupplementalDataLine,
                    TextHeight * corection[2],
                    entity =>
                    new PointF(0,
                    (float)suppLineVertAlign(entity)), false));

            return list;
        }

        protected virtual IEnumerable<RichTextEntity> BuildAndLayoutFirstAndSecondLineOnly(RectangleF boundingRect, Region region)
        {
            return new List<RichTextEntity>();
        }

        protected virtual RichTextEntity BuildAndLayoutSupplementalSingleLine(RectangleF boundingRect, Region region)
        {
            return null;
        }
        /// <summary>
        /// correction[0] scales the text height, and correction[1] divides the free vertical space.
        /// With 2 the line is centred: frame height 30 and line height 10 put it at Y + 10. A
        /// smaller divisor pushes it lower.
        /// </summary>
        protected RichTextEntity BuildAndLayoutSupplementalSingleLine(Region region, RectangleF boundingRect, double[] correction)
        {
            var textEntity = MakeTextEntity(
                CreateRichTextEntity(region, boundingRect),
                SupplementalDataLine,
                PipemarkerNamingConvention.SupplementalDataLine,
                TextHeight * correction[0],
                entity =>
                new PointF(0,
                (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / correction[1])), false);
            return textEntity;
        }

        protected virtual RichTextEntity BuildAndLayoutSecondSingleLine(RectangleF boundingRect, Region region)
        {
            return null;
        }
        /// <summary>
        /// Centres the second legend line vertically in the frame; correction only scales the text
        /// height.
        /// </summary>
        protected RichTextEntity BuildAndLayoutSecondSingleLine(Region region, RectangleF boundingRect, double correction)
        {
            var textEntity = MakeTextEntity(
                CreateRichTextEntity(region, boundingRect),
                SecondLegendLine,
                PipemarkerNamingConvention.SecondLegendLine,
                TextHeight * correction,
                entity =>
                new PointF(0,
                (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / 2)), true);
            return textEntity;
        }

        /// <summary>
        /// Uses a fixed 0.8 height factor. Unlike the other routines it sets X to the frame's left
        /// edge rather than 0.
        /// </summary>
        private RichTextEntity BuildAndLayoutFirstSingleLine(RectangleF boundingRect, Region region)
        {
            var textEntity = MakeTextEntity(
                CreateRichTextEntity(region, boundingRect),
                FirstLegendLine,
                PipemarkerNamingConvention.FirstLegendLine,
                TextHeight * 0.8,
                entity =>
                new PointF((float)boundingRect.X,
                (float)(boundingRect.Y + (boundingRect.Height - entity.Height) / 2)), false);
            return textEntity;
        }
        /// <summary>
        /// CompareTo treats -0.0 as equal to 0, so both count as zero. Any other value, however
        /// small, does not.
        /// </summary>
        protected static bool IsEqualsZero(double value)
        {
            return value.CompareTo(0d) == 0;
        }

        /// <summary>
        /// value2 is boxed for CompareTo. A null value2 compares as smaller than any double, so the
        /// result is then false.
        /// </summary>
        protected static bool AreEquals(double value1, double? value2)
        {
            return value1.CompareTo(value2)==0;
        }
        /// <summary>
        /// Under CompareTo, NaN sorts below every number, so a NaN value counts as lower than any
        /// thanValue.
        /// </summary>
        protected static bool IsLowerOrEqual(double value, double thanValue)
        {
            return value.CompareTo(thanValue) <= 0;
        }
        /// <summary>
        /// Right-aligns the second arrow inside the frame and keeps its current Y. Nothing moves
        /// when there are no text lines or no arrow.
        /// </summary>
        protected void CheckSecondArrowPosition(System.Drawing.RectangleF frameRectangle, EntityBase secondArrow, StandardAustralianPipemarkerLayout layout)
        {
            if (!TextLines.Any())
            {
                return;
            }

            if (secondArrow == null)
                return;

            var arrowRectangle = new RectangleF(secondArrow.Position, new SizeF((float)secondArrow.Width, (float)secondArrow.Height));


            // Taller markers (PipemarkerHeight above 2) get 0.055 instead of 0.035. Example: frame
            // right edge 10 and arrow width 1 put the arrow at X 8.965 on a tall marker.
            double marginRight = 0.035;
            if (PipemarkerHeight > 2)
                marginRight += 0.02;

            secondArrow.Position = new PointF(
                (float)(frameRectangle.Right - secondArrow.Width - marginRight),
                (float)arrowRectangle.Y);
        }
        /// <summary>
        /// A remainder that passes IsHigherOrEqual(rest, 0.1) rounds the width up to the next whole
        /// number, so 3.25 becomes 3.25 + 0.75 = 4. Otherwise the remainder is dropped, so 3.05
        /// would become 3.
        /// </summary>
        protected static double RoundLength(double width)
        {
            double rest = width % 1;
            if (IsHigherOrEqual(rest, 0.1))
            {
                return width + (1 - rest);
            }
            else return width - rest;
        }
        protected StandardAustralianPipemarkerLayout ComputeLayout()
        {
            return new StandardAustralianPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow);
        }

        /// <summary>
        /// A null or empty input yields a blank entity with a zero size, so callers always get a
        /// pair. Otherwise each line is measured and the pair with the largest width is returned;
        /// on a tie the earliest line wins.
        /// </summary>
        protected static KeyValuePair<RichTextEntity, SizeF> GetWidestTextLine(RichTextEntity[] textLines)
        {
            if ((textLines == null) || !textLines.Any())
            {
                return new KeyValuePair<RichTextEntity, SizeF>(new RichTextEntity(), new SizeF(0, 0));
            }
            return textLines
                .Select(line => new { line, measure = new KeyValuePair<RichTextEntity, SizeF>(line, MeasureTextEntitySize(line)) })
                .Select(c => c.measure)
                .MaxBy(item => item.Value.Width);
        }
        /// <summary>
        /// Only acts when a right-side arrow exists and TextStartPoint lies to the right of the
        /// frame's TopRight X. The frame is then widened by that gap plus MarginImages, and its X,
        /// Y and height are kept.
        /// </summary>
        private RectangleF BuildImagesOnly(RectangleF frameRectangle, StandardAustralianPipemarkerLayout layout)
        {
            if (RightSideArrow == null)
                return frameRectangle;

            if (TextStartPoint != null && frameRectangle.TopRight().X < TextStartPoint.Value)
            {
                double tot = frameRectangle.Width + TextStartPoint.Value - frameRectangle.TopRight().X;

                tot += layout.MarginImages;

                frameRectangle = new RectangleF(frameRectangle.X, frameRectangle.Y, (float)tot, frameRectangle.Height);
            }
            return frameRectangle;
        }
    }

    /// <summary>
    /// All sizes scale from a reference marker width of 0.3, at which the multiplier is 1.
    /// </summary>
    public struct StandardAustralianPipemarkerLayout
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

        private const double ARROW_MARGIN = 0.25;

        /// <summary>
        /// Example for width 0.3 with an arrow: ArrowHeight 0.27, ArrowWidth 0.3375,
        /// MarginArrowFrame 0.025, PaddingFrame 0.05, ImageHeight and ImageWidth 0.22.
        /// MarginBorderImage is then 0.25 + 0.3375 + 0.025 + 0.05 = 0.6625. A width of 0 zeroes
        /// everything except LeftMargin.
        /// </summary>
        public StandardAustralianPipemarkerLayout(double pipemarkerWidth, bool includeLeftArrow, bool includeRightArrow)
        {

            double multiplyer = pipemarkerWidth / 0.3;
            bool includeArrow = includeLeftArrow || includeRightArrow;
            // The two branches differ only in ArrowWidth. Without arrows the arrow takes no
            // horizontal space, but ArrowHeight still drives the image size.
            if (includeArrow)
            {
                ArrowHeight = pipemarkerWidth * 0.9;
                ArrowWidth = ArrowHeight * 1.25;
                MarginArrowFrame = 0.025 * multiplyer;
            }
            else
            {
                ArrowHeight = pipemarkerWidth * 0.9;
                ArrowWidth = 0;
                MarginArrowFrame = 0.025 * multiplyer;
            }
            LineThickness = 0.015 * multiplyer;
            TopMargin = pipemarkerWidth * 0.05;
            LeftMargin = ARROW_MARGIN;
            MarginImages = pipemarkerWidth * 0.2;
            PaddingFrame = 0.05 * multiplyer;


            ImageHeight = ArrowHeight - PaddingFrame;
            ImageWidth = ArrowHeight - PaddingFrame;

            // This is an exact double comparison, so only a width of exactly 0.3 keeps square
            // images; any other width narrows them to 68%.
            if (pipemarkerWidth != 0.3) ImageWidth *= 0.68;

            // Horizontal offset from the marker's edge to where an image may start: the left
            // margin, the arrow, the gap to the frame and the frame padding.
            MarginBorderImage = LeftMargin + ArrowWidth + MarginArrowFrame + PaddingFrame;

        }
    }
    public static class Utilities
    {
        /// <summary>
        /// Uses Comparer&lt;TKey&gt;.Default, so TKey must be comparable in the usual .NET way or
        /// comparisons will throw.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(
           this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return MaxBy(source, selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Returns the maximal element of the given sequence, based on
        /// the given projection and the specified comparer for projected values. 
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(
            this IEnumerable<TSource> source, 
            Func<TSource, TKey> selector, 
            IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (selector == null) throw new ArgumentNullException("selector");
            if (comparer == null) throw new ArgumentNullException("comparer");
            using (var enumerator = source.GetEnumerator())
            {
                // An empty sequence throws instead of returning a default, which is why
                // GetWidestTextLine checks for an empty array first.
                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException
                        ("Sequence contains no elements");
                }
                var max = enumerator.Current;
                var maxKey = selector(max);
                while (enumerator.MoveNext())
                {
                    var candidate = enumerator.Current;
                    var candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, maxKey) > 0)
                    {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }
                return max;
            }
        }
    }
}
