/*
 * Builds the drawing entities for an Australian-standard pipe marker: a frame rectangle, filled
 * square arrow blocks carrying an SVG arrow at each end, and vertically centred rich-text legend
 * lines. Derived layouts must set the size and colour properties before calling the builders,
 * because FrameWidth and the arrow and text geometry are read from them at call time. Legend text
 * goes through CreateDocument, which turns paired Subscript tags into smaller subscript runs, then
 * through a static renderer, fetched lazily and shared by all instances, that measures or
 * auto-fits it. Sizes are in inches and are converted to and from renderer dots around each
 * measurement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PE.UDF.Enumerations;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Pipemarkers.Standards.AustralianStandard;
using BaselineAlignment = PE.UDF.Enumerations.BaselineAlignment;

namespace Pipemarkers.AustralianStandard
{
    using PE.Renderers;

    public abstract class AustralianStandardLayout
    {

        private const string AUSTRALIAN_GRAPHIC_NAME = "Australian_Arrow.svg";

        public double PipemarkerWidth { get; set; }

        public double TextHeight { get; set; }

        public double? MinTextHeight { get; set; }

        public double PipemarkerHeight { get; set; }

        public PipemarkerEntitiesNames PipemarkerNamingConvention { get; set; }

        public double PipemarkerLength { get; set; }

        public const string CARET = "Subscript";

        /// <summary>
        /// Static, so its value is shared by every layout instance and is reset to 100 each time
        /// any layout is constructed.
        /// </summary>
        public static int RichTextProperties { get; set; }

        /// <summary>
        /// Shared by all instances; UpdateTextEntitySize and MeasureTextEntitySize fill it on first
        /// use if it is not yet a RichTextRenderer.
        /// </summary>
        protected static IRenderer Renderer { get; set; }

        public Color TapeColor { get; set; }

        public Color RibbonColor { get; set; }

        public bool IsBackgroundColorPrinted { get; set; }

        #region Constructors

        protected AustralianStandardLayout()
        {
            RichTextProperties = 100;
            IsElementsDraggable = true;
        }

        #endregion

        #region Core functions

        /// <summary>
        /// Frame stroke thickness in inches, stepped by PipemarkerHeight: up to 1.125 gives 0.0625,
        /// up to 2.25 gives 0.125, anything taller gives one sixth. For example a height of 2
        /// yields 0.125.
        /// </summary>
        protected double FrameWidth
        {
            get
            {
                if (PipemarkerHeight <= 1.125)
                {
                    return 0.0625;
                }
                if (PipemarkerHeight <= 2.25)
                {
                    return 0.125;
                }
                return 0.16666666666666666;
            }
        }

        /// <summary>
        /// The square is PipemarkerWidth minus both frame widths on each side, placed just inside
        /// the frame at the left end; with width 1 and height 1 that is 0.875, or 0.8 when the
        /// background is printed.
        /// </summary>
        protected EntityBase BuildLeftSideArrow(Region region)
        {
            byte[] graphicData = Images.Australian_Arrow;
            var visualArea = new RectangleF((float)FrameWidth, (float)FrameWidth, (float)(PipemarkerWidth - (FrameWidth * 2)), (float)(PipemarkerWidth - (FrameWidth * 2)));
            // Printing the background shrinks the square by a further 0.075 in each dimension,
            // while its top-left corner stays where it was.
            if (IsBackgroundColorPrinted)
            {
                visualArea = new RectangleF((float)FrameWidth, (float)FrameWidth, (float)(PipemarkerWidth - ((FrameWidth * 2) + 0.075)), (float)(PipemarkerWidth - ((FrameWidth * 2) + 0.075)));
            }
            // The filled square is drawn in the foreground colour beneath the arrow (ZOrder 1
            // against 2), so the arrow artwork sits on a solid block.
            var squareEntity = CymeNia.BuildUDF.BuildUDF.CreateSquareEntity(region, visualArea);
            squareEntity.ForeColor = region.ForeColor;
            squareEntity.BackColor = region.ForeColor;
            squareEntity.IsFilled = true;
            squareEntity.ZOrder = 1;
            var graphicEntity = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(new MemoryStream(graphicData), AUSTRALIAN_GRAPHIC_NAME,
                region.ForeColor, visualArea, region.BackColor, true, false, true);
            graphicEntity.ForeColor = region.ForeColor;
            graphicEntity.BackColor = region.ForeColor;
            // Turning the arrow by 180 degrees makes it point the other way from the unrotated
            // arrow used on the right end.
            graphicEntity.Rotation = 180;
            graphicEntity.ZOrder = 2;
            return new GroupEntity
            {
                BackColor = region.ForeColor,
                ForeColor = region.ForeColor,
                Name = PipemarkerNamingConvention.SingleLeftLeftSideArrow,
                ZOrder = 2
            }
                .AddEntity(squareEntity)
                .AddEntity(graphicEntity);
        }

        /// <summary>
        /// Mirrors BuildLeftSideArrow, but the square's left edge is PipemarkerWidth back from the
        /// marker's length plus one frame width, and the arrow is not rotated.
        /// </summary>
        protected EntityBase BuildRightSideArrow(Region region)
        {
            byte[] graphicData = Images.Australian_Arrow;
            var visualArea = new RectangleF((float)(PipemarkerLength - PipemarkerWidth + FrameWidth), (float)FrameWidth, (float)(PipemarkerWidth - (FrameWidth * 2)), (float)(PipemarkerWidth - (FrameWidth * 2)));
            if (IsBackgroundColorPrinted)
            {
                visualArea = new RectangleF((float)(PipemarkerLength - PipemarkerWidth + FrameWidth), (float)FrameWidth, (float)(PipemarkerWidth - ((FrameWidth * 2) + 0.075)), (float)(PipemarkerWidth - ((FrameWidth * 2) + 0.075)));
            }
            var squareEntity = CymeNia.BuildUDF.BuildUDF.CreateSquareEntity(region, visualArea);
            squareEntity.ForeColor = region.ForeColor;
            squareEntity.BackColor = region.ForeColor;
            squareEntity.IsFilled = true;
            squareEntity.ZOrder = 1;
            var graphicEntity = Wmf2UdfConvertor.GetUdfEntityFromSVGFile(new MemoryStream(graphicData),
                AUSTRALIAN_GRAPHIC_NAME, region.ForeColor, visualArea, region.BackColor, true, false, true);
            graphicEntity.ForeColor = region.ForeColor;
            graphicEntity.BackColor = region.ForeColor;
            graphicEntity.ZOrder = 2;
            return new GroupEntity
            {
                ForeColor = region.ForeColor,
                BackColor = region.ForeColor,
                Name = PipemarkerNamingConvention.SingleRightRightSideArrow
            }
                .AddEntity(squareEntity)
                .AddEntity(graphicEntity);
        }

        /// <summary>
        /// The text box spans the full marker length and is TextHeight tall; the text is set in
        /// bold and then moved down so its measured height sits centred within PipemarkerHeight.
        /// </summary>
        protected EntityBase BuildNewTextLine(Region region, string text)
        {

            var textEntityBoundsRect = new RectangleF(new PointF(), new SizeF((float)PipemarkerLength, (float)TextHeight));
            var textEntity = CreateRichTextEntity(region, textEntityBoundsRect, false, false);
            textEntity.CanSelect = true;
            MakeTextEntity(textEntity, text, PipemarkerNamingConvention.FirstLegendLine, TextHeight, true);
            // Measuring must follow MakeTextEntity, because the size depends on the document it
            // assigns.
            textEntity.Position = new PointF(0, (float)((PipemarkerHeight - (MeasureTextEntitySize(textEntity).Height)) / 2));
            textEntity.ForeColor = RibbonColor;
            return textEntity;
        }

        /// <summary>
        /// Strokes the given rectangle in the region's foreground colour at FrameWidth thickness;
        /// this implementation always names the result with the Frame name.
        /// </summary>
        protected virtual RectangleEntity BuildRect(Region region, RectangleF frameRectangle, string entityName, Color color)
        {
            var frameEntity = CymeNia.BuildUDF.BuildUDF.CreateRectangle(region, frameRectangle);
            frameEntity.ForeColor = region.ForeColor;
            frameEntity.LineThickness = FrameWidth;
            frameEntity.Name = PipemarkerNamingConvention.Frame;
            return frameEntity;
        }

        /// <summary>
        /// The height in inches becomes the font size in dots, and the entity is then resized to
        /// its content (or auto-fitted if its AutoFit flag is set).
        /// </summary>
        protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, double height, bool isFontBold)
        {
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, isFontBold);
            UpdateTextEntitySize(entity, updateWidth: true, updateHeight: true);
            entity.Name = entityName;
            return entity;
        }

        /// <summary>
        /// Plain text is assigned directly; text with valid Subscript tags is split into runs, with
        /// subscript runs at 70 percent of the font size.
        /// </summary>
        protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold)
        {
            var document = new RichTextDocument();
            var font = new UdfFont("Arial", fontSize);
            var fontSubscript = new UdfFont("Arial", (fontSize * 0.7));
            document.Font = font;
            // The same font object is used for the document, the paragraph and the plain runs, so
            // this Bold flag applies to all of them; the subscript font is separate and is not set
            // bold.
            document.Font.Bold = isFontBold;
            document.TextAlignment = TextAlignment.Center;
            if (IsSubscriptingText(text))
            {
                MatchCollection matches = GetCaretMatches(text);
                var paragraph = new RichTextParagraph();
                paragraph.Font = font;
                int start = 0;
                int finish = 0;
                Match previousMatch = null;
                // Matches are read in pairs, opening tag then closing tag. For
                // "H<Subscript>2</Subscript>O" the text before the first tag gives "H", the tag
                // contents give subscript "2", and the tail after the loop gives "O".
                while (start < matches.Count)
                {
                    Match match = matches[start];
                    previousMatch = matches[start + 1];
                    if (match.Index - finish > 0)
                    {
                        string value = text.Substring(finish, match.Index - finish);
                        paragraph.Runs.Add(new RichTextRun() { Font = font, Text = value });
                    }
                    // The closing tag is one character longer than the opening tag, so this is the
                    // index just past the opening tag: 1 + 12 - 1 = 12 in the example, giving a
                    // length of 13 - 12 = 1.
                    int startIndex = match.Index + previousMatch.Length - 1;
                    int length = previousMatch.Index - startIndex;
                    string subscriptingValue = text.Substring(startIndex, length);
                    finish = previousMatch.Index + previousMatch.Length;
                    var run = new RichTextRun
                    {
                        Font = fontSubscript,
                        Text = subscriptingValue
                    };
                    run.Font.BaselineAlignment = BaselineAlignment.Subscript;
                    paragraph.Runs.Add(run);
                    start += 2;
                }
                // Adds whatever follows the last closing tag; this run is empty when the text ends
                // with a closing tag.
                if (previousMatch != null)
                {
                    int startIndex = previousMatch.Index + previousMatch.Length;
                    string value = text.Substring(startIndex, text.Length - startIndex);
                    var run = new RichTextRun { Font = font, Text = value };
                    paragraph.Runs.Add(run);
                }
                document.Paragraphs.Add(paragraph);
            }
            else
            {
                document.Text = text;
            }
            return document;
        }

        /// <summary>
        /// With AutoFit set, the text is fitted to the entity's current bounds and AutoFit is
        /// cleared so later calls take the measuring path; otherwise the measured size in dots is
        /// written back in inches to whichever dimensions are requested.
        /// </summary>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth, bool updateHeight)
        {
            if ((Renderer as RichTextRenderer) == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            if (textEntity.AutoFit)
            {
                ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity, new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
                textEntity.AutoFit = false;
            }
            else
            {
                SizeF measuredSize = Renderer.Measure(textEntity);
                if (updateWidth)
                    textEntity.Width = measuredSize.Width.DotsToInches();
                if (updateHeight)
                    textEntity.Height = measuredSize.Height.DotsToInches();
            }
        }

        /// <summary>
        /// Null or empty input yields a fresh empty entity with zero size; otherwise every line is
        /// measured and the pair with the greatest measured width is returned.
        /// </summary>
        protected static KeyValuePair<RichTextEntity, SizeF> GetWidestTextLine(RichTextEntity[] textLines)
        {
            if ((textLines == null) || (!textLines.Any()))
            {
                return new KeyValuePair<RichTextEntity, SizeF>(new RichTextEntity(), new SizeF(0, 0));
            }
            return Utilities.MaxBy((from line in textLines select new { line, measure = new KeyValuePair<RichTextEntity, SizeF>(line, MeasureTextEntitySize(line)) }).Select(c => c.measure), item => item.Value.Width);
        }

        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            if ((Renderer as RichTextRenderer) == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            var size = Renderer.Measure(textEntity).DotsToInches();
            return size;
        }

        /// <summary>
        /// Matches any HTML-like tag, whether opening, closing or self-closing, with or without
        /// attributes; the regex is rebuilt on each call.
        /// </summary>
        private static MatchCollection GetCaretMatches(string value)
        {
            string pattern = @"</?\w+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)/?>";
            var regex = new Regex(pattern);
            return regex.Matches(value);
        }

        /// <summary>
        /// Subscripting requires an even tag count and every tag to be exactly the opening or
        /// closing Subscript tag, ignoring case; any other tag makes the whole text plain, tags and
        /// all.
        /// </summary>
        private static bool MatchesSubscriptingCaret(MatchCollection matches)
        {
            if (matches.Count % 2 != 0)
            {
                return false;
            }
            return matches.Cast<Match>().All(item => MatchesStartCaret(item) || MatchesEndCaret(item));
        }

        private static bool MatchesEndCaret(Match group)
        {
            return string.Equals(group.Value, GetEndCaret(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesStartCaret(Match group)
        {
            return string.Equals(group.Value, GetStartCaret(), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetStartCaret()
        {
            return string.Format("{0}{1}{2}", "<", CARET, ">");
        }

        public static string GetEndCaret()
        {
            return string.Format("{0}{1}{2}", "</", CARET, ">");
        }

        private static bool IsSubscriptingText(string value)
        {
            MatchCollection matches = GetCaretMatches(value);
            return matches.Count > 0 && MatchesSubscriptingCaret(matches);
        }

        /// <summary>
        /// Insets the rectangle by half a frame width and shrinks it by one full frame width;
        /// length 10 and height 1 give (0.03125, 0.03125, 9.9375, 0.9375). FrameWidth comes from
        /// the PipemarkerHeight property, not from the height argument.
        /// </summary>
        protected RectangleF BuildFrame(double pipemarkerLength, double pipemarkerHeight)
        {
            var x1 = FrameWidth / 2;
            var y1 = FrameWidth / 2;
            var x2 = pipemarkerLength - FrameWidth;
            var y2 = pipemarkerHeight - FrameWidth;
            return new RectangleF((float)x1, (float)y1, (float)x2, (float)y2);
        }

        /// <summary>
        /// A null region yields a bare entity; in every case the bounds' size is copied in, and
        /// wrapping and single-line mode are set as opposites from isMultiline.
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
        {
            var entity = region == null ? new RichTextEntity() : MakeCoreEntities.CreateWrapRichText(region, boundingRect);
            entity.AutoFit = autoFit;
            entity.Width = boundingRect.Width;
            entity.Height = boundingRect.Height;
            entity.IsWrapText = isMultiline;
            entity.DisableMultiLine = !isMultiline;
            entity.VerticalTextAlignment = VerticalAlignment.Top;
            return entity;
        }

        protected bool IsElementsDraggable { get; set; }

        #endregion

    }
}
