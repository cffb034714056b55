// Stand-in for Mono.Android's Android.Graphics.Paint, over SkiaSharp's SKPaint and SKFont.
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// A Java enum, bound as a class (so it can be disposed, as on a phone).
        /// </summary>
        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
            public static readonly Style FillAndStroke = new Style();

            private Style()
            {
            }
        }
        public enum Join { Miter = 0, Round = 1, Bevel = 2 }
        public enum Cap { Butt = 0, Round = 1, Square = 2 }
        public enum Align { Left = 0, Center = 1, Right = 2 }

        public class FontMetrics : Java.Lang.Object
        {
            public float Top { get; set; }
            public float Ascent { get; set; }
            public float Descent { get; set; }
            public float Bottom { get; set; }
            public float Leading { get; set; }
        }

        public class FontMetricsInt : Java.Lang.Object
        {
            public int Top { get; set; }
            public int Ascent { get; set; }
            public int Descent { get; set; }
            public int Bottom { get; set; }
            public int Leading { get; set; }
        }

        Style _style = Style.Fill;

        public Paint()
        {
        }

        /// <summary>
        /// Flags other than these three are dropped, while Android keeps every flag it is given.
        /// </summary>
        public Paint(PaintFlags flags)
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
            SubpixelText = (flags & PaintFlags.SubpixelText) != 0;
            LinearText = (flags & PaintFlags.LinearText) != 0;
        }

        public Paint(Paint paint)
        {
            // Hinting is not copied here, unlike Android's copy constructor.
            Color = paint.Color;
            StrokeWidth = paint.StrokeWidth;
            AntiAlias = paint.AntiAlias;
            TextSize = paint.TextSize;
            StrokeJoin = paint.StrokeJoin;
            StrokeCap = paint.StrokeCap;
            TextAlign = paint.TextAlign;
            _style = paint._style;
            PathEffectValue = paint.PathEffectValue;
            Typeface = paint.Typeface;
            TextScaleX = paint.TextScaleX;
            TextSkewX = paint.TextSkewX;
            FakeBoldText = paint.FakeBoldText;
            UnderlineText = paint.UnderlineText;
            StrikeThruText = paint.StrikeThruText;
            SubpixelText = paint.SubpixelText;
            LinearText = paint.LinearText;
        }

        public Color Color { get; set; } = Color.Black;
        /// <summary>
        /// Not passed to the font, so it does not change how text is drawn or measured.
        /// </summary>
        public PaintHinting Hinting { get; set; }
        public bool LinearText { get; set; }
        public bool SubpixelText { get; set; }
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public float TextSize { get; set; } = 12;
        public Join StrokeJoin { get; set; }
        public Cap StrokeCap { get; set; }
        public Align TextAlign { get; set; }
        public Typeface Typeface { get; set; }
        public float TextScaleX { get; set; } = 1;
        public float TextSkewX { get; set; }
        public bool FakeBoldText { get; set; }
        public bool UnderlineText { get; set; }
        public bool StrikeThruText { get; set; }
        public int Alpha { get => Color.A; set { var c = Color; c.A = (byte)value; Color = c; } }
        internal PathEffect PathEffectValue { get; private set; }

        public void SetStyle(Style style) => _style = style;
        public Style GetStyle() => _style;
        public PathEffect SetPathEffect(PathEffect effect) { PathEffectValue = effect; return effect; }
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
        public void SetARGB(int a, int r, int g, int b) => Color = new Color((byte)r, (byte)g, (byte)b, (byte)a);

        /// <summary>Linear and subpixel text (the paint's flags) measure and place glyphs at their exact widths, as on a phone;
        /// without them widths are whole pixels.</summary>
        internal SkiaSharp.SKFont ToSkFont()
        {
            var typeface = Typeface ?? Typeface.Default;
            return new SkiaSharp.SKFont(typeface.Sk, TextSize, TextScaleX, TextSkewX + (typeface.FakeItalic ? -0.25f : 0))
            {
                Embolden = FakeBoldText || typeface.FakeBold, LinearMetrics = LinearText, Subpixel = SubpixelText,
            };
        }

        internal SkiaSharp.SKPaint ToSk()
        {
            return new SkiaSharp.SKPaint
            {
                Color = Color.ToSk(),
                StrokeWidth = StrokeWidth,
                IsAntialias = AntiAlias,
                Style = _style == Style.Stroke ? SkiaSharp.SKPaintStyle.Stroke : _style == Style.FillAndStroke ? SkiaSharp.SKPaintStyle.StrokeAndFill : SkiaSharp.SKPaintStyle.Fill,
                StrokeJoin = StrokeJoin switch { Join.Round => SkiaSharp.SKStrokeJoin.Round, Join.Bevel => SkiaSharp.SKStrokeJoin.Bevel, _ => SkiaSharp.SKStrokeJoin.Miter },
                StrokeCap = StrokeCap switch { Cap.Round => SkiaSharp.SKStrokeCap.Round, Cap.Square => SkiaSharp.SKStrokeCap.Square, _ => SkiaSharp.SKStrokeCap.Butt },
                PathEffect = PathEffectValue?.Sk,
            };
        }

        public float MeasureText(string text) => MeasureText(text, 0, text.Length);

        public float MeasureText(string text, int start, int end)
        {
            using var font = ToSkFont();
            return font.MeasureText(text.Substring(start, end - start));
        }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using var font = ToSkFont();
            font.MeasureText(text.Substring(start, end - start), out var r);
            bounds.Set((int)Math.Floor(r.Left), (int)Math.Floor(r.Top), (int)Math.Ceiling(r.Right), (int)Math.Ceiling(r.Bottom));
        }

        /// <summary>
        /// Gives one width per glyph, which is one per code point, so a surrogate pair gives one
        /// entry; Android gives one per char, with 0 for the pair's second char.
        /// </summary>
        public int GetTextWidths(string text, float[] widths)
        {
            using var font = ToSkFont();
            var glyphs = font.GetGlyphs(text);
            var w = font.GetGlyphWidths(glyphs);
            Array.Copy(w, widths, Math.Min(w.Length, widths.Length));
            return w.Length;
        }

        public FontMetrics GetFontMetrics()
        {
            using var font = ToSkFont();
            var m = font.Metrics;
            return new FontMetrics { Top = m.Top, Ascent = m.Ascent, Descent = m.Descent, Bottom = m.Bottom, Leading = m.Leading };
        }

        public float GetFontMetrics(FontMetrics metrics)
        {
            var m = GetFontMetrics();
            if (metrics != null)
            {
                metrics.Top = m.Top; metrics.Ascent = m.Ascent; metrics.Descent = m.Descent; metrics.Bottom = m.Bottom; metrics.Leading = m.Leading;
            }
            return m.Descent - m.Ascent + m.Leading;
        }

        public FontMetricsInt GetFontMetricsInt()
        {
            var m = GetFontMetrics();
            return new FontMetricsInt
            {
                Top = (int)Math.Floor(m.Top), Ascent = (int)Math.Round(m.Ascent), Descent = (int)Math.Round(m.Descent),
                Bottom = (int)Math.Ceiling(m.Bottom), Leading = (int)Math.Round(m.Leading),
            };
        }

        public float FontSpacing => GetFontMetrics(null);
    }
}
