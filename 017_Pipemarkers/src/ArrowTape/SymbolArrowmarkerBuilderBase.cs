/*
 * Abstract base for builders that lay out a pipe marker's rich text, framed images, rectangles and
 * arrows into a region. Text follows one path: CreateRichTextEntity makes the entity,
 * MakeTextEntity fills it through CreateDocument, which turns paired Subscript tags into smaller
 * subscript runs, and UpdateTextEntitySize then measures it or auto-fits it. Several values are
 * static and shared by every builder: the rich text Renderer, created on first use;
 * RichTextProperties, the lowest condense percentage; TextBoundingRectangle; and
 * IsElementsDraggable. IsTextFitting must set RichTextProperties before the fitting loops read it.
 * IsTextFitting asks the overridable GetTextEntities and GetMaxAllowedTextBoundingRectangle for
 * text and a width limit without building any region, then condenses each text entity to fit.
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
using CymeNia.BuildUDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using BaselineAlignment = PE.UDF.Enumerations.BaselineAlignment;
using Color = System.Drawing.Color;
using Region = CymeNia.UDF.Region;
using RendererFactory = PE.Renderers.RendererFactory;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;

namespace Pipemarkers.ArrowTape
{
    /// <summary>
    /// Base class for markers creators
    /// Child class should override GetTextEntities and Build method
    /// </summary>
    public abstract class SymbolArrowmarkerBuilderBase
    {
        #region Fields

        /// <summary>
        /// Share of an image box's height that goes to its title, with the rest left for the image;
        /// for a 1 inch box the title gets 0.32 and the image 0.68.
        /// </summary>
        private const double TitleHeightRatio = .32;

        /// <summary>
        /// Multiplied by PipemarkerWidth to get frame line thickness, so a 4 inch wide marker gets
        /// 0.02 inch lines.
        /// </summary>
        protected const double BorderThicknessRatio = .005;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Minimum condense percentage allowed for text
        /// </summary>
        public static double RichTextProperties { get; set; }

        /// <summary>
        /// Is the background color printed
        /// </summary>
        public bool IsBackgroundColorPrinted { get; set; }

        /// <summary>
        /// Default location of images
        /// </summary>
        public string DefaultImagePathLocation { get; set; }

        /// <summary>
        /// Second row of legend
        /// </summary>
        public string SecondLegendLine { get; set; }

        /// <summary>
        /// additional data raw
        /// </summary>
        public string SupplementalDataLine { get; set; }

        /// <summary>
        /// Naming convention for all entities inside group
        /// </summary>
        public SymbolArrowmarkerEntitiesNames SymbolArrowmarkerNamingConvention { get; set; }

        /// <summary>
        /// Ribbon background color
        /// </summary>
        public Color TapeColor { get; set; }

        /// <summary>
        /// Background color
        /// </summary>
        public Color RibbonColor { get; set; }

        /// <summary>
        /// SymbolArrowmarker width
        /// </summary>
        public double PipemarkerWidth { get; set; }

        /// <summary>
        /// SymbolArrowmarker height
        /// </summary>
        public double PipemarkerHeight { get; set; }

        public double PipemarkerMinimumLength { get; set; }

        /// <summary>
        /// SymbolArrowmarker length
        /// </summary>
        public double PipemarkerLength { get; set; }

        /// <summary>
        /// First row of legend
        /// </summary>
        public string FirstLegendLine { get; set; }

        /// <summary>
        /// Set standard
        /// </summary>
        public abstract SymbolArrowmarkerStandard SymbolArrowmarkerLayoutStandard { get; }

        /// <summary>
        /// Chooses the arrow rectangle in CreateArrowEntity; only Standard, SymbolAndArrowTape and
        /// SafetyHeaderArrowmarker change it.
        /// </summary>
        public abstract SymbolArrowmarkerType SymbolArrowmarkerType { get; }

        public IList<string> ImagePathCollection { get; set; }

        public double TextHeight { get; set; }

        public double ImageHeight { get; set; }

        public double LeftImageMargin { get; set; }

        public double SymbolArrowTapeLength { get; set; }

        public SymbolArrowTapeGraphicsType SelectedGraphicsType { get; set; }

        /// <summary>
        /// CreateArrowEntity reads this only for the Standard type, where Both gives a half-height
        /// arrow rectangle.
        /// </summary>
        public ArrowDirection ArrowDirection { get; set; }

        public bool IncludeLeftArrow { get; set; }

        public bool IncludeRightArrow { get; set; }

        /// <summary>
        /// Static, so it is shared by all builders; IsTextFitting sets it to the widest text
        /// entity's width by PipemarkerWidth, even when fitting fails.
        /// </summary>
        protected static RectangleF TextBoundingRectangle { get; set; }

        /// <summary>
        /// Static and created lazily by UpdateTextEntitySize or MeasureTextEntitySize, then reused
        /// by every builder.
        /// </summary>
        protected static IRenderer Renderer { get; set; }

        /// <summary>
        /// Copied into CanSelect of every text and image entity made here; framed images and
        /// rectangles are always made unselectable.
        /// </summary>
        protected static bool IsElementsDraggable { get; set; }

        #endregion Properties

        #region Non-Static Methods

        /// <summary>
        /// Applies the padding.
        /// </summary>
        /// <param name="rectangles">The rectangles.</param>
        /// <param name="padding">The padding.</param>
        /// <returns></returns>
        protected IEnumerable<RectangleF> ApplyPadding(IEnumerable<RectangleF> rectangles, double padding)
        {
            // Deferred: each padded rectangle is produced only as the caller enumerates the
            // result.
            foreach (var rect in rectangles)
            {
                // The padding is passed negated to ExpandCentered.
                yield return rect.ExpandCentered(-padding);
            }
        }

        /// <summary>
        /// Mirror elements inside symbolarrowmarker UDF model
        /// </summary>
        protected IEnumerable<RectangleF> ReflectPosition(IEnumerable<RectangleF> rectangles, SizeF bounds)
        {
            foreach (var rect in rectangles)
            {
                // Mirrors the rectangle about the centre of bounds on both axes while keeping its
                // size; with bounds 10x2 and a rect at X=1, Y=0.5, W=3, H=1, the new corner is
                // (10-1-3, 2-0.5-1) = (6, 0.5).
                var point = new PointF((float)(bounds.Width - rect.X - rect.Width), (float)(bounds.Height - rect.Y - rect.Height));
                yield return new RectangleF(point, rect.Size);
            }
        }

        protected IEnumerable<RectangleF> ApplyOffset(IEnumerable<RectangleF> rectangles, double xOffset, double yOffset)
        {
            foreach (var rect in rectangles)
            {
                // RectangleF is a struct, so this is a copy and Offset leaves the caller's
                // rectangle unchanged.
                var shiftedRect = rect;
                shiftedRect.Offset((float)xOffset, (float)yOffset);
                yield return shiftedRect;
            }
        }

        /// <summary>
        /// Gets the text. Override in child class if you need to change visualization in your SymbolarrowmarkerType
        /// </summary>
        protected virtual List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect)
        {
            // The default has no text, so IsTextFitting on a builder that does not override this
            // reports a text length of 0.
            return new List<RichTextEntity>();
        }
        #endregion Non-Static Methods

        #region Static Methods

        /// <summary>
        /// Make text entity
        /// </summary>
        protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, double height, Func<RichTextEntity, PointF> position, bool isFontBold = false)
        {
            
            // The height in inches is turned into dots and used as the font size, and it replaces
            // any value the entity already had.
            entity.Value = CreateDocument(height.InchesToDots(), legendLine, isFontBold);
            // Measures both width and height, or auto-fits if the entity was created with AutoFit
            // set.
            UpdateTextEntitySize(entity);
            // The callback runs after measuring, so it can place the entity from its final width
            // and height; with a null callback the position is left unchanged.
            if (position != null) entity.Position = position(entity);
            entity.Name = entityName;
            return entity;
        }

        /// <summary>
        /// Builds the opening subscript tag from CARET; the tag checks compare it
        /// case-insensitively.
        /// </summary>
        public static string GetStartCaret()
        {
            return $"<{CARET}>";
        }

        public static string GetEndCaret()
        {
            return $"</{CARET}>";
        }

        /// <summary>
        /// Create RTF document from text with subscript caret 
        /// </summary>
        protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold)
        {
            // Builds a centred Arial document; text is split into runs only when every tag in it
            // is a Subscript tag and the tags come in pairs.
            var document = new RichTextDocument();

            var defaultFont = new UdfFont("Arial", fontSize);
            // Subscript runs use 70% of the base size, so a size of 20 gives 14.
            var subscriptFont = new UdfFont("Arial", fontSize * 0.7);

            document.Font = defaultFont;
            document.Font.Bold = isFontBold;
            document.TextAlignment = TextAlignment.Center;

            // Text with no tags, or with any other tag, skips this branch and is stored whole,
            // tags included.
            if (IsSubscriptingText(text))
            {
                var matches = GetCaretMatches(text);

                var paragraph = new RichTextParagraph
                {
                    Font = defaultFont
                };

                var startIndex = 0;
                var positionIndex = 0;

                Match matchEndCaret = null;

                // Matches are taken two at a time, the first as the opening tag and the second as
                // the closing tag.
                for (var i = 0; i < matches.Count; i += 2)
                {
                    var matchStartCaret = matches[i];
                    matchEndCaret = matches[i + 1];

                    // Plain text between the previous closing tag and this opening tag becomes a
                    // normal run, and is skipped when that gap is empty.
                    if (matchStartCaret.Index - positionIndex > 0)
                    {
                        var processedText = text.Substring(positionIndex, matchStartCaret.Index - positionIndex);

                        var run = new RichTextRun
                        {
                            Font = defaultFont,
                            Text = processedText
                        };

                        paragraph.Runs.Add(run);
                    }

                    // The closing tag is one character longer than the opening tag, so this is the
                    // first character after the opening tag; for "H<Subscript>2</Subscript>O" it
                    // is 1+12-1 = 12, and the subscript is the 13-12 = 1 character "2".
                    startIndex = matchStartCaret.Index + matchEndCaret.Length - 1;
                    var subscriptLength = matchEndCaret.Index - startIndex;
                    var subscriptText = text.Substring(startIndex, subscriptLength);

                    // The next plain text starts after the closing tag; in the example that is
                    // 13+12 = 25.
                    positionIndex = matchEndCaret.Index + matchEndCaret.Length;

                    //Sub script run
                    var runSubscript = new RichTextRun
                    {
                        Font = subscriptFont,
                        Text = subscriptText
                    };

                    // All subscript runs in this document share subscriptFont, so they share this
                    // baseline setting.
                    runSubscript.Font.BaselineAlignment = BaselineAlignment.Subscript;

                    paragraph.Runs.Add(runSubscript);
                }

                //Add last text
                if (matchEndCaret != null)
                {
                    // Text after the last closing tag is added as a final run, even when it is
                    // empty; in the example it is "O", from index 25 to the length of 26.
                    var index = matchEndCaret.Index + matchEndCaret.Length;
                    var processedText = text.Substring(index, text.Length - index);
                    var run = new RichTextRun
                    {
                        Font = defaultFont,
                        Text = processedText
                    };

                    paragraph.Runs.Add(run);
                }

                document.Paragraphs.Add(paragraph);
            }
            else
            {
                // In this branch the text goes in as is, with no separate runs.
                document.Text = text;
            }

            return document;
        }

        /// <summary>
        /// Tag name used by GetStartCaret and GetEndCaret; changing it changes the markup that
        /// CreateDocument recognises.
        /// </summary>
        public const string CARET = "Subscript";

        private static MatchCollection GetCaretMatches(string value)
        {
            // Matches any opening, closing or self-closing tag, with or without attributes, so any
            // tag in the text is counted and then checked by MatchesSubscriptingCaret.
            var pattern = @"<\/?\w+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)\/?>";
            var regex = new Regex(pattern);
            return  regex.Matches(value);
        }

        /// <summary>
        /// Returns true if the Matches collection is a valid caret subscripting values {""<Subscript>""}
        /// </summary>
        private static bool MatchesSubscriptingCaret(MatchCollection matches)
        {
            //Subscript must be a pair caret
            if (matches.Count % 2 != 0)
            {
                // An odd number of tags sends the text to the plain branch of CreateDocument.
                return false;
            }

            //Check whether each caret is a valid
            return matches.Cast<Match>().All(item => MatchesStartCaret(item) || MatchesEndCaret(item));
        }

        /// <summary>
        /// Returns true value when matches subscripting end caret {""</Subscript>""}
        /// </summary>
        private static bool MatchesEndCaret(Match caret)
        {
            return string.Equals(caret.Value, GetEndCaret(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true whjen found match in a first grouping with value  {""<Subscript>""}
        /// </summary>
        private static bool MatchesStartCaret(Match caret)
        {
            return string.Equals(caret.Value, GetStartCaret(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSubscriptingText(string value)
        {
            var matches = GetCaretMatches(value);
            // Text with no tags at all is treated as plain.
            return matches.Count > 0 && MatchesSubscriptingCaret(matches);
        }

        /// <summary>
        /// Create RichTextEntity
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect)
        {
            // Creates a text entity that neither auto-fits nor wraps.
            return CreateRichTextEntity(region, boundingRect, false, false);
        }

        /// <summary>
        /// Create RichTextEntity
        /// </summary>
        protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
        {
            // A null region gives a standalone entity that is only measured, as in IsTextFitting;
            // otherwise MakeCoreEntities creates it for the region and rectangle.
            var textEntity = region == null ? new RichTextEntity() : MakeCoreEntities.CreateWrapRichText(region, boundingRect);

            textEntity.AutoFit = autoFit;
            textEntity.IsWrapText = isMultiline;
            // Single-line mode is always the opposite of wrapping.
            textEntity.DisableMultiLine = !isMultiline;
            textEntity.CanSelect = IsElementsDraggable;

            return textEntity;
        }

        /// <summary>
        /// Update RichTextEntity size.
        /// </summary>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity)
        {
            // Updates both width and height from the measured size.
            UpdateTextEntitySize(textEntity, true, true);
        }

        /// <summary>
        /// Update RichTextEntity width and height
        /// </summary>
        protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth, bool updateHeight)
        {
            // The Renderer is replaced whenever it is not a RichTextRenderer, because the AutoFit
            // branch below casts it to that type.
            if (Renderer as RichTextRenderer == null) Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            // AutoFit fits the text to the entity's current width and height in dots, then is
            // cleared, so later calls measure the text instead of fitting it again; width and
            // height are not updated here.
            if (textEntity.AutoFit)
            {
                ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity, new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
                textEntity.AutoFit = false;
            }
            else
            {
                // The renderer works in dots, so its size is converted back to inches before it is
                // stored.
                var size = Renderer.Measure(textEntity);
                if (updateWidth) textEntity.Width = size.Width.DotsToInches();
                if (updateHeight) textEntity.Height = size.Height.DotsToInches();
            }
        }

        /// <summary>
        /// Measure RichTextEntity size.
        /// </summary>
        protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
        {
            if (Renderer as RichTextRenderer == null) Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            // Returns the size in inches and leaves the entity unchanged.
            var size = Renderer.Measure(textEntity).DotsToInches();
            return size;
        }

        /// <summary>
        /// Adds a rectangle outline in the given color and thickness that cannot be selected; the
        /// name is set only when one is given.
        /// </summary>
        protected static void BuildRect(Region region, RectangleF boundingRect, double borderThickness, string entityName, Color color)
        {
            var rect = MakeCoreEntities.CreateRectangle(region, boundingRect);
            rect.ForeColor = color;
            rect.LineThickness = borderThickness;
            rect.CanSelect = false;
            if (!string.IsNullOrEmpty(entityName)) rect.Name = entityName;

            MakeCoreEntities.AddEntityToRegion(rect, region);
        }

        /// <summary>
        /// Get bounding rectangle shifted by the current total width.
        /// </summary>
        protected RectangleF GetBoundRect(double pointX, double pointY, double curTotalWidth, SizeF imageSizeF)
        {
            // Moves the box right by the width used so far; pointX 0.5 with curTotalWidth 2 puts
            // it at X = 2.5.
            return new RectangleF(new PointF((float)(pointX + curTotalWidth), (float)pointY), imageSizeF);
        }

        protected bool IsTextExist()
        {
            // True when either legend line or the supplemental line has text.
            return !(string.IsNullOrEmpty(FirstLegendLine) && string.IsNullOrEmpty(SecondLegendLine)) || !string.IsNullOrEmpty(SupplementalDataLine);
        }

        /// <summary>
        /// Use that method to safely fit text inside your boundries
        /// </summary>
        /// <param name="textEntity">Text entity to fit</param>
        /// <param name="boundingRect">Bound rectangle</param>
        /// <param name="condenseText">If true then text will be condensed</param>
        /// <param name="symbolarrowmarkerTextLength">Text lenght</param>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect, bool condenseText, out double symbolarrowmarkerTextLength)
        {
            //Return false if UDF is in preview mode
            if (boundingRect.Width == 0)
            {
                // A zero-width bound means preview; in that case, when condensing, the text is set
                // straight to the minimum percentage and measured once.
                if (condenseText)
                {
                    textEntity.ExpandCondensePercentage = RichTextProperties; //Condense text
                    UpdateTextEntitySize(textEntity);
                }

                symbolarrowmarkerTextLength = textEntity.Width;

                // Preview always reports failure, but still gives out the measured width.
                return false;
            }

            if (condenseText)
            {
                // Each pass removes 5 percent and measures again until the text fits; starting
                // from 100 with a minimum of 80, it tries 95, 90, 85 and 80, then fails if the
                // text is still too wide.
                while (textEntity.Width > boundingRect.Width)
                {
                    if (textEntity.ExpandCondensePercentage <= RichTextProperties)
                    {
                        symbolarrowmarkerTextLength = textEntity.Width;
                        return false;
                    }

                    textEntity.ExpandCondensePercentage -= 5; //Condense text
                    UpdateTextEntitySize(textEntity);
                }
            }

            symbolarrowmarkerTextLength = textEntity.Width;

            // Without condensing, the result is just whether the current width fits.
            return (textEntity.Width <= boundingRect.Width);
        }

        /// <summary>
        /// Always condenses and has no preview case; with a zero-width bound, any text wider than
        /// zero is condensed down to the minimum and the method then returns false.
        /// </summary>
        protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect)
        {
            while (textEntity.Width > boundingRect.Width)
            {
                if (textEntity.ExpandCondensePercentage <= RichTextProperties)
                {
                    return false;
                }

                textEntity.ExpandCondensePercentage -= 5; //Condense text
                UpdateTextEntitySize(textEntity);
            }

            return true;
        }

        protected static RectangleF GetTextBoundingRectangle(double symbolarrowmarkerWidth, RichTextEntity[] textEntities)
        {
            // Picks the first entity with the largest width; an empty array gives null and so an
            // empty rectangle.
            var maxWitdhTextEntities = textEntities.FirstOrDefault(e => e.Width == textEntities.Max(x=> x.Width));

            RectangleF textBoundingRectangle;

            // Width comes from the widest text, and height comes from the marker width passed in.
            if (maxWitdhTextEntities != null)
                textBoundingRectangle = new RectangleF(0, 0, (float)maxWitdhTextEntities.Width, (float)symbolarrowmarkerWidth);

            else
                textBoundingRectangle = new RectangleF();

            return textBoundingRectangle;
        }

        protected CymeNia.UDF.EntityBase CreateArrowEntity(ArrowData arrowData)
        {
            // Default arrow box: an ArrowSize square placed at the arrow's left and top margins.
            var rect = new RectangleF((float)arrowData.LeftMargin, (float)arrowData.TopMargin, (float)arrowData.ArrowSize, (float)arrowData.ArrowSize);

            switch (SymbolArrowmarkerType)
            {
                case SymbolArrowmarkerType.Standard:
                    // For a Standard marker pointing both ways, the box is ArrowSize wide and half
                    // as tall, built from size alone, so the margins are not used.
                    rect = ArrowDirection ==  ArrowDirection.Both ?  RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, 
                        (float)(arrowData.ArrowSize/2))) : rect;
                    // The SymbolAndArrowTape label sits after the break on this line and shares
                    // the next case's body.
                    break;case SymbolArrowmarkerType.SymbolAndArrowTape:
                case SymbolArrowmarkerType.SafetyHeaderArrowmarker:
                    // Arrow tape and safety header markers use a box ArrowSize wide and three head
                    // widths tall.
                    rect = RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, (float)(arrowData.HeadWidth * 3)));
                    break;
            }

            // A null region is passed, so the caller must add the returned arrow to a region.
            var entity = CymeNia.BuildUDF.BuildUDF.CreateAdvancedArrowEntity(null, rect, arrowData);
            return entity;
        }

        protected void CreateImages(string imagePath, string imageName, RectangleF boundRect, Region region)
        {
            EntityBase imageEntity;
            // Opaque black is swapped for black with alpha 254 only while the image is created,
            // then put back, so TapeColor keeps its value afterwards.
            if (TapeColor == Color.FromArgb(255, 0, 0, 0))
            {
                TapeColor = Color.FromArgb(254, 0, 0, 0);
                imageEntity = CreateImage(imagePath, boundRect, region);
                TapeColor = Color.FromArgb(255, 0, 0, 0);
            }
            else
                imageEntity = CreateImage(imagePath, boundRect, region);

            var dynamicEntity = imageEntity as GroupEntity;

            // Group entities also record the source path under the ImagePath property.
            if (dynamicEntity != null)
                dynamicEntity.SetProperty("ImagePath", imagePath);

            imageEntity.Name = imageName;
            imageEntity.CanSelect = IsElementsDraggable;
            MakeCoreEntities.AddEntityToRegion(imageEntity, region);
        }

        /// <summary>
        /// Create image
        /// </summary>
        private EntityBase CreateImage(string imagePath, RectangleF boundRect, Region region)
        {
            // The image is built with RibbonColor and TapeColor as its two colors.
            var imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, RibbonColor,
                TapeColor, true, true);

            return imageEntity;
        }

        /// <summary>
        /// Build title for image
        /// </summary>
        /// <param name="region">region</param>
        /// <param name="imagePath">image path</param>
        /// <param name="boundRect">image bounding rect</param>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect)
        {
            // Puts the title below the image, with no rotation.
            return BuildImageTitle(region, imagePath, boundRect, VerticalAlignment.Bottom, false);
        }

        /// <summary>
        /// Build title for image
        /// </summary>
        /// <param name="region">region</param>
        /// <param name="imagePath">image path</param>
        /// <param name="boundRect">image bounding rect</param>
        /// <param name="verticalAlignment">
        /// if image title should be located from top or bottom
        /// </param>
        /// <param name="isRotated">
        /// handle image title's rotation
        /// </param>
        protected RectangleF BuildImageTitle(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            // The title is looked up by the image file name without its extension, in English.
            var imageTitle = ImageTitleAccessLayer.GetTitleForImage(Path.GetFileNameWithoutExtension(imagePath), TitleLocalization.English);

            if (!string.IsNullOrEmpty(imageTitle))
            {
                // The title box is the top or bottom 32% strip of boundRect, and the font height
                // equals that strip; since the entity is created with AutoFit set, MakeTextEntity
                // fits the text into the strip. For Y=0 and H=1 with the title at the bottom, the
                // strip is Y=0.68, H=0.32.
                var titleEntity = MakeTextEntity(CreateRichTextEntity(region,
                    new RectangleF(
                        boundRect.X,
                        boundRect.Y + (verticalAlignment == VerticalAlignment.Bottom ? (float)(boundRect.Height * (1 - TitleHeightRatio)) : 0),
                        boundRect.Width, (float)(boundRect.Height * TitleHeightRatio)), true, true), imageTitle,
                    SymbolArrowmarkerNamingConvention.Frame, boundRect.Height * TitleHeightRatio, null, false);

                if (isRotated)
                    titleEntity.Rotation = 180;

                titleEntity.ForeColor = RibbonColor;

                MakeCoreEntities.AddEntityToRegion(titleEntity, region);
            }

            // The box left for the image is always reduced, even when no title was found: at the
            // bottom title it keeps Y and takes 0.68 of the height, and at the top title it starts
            // 0.32 lower.
            boundRect = new RectangleF(boundRect.X,
                verticalAlignment == VerticalAlignment.Bottom
                    ? (float)boundRect.Y
                    : (float)(boundRect.Y + (boundRect.Height * TitleHeightRatio)),
                boundRect.Width, (float)(boundRect.Height * (1 - TitleHeightRatio)));

            return boundRect;
        }

        /// <summary>
        /// Create and add titled images
        /// </summary>
        /// <param name="region"></param>
        /// <param name="imagePath"></param>
        /// <param name="boundRect"></param>
        /// <param name="verticalAlignment"></param>
        /// <param name="isRotated"></param>
        protected void BuildTitledImage(Region region, string imagePath, RectangleF boundRect, VerticalAlignment verticalAlignment, bool isRotated)
        {
            // Shrink symbolarrowmarker image bounding rect to fit titled image
            boundRect.Width -= (float)(TitleHeightRatio * boundRect.Height);
            // Width drops by 0.32 of the height and X moves by half of that, so the box stays
            // centred; W=3, H=1 becomes W=2.68 with X moved by 0.16.
            boundRect.X += (float)(TitleHeightRatio * boundRect.Height / 2);

            var borderThickness = PipemarkerWidth * BorderThicknessRatio;

            // The outer frame is drawn around the whole titled box, grown by half a line width.
            BuildRect(region, boundRect.ExpandCentered(borderThickness / 2), borderThickness, SymbolArrowmarkerNamingConvention.Frame, RibbonColor);

            // Create image title
            var imageBoundRect = BuildImageTitle(region, imagePath, boundRect, isRotated ? VerticalAlignment.Top : VerticalAlignment.Bottom, isRotated);

            // A second frame surrounds only the image part below or above the title.
            BuildRect(region, imageBoundRect.ExpandCentered(borderThickness / 2), borderThickness, SymbolArrowmarkerNamingConvention.Frame, RibbonColor);

            // Create symbolarrowmarkerimage
            var image = MakeCoreEntities.CreatePolyLineOrImage(region, imageBoundRect, imagePath, true,
                Color.Transparent, TapeColor, true, true);

            image.CanSelect = false;
            image.Rotation = isRotated ? 180 : 0;

            MakeCoreEntities.AddEntityToRegion(image, region);
        }


        #endregion Static Methods

        public bool IsTextFitting(RectangleF boundingRect, bool condenseText, out double symbolarrowmarkerTextLength, double richTextProperties)
        {
            // Set first, because FitTextInBounds reads this static minimum.
            RichTextProperties = richTextProperties;
            //this is used to retrieve the text entities without creating the region for them
            var builder = this;
            // A null region gives standalone entities that are only measured, so nothing is added
            // to a region.
            var textEntities = builder.GetTextEntities(null, boundingRect);

            var failedToFit = false;
            var maxTextEntityLengths = new double[textEntities.Count];

            //verify that every text entity fits.
            var maxAllowedTextBoundingRect = builder.GetMaxAllowedTextBoundingRectangle(0, false);
            // Every entity is fitted, even after one fails, so each length is recorded.
            for (int i = 0; i < textEntities.Count; ++i)
            {
                if (!FitTextInBounds(textEntities[i], maxAllowedTextBoundingRect, condenseText, out maxTextEntityLengths[i]))
                {
                    failedToFit = true;
                }
            }

            // Updated before the result is known, so later builders see this call's text width
            // whether or not it fit.
            TextBoundingRectangle = GetTextBoundingRectangle(PipemarkerWidth, textEntities.ToArray());
            if (failedToFit)
            {
                // On failure, reports the longest text; at least one entity exists here, so Max
                // has values.
                symbolarrowmarkerTextLength = maxTextEntityLengths.Max();
                return false;
            }

            // With no text entities the length is 0.
            symbolarrowmarkerTextLength = maxTextEntityLengths.Count() > 0 ? maxTextEntityLengths.Max() : 0;

            var maxWidth = maxAllowedTextBoundingRect.Width;
            // The default GetMaxAllowedTextBoundingRectangle returns an empty rectangle, so
            // builders that do not override it always get false here.
            if (maxWidth == 0)
                return false;

            //the symbolarrowmarker length is not included, if there is a difference between
            //the text bounding rect and the max allowed rect then we can increase the symbolarrowmarker size
            //and the text will be unconstrained
            //this can happen if we don't have any text in the symbolarrowmarker
            if (!condenseText && (maxWidth - TextBoundingRectangle.Width).InchesToDots() < 1) //1 dot difference is okay
                return false;

            // Reached when text was condensed and everything fits, or when, without condensing,
            // the free width is at least one dot.
            return true;
        }

        /// <summary>
        /// Default does nothing; derived builders lay out the marker into the region here.
        /// </summary>
        public virtual void Build(Region region)
        {

        }

        #region virtual functions (available for overriding but not required)
        /// <summary>
        /// Default returns two null entries and builds nothing.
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
        /// Default is empty, which makes IsTextFitting report that the text does not fit.
        /// </summary>
        protected virtual RectangleF GetMaxAllowedTextBoundingRectangle(double symbolarrowmarkerTextLength, bool getSymbolArrowmarkerLength)
        {
            return RectangleF.Empty;
        }

        #endregion
    }
}
