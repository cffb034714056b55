/*
 * Builds a UK lengthwise pipe marker as drawing entities inside a Region: a filled tape-coloured
 * background, optional direction arrows at the ends, up to six images, a three-stripe safety
 * colour band and up to three legend text lines. Build wraps the current length settings and calls
 * BuildPipemarker, which draws the background, then BuildContents, which sets region colours,
 * computes the frame and runs BuildArrowsAndText. After that, each text line is centred
 * horizontally and the band is shifted by AdjustSafetyRect. Instance state such as TextLines,
 * SafetyColorAndCodeRect, SafetyColorAndCodeRectEntities, ImageWidth, TextStartPoint and the arrow
 * references is written while contents are built and read by the later steps, so that order must
 * hold. Centering can also change the owner design's first side height, growing it toward
 * PipemarkerMaximumLength when text overflows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Utilities = Pipemarkers.Utilities;

namespace Pipemarkers.UkPipemarker
{
    /// <summary>
    /// The instance fields and properties below are overwritten on every build and carry values
    /// from the content-building step to the centering and band-adjustment steps that run after it.
    /// </summary>
    public class PipemarkerBuilderUKLengthwiseStandard : PipemarkerBuilderLengthwiseBase
    {
        /// <summary>
        /// Compared against through double.CompareTo in IsEqualsZero, so an integer zero is widened
        /// to 0.0.
        /// </summary>
        private const int ZERO = 0;
        private const double TOP = 0.005;
        /// <summary>
        /// Lower bound applied to the text width computed in CondenseTextUnitsTo when the auto-size
        /// length exceeds the target width, so the width never drops below half a unit.
        /// </summary>
        private const double MINIMUM_TEXT_WIDTH = 0.5;
        /// <summary>
        /// Used two ways: as a fraction of PipemarkerWidth for the top offset of the text bounds
        /// (width 2 gives 0.1), and as an absolute amount taken off a single image's width and
        /// height.
        /// </summary>
        private const double BACKGROUND_COLOR_MARGIN = 0.05;

        /// <summary>
        /// Fixed to the UK standard by the constructor and returned unchanged by
        /// PipemarkerLayoutStandard.
        /// </summary>
        private readonly PipemarkerStandard _pipemarkerLayoutStandard;
        /// <summary>
        /// Stays null until one of the text branches in BuildArrowsAndText assigns the built lines.
        /// </summary>
        private RichTextEntity[] _textLines;
        
        /// <summary>
        /// Holds the three stripe rectangles from the latest BuildSafetyCodeColor call;
        /// AdjustSafetyRect moves exactly these, and while it is empty its shift loops do nothing.
        /// </summary>
        private List<EntityBase> SafetyColorAndCodeRectEntities = new List<EntityBase>();

        /// <summary>
        /// Area reserved for the safety band plus a margin; its width is zero when no band colours
        /// are set or when both were made transparent, and it keeps its default empty value when no
        /// band is built. Centering and condensing subtract its width from the room left for text.
        /// </summary>
        private RectangleF SafetyColorAndCodeRect { get; set; }

        /// <summary>
        /// While this is null, AdjustFrameRectangleLength returns the frame as soon as it has
        /// repositioned the right arrow.
        /// </summary>
        public double? OverridenLength { get; set; }
        /// <summary>
        /// Set to the frame's left edge during content building, or null when no width is left for
        /// text; readers substitute the frame left or zero through ?? when it is null.
        /// </summary>
        public double? TextStartPoint { get; set; }
        /// <summary>
        /// Width taken by the images plus MarginImages, written by BuildImages and Build1Image;
        /// centering resets it to zero when there are no image paths so a value from an earlier
        /// build is not subtracted.
        /// </summary>
        public double ImageWidth { get; set; }

        #region TheGarbage

        private bool AdjustFrame { get; set; }

        /// <summary>
        /// Switches number formatting to whole numbers and sets the draggable flag through the base
        /// type name, so every builder that reads it sees the change; CreateImageEntity copies it
        /// into each image's CanSelect.
        /// </summary>
        public PipemarkerBuilderUKLengthwiseStandard()
        {
            _pipemarkerLayoutStandard = PipemarkerStandard.UK;
            DecimalPlaces = 0;
            ContentStringFormat = "F0";

            PipemarkerBuilderBase.IsElementsDraggable = true;
        }

        public override PipemarkerStandard PipemarkerLayoutStandard
        {
            get { return _pipemarkerLayoutStandard; }
        }

        public override PipemarkerType PipemarkerType
        {
            get { return PipemarkerType.Standard; }
        }

        /// <summary>
        /// Returns an empty array instead of null, so callers can test Any or loop before any text
        /// has been built.
        /// </summary>
        public RichTextEntity[] TextLines
        {
            get { return _textLines ?? new RichTextEntity[] {}; }
            private set { _textLines = value; }
        }

        /// <summary>
        /// The five flags below classify which of the three legend strings are non-empty, with null
        /// and empty treated alike. Single first line only: this one; single second:
        /// SecondLineOnly; single supplemental: ThirdLineOnly; first plus second:
        /// FirstAndSecondLinesOnly; either legend plus supplemental: SecondLineAndThirdLinesOnly.
        /// All three set, or none set, leaves every flag false.
        /// </summary>
        public bool FirstLineOnly
        {
            get
            {
                var firstLine = !string.IsNullOrEmpty(FirstLegendLine);
                var secondLine = !string.IsNullOrEmpty(SecondLegendLine);
                var supplemental = !string.IsNullOrEmpty(SupplementalDataLine);

                return firstLine && !secondLine && !supplemental;
            }
        }

        public bool SecondLineOnly
        {
            get
            {
                var firstLine = !string.IsNullOrEmpty(FirstLegendLine);
                var secondLine = !string.IsNullOrEmpty(SecondLegendLine);
                var supplemental = !string.IsNullOrEmpty(SupplementalDataLine);

                return !firstLine && secondLine && !supplemental;
            }
        }

        /// <summary>
        /// True when the supplemental line is set together with exactly one of the two legend
        /// lines, so first plus supplemental also qualifies; the all-three case is excluded through
        /// the three variable.
        /// </summary>
        public bool SecondLineAndThirdLinesOnly
        {
            get
            {
                var firstLine = !string.IsNullOrEmpty(FirstLegendLine);
                var secondLine = !string.IsNullOrEmpty(SecondLegendLine);
                var supplemental = !string.IsNullOrEmpty(SupplementalDataLine);
                var three = firstLine && secondLine && supplemental;

                return (firstLine || secondLine) && supplemental && !three;
            }
        }

        /// <summary>
        /// True only when the supplemental line is the sole non-empty string.
        /// </summary>
        public bool ThirdLineOnly
        {
            get
            {
                var firstLine = !string.IsNullOrEmpty(FirstLegendLine);
                var secondLine = !string.IsNullOrEmpty(SecondLegendLine);
                var supplemental = !string.IsNullOrEmpty(SupplementalDataLine);

                return (!firstLine && !secondLine) && supplemental;
            }
        }

        public bool FirstAndSecondLinesOnly
        {
            get
            {
                var firstLine = !string.IsNullOrEmpty(FirstLegendLine);
                var secondLine = !string.IsNullOrEmpty(SecondLegendLine);
                var supplemental = !string.IsNullOrEmpty(SupplementalDataLine);

                return firstLine && secondLine && !supplemental;
            }
        }

        #endregion TheGarbage

        #region Public Members

        /// <summary>
        /// The background rectangle spans the pipe marker length and height minus printer margins
        /// on both sides, for example length 30 and side margin 0.1 give width 29.8. The layout is
        /// computed before the null check on region, and only IsUserDesired from adjustedLength is
        /// read here.
        /// </summary>
        public void BuildPipemarker(Region region, AutoSizedLengthUKPipemarker adjustedLength, bool textOnTheLeft = false)
        {
            var layout = ComputeLayout();

            if (region == null)
            {
                throw new ArgumentNullException("Region cannot be null to build a UK Pipemarker!");
            }

            var frameRectangle = new RectangleF(new PointF((float) layout.PrinterSideMargin, (float) layout.PrinterTopMargin),
                                                new SizeF((float) (PipemarkerLength - layout.PrinterSideMargin*2),
                                                          (float) (PipemarkerHeight - layout.PrinterTopMargin*2)));

            RectangleEntity rectangle = MakeCoreEntities.CreateRectangle(region, frameRectangle);
            rectangle.IsFilled = true;
            rectangle.LineThickness = 0;
            // A negative Z order and CanSelect false keep the background behind every other entity
            // and out of selection.
            rectangle.ZOrder = -1f;
            rectangle.CanSelect = false;
            rectangle.BackColor = TapeColor;
            MakeCoreEntities.AddEntityToRegion(rectangle, region);


            // Fills TextLines, SafetyColorAndCodeRect, ImageWidth and TextStartPoint, which the
            // centering loop below depends on; the returned frame becomes the box each line is
            // centred in.
            var boundRect = BuildContents(region, layout, textOnTheLeft);

            if (TextLines.Any())
            {
                foreach (var t in TextLines)
                {
                    // Each line is centred on its own against the same frame; when the length is
                    // user-desired, centering never changes the design height.
                    CenterHorizontally(t, boundRect, textOnTheLeft, adjustedLength.IsUserDesired);
                }
            }

            // Runs after centering because the band shift is derived from each line's final
            // assigned width compared with its rendered width.
            if (BuildSafetyColorCodeRect)
            {
                AdjustSafetyRect(textOnTheLeft);
            }
        }

        public override void Build()
        {
            // All length fields start as the current PipemarkerLength, so actual, desired, last
            // measured and auto-size length are equal at the start of a build.
            var adjustedLength = new AutoSizedLengthUKPipemarker
                {
                    ActualValue = PipemarkerLength, IsUserDesired = IsUserDesired, UserDesiredValue = PipemarkerLength, LastMeasuredSize = PipemarkerLength, AutoSizeLength = PipemarkerLength, PipemarkerMaximumLength = PipemarkerMaximumLength};
            // Text goes before the band only when the arrow points right and there are no images;
            // every other case places text after the band.
            var textOnTheLeft = this.ArrowDirection == ArrowDirection.Right && ImagePathCollection.Count == 0;
            BuildPipemarker(Region, adjustedLength, textOnTheLeft);
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Returns the line entities at their scaled sizes without a position; BuildText positions
        /// them and adds them to the region.
        /// </summary>
        protected IEnumerable<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect,
                                                              PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            // The checks run in order and the first match wins. The callers here only reach this
            // when at least one line is set, so the last fallback covers all three lines.
            if (FirstLineOnly)
            {
                return new[] {BuildFirstSingleLine(boundingRect, region, textAlignment)};
            }
            if (SecondLineOnly)
            {
                return new[] {BuildSecondLineOnly(boundingRect, region, textAlignment)};
            }
            if (ThirdLineOnly)
            {
                return new[] {BuildThirdLineOnly(boundingRect, region, textAlignment)};
            }
            if (FirstAndSecondLinesOnly)
            {
                return BuildFirstAndSecondLinesOnly(boundingRect, region, textAlignment);
            }
            if (SecondLineAndThirdLinesOnly)
            {
                return BuildSecondAndThirdLinesOnly(boundingRect, region, textAlignment);
            }

            return BuildAllLines(boundingRect, region, textAlignment);
        }

        /// <summary>
        /// The three lines get 0.46, 0.23 and 0.23 of TextHeight, so with TextHeight 1.0 the values
        /// passed are 0.46, 0.23 and 0.23, together 0.92.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildAllLines(RectangleF boundingRect, Region region,
                                                            PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var correction = new[] {0.46, 0.23, 0.23};

            return BuildAndLayoutThreeLines(region, boundingRect, correction, textAlignment);
        }

        /// <summary>
        /// Lines are produced in the fixed order first, second, supplemental; BuildText stacks them
        /// top to bottom in that order and CondenseTextUnitsTo addresses them by index, so the
        /// order must be kept. Each factor in the array applies to the line at the same index.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildAndLayoutThreeLines(Region region, RectangleF boundingRect,
                                                                       double[] corection,
                                                                       PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var lines = new List<RichTextEntity>();

            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), FirstLegendLine,
                                     PipemarkerNamingConvention.FirstLegendLine, TextHeight*corection[0], true,
                                     textAlignment));
            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SecondLegendLine,
                                     PipemarkerNamingConvention.SecondLegendLine, TextHeight*corection[1], true,
                                     textAlignment));
            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SupplementalDataLine,
                                     PipemarkerNamingConvention.SupplementalDataLine, TextHeight*corection[2], false,
                                     textAlignment));

            return lines;
        }

        protected IEnumerable<RichTextEntity> BuildSecondAndThirdLinesOnly(RectangleF boundingRect, Region region,
                                                                           PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            // Index 0 is used when the first legend line is set, index 1 when only the second is,
            // and index 2 always scales the supplemental line.
            var correction = new[] {0.5, 0.25, 0.25};

            return BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region, correction, textAlignment);
        }

        /// <summary>
        /// Produces exactly two entities: the first legend line if it is non-empty, otherwise the
        /// second, each scaled by its own factor, followed by the supplemental line. With factors
        /// 0.5, 0.25, 0.25 and TextHeight 2, a first line gets 1.0 and a lone second line gets 0.5.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect,
                                                                                             Region region,
                                                                                             double[] corection,
                                                                                             PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var lines = new List<RichTextEntity>();

            lines.Add(!string.IsNullOrEmpty(FirstLegendLine) ? MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), FirstLegendLine,
                                     PipemarkerNamingConvention.FirstLegendLine, TextHeight*corection[0], true,
                                     textAlignment) : MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SecondLegendLine,
                                     PipemarkerNamingConvention.SecondLegendLine, TextHeight*corection[1], true,
                                     textAlignment));
            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SupplementalDataLine,
                                     PipemarkerNamingConvention.SupplementalDataLine, TextHeight*corection[2], false,
                                     textAlignment));
            return lines;
        }

        protected RichTextEntity BuildSecondLineOnly(RectangleF boundingRect, Region region,
                                                     PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            // A lone second legend line is scaled to a quarter of TextHeight.
            var correction = 0.25;
            return BuildAndLayoutSecondSingleLine(region, boundingRect, correction, textAlignment);
        }

        protected RichTextEntity BuildAndLayoutSecondSingleLine(Region region, RectangleF boundingRect, double correction,
                                                                PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SecondLegendLine,
                                  PipemarkerNamingConvention.SecondLegendLine, TextHeight*correction, true, textAlignment);
        }

        /// <summary>
        /// A lone supplemental line is scaled by the first factor only, a quarter of TextHeight.
        /// </summary>
        protected RichTextEntity BuildThirdLineOnly(RectangleF boundingRect, Region region,
                                                    PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var correction = new[] {0.25, 0.75};
            return BuildAndLayoutSupplementalSingleLine(region, boundingRect, correction, textAlignment);
        }

        protected RichTextEntity BuildAndLayoutSupplementalSingleLine(Region region, RectangleF boundingRect,
                                                                      double[] correction,
                                                                      PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SupplementalDataLine,
                                  PipemarkerNamingConvention.SupplementalDataLine, TextHeight*correction[0], false,
                                  textAlignment);
        }

        /// <summary>
        /// The first line gets 0.66 of TextHeight and the second 0.22, so with TextHeight 1.5 the
        /// values are 0.99 and 0.33.
        /// </summary>
        protected IEnumerable<RichTextEntity> BuildFirstAndSecondLinesOnly(RectangleF boundingRect, Region region,
                                                                           PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var correction = new[] {0.66, 0.22};
            var lines = new List<RichTextEntity>();

            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), FirstLegendLine,
                                     PipemarkerNamingConvention.FirstLegendLine, TextHeight *correction[0], true,
                                     textAlignment));
            lines.Add(MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, false), SecondLegendLine,
                                     PipemarkerNamingConvention.SecondLegendLine, TextHeight*correction[1], true,
                                     textAlignment));

            return lines;
        }

        /// <summary>
        /// Chooses the width to condense text to: the user-desired value when set; otherwise the
        /// actual length, capped at the maximum length. The maximum is converted from millimetres
        /// to inches when measurements are not in inches, so the comparison is done in inches.
        /// </summary>
        private double CheckCondensedText(RectangleF frameRectangle, StandardUKPipemarkerLayout layout,
                                          AutoSizedLengthUKPipemarker adjustedLength)
        {
            if (adjustedLength.IsUserDesired)
            {
                // start adjustment
                return CondenseTextUnitsTo(adjustedLength.UserDesiredValue, frameRectangle, layout, adjustedLength);
            }

            var maxLengthString = adjustedLength.PipemarkerMaximumLength;
            if (!IsInchesMeasure)
            {
                maxLengthString = maxLengthString.MMToInches();
            }

            if (adjustedLength.ActualLength.CompareTo(maxLengthString) > 0)
            {
                // Adding diff back to ActualLength yields the maximum itself, for example actual
                // 40 and maximum 36 give 40 + (-4) = 36.
                var diff = maxLengthString - adjustedLength.ActualLength;
                
                return CondenseTextUnitsTo(adjustedLength.ActualLength + diff, frameRectangle, layout, adjustedLength);
            }

            return CondenseTextUnitsTo(adjustedLength.ActualLength, frameRectangle, layout, adjustedLength);
        }

        /// <summary>
        /// Stacks up to three lines: the first is auto-fitted to its own box, the second to the
        /// first's width and three quarters of its height, and the third to the second's width and
        /// half its height, each placed directly below the one before. The return value stays zero
        /// unless the auto-size length exceeds toWidth.
        /// </summary>
        private double CondenseTextUnitsTo(double toWidth, RectangleF frameRectangle, StandardUKPipemarkerLayout layout, AutoSizedLengthUKPipemarker adjustedLength)
        {
            if (TextLines == null)
            {
                return 0;
            }

            var textStartPoint = .0;
            if (!TextLines.Any())
            {
                AdjustFrame = false;
            }

            var line1 = TextLines.ElementAtOrDefault(0);
            if (line1 != null)
            {
                // The line thickness offset is added only when there is a single text line; with
                // two or three lines the first line's Y starts from zero.
                var lineThinness = TextLines.Length == 1 ? layout.LineThickness : 0;
                var autoSizeLength = adjustedLength.AutoSizeLength;

                line1.AutoFit = true;

                double oldWidth = frameRectangle.Width - ImageWidth - SafetyColorAndCodeRect.Width;
                if (autoSizeLength.CompareTo(toWidth) > 0)
                {
                    // When the auto-size length is longer than the target, the text area is
                    // measured from the text start point, or the frame left when none is set, to
                    // the target width.
                    oldWidth = toWidth - (TextStartPoint ?? frameRectangle.Left);
                    var reduceWidth = IncludeRightArrow ? layout.ArrowWidth : 0;
                    reduceWidth += IncludeRightArrow ? layout.MarginArrowFrame : 0;
                    reduceWidth += layout.LeftMargin;

                    oldWidth = Math.Max(oldWidth - reduceWidth, MINIMUM_TEXT_WIDTH);

                    // For example toWidth 20, frame width 18, frame left 0.5 and reduceWidth 1
                    // give a start point of 0.5.
                    textStartPoint = toWidth - frameRectangle.Width - frameRectangle.Left - reduceWidth;
                    var lineThickness = layout.LineThickness;
                    oldWidth = Math.Max(oldWidth - lineThickness, MINIMUM_TEXT_WIDTH);
                }

                // Auto-fit works in dots, so the line's inch size is converted first.
                TextRenderer.AutoFitTextToBounds(line1,
                                                   new SizeF((float) line1.Width.InchesToDots(),
                                                             (float) line1.Height.InchesToDots()));

                var pos = line1.Position;
                var size = MeasureTextEntitySize(line1);
                line1.Height = size.Height;
                var width = size.Width;
                // The leftover height is divided by 2 for one or two lines and by 3 for three, for
                // example frame height 2, line height 0.8 and two lines give Y 0.6.
                var num = TextLines.Length <= 2 ? 2 : 3;
                pos.Y = (float) (lineThinness + (frameRectangle.Height - size.Height)/num);

                line1.Position = pos;
            }

            var line2 = TextLines.ElementAtOrDefault(1);
            if (line1 != null && line2 != null)
            {
                var overridenWidth = line1.Width;

                // The second line is fitted to a box three quarters as tall as the first line's
                // measured height, which is set above.
                var overridenHeight = line1.Height*0.75;
                
                TextRenderer.AutoFitTextToBounds(line2,
                                                   new SizeF((float) overridenWidth.InchesToDots(),
                                                             (float) overridenHeight.InchesToDots()));

                var pos = line1.Position;
                var size = MeasureTextEntitySize(line2);
                line2.Height = size.Height;
                var width = size.Width;
                // Placed directly under the first line, reusing its X.
                pos.Y = (float) (pos.Y + line1.Height);

                line2.Position = pos;
            }

            var line3 = TextLines.ElementAtOrDefault(2);
            if (line2 != null && line3 != null)
            {
                var overridenWidth = line2.Width;

                // The third line's box is half the second line's height and the same width.
                var overridenHeight = line2.Height*.5;

                TextRenderer.AutoFitTextToBounds(line3,
                                                   new SizeF((float) overridenWidth.InchesToDots(),
                                                             (float) overridenHeight.InchesToDots()));

                var pos = line2.Position;
                var size = MeasureTextEntitySize(line3);
                line3.Height = size.Height;
                var width = size.Width;
                pos.Y = (float) (pos.Y + line2.Height);

                line3.Position = pos;
            }

            // Set to true on every path that gets past the null check, including when there are no
            // text lines.
            AdjustFrame = true;

            return textStartPoint;
        }

        /// <summary>
        /// Returns false when there is no previous measurement, when the current auto-size length
        /// is infinite, or when it rounds to zero; returns true when the whole-number roundings of
        /// current and previous differ, and false otherwise. Math.Round uses banker's rounding
        /// here, so 12.5 rounds to 12 and 13.5 to 14; with previous 12.4 and current 12.6, 12
        /// differs from 13 and the result is true.
        /// </summary>
        private bool CheckIfSizedChanged(double? lastMeasuredSize, AutoSizedLengthUKPipemarker adjustedLength)
        {
            if (!lastMeasuredSize.HasValue)
            {
                return false;
            }

            var width = lastMeasuredSize ?? 0;
            var currentAutoSizeLength = adjustedLength.AutoSizeLength;
            if (double.IsInfinity(currentAutoSizeLength))
            {
                return false;
            }

            lastMeasuredSize = currentAutoSizeLength;

            var roundedCurrent = Math.Round(lastMeasuredSize.Value, 0);

            if (IsEqualsZero(roundedCurrent))
            {
                return false;
            }

            if (!AreEquals(roundedCurrent, Math.Round(width, 0)))
            {
                return true;
            }

            return
                AreEquals(Math.Round(width, 0), Math.Round(width, 0))
                    ? false
                    : !AreEquals(Math.Round(width, 0), Math.Round(width, 0)) ? true : false;
        }

        /// <summary>
        /// Both branches follow one pattern: compute the room left after the band and images, grow
        /// the design height when the text overflows and the length is not user-desired, set the
        /// line width to the room, auto-fit the font, then centre the line in a box that starts at
        /// TextStartPoint. A negative room makes the method return without changing the line.
        /// </summary>
        private void CenterHorizontally(RichTextEntity textEntity, RectangleF frameRectangle, bool textOnTheLeft, bool isUserDesired)
        {
            var boundingRect = new RectangleF();
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);

            // Prevents a previous build's image width from reducing the room for text when no
            // images remain.
            if (ImagePathCollection.Count == 0)
            {
                ImageWidth = 0;
            }

            if (textOnTheLeft)
            {
                // Text sits before the band here, so the room is the frame's right edge minus band
                // and image widths, and the box starts just after the images.
                var reduceWidth = frameRectangle.Right - SafetyColorAndCodeRect.Width - ImageWidth;
                if (reduceWidth < 0)
                    return;

                boundingRect = new RectangleF((float) (frameRectangle.Left + ImageWidth), frameRectangle.Y,
                                              (float) (reduceWidth), frameRectangle.Height);

                var richTextEntityBoundingRectangle = new RectangleF(textEntity.Position,
                                                                 new SizeF((float) textEntity.Width,
                                                                           (float) textEntity.Height));

                var textSize = MeasureTextEntitySize(textEntity);
                
                var location = richTextEntityBoundingRectangle.Location;
                var sureBoundingRect = boundingRect;
                // Width of the centering box: from the text start point, or zero, to the frame's
                // right edge less the band.
                var toWidth = frameRectangle.Right - (TextStartPoint ?? 0) - SafetyColorAndCodeRect.Width;

                var resized = false;
                // Overflow is the ceiling of the current entity width minus the room, for example
                // 5.3 against 4.8 gives 1. With length 30 and maximum 36 the design height becomes
                // 31; with length 36 it becomes the maximum 36. When overflow is not positive and
                // the length is already over the maximum, only the width is set.
                if (textSize.Width > sureBoundingRect.Width && !isUserDesired)
                {
                    // we gonna have resize

                    var sizeDiff = Math.Ceiling(textEntity.Width - sureBoundingRect.Width);
                    if (sizeDiff > 0 && (PipemarkerLength + sizeDiff) > PipemarkerMaximumLength)
                    {
                        textEntity.Width = sureBoundingRect.Width;
                        Region.OwnerDesign.FirstSide.Height = PipemarkerMaximumLength;

                        resized = true;
                    } else if ((PipemarkerLength + sizeDiff) <= PipemarkerMaximumLength)
                    {
                        textEntity.Width = sureBoundingRect.Width;
                        Region.OwnerDesign.FirstSide.Height = PipemarkerLength + sizeDiff;

                        resized = true;
                    }
                    else
                    {
                        textEntity.Width = sureBoundingRect.Width;
                    }
                }
                else
                {
                    textEntity.Width = sureBoundingRect.Width;
                }

                // Refits the font to the width just assigned and the existing height, both
                // converted to dots.
                TextRenderer.AutoFitTextToBounds(textEntity,
                                                   new SizeF((float) textEntity.Width.InchesToDots(),
                                                             (float) textEntity.Height.InchesToDots()));

                // Ratio of the line's height to its font size, both in inches; a ratio above 1.0
                // sets the design height to the maximum unless the length is user-desired or it
                // was already resized above.
                var fontHeightInInches = (textEntity.Height/ textEntity.Value.Font.Size.PointsToDots().DotsToInches());
                
                if (fontHeightInInches > 1.0 && !isUserDesired && !resized)
                    Region.OwnerDesign.FirstSide.Height = PipemarkerMaximumLength;
                
                // A negative toWidth keeps the room box for centering; otherwise the box starts at
                // the text start point plus the image width.
                if (IsHigherOrEqual(toWidth, 0))
                {
                    sureBoundingRect = new RectangleF(new PointF((float) ((TextStartPoint ?? 0) + ImageWidth), frameRectangle.Top), new SizeF((float) toWidth, frameRectangle.Height));
                }

                // Centred as box left plus half the unused width, for example left 1, box width 8
                // and line width 5 give X 2.5. One LeftMargin is added for a band and another for
                // images.
                location.X = (float) (sureBoundingRect.Left + (sureBoundingRect.Width - textEntity.Width)/2);
                if (SafetyColorAndCodeRect.Width != 0)
                {
                    location.X += (float) layout.LeftMargin;
                }
                if (ImageWidth != 0)
                {
                    location.X += (float) layout.LeftMargin;
                }

                textEntity.Position = location;
            }
            else
            {
                // Text sits after the band here, so the room is the frame width minus band and
                // image widths, and the box starts after both.
                var reduceWidth = frameRectangle.Width - SafetyColorAndCodeRect.Width - ImageWidth;
                if (reduceWidth < 0)
                    return;

                boundingRect = new RectangleF((float) (frameRectangle.Left + SafetyColorAndCodeRect.Width + ImageWidth), frameRectangle.Y,
                                              (float) (reduceWidth), frameRectangle.Height);

                var richTextEntityBoundingRectangle = new RectangleF(textEntity.Position,
                                                                 new SizeF((float) textEntity.Width,
                                                                           (float) textEntity.Height));
                
                var textSize = MeasureTextEntitySize(textEntity);

                var location = richTextEntityBoundingRectangle.Location;
                var sureBoundingRect = boundingRect;
                // Unlike the left branch, image width is also taken off the centering width.
                var toWidth = frameRectangle.Right - (TextStartPoint ?? 0) - SafetyColorAndCodeRect.Width - ImageWidth;

                var resized = false;
                if (textSize.Width > sureBoundingRect.Width && !isUserDesired)
                {
                    // we gonna have resize

                    var sizeDiff = Math.Ceiling(textEntity.Width - sureBoundingRect.Width);
                    if (sizeDiff > 0 && (PipemarkerLength + sizeDiff) > PipemarkerMaximumLength)
                    {
                        textEntity.Width = sureBoundingRect.Width;
                        Region.OwnerDesign.FirstSide.Height = PipemarkerMaximumLength;

                        resized = true;
                    }
                    else if ((PipemarkerLength + sizeDiff) <= PipemarkerMaximumLength)
                    {
                        textEntity.Width = sureBoundingRect.Width;
                        Region.OwnerDesign.FirstSide.Height = PipemarkerLength + sizeDiff;

                        resized = true;
                    }
                    else
                    {
                        textEntity.Width = sureBoundingRect.Width;
                    }
                }
                else
                {
                    textEntity.Width = sureBoundingRect.Width;
                }

                TextRenderer.AutoFitTextToBounds(textEntity,
                                                   new SizeF((float) textEntity.Width.InchesToDots(),
                                                             (float) textEntity.Height.InchesToDots()));

                var fontHeightInInches = (textEntity.Height/ textEntity.Value.Font.Size.PointsToDots().DotsToInches());
                if (fontHeightInInches > 1.0 && !isUserDesired && !resized)
                    Region.OwnerDesign.FirstSide.Height = PipemarkerMaximumLength;

                if (IsHigherOrEqual(toWidth, 0))
                {
                    sureBoundingRect = new RectangleF(new PointF((float) ((TextStartPoint ?? 0) + SafetyColorAndCodeRect.Width + ImageWidth), boundingRect.Top), new SizeF((float) toWidth, boundingRect.Height));
                }

                location.X = (float) (sureBoundingRect.Left + (sureBoundingRect.Width - textEntity.Width) / 2 - layout.LeftMargin);
                if (SafetyColorAndCodeRect.Width != 0)
                {
                    location.X -= (float)layout.LeftMargin;
                }
                if (ImageWidth != 0)
                {
                    location.X -= (float)layout.LeftMargin;
                }

                textEntity.Position = location;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Each method that needs the layout builds a new one from the same four inputs: width,
        /// both arrow flags and safety colour width.
        /// </summary>
        private StandardUKPipemarkerLayout ComputeLayout()
        {
            return new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);
        }

        /// <summary>
        /// The frame from BuildFrame is the area between the arrows; arrows, images, band and text
        /// are all placed against it.
        /// </summary>
        private RectangleF BuildContents(Region region, StandardUKPipemarkerLayout layout, bool textOnTheLeft = false)
        {
            SetColors(region);

            RectangleF frameRectangle = BuildFrame();
            var textStartPoint = 0.0;

            return BuildArrowsAndText(region, layout, frameRectangle, out textStartPoint, textOnTheLeft);
        }

        /// <summary>
        /// Region background is opaque white and its foreground is the ribbon colour.
        /// </summary>
        private void SetColors(Region region)
        {
            region.BackColor = Color.FromArgb(255, 255, 255, 255);
            region.ForeColor = RibbonColor;
        }

        /// <summary>
        /// Arrows are built first so RightSideArrow exists when the frame length is adjusted at the
        /// end. Images take the left half of the frame. The band is placed after the text when
        /// textOnTheLeft is true and before it otherwise, and the text area width subtracts the
        /// left margin, the primary stripe and both secondary stripes.
        /// </summary>
        private RectangleF BuildArrowsAndText(Region region, StandardUKPipemarkerLayout layout,
                                              RectangleF frameRectangle, out double textStartPoint, bool textOnTheLeft = false)
        {
            var arrows = BuildArrows(region);
            var lineColorMargin = PipemarkerWidth*BACKGROUND_COLOR_MARGIN;
            textStartPoint = frameRectangle.X;

            // For example frame width 20, left margin 0.2, primary 1 and secondary 0.5 give 20 -
            // 0.2 - 1 - 1 = 17.8.
            var textWidth = frameRectangle.Width - layout.LeftMargin - layout.PrimaryColorCodeWidth - layout.SecondaryColorCodeWidth*2;

            RectangleF? imageBoundingRect = null;
            if (ImagePathCollection.Any())
            {
                // build images
                imageBoundingRect = BuildImages(region,
                                             new RectangleF(frameRectangle.X, frameRectangle.Y, frameRectangle.Width/2f,
                                                            frameRectangle.Height));
            }
            
            TextStartPoint = frameRectangle.Left;
            // With no width left, TextStartPoint becomes null and the local start point stays at
            // the frame's X.
            if (IsLowerOrEqual(textWidth, 0))
            {
                textWidth = 0;
                TextStartPoint = null;
            }

            if (IsTextExist() && TextStartPoint != null)
            {
                textStartPoint = TextStartPoint.Value;
            }
            
            // Cleared on every build and found again by name, so an arrow left out of this build
            // stays null.
            LeftSideArrow = null;
            RightSideArrow = null;

            if (arrows.Any())
            {
                LeftSideArrow =
                    arrows.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleLeftLeftSideArrow);
                RightSideArrow =
                    arrows.FirstOrDefault(item => item.Name == PipemarkerNamingConvention.SingleRightRightSideArrow);
            }

            var potentialTextFrame = new RectangleF(new PointF((float) textStartPoint, (float) lineColorMargin),
                                                   new SizeF((float) textWidth, (float)frameRectangle.Height));
            // With images, the text frame is moved to begin at the right edge of the image box
            // returned by BuildImages, taking that box's size.
            if (imageBoundingRect != null)
            {
                potentialTextFrame = new RectangleF(imageBoundingRect.Value.Right, imageBoundingRect.Value.Top,
                                          imageBoundingRect.Value.Width,
                                          imageBoundingRect.Value.Height);
            }
            else
            {
                potentialTextFrame = new RectangleF(potentialTextFrame.X, potentialTextFrame.Y, (float)textWidth, potentialTextFrame.Height);
            }

            // Text is built before the band so that the band's frame can begin after the text
            // area.
            if (textOnTheLeft && (!string.IsNullOrEmpty(FirstLegendLine) || !string.IsNullOrEmpty(SecondLegendLine) || !string.IsNullOrEmpty(SupplementalDataLine)))
            {
                // build and put first line
                var tmpBounds = new RectangleF(new PointF(imageBoundingRect == null ? (float) potentialTextFrame.Left : (float) imageBoundingRect.Value.Right, (float) lineColorMargin),
                                            new SizeF((float) textWidth, (float)frameRectangle.Height));

                tmpBounds= new RectangleF(tmpBounds.X, tmpBounds.Y, (float)textWidth, tmpBounds.Height);

                // BuildText positions the lines and adds them to the region; the result is stored
                // so centering and band adjustment can reach the lines.
                TextLines = BuildText(region, tmpBounds, layout, PE.UDF.Enumerations.TextAlignment.Left).ToArray();

                // Gives every line the width of the widest line.
                potentialTextFrame = AdjustFrameToText(potentialTextFrame, textStartPoint, frameRectangle);

                var maxTextWidth = GetWidestTextLine(TextLines).Value.Width;

                // The band's frame starts at the text start point plus the text width, to the
                // right of the text.
                potentialTextFrame = new RectangleF((float)(textStartPoint + textWidth), frameRectangle.Y, frameRectangle.Width,
                                             frameRectangle.Height);
            }

            if (BuildSafetyColorCodeRect)
            {
                // Stripes in the tape colour are made transparent, and such a band then reserves
                // zero width; any other band gets MarginImages added to its width.
                if (FirstUniqueSafetyColor != null && SecondUniqueSafetyColor != null &&
                    FirstUniqueSafetyColor.Value == this.TapeColor && SecondUniqueSafetyColor.Value == this.TapeColor)
                {
                    FirstUniqueSafetyColor = Color.Transparent;
                    SecondUniqueSafetyColor = Color.Transparent;
                }

                var safetyColorCodeRectBoundingRect = BuildSafetyCodeColor(region, potentialTextFrame, layout);
                if (FirstUniqueSafetyColor != null && SecondUniqueSafetyColor != null &&
                    FirstUniqueSafetyColor.Value == Color.Transparent && SecondUniqueSafetyColor.Value == Color.Transparent)
                {
                    safetyColorCodeRectBoundingRect.Width = 0f;
                }
                else
                {
                    safetyColorCodeRectBoundingRect.Width += (float) layout.MarginImages;
                }

                SafetyColorAndCodeRect = safetyColorCodeRectBoundingRect;
            }

            // Text after the band starts at the right edge of the stored band rectangle, which is
            // zero when no band was built.
            if (!textOnTheLeft && (!string.IsNullOrEmpty(FirstLegendLine) || !string.IsNullOrEmpty(SecondLegendLine) || !string.IsNullOrEmpty(SupplementalDataLine)))
            {
                // build and put first line
                var tmpPotentialBounds = new RectangleF(new PointF(SafetyColorAndCodeRect.Right, (float)lineColorMargin),
                                         new SizeF((float)textWidth, (float)frameRectangle.Height));

                tmpPotentialBounds = new RectangleF(tmpPotentialBounds.X, tmpPotentialBounds.Y, (float)textWidth, tmpPotentialBounds.Height);

                TextLines = BuildText(region, tmpPotentialBounds, layout, PE.UDF.Enumerations.TextAlignment.Left).ToArray();

                tmpPotentialBounds = AdjustFrameToText(tmpPotentialBounds, textStartPoint, frameRectangle);
            }
            return AdjustFrameRectangleLength(frameRectangle, layout, region);
        }

        /// <summary>
        /// Measures every line, assigns the widest measured width to all of them, and returns the
        /// given rectangle's location with that width and the given height.
        /// </summary>
        private RectangleF AdjustFrameToText(RectangleF textBoundingRect, double textStartPoint, RectangleF frameRectangle)
        {
            var widest = GetWidestTextLine(TextLines);
            var widestTextBoundingRect = widest.Value;
            var widestWidth = widestTextBoundingRect.Width;
            foreach (var line in TextLines)
            {
                line.Width = widestWidth;
            }

            return new RectangleF(textBoundingRect.Location, new SizeF((float)widestWidth, (float)textBoundingRect.Height));
        }

        /// <summary>
        /// An empty or null array gives a new blank entity with zero size; otherwise each line is
        /// measured and the pair with the largest width is returned.
        /// </summary>
        protected static KeyValuePair<RichTextEntity, SizeF> GetWidestTextLine(RichTextEntity[] textLines)
        {
            if (textLines == null || !textLines.Any())
            {
                return new KeyValuePair<RichTextEntity, SizeF>(new RichTextEntity(), new SizeF(0f, 0f));
            }

            var measures = textLines.Select(line => new {line, measure = new KeyValuePair<RichTextEntity, SizeF>(line, MeasureTextEntitySize(line))});
            var widestTextBoundingRect = Utilities.MaxBy(measures.Select(c => c.measure), item => item.Value.Width);
            return widestTextBoundingRect;
        }

        /// <summary>
        /// Leaves the frame as it is without a right arrow. When the frame ends left of
        /// TextStartPoint, it is widened to reach that point plus MarginImages, for example X 1,
        /// width 5 and start point 7 with margin 0.2 give width 6.2, and then the length is
        /// adjusted.
        /// </summary>
        private RectangleF BuildImagesOnly(RectangleF frameRectangle, StandardUKPipemarkerLayout layout, Region region)
        {
            if (RightSideArrow == null)
            {
                return frameRectangle;
            }

            if (TextStartPoint != null && frameRectangle.TopRight().X < TextStartPoint.Value)
            {
                var width = frameRectangle.Width + TextStartPoint.Value - frameRectangle.TopRight().X;
                width = width + layout.MarginImages;
                frameRectangle = new RectangleF(frameRectangle.X, frameRectangle.Y, (float) width, frameRectangle.Height);
                
                frameRectangle = AdjustFrameRectangleLength(frameRectangle, layout, region);
            }
            return frameRectangle;
        }

        /// <summary>
        /// Without a right arrow, the frame's right edge is rounded with RoundLength and the width
        /// becomes width plus the rounding difference minus LeftMargin: X 0.5 and width 10.3 give
        /// right 10.8, rounded 11, so width 10.5 - 0.2 = 10.3. With a right arrow, only the arrow
        /// is moved and the frame comes back unchanged on every path.
        /// </summary>
        private RectangleF AdjustFrameRectangleLength(RectangleF frameRectangle, StandardUKPipemarkerLayout layout, Region region)
        {
            if (!IncludeLeftArrow && !IncludeRightArrow)
            {
                var tmpWidth = frameRectangle.Right;
                var tmpLength = RoundLength(tmpWidth);

                var diffWidths = tmpLength - tmpWidth;
                var pureColorMargin = layout.LeftMargin;
                tmpLength = frameRectangle.Width + (diffWidths) - pureColorMargin;

                return new RectangleF(frameRectangle.X, frameRectangle.Y, (float) tmpLength,
                                      frameRectangle.Height);
            }

            if (RightSideArrow == null)
            {
                var tmpWidth = frameRectangle.Right;
                var tmpLength = RoundLength(tmpWidth);

                var diffWidths = tmpLength - tmpWidth;
                var pureColorMargin = layout.LeftMargin;
                tmpLength = frameRectangle.Width + (diffWidths) - pureColorMargin;

                return new RectangleF(frameRectangle.X, frameRectangle.Y, (float)tmpLength,
                                      frameRectangle.Height);

            }

            // Places the right arrow two arrow margins beyond the frame's right edge before its
            // position is read.
            CheckSecondArrowPosition(frameRectangle, layout);

            var frameBoundingRectangle = new RectangleF(RightSideArrow.Position,
                                                        new SizeF((float) RightSideArrow.Width,
                                                                  (float) RightSideArrow.Height));
            var length = frameBoundingRectangle.TopRight().X;

            if (OverridenLength == null)
            {
                return frameRectangle;
            }

            var temp = length%1;
            // CompareTo yields -1, 0 or 1, so this test holds only when the fractional length is
            // greater than OverridenLength.
            if (temp.CompareTo(OverridenLength.Value) >= 0.125)
            {
                return frameRectangle;
            }

            var leftover = length%1;
            if (leftover.CompareTo(0) != 0)
            {
                // Repeated calls put the arrow at the same X, since the frame and margin do not
                // change between them.
                CheckSecondArrowPosition(frameRectangle, layout);

                frameBoundingRectangle = new RectangleF(RightSideArrow.Position,
                                                        new SizeF((float) RightSideArrow.Width,
                                                                  (float) RightSideArrow.Height));

                var correctedWidth = OverridenLength.Value;
                if (correctedWidth - frameBoundingRectangle.TopRight().X > 1)
                {
                    CheckSecondArrowPosition(frameRectangle, layout);
                }
                return frameRectangle;
            }

            return frameRectangle;
        }

        protected void CheckSecondArrowPosition(RectangleF frameRectangle, StandardUKPipemarkerLayout layout)
        {
            CheckSecondArrowPosition(frameRectangle, RightSideArrow, layout.MarginArrowFrame);
        }

        /// <summary>
        /// Rounds up to the next whole number when the fraction is at least 0.1 and down otherwise:
        /// 10.05 gives 10 and 10.1 gives 11. A negative width has a negative remainder, so -2.3
        /// gives -2.
        /// </summary>
        protected static double RoundLength(double width)
        {
            var leftover = width%1;

            if (IsHigherOrEqual(leftover, 0.1))
            {
                return width + (1 - leftover);
            }

            return width - leftover;
        }

        /// <summary>
        /// Moves the arrow horizontally to the frame's right edge plus twice the margin and keeps
        /// its Y; a null arrow is ignored.
        /// </summary>
        private static void CheckSecondArrowPosition(RectangleF frameRectangle, EntityBase secondArrow, double margin)
        {
            if (secondArrow == null)
            {
                return;
            }
            var x = frameRectangle.TopRight().X + margin*2;
            secondArrow.Position = new PointF((float) x, (float) secondArrow.Position.Y);
        }

        /// <summary>
        /// Each arrow is drawn in the ribbon colour for both fill and outline and added to the
        /// region.
        /// </summary>
        private EntityBase[] BuildArrows(Region region)
        {
            var arrowEntitites = BuildStandaloneArrows();

            foreach (var arrow in arrowEntitites)
            {
                arrow.ParentRegion = region;
                arrow.ForeColor = RibbonColor;
                arrow.BackColor = RibbonColor;
                MakeCoreEntities.AddEntityToRegion(arrow, region);
            }

            return arrowEntitites.ToArray();
        }

        /// <summary>
        /// Both arrows are clones of one template. The right one sits at length minus arrow size
        /// minus left margin, and the left one at the left margin, rotated 180 degrees. Their names
        /// are what BuildArrowsAndText searches for, and the right arrow is added first when both
        /// are present.
        /// </summary>
        private List<EntityBase> BuildStandaloneArrows()
        {
            var arrowData = GetArrowData(ArrowDirection, PipemarkerWidth, PipemarkerHeight, ImageHeight, LeftImageMargin);

            var baseEntity = CreateArrowEntity(arrowData);
            var entities = new List<EntityBase>();

            if (IncludeRightArrow)
            {
                // group vertically in the middle
                EntityBase rightEntity = baseEntity.Clone();
                rightEntity.Position = new PointF((float) (PipemarkerLength - arrowData.ArrowSize - arrowData.LeftMargin),
                    (float) (arrowData.TopMargin + arrowData.ArrowSize / 4.0));
                rightEntity.Name = PipemarkerNamingConvention.SingleRightRightSideArrow;
                entities.Add(rightEntity);
            }

            if (IncludeLeftArrow)
            {
                // group vertically in the middle
                EntityBase leftEntity = baseEntity.Clone();
                leftEntity.Position = new PointF((float) (arrowData.LeftMargin), (float) (arrowData.TopMargin + arrowData.ArrowSize / 4.0));
                leftEntity.Rotation = 180.0;
                leftEntity.Name = PipemarkerNamingConvention.SingleLeftLeftSideArrow;
                entities.Add(leftEntity);
            }
            return entities;
        }

        /// <summary>
        /// Every size is a fraction of ImageHeight: with ImageHeight 2, tip width 0.5, partial
        /// width 1.2, tip height 0.8, top margin 0.25 and left margin 0.35 plus LeftImageMargin.
        /// The vertical image margin splits the leftover marker height evenly, and the values reach
        /// ArrowData in this order.
        /// </summary>
        private static ArrowData GetArrowData(ArrowDirection direction, double pipemarkerWidth, double PipemarkerHeight, double ImageHeight, double LeftImageMargin)
        {
            double frameHeight = ImageHeight;
            double arrowTipWidth = frameHeight / 4.0;
            double partialArrowWidth = frameHeight * 0.6; //will need to crop 0.3 from each side of the arrow
            double arrowTipHeight = frameHeight * 0.4;
            double topMargin = arrowTipWidth / 2;
            
            double topImageMargin = (PipemarkerHeight - ImageHeight) / 2;

            double leftMargin = (partialArrowWidth / 2 - arrowTipWidth / 2 + LeftImageMargin);

            return new ArrowData(frameHeight, arrowTipWidth, partialArrowWidth, arrowTipHeight, topMargin, leftMargin, topImageMargin);
        }

        private RectangleF BuildFrame()
        {
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);

            // Counts how many ends carry an arrow, from 0 to 2.
            var countOfSides = IncludeLeftArrow ? (IncludeRightArrow ? 2 : 1) : (IncludeRightArrow ? 1 : 0);
            var left = IncludeLeftArrow ? (layout.ArrowWidth + layout.LeftMargin + layout.MarginArrowFrame) : layout.MarginArrowFrame;
            // For example length 30, two arrows, arrow width 1, left margin 0.2 and frame margin
            // 0.1 give 30 - 2.4 - 0.2 = 27.4; a negative result becomes zero width.
            var width = PipemarkerLength - countOfSides*(layout.ArrowWidth + layout.LeftMargin) - 2*layout.MarginArrowFrame;

            var frameExtension = new RectangleF((float) left, (float) layout.TopMargin,
                                                (float) (width < 0 ? 0 : width),
                                                (float) layout.ArrowHeight);

            return frameExtension;
        }


        /// <summary>
        /// Centres the stack vertically: top is TopMargin plus half of the bounds height left after
        /// all line heights, so height 2, lines totalling 0.92 and margin 0.1 give 0.64. Every line
        /// starts at LeftMargin past the bounds left, and the next one goes below by the smaller of
        /// its assigned and measured height.
        /// </summary>
        private IEnumerable<RichTextEntity> BuildText(Region region, RectangleF boundingRect, StandardUKPipemarkerLayout layout, PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var textEntities = GetTextEntities(region, boundingRect, textAlignment).ToArray();
            // Y-position is dependent on total height of the text entities
            double top = 0;

            if (textEntities.Any())
            {
                top = layout.TopMargin + (boundingRect.Height - textEntities.Sum(item => item.Height)) / 2;
            }

            foreach (RichTextEntity textEntity in textEntities)
            {
                textEntity.ForeColor = RibbonColor;

                double left = layout.LeftMargin + boundingRect.Left;
                var textEntityBoundingRect = MeasureTextEntitySize(textEntity);
                textEntity.Position = new PointF((float) left, (float) top);
                MakeCoreEntities.AddEntityToRegion(textEntity, region);
                top += Math.Min(textEntity.Height, textEntityBoundingRect.Height);

            }
            return textEntities;
        }

        /// <summary>
        /// With neither colour set, nothing is drawn and an empty rectangle is returned. Otherwise
        /// three touching stripes are drawn left to right in the first, second and first colour,
        /// each starting at the previous one's right edge, so shifting the first stripe for images
        /// moves all three.
        /// </summary>
        private RectangleF BuildSafetyCodeColor(Region region, RectangleF boundingRect, StandardUKPipemarkerLayout layout)
        {
            if (FirstUniqueSafetyColor == null && SecondUniqueSafetyColor == null)
            {
                var bounds = new RectangleF(0, 0, 0, 0);
                return bounds;
            }

            // Stripes start twice the printer side margin down, and their height is the region
            // width less twice the top margin and one side margin.
            var secondRectBoundingRect = new RectangleF(boundingRect.X, (float) (layout.PrinterSideMargin * 2), (float) layout.SecondaryColorCodeWidth,
                                       (float) (region.Width - layout.PrinterTopMargin*2 - layout.PrinterSideMargin));

            if (ImagePathCollection.Any())
            {
                secondRectBoundingRect.X += (float) layout.PaddingFrame;
            }

            var primaryRectBoundingRect = new RectangleF(secondRectBoundingRect.Right, (float) (layout.PrinterSideMargin * 2), (float) layout.PrimaryColorCodeWidth,
                                      (float) (region.Width - layout.PrinterTopMargin*2 - layout.PrinterSideMargin));

            var thirdRectBoundingRect = new RectangleF(primaryRectBoundingRect.Right, (float) (layout.PrinterSideMargin * 2), (float) layout.SecondaryColorCodeWidth,
                                      (float) (region.Width - layout.PrinterTopMargin*2 - layout.PrinterSideMargin));

            RectangleEntity secondRect = MakeCoreEntities.CreateRectangle(region, secondRectBoundingRect);
            RectangleEntity primaryRect = MakeCoreEntities.CreateRectangle(region, primaryRectBoundingRect);
            RectangleEntity thirdRect = MakeCoreEntities.CreateRectangle(region, thirdRectBoundingRect);

            secondRect.ForeColor = FirstUniqueSafetyColor.Value;
            secondRect.BackColor = FirstUniqueSafetyColor.Value;

            primaryRect.ForeColor = SecondUniqueSafetyColor.Value;
            primaryRect.BackColor = SecondUniqueSafetyColor.Value;

            thirdRect.ForeColor = FirstUniqueSafetyColor.Value;
            thirdRect.BackColor = FirstUniqueSafetyColor.Value;

            secondRect.IsFilled = true;
            primaryRect.IsFilled = true;
            thirdRect.IsFilled = true;

            MakeCoreEntities.AddEntityToRegion(secondRect, region);
            MakeCoreEntities.AddEntityToRegion(primaryRect, region);
            MakeCoreEntities.AddEntityToRegion(thirdRect, region);

            // Replaced on each call so only the latest three stripes are moved later.
            SafetyColorAndCodeRectEntities = new List<EntityBase>();
            SafetyColorAndCodeRectEntities.Add(secondRect);
            SafetyColorAndCodeRectEntities.Add(primaryRect);
            SafetyColorAndCodeRectEntities.Add(thirdRect);

            // The returned area starts at the last stripe's right edge and is as wide as all three
            // stripes plus LeftMargin.
            return new RectangleF(thirdRectBoundingRect.Right, boundingRect.Y, (float)(secondRectBoundingRect.Width + primaryRectBoundingRect.Width + thirdRectBoundingRect.Width + (layout.LeftMargin)), (float) boundingRect.Height);
        }

        /// <summary>
        /// With no text, the band is pushed right toward the middle of the marker. For each text
        /// line, a third of the width that line does not use is taken from it and the band is moved
        /// by that amount, left when text comes first and right otherwise; the shifts accumulate
        /// over lines.
        /// </summary>
        private void AdjustSafetyRect(bool textOnTheLeft)
        {
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);

            // there is no text
            if (TextLines.Count() == 0)
            {
                // For example length 30, image width 3 and safety width 2 give (30 - 3 - 1) / 2 =
                // 13, and with an arrow of width 1 this becomes 12.5; a negative offset is clamped
                // to zero.
                var bandOffset = (PipemarkerLength - ImageWidth - (SafetyColorWidth/2))/2;
                if (IncludeLeftArrow || IncludeRightArrow)
                    bandOffset -= layout.ArrowWidth/2;

                if (bandOffset < 0)
                    bandOffset = 0;

                foreach (var entity in SafetyColorAndCodeRectEntities)
                {
                    var ent = entity.GetBounds();
                    entity.Position = new PointF((float) (ent.X + bandOffset), (float) ent.Y);
                }
            }

            foreach (var textLine in TextLines)
            {
                var textLineSize = TextRenderer.Measure(textLine);

                // Unused width is the assigned width minus the rendered width converted from dots,
                // clamped at zero: 6 against 4.5 gives 1.5, so the shift is 0.5.
                var overlap = textLine.Width - textLineSize.Width.DotsToInches();
                if (overlap < 0)
                    overlap = 0;
                var shift = overlap/3;

                if (textOnTheLeft)
                {
                    foreach (var entity in SafetyColorAndCodeRectEntities)
                    {
                        var ent = entity.GetBounds();
                        entity.Position = new PointF((float) (ent.X - shift), (float) ent.Y);
                    }
                }
                else
                {
                    foreach (var entity in SafetyColorAndCodeRectEntities)
                    {
                        var ent = entity.GetBounds();
                        entity.Position = new PointF((float) (ent.X + shift), (float) ent.Y);
                    }

                    // When text follows the band, the line moves right with the band so the gap
                    // between them is kept.
                    textLine.Position = new PointF((float) (textLine.Position.X + shift), (float) textLine.Position.Y);
                }

                textLine.Width = textLine.Width - shift;
            }
        }

        /// <summary>
        /// A single image is inset by 0.025 on each side. For two or more, each image is half the
        /// available height and ImageWidth reserves one, two or two and a half such widths plus
        /// MarginImages depending on count: height 2 and three images give 2 plus the margin. More
        /// than six paths throw.
        /// </summary>
        private RectangleF BuildImages(Region region, RectangleF availableSpace)
        {
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);

            if (!ImagePathCollection.Any())
            {
                return availableSpace;
            }

            switch (ImagePathCollection.Count)
            {
                case 0:
                    return availableSpace;
                case 1:
                    var rectangle = new RectangleF((float) (availableSpace.X + .025), (float) (availableSpace.Y + .025), (float) (availableSpace.Width - BACKGROUND_COLOR_MARGIN), (float) (availableSpace.Height - BACKGROUND_COLOR_MARGIN));
                    return Build1Image(region, rectangle);
                case 2:
                    var tmp = new RectangleF(availableSpace.X, availableSpace.Y, availableSpace.Width, availableSpace.Height);
                    var maxWidth = availableSpace.Height*.5;
                    ImageWidth = maxWidth*1 + layout.MarginImages;
                    return Build2OrMoreImages(region, tmp, maxWidth);
                case 3:
                    maxWidth = availableSpace.Height * .5;
                    ImageWidth = maxWidth * 2 + layout.MarginImages;
                    return Build2OrMoreImages(region, availableSpace, maxWidth);
                case 4:
                    maxWidth = availableSpace.Height * .5;
                    ImageWidth = maxWidth * 2 + layout.MarginImages;
                    return Build2OrMoreImages(region, availableSpace, maxWidth);
                case 5:
                    maxWidth = availableSpace.Height * .5;
                    ImageWidth = maxWidth * 2 + layout.MarginImages;
                    return Build2OrMoreImages(region, availableSpace, maxWidth);
                case 6:
                    maxWidth = availableSpace.Height * .5;
                    ImageWidth = maxWidth * 2.5 + layout.MarginImages;
                    return Build2OrMoreImages(region, availableSpace, maxWidth);
                default:
                    throw new NotImplementedException("Only up to 6 images are supported");
            }
        }

        /// <summary>
        /// A lone first legend line uses the full TextHeight and, unlike the other lines, passes
        /// true as the last flag to CreateRichTextEntity.
        /// </summary>
        private RichTextEntity BuildFirstSingleLine(RectangleF boundingRect, Region region, PE.UDF.Enumerations.TextAlignment textAlignment)
        {
            var correction = 1;
            return MakeTextEntity(CreateRichTextEntity(region, boundingRect, true, true), FirstLegendLine, PipemarkerNamingConvention.FirstLegendLine, TextHeight * correction, false, textAlignment);
        }

        /// <summary>
        /// The image is a square whose side is the smaller dimension of the space, for example 9.95
        /// by 1.95 gives 1.95. It is moved down by half of the printable height less the space's
        /// bottom edge, and ImageWidth becomes its side plus MarginImages.
        /// </summary>
        private RectangleF Build1Image(Region region, RectangleF availableSpace)
        {
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);

            RectangleF imageBoundingRect;
            // build only image
            if (availableSpace.Width > availableSpace.Height)
            {
                imageBoundingRect = new RectangleF(availableSpace.X, availableSpace.Y,
                                                       (float) (availableSpace.Height), (float) availableSpace.Height);

            }
            else if (availableSpace.Height > availableSpace.Width)
            {
                imageBoundingRect = new RectangleF(availableSpace.X, availableSpace.Y,
                                                   (float) (availableSpace.Width), (float) availableSpace.Width);
            }
            else
            {
                imageBoundingRect = new RectangleF(availableSpace.X, availableSpace.Y,
                                               (float) (availableSpace.Width), (float) availableSpace.Width);
            }

            var pos = (PipemarkerHeight - layout.PrinterTopMargin*2 - availableSpace.Bottom)/2;
            imageBoundingRect.Y += (float) pos;
            CreateImageEntity(region, imageBoundingRect, 0);
            
            ImageWidth = imageBoundingRect.Width + layout.MarginImages;

            return imageBoundingRect;
        }

        /// <summary>
        /// Images go on a grid whose row step is size plus 0.2 and column step is 0.55 of the size;
        /// with size 1, rows start at baseY and baseY + 1.2. Images 1 and 2 fill the first column;
        /// for four or more, 3 and 4 fill the third column position; a third of three, the fifth
        /// and the sixth sit half a row down between columns.
        /// </summary>
        private RectangleF Build2OrMoreImages(Region region, RectangleF availableSpace, double imageWidth)
        {
            var layout = new StandardUKPipemarkerLayout(PipemarkerWidth, IncludeLeftArrow, IncludeRightArrow, SafetyColorWidth);
            var imageBoundingRect1 = new RectangleF();
            var imageBoundingRect2 = new RectangleF();
            var imageBoundingRect3 = new RectangleF();
            var imageBoundingRect4 = new RectangleF();
            var imageBoundingRect5 = new RectangleF();
            var imageBoundingRect6 = new RectangleF();

            var lastBoundRect = new RectangleF();
            var firstBoundRect = new RectangleF();

            var imagesCount = this.ImagePathCollection.Count();
            var sumImageHeight = imageWidth + 0.2;
            var marginWidth = imageWidth*0.55;

            var baseY = availableSpace.Y;

            imageBoundingRect1 = new RectangleF(availableSpace.X, (float) (baseY), (float) (imageWidth), (float) (imageWidth));
            imageBoundingRect2 = new RectangleF(availableSpace.X, (float) (baseY + sumImageHeight), (float) (imageWidth), (float) (imageWidth));

            lastBoundRect = imageBoundingRect2;
            firstBoundRect = imageBoundingRect2;

            if (!(imagesCount < 3))
            {
                imageBoundingRect3 = new RectangleF((float) (availableSpace.X + marginWidth), (float) (baseY + sumImageHeight/2), (float) (imageWidth), (float) (imageWidth));
            }

            if (!(imagesCount < 4))
            {
                imageBoundingRect3 = new RectangleF((float) (availableSpace.X + marginWidth*2), (float) (baseY), (float) (imageWidth), (float) (imageWidth));
                imageBoundingRect4 = new RectangleF((float) (availableSpace.X + marginWidth*2), (float) (baseY + sumImageHeight), (float) (imageWidth), (float) (imageWidth));

                lastBoundRect = imageBoundingRect4;
                firstBoundRect = imageBoundingRect4;
            }

            if (!(imagesCount < 5))
            {
                imageBoundingRect5 = new RectangleF((float) (availableSpace.X + marginWidth), (float) (baseY + sumImageHeight/2), (float) (imageWidth), (float) (imageWidth));
            }

            if (!(imagesCount < 6))
            {
                imageBoundingRect6 = new RectangleF((float) (availableSpace.X + marginWidth*3), (float) (baseY + sumImageHeight/2), (float) (imageWidth), (float) (imageWidth));
                lastBoundRect = imageBoundingRect6;
            }

            // Half of the space below the reference bottom image; bottom-row images move down by
            // it and half-row images by half of it, while top-row images stay.
            var pos = ((availableSpace.Bottom - firstBoundRect.Bottom)/2);
            var pos2 = ((availableSpace.Right - lastBoundRect.Right)/2);
            imageBoundingRect2.Y += (float)(pos);
            if (imageBoundingRect3.Width != 0)
            {
                if (imagesCount == 3)
                    imageBoundingRect3.Y += (float)(pos/2);
                // The index passed to each creation call matches the image's position in
                // ImagePathCollection.
                CreateImageEntity(region, imageBoundingRect3, 2);
            }
            if (imageBoundingRect4.Width != 0)
            {
                imageBoundingRect4.Y += (float) (pos);
                CreateImageEntity(region, imageBoundingRect4, 3);
            }
            if (imageBoundingRect5.Width != 0)
            {
                imageBoundingRect5.Y += (float)(pos/2);
                CreateImageEntity(region, imageBoundingRect5, 4);
            }
            if (imageBoundingRect6.Width != 0)
            {
                imageBoundingRect6.Y += (float)(pos / 2);
                CreateImageEntity(region, imageBoundingRect6, 5);
            }

            CreateImageEntity(region, imageBoundingRect1, 0);
            CreateImageEntity(region, imageBoundingRect2, 1);

            // Returns the box whose right edge the text frame starts from in BuildArrowsAndText:
            // the second image for two, the third for three, the fourth for four or five and the
            // sixth for six.
            switch (imagesCount)
            {
                case 2:
                    return imageBoundingRect2;
                case 3:
                    return imageBoundingRect3;
                case 4:
                    return imageBoundingRect4;
                case 5:
                    return imageBoundingRect4;
                case 6:
                    return imageBoundingRect6;
            }

            return imageBoundingRect2;
        }

        /// <summary>
        /// Builds the entity from the path at the given index with ribbon and tape colours,
        /// recolours grouped entities to the ribbon colour, and makes it selectable only when
        /// elements are draggable.
        /// </summary>
        private EntityBase CreateImageEntity(Region region, RectangleF boundRect, int imagePathIndex)
        {
            EntityBase entity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, ImagePathCollection[imagePathIndex], true,
                                                    RibbonColor, TapeColor, true, true);

            var groupEntity = entity as GroupEntity;
            if (groupEntity != null)
            {
                ApplyForegroundColor(groupEntity, RibbonColor);
            }

            entity.CanSelect = IsElementsDraggable;
            MakeCoreEntities.AddEntityToRegion(entity, region);
            return entity;
        }

        #endregion

        #region Private Static Checkers

        /// <summary>
        /// These helpers use double.CompareTo, which treats NaN as equal to itself and lower than
        /// every other value, unlike the == and &lt;= operators.
        /// </summary>
        public static bool IsEqualsZero(double value)
        {
            return value.CompareTo(ZERO) == 0;
        }

        /// <summary>
        /// A double? argument goes through CompareTo(object); a null value compares as lower, so
        /// AreEquals with null is always false.
        /// </summary>
        public static bool AreEquals(double value1, double? value2)
        {
            return value1.CompareTo(value2) == 0;
        }

        public static bool IsLowerOrEqual(double value, double thanValue)
        {
            return value.CompareTo(thanValue) <= 0;
        }

        public static bool IsHigherOrEqual(double current, double toWidth)
        {
            return current.CompareTo(toWidth) >= 0;
        }
        #endregion
    }
}
