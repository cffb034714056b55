// Stand-in for Mono.Android's Android.Graphics.Typeface, over SkiaSharp's SKTypeface.
namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        internal Typeface(SkiaSharp.SKTypeface sk, TypefaceStyle style)
        {
            Sk = sk;
            Style = style;
        }

        internal SkiaSharp.SKTypeface Sk { get; }

        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0 || Sk.FontWeight >= 600;
        public bool IsItalic => (Style & TypefaceStyle.Italic) != 0 || Sk.IsItalic;

        /// <summary>A style asked for that the font itself lacks is drawn synthetically, as on Android.</summary>
        internal bool FakeBold => (Style & TypefaceStyle.Bold) != 0 && Sk.FontWeight < 600;
        internal bool FakeItalic => (Style & TypefaceStyle.Italic) != 0 && !Sk.IsItalic;

        public static Typeface Default { get; } = new Typeface(SkiaSharp.SKTypeface.Default, TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = Create(Default, TypefaceStyle.Bold);

        static SkiaSharp.SKFontStyle ToSk(TypefaceStyle style) => style switch
        {
            TypefaceStyle.Bold => SkiaSharp.SKFontStyle.Bold,
            TypefaceStyle.Italic => SkiaSharp.SKFontStyle.Italic,
            TypefaceStyle.BoldItalic => SkiaSharp.SKFontStyle.BoldItalic,
            _ => SkiaSharp.SKFontStyle.Normal,
        };

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            var baseFace = (family ?? Default).Sk;
            var face = SkiaSharp.SKFontManager.Default.MatchFamily(baseFace.FamilyName, ToSk(style)) ?? baseFace;
            return new Typeface(face, style);
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            // An unknown family gives the default family in the style asked for, as on Android
            var face = SkiaSharp.SKFontManager.Default.MatchFamily(familyName, ToSk(style)) ?? SkiaSharp.SKFontManager.Default.MatchFamily(null, ToSk(style));
            return new Typeface(face ?? SkiaSharp.SKTypeface.Default, style);
        }

        /// <summary>Throws for a file that holds no font, as Android does.</summary>
        public static Typeface CreateFromFile(string path)
        {
            var face = System.IO.File.Exists(path) ? SkiaSharp.SKTypeface.FromFile(path) : null;
            if (face == null)
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(face, TypefaceStyle.Normal);
        }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            using var stream = mgr.Open(path);
            var face = SkiaSharp.SKTypeface.FromStream(stream);
            if (face == null)
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(face, TypefaceStyle.Normal);
        }
    }
}
