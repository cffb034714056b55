/*
 * Builds pipemarker graphics (legend text, arrows, framed and titled images, border rectangles)
 * into a Region, and checks whether the legend text fits the space a derived builder allows.
 * Derived builders override GetTextEntities, GetMaxAllowedTextBoundingRectangle, BuildImages and
 * Build, and use the protected helpers here to make and place entities. Text goes through
 * MakeTextEntity: CreateDocument turns the legend string into a rich text document, then
 * UpdateTextEntitySize measures it with a renderer cached in a static property. IsTextFitting
 * writes the static RichTextProperties floor and TextBoundingRectangle, so these values are shared
 * by every builder instance and hold the result of the latest check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MultiLanguageDataAccessLayer;
using PE.Renderers;
using PE.UDF.Enumerations;
using CymeNia.Common.ExtensionMethods;
using CymeNia.BuildUDF;
using CymeNia.UDF;
using Color = System.Drawing.Color;
using IRenderer = PE.Renderers.IRenderer;
using Rectangle = CymeNia.UDF.RectangleEntity;
using Region = CymeNia.UDF.Region;

namespace Pipemarkers.ClpRollform
{
    public abstract class PipemarkerBuilderBase
    {
        #region Constants

        /// <summary>
        /// Share of an image's bound height given to its title band; the image content keeps the
        /// other 68 percent.
        /// </summary>
        private const double TitleHeightRatio = 0.32;
        /// <summary>
        /// Border line thickness as a fraction of PipemarkerWidth, e.g. a width of 4 gives a 0.02
        /// border.
        /// </summary>
        protected const double BorderThicknessRatio = 0.005;
        /// <summary>
        /// Tag name that GetStartCaret and GetEndCaret wrap into "&lt;Subscript&gt;" and
        /// "&lt;/Subscript&gt;" to mark subscript spans in legend text.
        /// </summary>
        public const string CARET = "Subscript";

        #endregion

        #region Properties

        public string FirstLegendLine { get; set; }
        public ArrowDirection ArrowDirection { get; set; }
        public bool IncludeLeftArrow { get; set; }
        public bool IncludeRightArrow { get; set; }
        public string SecondLegendLine { get; set; }
        public string SupplementalDataLine { get; set; }
        public PipemarkerEntitiesNames PipemarkerNamingConvention { get; set; }
        public Color TapeColor { get; set; }
        public Color RibbonColor { get; set; }
        public double PipemarkerWidth { get; set; }
        public double PipemarkerHeight { get; set; }

        /// <summary>
        /// Lowest ExpandCondensePercentage that FitTextInBounds may condense text to; static, so
        /// IsTextFitting's last value applies to every builder.
        /// </summary>
        public static double RichTextProperties { get; set; }
        /// <summary>
        /// Width of the longest legend entity and the pipemarker width, recorded by IsTextFitting
        /// for later layout.
        /// </summary>
        protected static System.Drawing.RectangleF TextBoundingRectangle { get; set; }
        /// <summary>
        /// Renderer cached across all builders; UpdateTextEntitySize and MeasureTextEntitySize
        /// replace it whenever it is not a RichTextRenderer.
        /// </summary>
        protected static IRenderer Renderer { get; set; }

        public double PipemarkerMinimumLength { get; set; }
        public double PipemarkerLength { get; set; }
        public IList<string> ImagePathCollection { get; set; }
        public double TextHeight { get; set; }
        public double ImageHeight { get; set; }
        public double LeftImageMargin { get; set; }
        public double SymbolClpRollformLength { get; set; }
        public SymbolArrowTapeGraphicsType SelectedGraphicsType { get; set; }
        /// <summary>
        /// Copied into CanSelect of the text, rectangle and image entities the helpers create.
        /// </summary>
        protected static bool IsElementsDraggable { get; set; }
        public abstract PipemarkerStandard PipemarkerLayoutStandard { get; }
        public abstract PipemarkerType PipemarkerType { get; }
        #endregion

        /// <summary>
        /// Shrinks each rectangle by passing the negated padding to ExpandCentered; lazy, so
        /// nothing runs until the result is enumerated.
        /// </summary>
        protected IEnumerable<RectangleF> ApplyPadding(IEnumerable<RectangleF> rectangles, double padding)
        {
            foreach (var rect in rectangles)
                yield return rect.ExpandCentered(-padding);
        }

        /// <summary>
        /// Mirrors each rectangle through the centre of bounds, e.g. bounds 10x4 and a 2x1
        /// rectangle at (1,0) give one at (7,3); the size stays the same.
        /// </summary>
        protected IEnumerable<RectangleF> ReflectPosition(IEnumerable<RectangleF> rectangles, SizeF bounds)
        {
            foreach (var rect in rectangles)
            {
                var point = new PointF(
                    (float)(bounds.Width - rect.X - rect.Width),
                    (float)(bounds.Height - rect.Y - rect.Height));

                yield return new RectangleF(point, rect.Size);
            }
        }

        /// <summary>
        /// Moves each rectangle by the given offsets without touching the input sequence.
        /// </summary>
        protected IEnumerable<RectangleF> ApplyOffset(IEnumerable<RectangleF> rectangles, double xOffset, double yOffset)
        {
            foreach (var rect in rectangles)
            {
                // RectangleF is a struct, so Offset below changes only this copy.
                var shiftedRect = rect;
                shiftedRect.Offset((float)xOffset, (float)yOffset);
                yield return shiftedRect;
            }
        }

        /// <summary>
        /// Default gives no legend entities; derived builders return one entity per legend line,
        /// which IsTextFitting then measures.
        /// </summary>
        protected virtual List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            return new List<RichTextEntity>();
        }

        /// <summary>
        /// The position callback runs after sizing, so it can place the entity from its measured
        /// width and height; a null callback keeps the current position.
        /// </summary>
        protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName,
            double height, Func<RichTextEntity, PointF> position, bool isFontBold)
        {
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, isFontBold);
            UpdateTextEntitySize(entity);
            if (position != null)
                entity.Position = position(entity);
            entity.Name = entityName;
            return entity;
        }

        /// <summary>
        /// Text containing only paired caret tags becomes one paragraph of alternating plain and
        /// subscript runs; any other text is set as plain document text, tags included.
        /// </summary>
        protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold)
        {
            var document = new RichTextDocument();
            // Scales the size by 100/72, so a fontSize of 72 gives a 100-unit font; subscript runs
            // use 70 percent of that.
            var udfFont = new UdfFont("Arial", fontSize * 100d / 72d);
            var superSubScriptFont = new UdfFont("Arial", udfFont.Size * 0.7);
            document.Font = udfFont;
            document.Font.Bold = isFontBold;
            document.TextAlignment = TextAlignment.Center;
            if (IsSubscriptingText(text))
            {
                var matches = GetCaretMatches(text);
                var paragraph = new RichTextParagraph();
                paragraph.TextAlignment = document.TextAlignment;
                paragraph.Font = udfFont;
                var index = 0;
                var startIndex = 0;
                Match endCaret = null;
                // Matches come in start/end pairs, which IsSubscriptingText has checked, so index
                // + 1 is always in range.
                while (index < matches.Count)
                {
                    var startCaret = matches[index];
                    endCaret = matches[index + 1];

                    if ((startCaret.Index - startIndex) > 0)
                    {
                        var plainText = text.Substring(startIndex, startCaret.Index - startIndex);
                        var plainRun = new RichTextRun { Font = udfFont, Text = plainText };
                        paragraph.Runs.Add(plainRun);
                    }

                    // endCaret.Length - 1 equals the start tag's length, since "</Subscript>" is
                    // one character longer than "<Subscript>". For "H<Subscript>2</Subscript>O"
                    // the start tag is at 1, so the subscript starts at 1 + 12 - 1 = 12 with
                    // length 13 - 12 = 1, giving "2", and the next plain text starts at 25.
                    var subscriptStart = startCaret.Index + endCaret.Length - 1;
                    var subscriptLength = endCaret.Index - subscriptStart;
                    var subscriptText = text.Substring(subscriptStart, subscriptLength);
                    startIndex = endCaret.Index + endCaret.Length;
                    var subscriptRun = new RichTextRun { Font = superSubScriptFont, Text = subscriptText };
                    subscriptRun.Font.BaselineAlignment = BaselineAlignment.Subscript;
                    paragraph.Runs.Add(subscriptRun);

                    index = index + 2;
                }

                // Adds whatever follows the last end tag, "O" in the example, as a run in the
                // normal font; the run is empty when the text ends with a tag.
                if (endCaret != null)
                {
                    var tailStart = endCaret.Index + endCaret.Length;
                    var tailLength = text.Length - tailStart;
                    var tailText = text.Substring(tailStart, tailLength);
                    var tailRun = new RichTextRun { Font = udfFont, Text = tailText };
                    paragraph.Runs.Add(tailRun);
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
        /// Matches anything shaped like an opening, closing or self-closing markup tag, with or
        /// without attributes, not only the subscript tags.
        /// </summary>
        private static MatchCollection GetCaretMatches(string value)
        {
            const string pattern = "</?\\w+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>";
            var regex = new Regex(pattern);
            var matches = regex.Matches(value);
            return matches;
        }


        /// <summary>
        /// Accepts the matches only when their count is even and each one is exactly a start or end
        /// caret, ignoring case; their order is not checked.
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
            var value = group.Value;
            var specificCaret = GetEndCaret();
            return value.Equals(specificCaret, StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesStartCaret(Match group)
        {
            var value = group.Value;
            var specificCaret = GetStartCaret();
            return value.Equals(specificCaret, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetStartCaret()
        {
            return string.Format("{0}{1}{2}", "<", CARET, ">");
        }

        public static string GetEndCaret()
        {
            return string.Format("{0}{1}{2}", "</", CARET, ">");
        }

        /// <summary>
        /// Text with no tags, an odd number of tags or any tag other than the subscript pair is
        /// handled as plain text.
        /// </summary>
        private static bool IsSubscriptingText(string value)
        {
            var matches = GetCaretMatches(value);
            return (matches.Count > 0) && MatchesSubscriptingCaret(matches);
        }

        /// <summary>
        /// Makes a non-fitting, single-line entity.
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect)
        {
            return CreateRichTextEntity(region, boundingRect, false, false);
        }

        /// <summary>
        /// With a null region a bare entity is created, which is how IsTextFitting measures text;
        /// otherwise the region makes a wrapping entity for boundingRect.
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit,
            bool isMultiline)
        {
            var entity = region == null
                ? new RichTextEntity()
                : region.CreateWrapRichText(boundingRect);
            entity.AutoFit = autoFit;
            entity.IsWrapText = isMultiline;
            // Multiline and wrapping are always set together, and DisableMultiLine is their
            // inverse.
            entity.DisableMultiLine = !isMultiline;
            entity.CanSelect = IsElementsDraggable;
            return entity;
        }


        /// <summary>
        /// Calls with only the entity use this overload, which updates both width and height.
        /// </summary>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity)
        {
            UpdateTextEntitySize(textEntity, true, true);
        }

        protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth = true, bool updateHeight = true)
        {
            // Fetches the rich text renderer from the factory by its fixed identifier only when
            // the cached one is missing or of another type.
            if (Renderer as RichTextRenderer == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            // Auto-fit scales the text into the entity's current size converted to dots, then
            // clears the flag so later calls measure instead of refitting.
            if (textEntity.AutoFit)
            {
                ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity, new SizeF(
                    (float)textEntity.Width.InchesToDots(),
                    (float)textEntity.Height.InchesToDots()));
                textEntity.AutoFit = false;
            }
            else
            {
                // The renderer measures in dots; the results are stored back in inches.
                var measure = Renderer.Measure(textEntity);
                if (updateWidth) textEntity.Width = measure.Width.DotsToInches();
                if (updateHeight) textEntity.Height = measure.Height.DotsToInches();
            }
        }

        /// <summary>
        /// Returns the measured size in inches without changing the entity.
        /// </summary>
        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            if (Renderer as RichTextRenderer == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            return Renderer.Measure(textEntity).DotsToInches();
        }

        /// <summary>
        /// The entity name is set only when one is given, so an empty name keeps whatever the
        /// region assigned.
        /// </summary>
        protected static void BuildRect(Region region, RectangleF boundingRect, double borderThickness,
            string entityName, Color color)
        {
            var rectangle = region.CreateRectangle(boundingRect);
            rectangle.ForeColor = color;
            rectangle.LineThickness = borderThickness;
            rectangle.CanSelect = IsElementsDraggable;
            if (!string.IsNullOrEmpty(entityName))
                rectangle.Name = entityName;
            MakeCoreEntities.AddEntityToRegion(rectangle, region);
        }

        /// <summary>
        /// Places a rectangle of imageSizeF to the right of pointX by the width already used,
        /// curTotalWidth, for laying images out in a row.
        /// </summary>
        protected RectangleF GetBoundRect(double pointX, double pointY, double curTotalWidth, SizeF imageSizeF)
        {
            return new RectangleF(new PointF((float)(pointX + curTotalWidth), (float)pointY), imageSizeF);
        }

        /// <summary>
        /// True when at least one of the two legend lines or the supplemental line is non-empty.
        /// </summary>
        protected bool IsTextExist()
        {
            return (!string.IsNullOrEmpty(FirstLegendLine) || !string.IsNullOrEmpty(SecondLegendLine))
                   || !string.IsNullOrEmpty(SupplementalDataLine);
        }

        /// <summary>
        /// With zero bounding width there is nothing to fit against: the text is condensed straight
        /// to the floor when allowed, its width is reported and the result is false.
        /// </summary>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect, bool condenseText,
            out double pipemarkerTextLength)
        {
            if (boundingRect.Width == 0)
            {
                if (condenseText)
                {
                    textEntity.ExpandCondensePercentage = RichTextProperties;
                    UpdateTextEntitySize(textEntity);
                }
                pipemarkerTextLength = textEntity.Width;
                return false;
            }
            else
            {
                if (condenseText)
                {
                    // Condenses 5 points at a time until the text fits; e.g. starting at 100 with
                    // a floor of 80 it tries 95, 90, 85 and 80, then gives up if it is still too
                    // wide.
                    while (textEntity.Width > (boundingRect.Width))
                    {
                        if (textEntity.ExpandCondensePercentage <= RichTextProperties)
                        {
                            pipemarkerTextLength = textEntity.Width;

                            return false;
                        }
                        textEntity.ExpandCondensePercentage -= 5;
                        UpdateTextEntitySize(textEntity);
                    }
                }
                // Without condensing, the text is measured only as it is, and the result simply
                // compares its width with the bounds.
                pipemarkerTextLength = textEntity.Width;

                return (textEntity.Width <= boundingRect.Width);
            }

        }
        /// <summary>
        /// Same condensing loop, but it returns true straight away when the text already fits,
        /// including when the width is zero and the text is empty.
        /// </summary>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect)
        {
            while (textEntity.Width > boundingRect.Width)
            {
                if (textEntity.ExpandCondensePercentage <= RichTextProperties)
                {
                    return false;
                }
                textEntity.ExpandCondensePercentage -= 5;
                UpdateTextEntitySize(textEntity);
            }
            return true;

        }
        /// <summary>
        /// The result has the longest entity's width and the pipemarker width as its height, and is
        /// empty when there are no entities.
        /// </summary>
        protected static RectangleF GetTextBoundingRectangle(double pipemarkerWidth,
            IEnumerable<RichTextEntity> textEntities)
        {
            // Max is evaluated again for each candidate; the first entity with the largest width
            // wins ties.
            var longesttextEntity = textEntities.FirstOrDefault(e => e.Width == textEntities.Max(x => x.Width));
            var bounds = new RectangleF();
            if (longesttextEntity != null)
                bounds = new RectangleF(0, 0, (float)longesttextEntity.Width, (float)pipemarkerWidth);
            return bounds;
        }

        /// <summary>
        /// Starts from a square of ArrowSize and changes its shape by pipemarker type: Standard
        /// with arrows both ways halves the height, e.g. 2x1 for size 2, and ArrowBand and
        /// SymbolAndArrowTape use three head widths as the height.
        /// </summary>
        protected EntityBase CreateArrowEntity(ArrowData arrowData)
        {
            var bounds = RectangleExtensions.CreateFromSize(new SizeF(
                (float)arrowData.ArrowSize,
                (float)arrowData.ArrowSize));


            switch (PipemarkerType)
            {
                case PipemarkerType.Standard:
                    bounds = ArrowDirection == ArrowDirection.Both ? RectangleExtensions.CreateFromSize(new SizeF(
                        (float)arrowData.ArrowSize,
                        (float)(arrowData.ArrowSize / 2.0))) : bounds;
                    break;
                case PipemarkerType.ArrowBand:
                case PipemarkerType.SymbolAndArrowTape:
                    bounds = RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize,
                        (float)(arrowData.HeadWidth * 3.0)));
                    break;

            }

            var arrow = BuildUDF.CreateAdvancedArrowEntity(null,
                bounds, arrowData);

            // Only Standard arrows rotate: Left turns them 180 degrees, and any other direction
            // leaves them at 0.
            if (PipemarkerType == PipemarkerType.Standard)
                arrow.Rotation = ArrowDirection == ArrowDirection.Right ? 0 : ArrowDirection == ArrowDirection.Left ? 180 : 0;

            return arrow;
        }

        protected void CreateImages(string imagePath, string imageName, RectangleF boundRect, Region region)
        {
            EntityBase entity;
            // Opaque black tape is passed as alpha 254 for this call only, and the property goes
            // back to opaque black right after, so the builder's visible state does not change.
            if (TapeColor == Color.FromArgb(255, 0, 0, 0))
            {
                TapeColor = Color.FromArgb(254, 0, 0, 0);
                entity = region.CreatePolyLineOrImage(boundRect, imagePath, true, RibbonColor, TapeColor);
                TapeColor = Color.FromArgb(255, 0, 0, 0);
            }
            else
            {
                entity = region.CreatePolyLineOrImage(boundRect, imagePath, true, RibbonColor, TapeColor);
            }

            // Group results also record their source path as the ImagePath property.
            var @group = entity as GroupEntity;
            if (@group != null) @group.SetProperty("ImagePath", imagePath);

            entity.Name = imageName;
            entity.CanSelect = IsElementsDraggable;
            MakeCoreEntities.AddEntityToRegion(entity, region);
        }

        /// <summary>
        /// Puts the title band at the bottom and does not rotate it.
        /// </summary>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect)
        {
            return BuildImageTitle(region, imagePath, boundRect, VerticalAlignment.Bottom, false);
        }

        /// <summary>
        /// Looks up an English title by the image file name without its extension. The band is the
        /// lower 32 percent of boundRect for Bottom and the upper 32 percent otherwise, with the
        /// font sized to the band height. The returned content rectangle leaves out the band even
        /// when no title exists; e.g. Y 0 and height 1 with Bottom gives a title at Y 0.68 and
        /// content from 0 to 0.68.
        /// </summary>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            var title = ImageTitleAccessLayer.GetTitleForImage(Path.GetFileNameWithoutExtension(imagePath),
                TitleLocalization.English);

            if (!string.IsNullOrEmpty(title))
            {
                var titleEntity = MakeTextEntity(
                    CreateRichTextEntity(region, new RectangleF(boundRect.X,
                        boundRect.Y + (verticalAlignment == VerticalAlignment.Bottom ? (float)(boundRect.Height * (1 - TitleHeightRatio)) : 0), boundRect.Width, (float)(boundRect.Height * TitleHeightRatio)), true, true), title,
                    PipemarkerNamingConvention.Frame, boundRect.Height * TitleHeightRatio, null, false);
                if (isRotated) titleEntity.Rotation = 180.0;
                titleEntity.ForeColor = RibbonColor;
                MakeCoreEntities.AddEntityToRegion(titleEntity, region);
            }

            boundRect = new RectangleF(boundRect.X,
                (float)(verticalAlignment == VerticalAlignment.Bottom ? boundRect.Y : boundRect.Y + (boundRect.Height * TitleHeightRatio)), boundRect.Width,
                (float)(boundRect.Height * (1 - TitleHeightRatio)));
            return boundRect;
        }

        protected void BuildTitledImage(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            // Narrows the area by the title band height and moves X by half of that, so it stays
            // centred: for width 3 and height 1 the width becomes 2.68 and X moves by 0.16.
            boundRect.Width -= (float)(TitleHeightRatio * boundRect.Height);
            boundRect.X += (float)(TitleHeightRatio * boundRect.Height / 2.0);

            // Two frames are drawn, one round the whole area and one round the image content, both
            // pushed out by half the line thickness.
            var borderThickness = PipemarkerWidth * BorderThicknessRatio;
            BuildRect(region, boundRect.ExpandCentered(borderThickness / 2.0),
                borderThickness, PipemarkerNamingConvention.Frame, RibbonColor);
            // The image top offset. Right below the title
            var contentBoundRect = BuildImageTitle(region, imagePath, boundRect,
                isRotated ? VerticalAlignment.Top : VerticalAlignment.Bottom, isRotated);
            BuildRect(region, contentBoundRect.ExpandCentered(borderThickness / 2.0),
                borderThickness, PipemarkerNamingConvention.Frame, RibbonColor);

            // The image itself cannot be selected whatever IsElementsDraggable says, and it turns
            // with the title when rotated.
            var imageEntity = region.CreatePolyLineOrImage(contentBoundRect, imagePath, true, RibbonColor, TapeColor);
            imageEntity.CanSelect = false;
            imageEntity.Rotation = isRotated ? 180 : 0;

            MakeCoreEntities.AddEntityToRegion(imageEntity, region);
        }
        /// <summary>
        ///  Determine if all pipemarkers are can be fitted within the boundingbox.
        /// </summary>
        /// <param name="boundingRect">Is the area where the pipemarker were to be fitted.</param>
        /// <param name="condenseText">Indicator text is expanded or condensed</param>
        /// <param name="pipemarkerTextLength">length of the pipemarker</param>
        /// <param name="richTextProperties">RichtextProperties in percentage value</param>
        /// <returns></returns>
        public bool IsTextFitting(RectangleF boundingRect, bool condenseText, out double pipemarkerTextLength, double richTextProperties)
        {
            // Sets the shared condense floor before any fitting, because FitTextInBounds reads it.
            RichTextProperties = richTextProperties;
            var builder = this;
            var textEntities = builder.GetTextEntities(null, boundingRect);

            var allPipetextLengths = new double[textEntities.Count];
            var isTextwidtherror = false;
            // The derived builder supplies the allowed width; the base version returns an empty
            // rectangle, which makes every fit fail.
            RectangleF maxWidthAllowed = builder.GetMaxAllowedTextBoundingRectangle(0, false);

            for (var index = 0; index < textEntities.Count; index++)
            {             
                // Every entity is measured even after one fails, so the reported length is the
                // largest of all of them.
                if (!FitTextInBounds(textEntities[index], maxWidthAllowed, condenseText, out allPipetextLengths[index]))
                {
                    isTextwidtherror = true;
                }
            }

            // Calculate text bounding rectangle to be used when building BOM tag
            TextBoundingRectangle = GetTextBoundingRectangle(PipemarkerWidth, textEntities);

            if (isTextwidtherror)
            {
                pipemarkerTextLength = allPipetextLengths.Max();
                return false;
            }

            pipemarkerTextLength = allPipetextLengths.Count() > 0 ? allPipetextLengths.Max() : 0;

            // The allowed width is used under this name as it stands.
            var maxAllowedHeight = maxWidthAllowed.Width;

            if (maxAllowedHeight == 0)
                return false;

            // Without condensing, there must be at least one dot of room between the allowed width
            // and the longest text once converted from inches, or the text does not fit.
            if (!condenseText && (maxAllowedHeight - TextBoundingRectangle.Width).InchesToDots() < 1) // Rounding error in reading the images used as text strings for Pipemarkers; therefore making the condition as 1  
                return false;
           
            return true;
        }

        /// <summary>
        /// Base build adds nothing; derived builders lay out their entities into the region here.
        /// </summary>
        public virtual void Build(Region region)
        {
        }

        /// <summary>
        /// Default gives a two-element array of nulls.
        /// </summary>
        protected virtual double?[] BuildImages(Region region)
        {
            return new double?[2];
        }

        protected virtual RectangleF GetImagesBoundingRect()
        {
            return RectangleF.Empty;
        }

        /// <summary>
        /// Default empty rectangle has zero width, so IsTextFitting reports false unless a derived
        /// builder overrides it.
        /// </summary>
        protected virtual RectangleF GetMaxAllowedTextBoundingRectangle(double pipemarkerTextLength, bool getPipemarkerLength)
        {
            return RectangleF.Empty;
        }
    }
}
