using System.Collections.Generic;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using Path = System.IO.Path;
using CymeNia.BuildUDF;
using System;
using System.Drawing;
using System.Linq;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using System.Text.RegularExpressions;
using MultiLanguageDataAccessLayer;

namespace Pipemarkers.UsPipemarker
{
    /// <summary>
    /// Modified to main base class for all pipemarkers Generation
    /// </summary>
    public abstract class PipemarkerBuilderBase
    {
        /// <summary>
        /// Percentage of title height from banner height
        /// </summary>
        private const double TitleHeightRatio = 0.32;

        /// <summary>
        /// Percentage of banner width from total pipemarker width
        /// </summary>
        protected const double BorderThicknessRatio = .005;

        /// <summary>
        /// Using as the value to be able to set up text in UDF.
        /// </summary>
        public const string CARET = "Subscript";

        /// <summary>
        /// Expand or condense percentage for text entities with support for implicit inline markup with lines.
        /// To Hold Default value (100)
        ///</summary>
        public static double RichTextProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Control over the printing of the background color
        /// </summary>
        public bool IsBackgroundColorPrinted
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the second line of text.
        /// </summary>
        public string SecondLegendLine
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the supplemental data.
        /// </summary>
        public string SupplementalDataLine
        {
            get;
            set;
        }

        /// <summary>
        /// Holds pipemarker naming convention
        /// </summary>
        public PipemarkerEntitiesNames PipemarkerNamingConvention
        {
            get;
            set;
        }

        /// <summary>
        /// Color of the tape
        /// </summary>
        public Color TapeColor
        {
            get;
            set;
        }

        /// <summary>
        /// Color of the ribbon
        /// </summary>
        public Color RibbonColor
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the width of 1 pipemarker
        /// </summary>
        public double PipemarkerWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Pipemarker height
        /// </summary>
        public double PipemarkerHeight
        {
            get;
            set;
        }

        public double PipemarkerMinimumLength
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the maximum pipemarker length than the pipemarker can sustain
        /// </summary>
        public double PipemarkerMaximumLength
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the expected pipemarker actual length through calculation
        /// </summary>
        public double PipemarkerLength
        {
            get;
            set;
        }

        /// <summary>Gets or opitional sets the image path collection.</summary>
        public IList<string> ImagePathCollection
        {
            get;
            set;
        }

        /// <summary>Gets or sets the height of the text entity.</summary>
        public Double TextHeight
        {
            get;
            set;
        }

        /// <summary>Gets or sets the height of the rect.</summary>
        public Double ImageHeight
        {
            get;
            set;
        }

        /// <summary>Gets or sets the left image margin.</summary>
        public Double LeftImageMargin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the length of the tape for left and right tape.
        /// </summary>
        public double SymbolArrowTapeLength
        {
            get;
            set;
        }

        /// <summary>Gets or sets the first legend line.</summary>
        public string FirstLegendLine
        {
            get;
            set;
        }

        /// <summary>Gets or sets the arrow direction.</summary>
        public ArrowDirection ArrowDirection
        {
            get;
            set;
        }

        /// <summary>Gets or sets a value indicating whether [include left arrow].</summary>
        public bool IncludeLeftArrow
        {
            get;
            set;
        }

        /// <summary>Gets or sets a value indicating whether [include right arrow].</summary>
        public bool IncludeRightArrow
        {
            get;
            set;
        }

        public string DefaultImagePathLocation
        {
            get;
            set;
        }

        // ReSharper disable once InconsistentNaming
        protected static RectangleF TextBoundingRectangle { get; set; }

        protected static IRenderer Renderer { get; set; }
        
        protected static bool IsElementsDraggable { get; set; }
        protected virtual string StandardFontFamily => "Arial";

        /// <summary>Applies the padding.</summary>
        /// <param name="rectangles">The bounding rectangles.</param>
        /// <param name="padding">The padding.</param>
        /// <returns>A new collection of bounding rectangles after applying padding.</returns>
        protected IEnumerable<RectangleF> ApplyPadding(IEnumerable<RectangleF> rectangles, double padding)
        {
            foreach(RectangleF rect in rectangles)
                yield return rect.ExpandCentered(-padding);
        }                       

