/*
 * Builds Android TextPaint and typeface contexts for UdfFont styles at a target DPI and keeps them
 * in a per-instance list for lookup. Typefaces are cached in a static dictionary shared by all
 * instances, while the list holds a cloned font and its FontStyleContext for each distinct style.
 * A caller trims the list, adds a paragraph's fonts, and then looks styles up. Trimming and
 * Dispose dispose the contexts but leave the typeface cache intact.
 */
using System;
using Android.Text;
using Android.Graphics;
using CymeNia.UDF;

using Color = Android.Graphics.Color;
using System.Collections.Generic;
using CymeNia.Logging;
using CymeNia.Common;
using PE.Fonts;
using CymeNia.Common.Framework.ExtensionMethods;
using PE.LabelEditor.Renderers.Droid;
using FontFile = PE.Fonts.FontFile;

namespace PE.TextRendering.Droid
{
    public class FontStylesMap : IDisposable
    {
        /// <summary>
        /// Cached copies of TypeFace objects that persist across proofing sessions
        ///  The key is the name of the font (font.ToString())
        /// </summary>
        private static readonly Dictionary<string, Typeface> _fontTypefaceCache = new Dictionary<string, Typeface>();

        /// <summary>
        /// This DPI converts UdfFont sizes to TextPaint sizes. It defaults to 160 when not given.
        /// </summary>
        private readonly float _targetDPI;
        /// <summary>
        /// The list is searched linearly using UdfFont.Equals. AddFontStyle keeps at most one entry
        /// per equal font.
        /// </summary>
        private readonly List<FontStylesMapItem> _fontStylesMap = new List<FontStylesMapItem>();

		private bool disposed = false;

		public FontStylesMap(float targetDPI = 160.0f)
        {
            _targetDPI = targetDPI;
        }

        /// <summary>
        /// Returns null for a null font. Otherwise it resolves a font file through IFontServices,
        /// falls back to the service's default font, and then falls back to a system typeface.
        /// </summary>
        public static FontStyleContext CreateFontStyleContext(UdfFont udfFont, float targetDpi)
        {
            if (udfFont == null)
            {
                return null;
            }

            // The size is treated as 1/96-inch units. For example, size 12 at 320 DPI gives 12 /
            // 96 × 320 = 40 pixels.
            double fRealsize = 1.0f * udfFont.Size / 96f;
            double fAltSize = fRealsize * targetDpi; // Convert to droid DPI from 96

            // Create a const FontFile Font Instead of the Actual
            FontFile fileFont = new FontFile
            {
                FullFontName = udfFont.FontFamily,
                FontFamily = udfFont.FontFamily,
                SupportsBold = udfFont.Bold,
                SupportsItalic = udfFont.Italic
            };

            // Get the alternate list of installed fonts
            IFontServices _fontServices = DI.Container.GetInstance<IFontServices>();

			// When no substitute is found, the service's default font is used and the substitution
			// is logged.
			FontFile f = _fontServices.GetSubstituteFont(fileFont);

			if (f == null)
			{
				ProxyLogger.Instance.Debug(typeof(FontStylesMap), $"Using default font {_fontServices.DefaultFont.FullFontName} in place of UDF font {udfFont.FontFamily}");

				f = _fontServices.DefaultFont;
			}

            Typeface typeface = null;
            string cacheKey = string.Empty;

            // Load the typeface from the Font Service, or from the cache
            if (f != null && _fontServices != null)
            {
                try
                {
                    // Bold and italic are copied onto the resolved font before ToString builds the
                    // cache key.
                    f.SupportsBold = udfFont.Bold;
                    f.SupportsItalic = udfFont.Italic;

                    cacheKey = f.ToString();

                    // Once cached, a typeface is reused for the rest of the process.
                    if (_fontTypefaceCache.ContainsKey(cacheKey))
                    {
                        typeface = _fontTypefaceCache[cacheKey];
                    }
                    else
                    {
                        typeface = _fontServices.LoadTypeface(f) as Typeface;
                        _fontTypefaceCache[cacheKey] = typeface;
                    }
                }
                catch (Exception ex)
                {
                    // A loading failure is only logged, which leaves typeface null so the
                    // system-font fallback below runs.
                    ProxyLogger.Instance.Error(typeof(FontStylesMap), ex, $"Exception {ex.Message} loading typeface from font: {f}.");
                }
            }

            // The fallback is cached under the family name, a dash and the style name, for example
            // a key ending in "-BoldItalic".
            if (typeface == null)
            {
                ProxyLogger.Instance.Debug(typeof(FontStylesMap), $"No typeface available. Using system font for UDF font {udfFont.FontFamily}");

                // Base typeface not found?
                var isBold = udfFont.Bold;
                var isItalic = udfFont.Italic;

                Android.Graphics.TypefaceStyle ts = TypefaceStyle.Normal;

                // Both flags give BoldItalic, one flag gives Bold or Italic, and neither gives
                // Normal.
                if (isBold && isItalic)
                {
                    ts = Android.Graphics.TypefaceStyle.BoldItalic;
                }
                else if (isBold)
                {
                    ts = Android.Graphics.TypefaceStyle.Bold;
                }
                else if (isItalic)
                {
                    ts = Android.Graphics.TypefaceStyle.Italic;
                }

                cacheKey = udfFont.FontFamily.ToString() + "-" + ts.ToString();

                if (_fontTypefaceCache.ContainsKey(cacheKey))
                {
                    typeface = _fontTypefaceCache[cacheKey];
                }
                else
                {
				    typeface = Typeface.Create(udfFont.FontFamily, ts);
                    _fontTypefaceCache[cacheKey] = typeface;
                }
            }

            // Identify the appropriate typeface to use
            var textPaint = new TextPaint(PaintFlags.SubpixelText) { Color = udfFont.Color.FromPEColor(), AntiAlias = true, StrokeWidth = 1, Hinting = PaintHinting.On, StrikeThruText = udfFont.StrikeOut, UnderlineText = udfFont.Underline, TextSize = (float)fAltSize, LinearText = true };

			// If the typeface lacks a requested italic, it is faked with a -0.25 skew.
			if (udfFont.Italic && typeface.IsItalic == false)
				textPaint.TextSkewX = -0.25f;

			// If the typeface lacks a requested bold, the paint's fake bold is turned on instead.
			if (udfFont.Bold && typeface.IsBold == false)
				textPaint.FakeBoldText = true;

			textPaint.SetTypeface(typeface);

            // The metrics are read after size and typeface are set, so they reflect both.
            var fontMetrics = textPaint.GetFontMetricsInt();

            return new FontStyleContext(textPaint, typeface, fontMetrics);
        }

