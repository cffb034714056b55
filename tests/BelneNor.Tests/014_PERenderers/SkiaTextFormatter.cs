/*
 * Lays out one rich-text paragraph at a time into lines and draws them through a
 * SkiaDrawingContext. LayoutParagraph, reached through DoFormatRichTextParagraph, rebuilds the
 * shared line list, the wrap width and a fresh version Guid. Every per-line query then reads that
 * list by index. TextLine objects carry the version, so VerifyVersion tells whether a later layout
 * has replaced the lines they point at. Draw and the queries are only meaningful after a layout,
 * and for the last one.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using CymeNia.UDF;
using PE.Renderers;
using PE.UDF.Enumerations;
using SkiaSharp;

namespace BelneNor.Tests.Renderers;

/// <summary>
/// Test text layout over SkiaSharp, in the renderers' units (dots, 96 to the inch; font sizes in
/// dots): a paragraph's runs are cut into words and laid into lines, wrapped at the width unless
/// the wrapping is NoWrap, and placed by the alignment. The app lays text out with its Android
/// formatter the same way.
/// </summary>
internal sealed class SkiaTextFormatter : TextFormatter, IParagraphFormatter
{
    /// <summary>
    /// One word as placed on a line. X is its start from the line's left edge before alignment, and
    /// Width includes its trailing whitespace.
    /// </summary>
    private sealed record Piece(string Text, SKFont Font, RichTextRun Run, float X, float Width);

    /// <summary>
    /// Start and Length count characters across all the paragraph's runs. Width ends at the last
    /// visible glyph, while WidthWithWhitespace also counts trailing spaces. Ascent, Descent and
    /// CapHeight are the maxima over the fonts on the line, and Offset is the alignment shift.
    /// </summary>
    private sealed class Line
    {
        public List<Piece> Pieces { get; } = new();
        public int Start;
        public int Length;
        public float Width;
        public float WidthWithWhitespace;
        public float Ascent;
        public float Descent;
        public float CapHeight;
        public float Offset;
    }

    /// <summary>
    /// A match is a word with its trailing whitespace, or whitespace with no word before it
    /// (leading spaces). Matches therefore cover every character, and positions stay in step with
    /// the text: "  ab cd" gives "  ", "ab ", "cd".
    /// </summary>
    private static readonly Regex Words = new(@"\S+\s*|\s+");
    private readonly List<Line> _lines = new();
    /// <summary>
    /// Renewed on each layout. TextLines made before it keep the old value and fail VerifyVersion.
    /// </summary>
    private Guid _version = Guid.NewGuid();
    private float _maxWidth;

    protected override void DoFormatRichTextParagraph(RichTextParagraph richTextParagraph, double width, TextWrapping wrapping, TextAlignment alignment) =>
        LayoutParagraph(richTextParagraph, (float)width, wrapping, alignment);

    public override int GetNumberOfLines() => GetLineCount();

    public override TextLine GetLine(int index) => TextLine.Create(this, index, _version);

    /// <summary>
    /// Falls back to DejaVu Sans and then to the default typeface when the family is not found. The
    /// size is used as given, in dots.
    /// </summary>
    private static SKFont FontOf(UdfFont font)
    {
        var style = new SKFontStyle(font.Bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
            font.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
        SKTypeface face = SKFontManager.Default.MatchFamily(font.FontFamily, style) ?? SKFontManager.Default.MatchFamily("DejaVu Sans", style) ?? SKTypeface.Default;
        return new SKFont(face, (float)font.Size);
    }

    public void LayoutParagraph(RichTextParagraph paragraph, float maxLineWidth, TextWrapping wrapping, TextAlignment alignment)
    {
        _version = Guid.NewGuid();
        _lines.Clear();
        _maxWidth = maxLineWidth;

        var line = new Line();
        int position = 0;
        foreach (RichTextRun run in paragraph.Runs)
        {
            SKFont font = FontOf(run.Font);
            // Metrics are taken as a run begins, so even a run with empty text sets the line's
            // height.
            AddMetrics(line, font);
            foreach (Match word in Words.Matches(run.Text ?? string.Empty))
            {
                string text = word.Value;
                float width = font.MeasureText(text);
                // Wrapping is decided on the width without trailing spaces, so a word fits when
                // only its spaces would overflow.
                float inkWidth = font.MeasureText(text.TrimEnd());
                // A break needs a piece already on the line, so a word wider than the limit sits
                // alone and overflows. Example: limit 100, line at 80 including spaces, next word
                // ink 25 gives 105 > 100, so a new line starts at the current character position.
                if (wrapping != TextWrapping.NoWrap && line.Pieces.Count > 0 && line.WidthWithWhitespace + inkWidth > maxLineWidth)
                {
                    _lines.Add(line);
                    line = new Line { Start = position };
                    // The new line only gets the current run's font metrics. Fonts used earlier
                    // count only on the lines they reached.
                    AddMetrics(line, font);
                }

                line.Pieces.Add(new Piece(text, font, run, line.WidthWithWhitespace, width));
                // Whitespace-only pieces widen WidthWithWhitespace but not Width. Example: "ab "
                // with ink 20 and full width 25 on an empty line gives Width 20 and
                // WidthWithWhitespace 25.
                if (text.Trim().Length > 0)
                    line.Width = line.WidthWithWhitespace + inkWidth;
                line.WidthWithWhitespace += width;
                line.Length += text.Length;
                position += text.Length;
            }
        }

        // A paragraph with no runs would leave a line of zero height, so the paragraph's own font
        // supplies the metrics.
        if (line.Pieces.Count == 0 && line.Ascent == 0)
            AddMetrics(line, FontOf(paragraph.Font));
        _lines.Add(line);

        foreach (Line l in _lines)
        {
            // A width of 1e6 or more counts as unbounded, leaving every line at the left. Example:
            // width 200 and line Width 150 give Offset 25 for Center and 50 for Right. An
            // overflowing line gets a negative room and shifts left.
            float room = maxLineWidth < 1e6f ? maxLineWidth - l.Width : 0;
            l.Offset = alignment switch
            {
                TextAlignment.Center => room / 2,
                TextAlignment.Right => room,
                _ => 0
            };
        }
    }

    private static void AddMetrics(Line line, SKFont font)
    {
        SKFontMetrics metrics = font.Metrics;
        // SkiaSharp reports ascent as negative, above the baseline, so the sign is flipped before
        // taking the maximum.
        line.Ascent = Math.Max(line.Ascent, -metrics.Ascent);
        line.Descent = Math.Max(line.Descent, metrics.Descent);
        line.CapHeight = Math.Max(line.CapHeight, metrics.CapHeight);
    }

    public int GetLineCount() => _lines.Count;

    public bool HasOverflowed(int index) => _lines[index].Width > _maxWidth;

    public TextLine CollapseLine(int index) => TextLine.Create(this, index, _version, true);

    public bool HasCollapsed(int index) => false;

    public int TextStart(int index) => _lines[index].Start;

    public int TextLength(int index) => _lines[index].Length;

    /// <summary>
    /// Line height is ascent plus descent with no extra leading, so lines stack with no gap between
    /// them.
    /// </summary>
    public float Height(int index) => _lines[index].Ascent + _lines[index].Descent;

    public float Width(int index, bool hasCollapsed) => hasCollapsed ? CollapsedWidth(index) : _lines[index].Width;

    public float WidthIncludingTrailingWhitespace(int index) => _lines[index].WidthWithWhitespace;

    public float Baseline(int index) => _lines[index].Ascent;

    /// <summary>
    /// Space above the capitals: the tallest ascent minus the tallest cap height, which may come
    /// from different fonts.
    /// </summary>
    public float WhiteSpaceTop(int index) => _lines[index].Ascent - _lines[index].CapHeight;

    public float WhiteSpaceBottom(int index) => _lines[index].Descent;

    /// <summary>
    /// A collapsed line never reports more than the layout width.
    /// </summary>
    public float CollapsedWidth(int index) => Math.Min(_lines[index].Width, _maxWidth);

    /// <summary>
    /// Position just past the line's last character. No characters are cut when collapsing; the
    /// line is only clipped when drawn.
    /// </summary>
    public int CollapsedEndIndex(int index) => _lines[index].Start + _lines[index].Length;

    /// <summary>
    /// The location is in dots. The canvas is scaled by the context's scale so text lands in device
    /// pixels, and Save/Restore keep that scale and any clip from affecting later drawing.
    /// </summary>
    public void Draw(int index, DrawingContext drawingContext, PointF location, TextLine collapsedLine)
    {
        var context = (SkiaDrawingContext)drawingContext;
        Line line = _lines[index];
        context.Canvas.Save();
        context.Canvas.Scale((float)context.ScaleX, (float)context.ScaleY);
        // A collapsed line is clipped to the layout width and the line height.
        if (collapsedLine != null)
            context.Canvas.ClipRect(new SKRect(location.X, location.Y, location.X + _maxWidth, location.Y + Height(index)));
        foreach (Piece piece in line.Pieces)
        {
            using SKPaint paint = context.NewPaint(SKPaintStyle.Fill, piece.Run.Font.Color);
            float x = location.X + line.Offset + piece.X;
            // All pieces share one baseline, the line top plus the tallest ascent, so mixed font
            // sizes line up.
            float y = location.Y + line.Ascent;
            context.Canvas.DrawText(piece.Text, x, y, piece.Font, paint);
            if (piece.Run.Font.Underline)
                context.Canvas.DrawRect(x, y + 1, piece.Width, Math.Max(1, piece.Font.Size / 15), paint);
        }

        context.Canvas.Restore();
    }

    public bool VerifyVersion(Guid guid) => guid == _version;
}