        /// <summary>
        /// Reflects bounding rectangles from the bounds.
        /// </summary>
        /// <param name="rectangles">The bounding rectangles.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns></returns>
        protected IEnumerable<RectangleF> ReflectPosition(IEnumerable<RectangleF> rectangles, SizeF bounds)
        {
            foreach(RectangleF rect in rectangles)
            {
                // Mirrors each rectangle through both axes of the bounds, which amounts to a 180
                // degree rotation of the layout. Sizes are kept.
                var point = new PointF((float)(bounds.Width - rect.X - rect.Width), (float)(bounds.Height - rect.Y - rect.Height));
                yield return new RectangleF(point, rect.Size);
            }
        }

        /// <summary>Applies the offset.</summary>
        /// <param name="rectangles">The bounding rectangles.</param>
        /// <param name="xOffset">The x offset.</param>
        /// <param name="yOffset">The y offset.</param>
        /// <returns>A new collection of bounding rectangles after applying offset.</returns>
        protected IEnumerable<RectangleF> ApplyOffset(IEnumerable<RectangleF> rectangles, double xOffset, double yOffset)
        {
            foreach(RectangleF rect in rectangles)
            {
                var shiftedRect = rect;
                // RectangleF is a struct, so offsetting the local copy leaves the input sequence
                // unchanged.
                shiftedRect.Offset((float)xOffset, (float) yOffset);
                yield return shiftedRect;
            }
        }

        /// <summary>
        /// Gets the text entities which will be getting rendered in the pipemarker.
        /// </summary>
        /// <param name="region">Region in which the text entities are to be added.</param>
        /// <param name="boundingRect">Rectangle which bounds the text entities.</param>
        protected virtual List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            return new List<RichTextEntity>();
        }
                
