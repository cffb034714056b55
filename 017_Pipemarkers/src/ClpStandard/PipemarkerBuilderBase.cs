/*
 * Provides shared helpers for building pipemarker layouts: rich-text entities that may carry
 * subscript markup, framed rectangles, arrows and images, all sized in inches and converted to
 * renderer dots for measuring. A derived builder fills the public properties, then calls the
 * protected helpers to create entities and add them to a region. Text usually goes through
 * CreateRichTextEntity, then MakeTextEntity, then UpdateTextEntitySize or FitTextInBounds, which
 * re-measure after each change. Renderer and IsElementsDraggable are static, so every builder
 * instance shares them, and the rectangle helpers return lazily evaluated sequences.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MultiLanguageDataAccessLayer;
using PE.Renderers;
using PE.UDF;
using PE.UDF.Enumerations;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.ClpStandard
{
    public abstract class PipemarkerBuilderBase
    {
        /// <summary>
        /// Share of a titled image's height given to the title strip; BuildImageTitle and
        /// BuildTitledImage both use it.
        /// </summary>
        private const double TitleHeightRatio = 0.32;
        /// <summary>
        /// Border line thickness as a share of PipemarkerWidth, for example 4 × .005 = 0.02.
        /// </summary>
        protected const double BorderThicknessRatio = .005;
        /// <summary>
        /// Tag name used to build the "&lt;Subscript&gt;" and "&lt;/Subscript&gt;" markers that
        /// CreateDocument turns into subscript runs.
        /// </summary>
        public const string CARET = "Subscript";
        private readonly Lazy<RichTextRenderer> _textRenderer;

        public PipemarkerStandard PipemarkerLayoutStandard => PipemarkerStandard.EuropeanCLP;

        public PipemarkerType PipemarkerType => PipemarkerType.Standard;

        protected PipemarkerBuilderBase()
        {
            // If the factory result is null or not a RichTextRenderer, a new RichTextRenderer is
            // used instead. Either way it is created only on first access of TextRenderer.
            _textRenderer = new Lazy<RichTextRenderer>(() => RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66")) as RichTextRenderer ??
                                                     new RichTextRenderer());
        }

        public double RichTextProperties { get; set; }
        public bool IsCutGraphicsEnabled { get; set; }
        /// <summary>
        /// Static, so the value is shared by all builder instances.
        /// </summary>
        protected static RectangleF TextBoundingRectangle { get; set; }
        protected RichTextRenderer TextRenderer => _textRenderer.Value;
        protected EntityBase LeftSideArrow { get; set; }

        protected EntityBase RightSideArrow { get; set; }

        /// <summary>
        /// Static and shared across instances, and filled on first use by UpdateTextEntitySize or
        /// MeasureTextEntitySize.
        /// </summary>
        protected static IRenderer Renderer { get; set; }

        /// <summary>
        /// Static flag copied into CanSelect of text entities and images created by these helpers.
        /// </summary>
        protected static bool IsElementsDraggable { get; set; }

        /// <summary>
        /// Passes the negated padding to ExpandCentered for each rectangle. The sequence is lazy,
        /// so nothing runs until it is enumerated.
        /// </summary>
        protected IEnumerable<RectangleF> ApplyPadding(IEnumerable<RectangleF> rectangles, double padding)
        {
            foreach (var rect in rectangles)
                yield return rect.ExpandCentered(-padding);
        }
        /// <summary>
        /// Mirrors each rectangle through the center of bounds on both axes. For example, bounds
        /// 10×4 and a rect at (1,1) of size 2×1 gives a rect at (7,2).
        /// </summary>
        protected IEnumerable<RectangleF> ReflectPosition(IEnumerable<RectangleF> rectangles, SizeF bounds)
        {
            foreach (var rect in rectangles)
            {
                var point = new PointF((float)(bounds.Width - rect.X - rect.Width), (float)(bounds.Height - rect.Y - rect.Height));
                yield return new RectangleF(point, rect.Size);
            }
        }
        protected IEnumerable<RectangleF> ApplyOffset(IEnumerable<RectangleF> rectangles, double xOffset, double yOffset)
        {
            foreach (var rect in rectangles)
            {
                // RectangleF is a struct, so the copy is shifted and the rectangle in the input
                // sequence stays unchanged.
                var shiftedRect = rect;
                shiftedRect.Offset((float)xOffset, (float)yOffset);
                yield return shiftedRect;
            }
        }

        /// <summary>
        /// Converts the height to dots to use as the font size, and returns the same entity it was
        /// given.
        /// </summary>
        protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, double height,
                                               bool isFontBold, TextAlignment textAlignment)
        {
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, isFontBold, textAlignment);
            entity.Height = height;
            entity.Name = entityName;
            return entity;
        }

        /// <summary>
        /// Body text uses 90% of fontSize and subscript text 60%. Text with only paired subscript
        /// tags is split into normal and subscript runs, and any other text becomes one run,
        /// including tags that are not subscript markers.
        /// </summary>
        protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold, TextAlignment textAlignment)
        {
            var document = new RichTextDocument();
            var font = new UdfFont("Arial", fontSize * .9);
            var subscriptFont = new UdfFont("Arial", fontSize * .6);

            document.Font = font;
            document.Font.Bold = isFontBold;
            document.TextAlignment = textAlignment;

            if (IsSubscriptingText(text))
            {
                var matches = GetCaretMatches(text);

                var paragraph = new RichTextParagraph();
                paragraph.TextAlignment = document.TextAlignment;
                paragraph.Font = font;

                var matchesIndex = 0;
                var lastRunEndPosition = 0;
                Match matchEnd = null;

                // Matches are taken two at a time as start tag and end tag. IsSubscriptingText has
                // already required an even count made up only of those two tags.
                while (matchesIndex < matches.Count)
                {
                    var matchStart = matches[matchesIndex];
                    matchEnd = matches[matchesIndex + 1];

                    // Adds a normal run only when there is text between the previous end tag and
                    // this start tag.
                    if (matchStart.Index - lastRunEndPosition > 0)
                    {
                        var normalRunText = text.Substring(lastRunEndPosition, matchStart.Index - lastRunEndPosition);
                        RichTextRun normalTextRun = new RichTextRun();
                        normalTextRun.Font = font;
                        normalTextRun.Text = normalRunText;
                        paragraph.Runs.Add(normalTextRun);
                    }

                    // Adding the end tag's length minus one equals adding the start tag's length,
                    // because "</Subscript>" is one character longer than "<Subscript>". For
                    // "H<Subscript>2</Subscript>O" the start is at 1 and the end at 13, so the run
                    // starts at 12 with length 1 and reads "2".
                    var subscriptRunStartPosition = matchStart.Index + matchEnd.Length - 1;
                    var subscriptRunLength = matchEnd.Index - subscriptRunStartPosition;
                    var subscriptText = text.Substring(subscriptRunStartPosition, subscriptRunLength);

                    // Skips past the end tag. In the example above this gives 13 + 12 = 25, where
                    // "O" begins.
                    lastRunEndPosition = matchEnd.Index + matchEnd.Length;

                    RichTextRun lowBaselineTextRun = new RichTextRun();
                    lowBaselineTextRun.Font = subscriptFont;
                    lowBaselineTextRun.Text = subscriptText;
                    // The same subscriptFont object is used for every subscript run in the
                    // document.
                    lowBaselineTextRun.Font.BaselineAlignment = BaselineAlignment.Subscript;
                    paragraph.Runs.Add(lowBaselineTextRun);

                    matchesIndex += 2;
                }

                // Adds whatever follows the last end tag as a normal run. This may be an empty
                // string.
                if (matchEnd != null)
                {
                    var lastRunStartPosition = matchEnd.Index + matchEnd.Length;
                    var lastRunText = text.Substring(lastRunStartPosition, text.Length - lastRunStartPosition);
                    paragraph.Runs.Add(new RichTextRun()
                    {
                        Font = font,
                        Text = lastRunText
                    });
                }
                document.Paragraphs.Add(paragraph);
            }
            else
            {
                RichTextParagraph paragraph = new RichTextParagraph();
                paragraph.TextAlignment = document.TextAlignment;
                paragraph.Font = font;
                paragraph.Runs.Add(new RichTextRun()
                {
                    Font = font,
                    Text = text
                });
                document.Paragraphs.Add(paragraph);
            }

            return document;
        }

        private static MatchCollection GetCaretMatches(string value)
        {
            // Matches any HTML-like opening, closing or self-closing tag, with or without
            // attributes. Checking which tags are subscript markers is done by the callers.
            var expression = "</?\\w+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>";
            Regex regEx = new Regex(expression);
            return regEx.Matches(value);
        }

        private static bool MatchesSubscriptingCaret(MatchCollection matches)
        {
            // An odd count cannot pair every start tag with an end tag.
            if (matches.Count % 2 != 0)
            {
                return false;
            }

            return matches.Cast<Match>()
                          .All(item => MatchesStartCaret(item) || MatchesEndCaret(item));
        }

        private static bool MatchesEndCaret(Match group)
        {
            // Compares tags ignoring case, so "</subscript>" also counts.
            return String.Equals(group.Value, GetEndCaret(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesStartCaret(Match group)
        {
            return string.Equals(group.Value, GetStartCaret(), StringComparison.OrdinalIgnoreCase);
        }

        public static string GetStartCaret()
        {
            return $"{'<'}{CARET}{'>'}";
        }

        public static string GetEndCaret()
        {
            return $"{"</"}{CARET}{'>'}";
        }

        /// <summary>
        /// Returns true only when the text has at least one tag and every tag is a subscript start
        /// or end marker.
        /// </summary>
        private static bool IsSubscriptingText(string value)
        {
            MatchCollection matches = GetCaretMatches(value);
            return matches.Count > 0 && MatchesSubscriptingCaret(matches);
        }

        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit = false, bool isMultiline = false)
        {
            // With a region the entity comes from CreateWrapRichText, and without one a bare
            // entity is created. In both cases its size is then set from boundingRect.
            var textEntity = (region != null) ? CymeNia.UDF.MakeCoreEntities.CreateWrapRichText(region, boundingRect)
                                                : new RichTextEntity();
            textEntity.Width = boundingRect.Width;
            textEntity.Height = boundingRect.Height;
            // Wrapping and the multi-line restriction are always set as opposites.
            textEntity.IsWrapText = isMultiline;
            textEntity.DisableMultiLine = !isMultiline;
            textEntity.CanSelect = IsElementsDraggable;
            textEntity.VerticalTextAlignment = VerticalAlignment.Center;
            return textEntity;
        }

        protected static void UpdateTextEntitySize(RichTextEntity textEntity)
        {
            UpdateTextEntitySize(textEntity, true, true);
        }

        /// <summary>
        /// Marks the entity as fixed size. An entity flagged AutoFit is fitted once into its
        /// current size and the flag is then cleared, so later calls measure the text and write
        /// back the width and/or height in inches instead.
        /// </summary>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth, bool updateHeight)
        {
            // Fetches the shared renderer only while it is not yet a RichTextRenderer, so one
            // renderer is reused across calls.
            if (Renderer as RichTextRenderer is null) Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            textEntity.IsFixedSize = true;
            if (textEntity.AutoFit)
            {
                ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity
                    , new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));

                textEntity.AutoFit = false;
            }
            else
            {
                SizeF newSize = Renderer.Measure(textEntity);
                if (updateWidth)
                    textEntity.Width = newSize.Width.DotsToInches();

                if (updateHeight)
                    textEntity.Height = newSize.Height.DotsToInches();
            }
        }

        /// <summary>
        /// Measures without changing the entity and converts the result from dots to inches.
        /// </summary>
        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            if (Renderer as RichTextRenderer is null) Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
            var textSize = Renderer.Measure(textEntity).DotsToInches();

            return textSize;
        }

        protected static void BuildRect(Region region, RectangleF boundingRect, double borderThickness, string entityName, Color color)
        {
            var rectEntity = MakeCoreEntities.CreateRectangle(region, boundingRect);
            rectEntity.ForeColor = color;
            rectEntity.LineThickness = borderThickness;

            // The rectangle keeps its default name when entityName is null or empty.
            if (!string.IsNullOrEmpty(entityName))
                rectEntity.Name = entityName;

            MakeCoreEntities.AddEntityToRegion(rectEntity, region);
        }

        protected RectangleF GetBoundRect(double pointX, double pointY, SizeF imageSizeF)
        {
            return new RectangleF(new PointF((float)pointX, (float)pointY), imageSizeF);
        }

        /// <summary>
        /// True when any of the two legend lines or the supplemental line is non-empty.
        /// </summary>
        protected bool IsTextExist() => !(string.IsNullOrEmpty(FirstLegendLine) && string.IsNullOrEmpty(SecondLegendLine)) ||
                                        !string.IsNullOrEmpty(SupplementalDataLine);


        /// <summary>
        /// Reports the final text width through pipemarkerTextLength and returns whether the text
        /// fits. Condensing lowers ExpandCondensePercentage in steps of 5 and re-measures each
        /// time, stopping at the condensePercentage floor.
        /// </summary>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect, bool condenseText,
                                              double condensePercentage, out double pipemarkerTextLength)
        {
            // A zero-width bound only applies the condense percentage directly when asked, and
            // always returns false.
            if (boundingRect.Width.CompareTo(0) == 0)
            {
                if (condenseText)
                {
                    textEntity.ExpandCondensePercentage = condensePercentage;
                    UpdateTextEntitySize(textEntity);
                }
                pipemarkerTextLength = textEntity.Width;
                return false;
            }
            if (condenseText)
            {
                while (textEntity.Width > boundingRect.Width)
                {
                    // For example, starting at 100 with a floor of 80, the loop tries 95, 90, 85
                    // and 80. If the text is still too wide at 80, the method returns false.
                    if (textEntity.ExpandCondensePercentage <= condensePercentage)
                    {
                        pipemarkerTextLength = textEntity.Width;
                        return false;
                    }

                    textEntity.ExpandCondensePercentage -= 5;
                    UpdateTextEntitySize(textEntity);
                }
            }
            pipemarkerTextLength = textEntity.Width;
            return textEntity.Width <= boundingRect.Width;
        }

        /// <summary>
        /// Does nothing when no renderer is given. Otherwise it fits the text into the entity's
        /// current size in dots.
        /// </summary>
        protected static void AutoFitTextToBounds(RichTextEntity textEntity, ITextRenderer textRenderer)
        {
            if (textRenderer == null)
            {
                return;
            }
            textRenderer.AutoFitTextToBounds(textEntity
                    , new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
        }

        protected static RectangleF GetTextBoundingRectangle(double pipemarkerWidth, IEnumerable<RichTextEntity> textEntities)
        {
            // Picks the widest entity, taking the first one when several tie. An empty sequence
            // gives an empty RectangleF.
            var textEntity = textEntities.FirstOrDefault(e => e.Width == textEntities.Max(x => x.Width));
            // The rectangle is as wide as the widest text and as tall as pipemarkerWidth.
            return textEntity != null ? new RectangleF(0, 0, (float)textEntity.Width, (float)pipemarkerWidth) : new RectangleF();
        }

        /// <summary>
        /// Creates an arrow entity described by arrowData
        /// </summary>
        /// <param name="arrowData">Defines what variant of arrow should be created</param>
        protected EntityBase CreateArrowEntity(ArrowData arrowData)
        {
            // Starts from a square of ArrowSize on each side.
            var boundsf = new SizeF((float)arrowData.ArrowSize, (float)arrowData.ArrowSize).CreateFromSize();

            switch (PipemarkerType)
            {
                case PipemarkerType.Standard:
                    // A two-way Standard arrow gets half the height. For example, ArrowSize 2
                    // gives bounds of 2×1.
                    boundsf = ArrowDirection == ArrowDirection.Both ? new SizeF((float)arrowData.ArrowSize, (float)(arrowData.ArrowSize / 2.0)).CreateFromSize() : boundsf;
                    break;
                case PipemarkerType.Underground:
                case PipemarkerType.GasTransmission:
                    boundsf = new SizeF((float)arrowData.ArrowSize,(float) (arrowData.HeadWidth * 3.0)).CreateFromSize();
                    break;
            }

            // The arrow is created with no region, so the caller must place it.
            var arrow = BuildUDF.CreateAdvancedArrowEntity((Region)null, boundsf, arrowData);

            if (PipemarkerType == PipemarkerType.Standard)
                arrow.Rotation = ArrowDirection == ArrowDirection.Right ? 0 : (ArrowDirection == ArrowDirection.Left ? 180 : 0);

            return arrow;
        }


        protected void CreateImages(string imagePath, string imageName, RectangleF boundRect, Region region)
        {
            EntityBase entity;
            // When TapeColor is opaque black, the image is built with alpha 254 black. The
            // property is reset afterwards, so callers still see opaque black.
            if (TapeColor == Color.FromArgb(255, 0, 0, 0))
            {
                TapeColor = Color.FromArgb(254, 0, 0, 0);
                entity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, RibbonColor, TapeColor, true, true);
                TapeColor = Color.FromArgb(255, 0, 0, 0);
            }
            else
            {
                entity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, RibbonColor, TapeColor, true, true);
            }

            // Group entities also store the image path as a property.
            if (entity is GroupEntity groupEntity)
                groupEntity.SetProperty("ImagePath", imagePath);
            entity.Name = imageName;
            entity.CanSelect = IsElementsDraggable;
            MakeCoreEntities.AddEntityToRegion(entity, region);
        }

        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect)
        {
            return BuildImageTitle(region, imagePath, boundRect, VerticalAlignment.Bottom, false);
        }

        /// <summary>
        /// Returns boundRect shrunk in height by TitleHeightRatio. Bottom keeps Y, and any other
        /// alignment moves Y down by the removed amount. For example, Y 0 and height 1 gives height
        /// .68 at Y 0 for Bottom, or at Y .32 otherwise.
        /// </summary>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect,
                                           VerticalAlignment verticalAlignment, bool isRotated)
        {
            var imageTitle = ImageTitleAccessLayer.GetTitleForImage(Path.GetFileNameWithoutExtension(imagePath), TitleLocalization.EnglishUni);

            boundRect = new RectangleF(boundRect.X,
                                      (float)(verticalAlignment == VerticalAlignment.Bottom ? boundRect.Y : boundRect.Y + boundRect.Height * TitleHeightRatio),
                                      boundRect.Width,
                                      (float)(boundRect.Height - boundRect.Height * TitleHeightRatio));

            return boundRect;
        }

        protected void BuildTitledImage(Region region, string imagePath, RectangleF boundRect,
                                      VerticalAlignment verticalAlignment, bool isRotated)
        {
            // Narrows the area by 0.32 × height and moves X by half of that, keeping it centered.
            // For example, width 4 and height 1 becomes width 3.68 at X + 0.16.
            boundRect.Width -= (float)(TitleHeightRatio * boundRect.Height);
            boundRect.X += (float)(TitleHeightRatio * boundRect.Height / 2);
            double borderThickness = PipemarkerWidth * BorderThicknessRatio;

            // The frame is expanded by half the border thickness around the image area.
            BuildRect(region, boundRect.ExpandCentered(borderThickness / 2), borderThickness,
                            PipemarkerNamingConvention.Frame,
                            RibbonColor);

            // A rotated image takes its area from the top part of the rectangle, and an unrotated
            // one from the bottom part.
            var titleRect = BuildImageTitle(region, imagePath, boundRect, isRotated
                                                                               ? VerticalAlignment.Top
                                                                               : VerticalAlignment.Bottom,
                                            isRotated);

            BuildRect(region, titleRect.ExpandCentered(borderThickness / 2), borderThickness,
                            PipemarkerNamingConvention.Frame, RibbonColor);

            // The image fills the shrunken title rect and is drawn upside down when rotated. It
            // cannot be selected, whatever IsElementsDraggable says.
            EntityBase imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, titleRect, imagePath, true, RibbonColor,
                                                                            TapeColor, true, true);
            imageEntity.CanSelect = false;
            imageEntity.Rotation = isRotated ? 180 : 0;
            MakeCoreEntities.AddEntityToRegion(imageEntity, region);
        }

        public string FirstLegendLine { get; set; }
        /// <summary>
        /// Read by CreateArrowEntity to size and rotate Standard arrows.
        /// </summary>
        public ArrowDirection ArrowDirection { get; set; }
        public bool IncludeLeftArrow { get; set; }
        public bool IncludeRightArrow { get; set; }
        public string SecondLegendLine { get; set; }
        public string SupplementalDataLine { get; set; }
        public PipemarkerEntitiesNames PipemarkerNamingConvention { get; set; }
        /// <summary>
        /// Passed to image creation. Opaque black gets special handling in CreateImages.
        /// </summary>
        public Color TapeColor { get; set; }
        /// <summary>
        /// Used as the frame color in BuildTitledImage and passed to image creation.
        /// </summary>
        public Color RibbonColor { get; set; }
        /// <summary>
        /// Sets the border thickness in BuildTitledImage via BorderThicknessRatio.
        /// </summary>
        public double PipemarkerWidth { get; set; }
        public double PipemarkerHeight { get; set; }
        public double PipemarkerMinimumLength { get; set; }
        public double PipemarkerLength { get; set; }
        public IList<string> ImagePathCollection { get; set; }
        public double TextHeight { get; set; }
        public double ImageHeight { get; set; }
        public double LeftImageMargin { get; set; }
        public double SymbolArrowTapeLength { get; set; }
        public SymbolArrowTapeGraphicsType SelectedGraphicsType { get; set; }
    }
}