        private static bool IsFontStyleEqual(UdfFont udfFontFirst, UdfFont udfFontSecond)
        {
            return udfFontFirst.Equals(udfFontSecond);
        }

        /// <summary>
        /// Null fonts and fonts equal to an existing entry are skipped. Otherwise the Clone()
        /// result, not the caller's instance, is stored and measured.
        /// </summary>
        private void AddFontStyle(UdfFont udfFont)
        {
            if (udfFont == null)
            {
                return;
            }

            foreach (var fontStylesMapItem in _fontStylesMap)
            {
                if (IsFontStyleEqual(udfFont, fontStylesMapItem.UdfFont))
                {
                    // No need to add an equal font
                    return;
                }
            }

            var udfFontClone = udfFont.Clone() as UdfFont;

            // Add the UDF Font and the FontStyleContext to the Font Style Map List.
            var fontStyleContext = CreateFontStyleContext(udfFontClone, _targetDPI);
            _fontStylesMap.Add(new FontStylesMapItem { UdfFont = udfFontClone, FontStyleContext = fontStyleContext });
        }

        /// <summary>
        /// The paragraph's own font is added first, then each run's font.
        /// </summary>
        public void AddFontStylesForParagraph(RichTextParagraph paragraph)
        {
            AddFontStyle(paragraph.Font);

            foreach (var richTextRun in paragraph.Runs)
            {
                AddFontStyle(richTextRun.Font);
            }
        }

        /// <summary>
        /// The whole list is cleared only when Count &gt;= count, so with 10 a list of 9 is kept
        /// and a list of 10 is cleared. Dispose errors are swallowed so that every context is
        /// attempted.
        /// </summary>
        public void TrimFontStyles(int count = 0)
        {
            if (_fontStylesMap == null)
            {
                return;
            }

            // Do not *trim the font styles, unless there's more than
            // count font styles.
            if (_fontStylesMap.Count < count)
            {
                return;
            }

            foreach (var fontStyleData in _fontStylesMap)
            {
                try
                {
                    fontStyleData.FontStyleContext?.Dispose();
                }
                catch
                {

                }
            }

            _fontStylesMap.Clear();
        }

        /// <summary>
        /// Returns the first equal entry's context, or null for a null font or no match.
        /// </summary>
        public FontStyleContext Lookup(UdfFont udfFont)
        {
            if (udfFont == null)
            {
                return null;
            }

            foreach (var fontStylesMapItem in _fontStylesMap)
            {
                if (IsFontStyleEqual(fontStylesMapItem.UdfFont, udfFont))
                {
                    return fontStylesMapItem.FontStyleContext;
                }
            }

            return null;
        }

		// This method looks up a font style of udfFont, but if that style is not found
		//  then try to find the udfFontAlt style.
		public FontStyleContext Lookup(UdfFont udfFont, UdfFont udfFontAlt, out UdfFont font)
        {
			// First look to see if the font style for udfFont, exists?
			var fontContext = Lookup(udfFont);

			// An out value of udfFont shows the primary style matched.
			if (fontContext != null)
			{
				font = udfFont;
				return fontContext;
			}

			// font is set to the alternate even if the alternate lookup also returns null.
			font = udfFontAlt;

            return Lookup(udfFontAlt);
		}

		/// <summary>
		/// TrimFontStyles(0) always clears, since Count is never below 0. The finally block marks
		/// the map disposed even if trimming throws.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			try
			{
				TrimFontStyles(0);
			}
			finally
			{
				// Mark as disposed.
				disposed = true;
			}
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// The finalizer runs the same trim path with disposing set to false.
		/// </summary>
		~FontStylesMap()
		{
			Dispose(false);
		}
    }
}