        /// <summary>
        /// Make text entity from parameters.
        /// </summary>
        /// <param name="entity">The text entity.</param>
        /// <param name="legendLine">The text to render in the text entity.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="height">The height of the text entity.</param>
        /// <param name="position">The position of this entity in the parent region. Intended to be done after the text is measured and the ink size is thus known.</param>
        /// <param name="isFontBold">Controls whether to make the font weight bold or not.</param>
        /// <returns></returns>
        protected RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, double height, Func<RichTextEntity,PointF> position, bool isFontBold)
        {
            // Height is given in inches and converted to dots as the font size, so the text's
            // height sets its size before it is measured.
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, StandardFontFamily, isFontBold);
            UpdateTextEntitySize(entity);

            // Position is worked out after measuring, so the callback can place the entity using
            // its final size.
            if (position != null)
                entity.Position = position(entity);           

            entity.Name = entityName;

            return entity;
        }

        /// <summary>
        /// Creates the rich text document.
        /// </summary>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="text">The text.</param>
        /// <param name="fontFamily">The font family.</param>
        /// <param name="isFontBold">Whether the font weight is bold or not.</param>
        /// <returns></returns>
        protected static RichTextDocument CreateDocument(double fontSize, string text, string fontFamily, bool isFontBold)
        {
            RichTextDocument doc = new RichTextDocument();
            // The font size passed in is in dots. Multiplying by 100/72 converts it before use;
            // for example, 36 dots gives a size of 50.
            var regularFont = new UdfFont(fontFamily, fontSize * 100/72);
            // The subscript font is always Arial at 70% of the raw size, whatever
            // StandardFontFamily returns.
            var supFont = new UdfFont("Arial", fontSize * .7);

            doc.Font = regularFont;
            doc.Font.Bold = isFontBold;
            doc.TextAlignment = TextAlignment.Center;

            // Markup is only honoured when every tag found is exactly the opening or closing
            // subscript tag, ignoring case, and the tags come in an even number. Any other tag, or
            // an odd count, leaves the whole string as literal text, tags included.
            if (IsSubscriptingText(text))
            {
                MatchCollection matches = GetCaretMatches(text);

                var paragraph = new RichTextParagraph();

                paragraph.Font = regularFont;

                int index = 0, startIndex = 0;
                Match match = null;
                while (index < matches.Count)
                {
                    var match1 = matches[index];
                    // Even indexes hold an opening tag and odd indexes its closing tag.
                    // IsSubscriptingText has already made sure the count is even, so index + 1
                    // always exists inside the loop.
                    match = matches[index + 1];
                    
                    if (match1.Index - startIndex > 0)
                    {
                        string regularText = text.Substring(startIndex, match1.Index - startIndex);
                        var regularRun = new RichTextRun { Font = regularFont, Text = regularText };
                        paragraph.Runs.Add(regularRun);
                    }

                    // The subscript run starts at the end of the opening tag and ends where the
                    // closing tag begins.
                    int firstIndexOfCaret = match1.Index + match.Length - 1;
                    int lengthOfCaret = match.Index - firstIndexOfCaret;

                    string supText = text.Substring(firstIndexOfCaret, lengthOfCaret);

                    // The next plain run starts right after this closing tag.
                    startIndex = match.Index + match.Length;
                    
                    RichTextRun supRun = new RichTextRun();
                    supRun.Font = supFont;
                    supRun.Text = supText;
                    supRun.Font.BaselineAlignment = BaselineAlignment.Subscript;

                    paragraph.Runs.Add(supRun);
                    // Consumes one opening and closing pair on each pass.
                    index = index + 2;
                }

                // Adds whatever text follows the last closing tag. If the text ends with a tag,
                // this run is empty.
                if (match != null)
                {
                    int length = match.Index + match.Length;
                    string newValue = text.Substring(length, text.Length - length);

                    var newRun = new RichTextRun
                    {
                        Font = regularFont,
                        Text = newValue
                    };

                    paragraph.Runs.Add(newRun);
                }

                doc.Paragraphs.Add(paragraph);
            }
            else
            {
                doc.Text = text;
            }

            return doc;
        }

        /// <summary>
        /// Gets the caret matches
        /// </summary>
        /// <param name="value">The text with caret</param>
        /// <returns>Returns collection of matches with caret</returns>
        private static MatchCollection GetCaretMatches(string value)
        {
            // Matches any XML-like opening, closing or self-closing tag, with or without
            // attributes. Filtering down to the subscript tags happens in
            // MatchesSubscriptingCaret.
            const string MatchesXmlPattern = @"</?\w+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)/?>";
            var regex = new Regex(MatchesXmlPattern);
            return regex.Matches(value);
        }

        private static bool MatchesSubscriptingCaret(MatchCollection matches)
        {
            // An unbalanced number of tags can never pair up, so it is rejected before the tags
            // are compared.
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
            return $"{"<"}{CARET}{">"}";
        }

        public static string GetEndCaret()
        {
            return $"{"</"}{CARET}{">"}";
        }

        private static bool IsSubscriptingText(string value)
        {
            MatchCollection newMatches = GetCaretMatches(value);
            return newMatches.Count > 0 && MatchesSubscriptingCaret(newMatches);
        }

        /// <summary>Creates the rich text entity.</summary>
        /// <param name="region">Region in which the text entities are to be added.</param>
        /// <param name="boundingRect">Rectangle which bounds the text entities.</param>
        /// <returns></returns>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect)
        {
            return CreateRichTextEntity(region, boundingRect, false, false);
        }

        /// <summary>Creates the rich text entity.</summary>
        /// <param name="region">Region in which the text entities are to be added.</param>
        /// <param name="boundingRect">Rectangle which bounds the text entities.</param>      
        /// <param name="autoFit">Whether Autofit is to be done or not.</param>
        /// <param name="isMultiline">Whether MaxLine is to be given or not.</param>
        /// <returns></returns>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
        {
            var screenEntity = region == null
                ? new RichTextEntity()
                : MakeCoreEntities.CreateWrapRichText(region, boundingRect);

            screenEntity.AutoFit = autoFit;
            screenEntity.IsWrapText = isMultiline;
            screenEntity.DisableMultiLine = !isMultiline;
            screenEntity.CanSelect = IsElementsDraggable;

            return screenEntity;
        }

        /// <summary>Updates the text entity size.</summary>
        /// <param name="textEntity">The text entity.</param>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity)
        {
            UpdateTextEntitySize(textEntity, true, true);
        }

        /// <summary>
        /// Updates the text entity size.
        /// </summary>
        /// <param name="textEntity">The text entity.</param>
        /// <param name="updateWidth">Controls whether to update the entity's width.</param>
        /// <param name="updateHeight">Controls whether to update the entity's height.</param>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth, bool updateHeight)
        {
            // The renderer is created lazily and held in a static property, so every builder
            // instance shares it. It is replaced when it is missing or is not a RichTextRenderer.
            if ((Renderer as RichTextRenderer) == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            // AutoFit is a one-shot request. The text is scaled to the entity's current size and
            // then the flag is cleared, so later size updates measure the text instead of fitting
            // it again.
            if (textEntity.AutoFit)
            {
                ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity, new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
                textEntity.AutoFit = false;
            }
            else
            {
                var measuredSize = Renderer.Measure(textEntity);

                // Measured sizes come back in dots and are stored in inches.
                if (updateWidth) textEntity.Width = measuredSize.Width.DotsToInches();
                if (updateHeight) textEntity.Height = measuredSize.Height.DotsToInches();
            }
        }

        /// <summary>Measures the size of the text entity.</summary>
        /// <param name="textEntity">The text entity.</param>
        /// <returns></returns>
        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            if ((Renderer as RichTextRenderer) == null)
                Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            var measuredSize = Renderer.Measure(textEntity).DotsToInches();
            return measuredSize;
        }        

        /// <summary>Builds the rect.</summary>
        /// <param name="region">Region in which the image is to be added.</param>
        /// <param name="boundingRect">Rectangle which bounds the image.</param>
        /// <param name="borderThickness">The border thickness.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="color">The color.</param>
        protected static void BuildRect(Region region, RectangleF boundingRect, double borderThickness, string entityName, Color color)
        {
            var rect = MakeCoreEntities.CreateRectangle(region, boundingRect);
            rect.ForeColor = color;
            rect.LineThickness = borderThickness;
            rect.CanSelect = false;

            // Leaves the entity's default name in place when no name is given.
            if (!string.IsNullOrEmpty(entityName))
                rect.Name = entityName;

            MakeCoreEntities.AddEntityToRegion(rect, region);
        }

        protected RectangleF GetBoundRect(double pointX, double pointY, double curTotalWidth, SizeF imageSizeF)
        {
            // Places the rectangle to the right of the start point by the width used so far, which
            // lets images be laid out in a row.
            return new RectangleF(new PointF((float)(pointX + curTotalWidth), (float) pointY), imageSizeF);
        }

        /// <summary>Determines whether [is text exist].</summary>
        /// <returns></returns>
        protected bool IsTextExist()
        {
            // True when either legend line has text, or when supplemental data is present.
            return !(String.IsNullOrEmpty(this.FirstLegendLine) && String.IsNullOrEmpty(this.SecondLegendLine)) || !String.IsNullOrEmpty(this.SupplementalDataLine);
        }
        
        /// <summary>
        ///  Checks if the text entity will fit into the bounds. If not sets ExpandCondense to our setting and checks again to see if the parent entity
        /// total height is below bevel head height, if it is not fit it already then.
        /// </summary>
        /// <param name="textEntity">RichTextEntity to work on.</param>
        /// <param name="boundingRect">The rectangle bounding the text</param>
        /// <param name="condenseText">Controls whether condensing the text is allowed here or not.</param>
        /// <param name="pipemarkerTextLength">Measures the text entity's width</param>
        /// <returns></returns>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect, bool condenseText, out double pipemarkerTextLength)
        {
            // A zero width means the subclass gave no usable space. The text is condensed straight
            // to the floor percentage and reported as not fitting, and its resulting width goes
            // back to the caller.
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

            //PipeMarker Text should fit in to new max length
            if (condenseText)
            {
                // Condenses in steps of 5 percentage points until the text fits.
                // RichTextProperties is the floor: once the percentage is at or below it, the loop
                // stops and reports a miss with the current width. For example, starting at 100
                // with a floor of 80, the text is tried at 95, 90, 85 and 80.
                while (textEntity.Width > boundingRect.Width)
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

            pipemarkerTextLength = textEntity.Width;
            return textEntity.Width <= boundingRect.Width;
        }

        /// <summary>
        ///  Checks if the text entity will fit into the bounds. If not sets ExpandCondense to our setting and checks again to see if the parent entity
        /// total height is below bevel head height, if it is not fit it already then.
        /// </summary>
        /// <param name="textEntity">RichTextEntity to work on.</param>
        /// <param name="boundingRect">The rectangle bounding the text</param>       
        /// <returns></returns>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect)
        {
                // Same stepping as the overload above, but with no zero-width check and no length
                // output. When the width is 0 the loop runs down to the floor and returns false.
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
        /// Gets the bounding rectangle of the text.
        /// </summary>
        /// <param name="pipemarkerWidth">The pipemarker width. Used for the height of the bounding box.</param>
        /// <param name="textEntities">List of all text entities to consider.</param>
        /// <returns></returns>
        protected static RectangleF GetTextBoundingRectangle(double pipemarkerWidth, IEnumerable<RichTextEntity> textEntities)
        {
            // Max is evaluated again for every element. On ties, the first entity with the largest
            // width wins.
            RichTextEntity longestTextEntity = textEntities.FirstOrDefault(e => e.Width == textEntities.Max(x => x.Width));          

            // When there are no entities, this returns an empty rectangle at the origin.
            RectangleF boundingRectangle = new RectangleF();

            if (longestTextEntity != null)
                boundingRectangle = new RectangleF(0, 0, (float)longestTextEntity.Width, (float)pipemarkerWidth);

            return boundingRectangle;
        }

        /// <summary>Creates the arrow entity.</summary>
        /// <param name="arrowData">The arrow data.</param>
        /// <returns>The arrow entity</returns>
        protected EntityBase CreateArrowEntity(ArrowData arrowData)
        {
            var bounds = RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, (float)arrowData.ArrowSize));
            // A two-headed arrow gets a box half as tall as it is wide. A single arrow gets a
            // square box.
            bounds = this.ArrowDirection == ArrowDirection.Both ? RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, (float)(arrowData.ArrowSize / 2))) : bounds;
            var arrow = BuildUDF.CreateAdvancedArrowEntity((Region)null, bounds, arrowData);

            // Right gives 0 degrees. Otherwise the direction whose enum value is 0 is turned 180
            // degrees, and any other direction stays at 0.
            arrow.Rotation = this.ArrowDirection == ArrowDirection.Right ? 0 : (int)this.ArrowDirection == 0 ? 180 : 0;
            return arrow;
        }

        /// <summary>Creates the images.</summary>
        /// <param name="imagePath">The image path.</param>
        /// <param name="imageName">Name of the image.</param>
        /// <param name="boundRect">The bounding rectangle.</param>
        /// <param name="region">Region in which the text entities are to be added.</param>
        protected void CreateImages(string imagePath, string imageName, RectangleF boundRect, Region region)
        {
            var currentImage = this.CreateImage(imagePath, boundRect, region);

            var currentGroupedImage = currentImage as GroupEntity;
            // Grouped images keep their source path as a property on the entity.
            if (currentGroupedImage != null)
                currentGroupedImage.SetProperty("ImagePath", imagePath);

            // Only on an opaque black tape, a single-colour vector symbol is refilled white so it
            // stays visible against the tape. Multicolour symbols and raster images keep their own
            // colours.
            if (this.TapeColor == Color.FromArgb(255, 0, 0, 0)) //Color.Black
            {
                var polyPolyLine = currentImage as PolyPolyLineEntity;
                if (polyPolyLine != null)
                {
                    var isMonochrome = this.IsPolyPolyLineMonochrome(polyPolyLine);
                    if (isMonochrome)
                    {
                        foreach (var polyline in polyPolyLine.PolyLines)
                            polyline.FillColor = Color.FromArgb(255, 255, 255, 255);//Color.White;
                    }
                }
            }

            currentImage.Name = imageName;
            currentImage.CanSelect = IsElementsDraggable;
            MakeCoreEntities.AddEntityToRegion(currentImage, region);
        }
        
        
        /// <summary>Builds the image title.</summary>
        /// <param name="region">Region in which the text entities are to be added.</param>
        /// <param name="imagePath">The image path.</param>
        /// <param name="boundRect">The bounding rectangle.</param>
        /// <returns></returns>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect)
        {
            return BuildImageTitle(region, imagePath, boundRect, VerticalAlignment.Bottom, false);
        }

        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            // Titles are looked up by file name without extension, always in English. A missing
            // title adds no text, but the image area is still shrunk below.
            string imageTitleText =
                                ImageTitleAccessLayer.GetTitleForImage(
                                    Path.GetFileNameWithoutExtension(imagePath),
                                    TitleLocalization.English);

            if (!string.IsNullOrEmpty(imageTitleText))
            {
                var textEntity = this.MakeTextEntity(
                    CreateRichTextEntity(region,
                      new RectangleF(boundRect.X,
                          boundRect.Y + (verticalAlignment == VerticalAlignment.Bottom
                              ? (float)(boundRect.Height * (1 - TitleHeightRatio))
                              : 0F),
                          boundRect.Width,
                          (float)(boundRect.Height * TitleHeightRatio)),
                      true,
                      true),
                    imageTitleText,
                    this.PipemarkerNamingConvention.Frame,
                    boundRect.Height * TitleHeightRatio, null, false);

                if (isRotated)
                    textEntity.Rotation = 180;

                textEntity.ForeColor = this.RibbonColor;
                MakeCoreEntities.AddEntityToRegion(textEntity, region);
            }

            // Returns the remaining 68% of the frame for the image, on the side opposite the
            // title. This happens whether or not a title was drawn.
            boundRect = new RectangleF(boundRect.X, verticalAlignment == VerticalAlignment.Bottom ? (float)boundRect.Y : (float)(boundRect.Y + (boundRect.Height * TitleHeightRatio)), boundRect.Width, (float)(boundRect.Height * (1 - TitleHeightRatio)));
            return boundRect;
        }

        protected void BuildTitledImage(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            // Narrows the frame by the title height and shifts it right by half of that, so it
            // stays centred. For example, a 2.0 by 1.0 inch frame becomes 1.68 inches wide, moved
            // 0.16 inches right.
            boundRect.Width -= (float)(TitleHeightRatio * boundRect.Height);
            boundRect.X += (float)(TitleHeightRatio * boundRect.Height / 2);
            // The border is 0.5% of the marker width; for example, 4 inches gives a 0.02 inch
            // line.
            double borderThickness = this.PipemarkerWidth * BorderThicknessRatio;

            // Expanding the frame by half the line thickness puts the stroke's inner edge on the
            // frame. The first rectangle outlines the whole frame and the second outlines only the
            // image part below the title.
            BuildRect(region, boundRect.ExpandCentered(borderThickness / 2), borderThickness, this.PipemarkerNamingConvention.Frame, this.RibbonColor);

            // A rotated symbol takes its title at the top, and both are then turned 180 degrees so
            // they read the same way after rotation.
            var imageRect = this.BuildImageTitle(region, imagePath, boundRect, isRotated ? VerticalAlignment.Top : VerticalAlignment.Bottom, isRotated);

            BuildRect(region, imageRect.ExpandCentered(borderThickness / 2), borderThickness, this.PipemarkerNamingConvention.Frame, this.RibbonColor);

            var polylineRet = MakeCoreEntities.CreatePolyLineOrImage(region, imageRect, imagePath, true, this.RibbonColor, this.TapeColor, true, true);
            polylineRet.CanSelect = false;
            polylineRet.Rotation = isRotated ? 180 : 0;

            MakeCoreEntities.AddEntityToRegion(polylineRet, region);
        }

        /// <summary>
        /// Creates the image.
        /// </summary>
        /// <param name="imagePath">The image path.</param>
        /// <param name="boundRect">The bounding rectangle.</param>
        /// <param name="region">Region in which the text entities are to be added.</param>
        /// <returns>The current image</returns>
        private EntityBase CreateImage(string imagePath, RectangleF boundRect, Region region)
        {
            var currentImage = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, this.RibbonColor, this.TapeColor, true, true);
            return currentImage;
        }

        #region Public_Functions

        /// <summary>Determines whether [is text fitting] [the specified bounding rect].</summary>
        /// <param name="boundingRect">The bounding rectangle.</param>
        /// <param name="condenseText">if set to <c>true</c> [condense text].</param>
        /// <param name="pipemarkerTextLength">Length of the pipemarker text.</param>
        /// <param name="richTextProperties">Expand or condense percentage for text entities.</param>
        /// <returns></returns>
        public bool IsTextFitting(RectangleF boundingRect, bool condenseText, out double pipemarkerTextLength, double richTextProperties)
        {
            // Writes to the static floor shared by every builder. Any later fitting in any
            // instance uses this value until it is set again.
            RichTextProperties = richTextProperties;
            var childClass = this;
            // Passing a null region builds free-standing entities for measuring only; nothing is
            // added to a layout.
            var textEntities = childClass.GetTextEntities(null, boundingRect);
            bool isTextToBeCondensed = false;
            var pipemarkerTextLengths = new double[textEntities.Count];
            // Zero and false ask the subclass for its largest allowed text area. The base class
            // returns an empty rectangle, which reads as zero width.
            var maxBoundingRect = childClass.GetMaxAllowedTextBoundingRectangle(0, false);

            for (int i = 0; i < textEntities.Count; i++)
            {
                if (!(FitTextInBounds(textEntities[i], maxBoundingRect, condenseText, out pipemarkerTextLengths[i])))
                {
                    isTextToBeCondensed = true;
                }
            }

            // Stored statically so that later layout steps can read the widest text's bounds.
            TextBoundingRectangle = GetTextBoundingRectangle(this.PipemarkerWidth, textEntities);

            if (isTextToBeCondensed)
            {
                // On a miss, the widest measured line is reported so the caller can grow the
                // marker length.
                pipemarkerTextLength = pipemarkerTextLengths.Max();
                return false;
            }
            else
            {
                // Falls back to 0 when the subclass produced no text entities.
                pipemarkerTextLength = pipemarkerTextLengths.Count() > 0 ? pipemarkerTextLengths.Max() : 0;

                var availableWidth = maxBoundingRect.Width;

                if (availableWidth == 0) return false;
                // Without condensing, the widest line needs at least one dot of spare width to
                // count as fitting.
                if (!condenseText && (availableWidth - TextBoundingRectangle.Width).InchesToDots() < 1) return false;

                return true;
            }
        }

        /// <summary>Builds the entire pipemarker.</summary>
        /// <param name="region">Region in which the Pipemarker is to be added.</param>
        public virtual void Build(Region region)
        {
        }

        /// <summary>Builds the images.</summary>
        /// <param name="region">Region in which the images are to be added.</param>
        /// <returns>System.Nullable&lt;System.Double&gt;[].</returns>
        protected virtual double?[] BuildImages(Region region)
        {
            return new double?[2];
        }

        /// <summary>Gets the bounding rectangle of the text.</summary>
        /// <returns></returns>
        protected virtual RectangleF GetImagesBoundingRect()
        {
            return RectangleF.Empty;
        }

        /// <summary>
        /// Gets the maximum allowed bounding rectangle for the text to be present.
        /// </summary>
        /// <param name="pipemarkerTextLength">Length of the pipemarker text.</param>        
        /// <param name="getPipemarkerLength">Actual length of the first text line.</param>
        /// <returns></returns>
        protected virtual RectangleF GetMaxAllowedTextBoundingRectangle(double pipemarkerTextLength, bool getPipemarkerLength)
        {
            return RectangleF.Empty;
        }
        #endregion

        private bool IsPolyPolyLineMonochrome(PolyPolyLineEntity entity)
        {
            var totalColors = new List<Color>();
            foreach (var entityPolyLine in entity.PolyLines)
            {
                // Collects distinct fill colours and stops at the second one. An entity with no
                // polylines counts as monochrome.
                if (!totalColors.Contains(entityPolyLine.FillColor))
                    totalColors.Add(entityPolyLine.FillColor);

                if (totalColors.Count > 1)
                    return false;
            }

            return true;
        }
    }
}
