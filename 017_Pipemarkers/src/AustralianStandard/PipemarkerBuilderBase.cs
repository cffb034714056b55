/*
 * Provides shared building blocks for pipemarker builders: rectangle transforms for layout, rich
 * text entities whose text can mark subscripts with Subscript tags, measuring and condensing that
 * text to fit a width, and arrow and image entities added to a region. Subclasses supply
 * GetTextEntities and override Build and the image and bounding-rectangle hooks, whose base
 * versions return empty results. Text is measured through one renderer kept in a static property
 * and fetched lazily on first use, so it, the draggable flag and the text rectangle are shared by
 * every builder instance. FitTextInBounds relies on the entity's Width already being measured, as
 * MakeTextEntity does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using PE.Renderers;
using PE.UDF;
using PE.UDF.Enumerations;
using Pipemarkers;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace Pipemarkers.AustralianStandard;

public abstract class PipemarkerBuilderBase
{
    private const double TitleHeightRatio = 0.32;
    protected const double BorderThicknessRatio = 0.005;
    /// <summary>
    /// Tag name used to build the opening and closing subscript markers returned by GetStartCaret
    /// and GetEndCaret.
    /// </summary>
    public const string CARET = "Subscript";
    protected const int ZERO = 0;

    protected abstract List<RichTextEntity> GetTextEntities(Region region, RectangleF boundingRect);

    /// <summary>
    /// Shared static value used by FitTextInBounds as the lowest ExpandCondensePercentage that
    /// condensing may reach.
    /// </summary>
    public static double RichTextProperties { get; set; }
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
    public double PipemarkerMinimumLength { get; set; }
    public double PipemarkerLength { get; set; }
    public IList<string> ImagePathCollection { get; set; }
    public double TextHeight { get; set; }
    public double ImageHeight { get; set; }
    public double LeftImageMargin { get; set; }
    public double SymbolArrowTapeLength { get; set; }
    
    /// <summary>
    /// These three are static, so a value set by one builder is seen by all builders and
    /// subclasses.
    /// </summary>
    protected static RectangleF TextBoundingRectangle { get; set; }
    protected static IRenderer Renderer { get; set; }
    protected static bool IsElementsDraggable { get; set; }
    
    /// <summary>
    /// Each rectangle is passed to ExpandCentered with the padding negated; the sequence is lazy,
    /// so nothing runs until it is enumerated.
    /// </summary>
    protected IEnumerable<RectangleF> ApplyPadding(IEnumerable<RectangleF> rectangles, double padding)
    {
        foreach (var rect in rectangles)
            yield return rect.ExpandCentered(-padding);
    }
    
    /// <summary>
    /// Mirrors each rectangle through the centre of bounds on both axes, keeping its size. Example:
    /// bounds 10x4 and a rect at X=1, Y=0 of size 2x1 gives X=10-1-2=7 and Y=4-0-1=3.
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

    protected IEnumerable<RectangleF> ApplyOffset(IEnumerable<RectangleF> rectangles, double xOffset, double yOffset)
    {
        foreach (var rect in rectangles)
        {
            // RectangleF is a struct, so this copy is shifted and the input rectangles are left
            // unchanged.
            var shiftedRect = rect;
            shiftedRect.Offset((float)xOffset, (float)yOffset);
            
            yield return shiftedRect;
        }
    }

    /// <summary>
    /// The font size comes from the height in inches, and the entity is measured before the
    /// position callback runs, so the callback can place it using its final width and height.
    /// </summary>
    protected static RichTextEntity MakeTextEntity(RichTextEntity entity, string legendLine, string entityName, 
        double height, Func<RichTextEntity, PointF> position, bool isFontBold)
    {
        var fontSize = height.InchesToDots();
        entity.Value = CreateDocument(fontSize, legendLine, isFontBold);
        UpdateTextEntitySize(entity);

        if (position != null)
            entity.Position = position(entity);
        entity.Name = entityName;

        return entity;
    }

    /// <summary>
    /// Returns a new RichTextDocument that has a supplied font size and is populated with supplied text.
    /// </summary>
    /// <param name="fontSize">The font size.</param>
    /// <param name="text">a text string.</param>
    /// <returns>A new RichTextDocument that has a supplied font size and is populated with supplied text.</returns>
    protected static RichTextDocument CreateDocument(double fontSize, string text, bool isFontBold)
    {
        // a richtextdoc may have several paragraphs stacked horizontally
        // each paragraph may have several sections of runs that may be stacked horizontally
        var doc = new RichTextDocument();

        // The main font is scaled by 100/72 while the subscript font is 0.7 of the unscaled size;
        // for example fontSize 72 gives 100 and 50.4.
        const string fontFamily = "Arial";
        var dotsFontSize = new UdfFont(fontFamily, fontSize * 100 / 72);
        var scriptFont = new UdfFont(fontFamily, fontSize * 0.7);

        doc.Font = dotsFontSize;
        doc.Font.Bold = isFontBold;
        doc.TextAlignment = TextAlignment.Center;

        // Only text whose tags are all Subscript tags in an even count is split into runs;
        // anything else is set as plain text, tags included.
        if (IsSubscriptingText(text))
        {
            var matches = GetCaretMatches(text);
            
            var paragraph = new RichTextParagraph();
            paragraph.Font = dotsFontSize;
        
            var i = 0;
            var endIndex = 0;
            Match currentMatch = null;

            // Matches are consumed in pairs, the first of each pair read as the opening tag and
            // the second as the closing tag.
            while (i < matches.Count)
            {
                var startMatch = matches[i];
                currentMatch = matches[i + 1];
        
                // Plain text between the previous closing tag and this opening tag becomes a
                // normal-font run; nothing is added when the tags are adjacent.
                if (startMatch.Index - endIndex > 0)
                {
                    var substring = text.Substring(endIndex, startMatch.Index - endIndex);
                    var run = new RichTextRun { Font = dotsFontSize, Text = substring };
                    paragraph.Runs.Add(run);
                }
            
                // The closing tag is one character longer than the opening tag, so closing length
                // minus one lands just after the opening tag. Example:
                // "H<Subscript>2</Subscript>O" has the opening tag at 1 and the closing tag at 13
                // with length 12, giving start 12, length 1, text "2", and endIndex 25.
                var startCaretIndex = startMatch.Index + currentMatch.Length - 1;
                var startCaretLength = currentMatch.Index - startCaretIndex;
                var scriptingText = text.Substring(startCaretIndex, startCaretLength);
                endIndex = currentMatch.Index + currentMatch.Length;

                var subRun = new RichTextRun { Font = scriptFont, Text = scriptingText };
                subRun.Font.BaselineAlignment = BaselineAlignment.Subscript;
                paragraph.Runs.Add(subRun);

                i += 2;
            }

            // currentMatch holds the last closing tag, and the text after it becomes a final
            // normal run; in the example above that is "O".
            if (currentMatch != null)
            {
                var endCaretIndex = currentMatch.Index + currentMatch.Length;
                var endCaretLength = text.Length - endCaretIndex;
                var run = new RichTextRun
                {
                    Font = dotsFontSize,
                    Text = text.Substring(endCaretIndex, endCaretLength)
                };
        
                paragraph.Runs.Add(run);
            }
            
            doc.Paragraphs.Add(paragraph);
        }
        else
        {
            doc.Text = text;
        }

        return doc;
    }
    
    private static MatchCollection GetCaretMatches(string value)
    {
        // Matches any opening, closing or self-closing tag with optional attributes, so
        // non-Subscript tags are also found and then rejected by MatchesSubscriptingCaret.
        const string pattern = @"</?\w+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)/?>";
        var regex = new Regex(pattern);
        
        return regex.Matches(value);
    }
    
    private static bool MatchesSubscriptingCaret(MatchCollection matches)
    {
        // An odd count cannot form opening and closing pairs, so it is treated as not subscripted.
        if (matches.Count % 2 != 0)
        {
            return false;
        }

        // Comparison ignores case, so lowercase subscript tags are also accepted.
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
        return $"<{CARET}>";
    }

    public static string GetEndCaret()
    {
        return $"</{CARET}>";
    }

    private static bool IsSubscriptingText(string value)
    {
        var matches = GetCaretMatches(value);
        
        return matches.Count > 0 && MatchesSubscriptingCaret(matches);
    }

    protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect)
    {
        return CreateRichTextEntity(region, boundingRect, false, false);
    }

    protected static RichTextEntity CreateRichTextEntity(Region region, RectangleF boundingRect, bool autoFit, bool isMultiline)
    {
        // Without a region a bare entity is made; otherwise MakeCoreEntities creates it for that
        // region and bounding rectangle.
        var entity = (region is null) ? new RichTextEntity() : MakeCoreEntities.CreateWrapRichText(region, boundingRect);
        entity.Width = boundingRect.Width;
        entity.Height = boundingRect.Height;
        // Wrapping and DisableMultiLine are always set opposite to each other from the single
        // isMultiline flag.
        entity.IsWrapText = isMultiline;
        entity.AutoFit = autoFit;
        entity.DisableMultiLine = !isMultiline;
        entity.CanSelect = IsElementsDraggable;
        entity.VerticalTextAlignment = VerticalAlignment.Center;

        return entity;
    }

    protected static void UpdateTextEntitySize(RichTextEntity textEntity)
    {
        UpdateTextEntitySize(textEntity, true, true);
    }
    
    protected static void UpdateTextEntitySize(RichTextEntity textEntity, bool updateWidth, bool updateHeight)
    {
        // The renderer is fetched only when the static one is missing or is not a
        // RichTextRenderer, and it is then kept for every later measurement.
        if ((Renderer as RichTextRenderer) == null)
            Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

        // With AutoFit, the text is fitted to the entity's current size converted to dots, and
        // AutoFit is then cleared so the next call measures instead of fitting again.
        if (textEntity.AutoFit)
        {            
            ((RichTextRenderer)Renderer).AutoFitTextToBounds(textEntity,
                new SizeF((float)textEntity.Width.InchesToDots(), (float)textEntity.Height.InchesToDots()));
            textEntity.AutoFit = false;
        }
        else
        {
            // The measured size is in dots and is stored back in inches; the flags let a caller
            // keep a fixed width or height.
            var size = Renderer.Measure(textEntity);
            if (updateWidth) 
                textEntity.Width = size.Width.DotsToInches();
            if (updateHeight) 
                textEntity.Height = size.Height.DotsToInches();
        }
    }
    
    protected static SizeF MeasureTextEntitySize(RichTextEntity textEntity)
    {
        if ((Renderer as RichTextRenderer) == null)
            Renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

        var size = Renderer.Measure(textEntity).DotsToInches();

        return size;
    }

    /// <summary>
    /// Places a rectangle of the given size curTotalWidth to the right of the start point, for
    /// laying items out left to right.
    /// </summary>
    protected RectangleF GetBoundRect(double pointX, double pointY, double curTotalWidth, SizeF imageSizeF)
    {
        var location = new PointF((float)(pointX + curTotalWidth), (float)pointY);
        return new RectangleF(location, imageSizeF);
    }

    protected bool IsTextExist()
    {
        // True when either legend line has text or the supplemental line has text.
        return !(string.IsNullOrEmpty(FirstLegendLine) && string.IsNullOrEmpty(SecondLegendLine)) || !string.IsNullOrEmpty(SupplementalDataLine);
    }

    protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect, bool condenseText, out double pipemarkerTextLength)
    {
        // A zero-width bound means no width limit: condensing jumps straight to the
        // RichTextProperties floor and the method reports false with the resulting width.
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
        if (condenseText)
        {
            // Narrows the text in steps of 5 percent until it fits or the floor is reached.
            // Example: starting at 100 with a floor of 80, it tries 95, 90, 85 and 80, then
            // returns false if the text is still too wide.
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
        // Without condensing this only reports whether the current width fits; the width is
        // returned either way.
        pipemarkerTextLength = textEntity.Width;
        return textEntity.Width <= boundingRect.Width;
    }
    
    protected static bool FitTextInBounds(RichTextEntity textEntity, RectangleF boundingRect)
    {
        // Same stepping as the overload above, but with no zero-width case and no width output.
        while (textEntity.Width > boundingRect.Width)
        {
            if (textEntity.ExpandCondensePercentage <=RichTextProperties)
            {
                return false;
            }
            
            textEntity.ExpandCondensePercentage -= 5;
            UpdateTextEntitySize(textEntity);
        }
        return true;
    }
    
    /// <summary>
    /// Gets the text bounding rectangle.
    /// </summary>
    protected static RectangleF GetTextBoundingRectangle(double pipemarkerWidth, 
        IEnumerable<RichTextEntity> textEntities)
    {
        // Uses the widest entity's width and the pipemarker width as height, at the origin; an
        // empty sequence gives an empty rectangle.
        var largestEntity = textEntities.FirstOrDefault(e => e.Width == textEntities.Max(x => x.Width));
        var rect = new RectangleF();
        if (largestEntity != null) rect = new RectangleF(0, 0, (float)largestEntity.Width, (float)pipemarkerWidth); 
        return rect;
    }
    
    /// <summary>
    /// Creates the arrow entity.
    /// </summary>
    /// <param name="arrowData">The arrow data.</param>
    /// <returns>The arrow entity.</returns>
    protected EntityBase CreateArrowEntity(ArrowData arrowData)
    {
        // The arrow is square at ArrowSize, or half as tall when arrows point both ways.
        var boundingRect = RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, (float)arrowData.ArrowSize));
        if (ArrowDirection == ArrowDirection.Both)
        {
            boundingRect = RectangleExtensions.CreateFromSize(new SizeF((float)arrowData.ArrowSize, (float)(arrowData.ArrowSize / 2)));
        }
        
        var arrowEntity = BuildUDF.CreateAdvancedArrowEntity(null, boundingRect, arrowData);
        // Only Left is rotated 180 degrees; Right, Both and any other direction keep 0.
        arrowEntity.Rotation = ArrowDirection == ArrowDirection.Right ? 0 : ArrowDirection == ArrowDirection.Left ? 180 : 0;

        return arrowEntity;
    }
    
    protected void CreateImages(string imagePath, string imageName, RectangleF boundRect, Region region)
    {
        EntityBase imageEntity;
        // Opaque black is passed to image creation with alpha 254 and then restored, so callers
        // still see the original color. System.Drawing color equality also compares known-color
        // state, so Color.Black itself does not match this check.
        if (TapeColor == Color.FromArgb(255, 0, 0, 0))
        {
            TapeColor = Color.FromArgb(254, 0, 0, 0);
            imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, RibbonColor, TapeColor, true, true);
            TapeColor = Color.FromArgb(255, 0, 0, 0);
        }
        else
        {
            imageEntity = MakeCoreEntities.CreatePolyLineOrImage(region, boundRect, imagePath, true, RibbonColor, TapeColor, true, true);
        }
        // Only group results get the ImagePath property; every result is named, given the shared
        // draggable flag and added to the region.
        var imageGroup = imageEntity as GroupEntity;
        imageGroup?.SetProperty("ImagePath", imagePath);
        imageEntity.Name = imageName;
        imageEntity.CanSelect = IsElementsDraggable;
        MakeCoreEntities.AddEntityToRegion(imageEntity, region);
    }
    
    
    public virtual void Build(Region region)
    {
    }
    
    /// <summary>
    /// Base version returns two null values; subclasses override it to report their image results.
    /// </summary>
    protected virtual double?[] BuildImages(Region region)
    {
        return new double?[2];
    }
    
    protected virtual RectangleF GetImagesBoundingRect()
    {
        return RectangleF.Empty;
    }

    protected virtual RectangleF GetMaxAllowedTextBoundingRectangle(double pipemarkerTextLength, bool getPipemarkerLength)
    {
        return RectangleF.Empty;
    }

    protected static bool IsHigherOrEqual(double current, double toWidth)
    {
        // double.CompareTo orders NaN below every number and equal to NaN, so two NaN values
        // return true.
        return current.CompareTo(toWidth) >= 0;
    }

    protected EntityBase LeftSideArrow { get; set; }
    protected EntityBase RightSideArrow { get; set; }
}
