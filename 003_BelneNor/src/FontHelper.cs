using BelneNor.Data;
using CymeNia.Logging;
using PE.Fonts;
using CymeNia.UDF;
using FontFile = PE.Fonts.FontFile;

namespace BelneNor
{
    /// <summary>
    /// Fills the font cache of <see cref="FontMapper"/> at startup (the system's fonts, the fonts shipped with
    /// the app, the user's fonts) and brings back the saved font substitutes.
    /// </summary>
    public static class FontHelper
    {
        private static readonly string[] _fontExtensions = { ".ttf", ".otf", ".ttc" };

        public static void AddSystemFontsToFontCache()
        {
            foreach (var font in Common.GetInstance<IFontServices>().LoadSystemFonts())
            {
                FontMapper.AddFontToFontCache(font);
            }
        }

        /// <summary>
        /// A shipped font that cannot be read is left out and logged.
        /// </summary>
        public static async Task AddEmbeddedFontsToFontCache()
        {
            var fontServices = Common.GetInstance<IFontServices>();
            foreach (var font in EmbeddedFontFiles.FontFiles)
            {
                await AddHydratedFont(fontServices, font);
            }
        }

        /// <summary>
        /// Adds the font files (.ttf, .otf, .ttc) of <paramref name="folderPath"/>; a missing folder adds none.
        /// </summary>
        public static async Task AddFontsFromFolderToFontCache(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
                return;

            var fontServices = Common.GetInstance<IFontServices>();
            foreach (var path in Directory.GetFiles(folderPath)
                         .Where(p => _fontExtensions.Contains(Path.GetExtension(p), StringComparer.OrdinalIgnoreCase)))
            {
                await AddHydratedFont(fontServices, new FontFile { Path = path });
            }
        }

        /// <summary>
        /// Puts the substitutes saved in the app settings back into the font map.
        /// </summary>
        public static void RestoreFontMappings()
        {
            foreach (var mapping in AppSettings.SavedFontMappings)
            {
                try
                {
                    FontMapper.AddOrReplaceFontMapping(mapping.Key, mapping.Value);
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Warn(typeof(FontHelper), $"Saved font mapping for {mapping.Key?.FullFontName} not restored: {e.Message}");
                }
            }
        }

        /// <summary>
        /// The fonts the design's texts are written in that neither the font cache holds nor the font map
        /// substitutes (a shared family is enough), each once.
        /// </summary>
        public static IEnumerable<FontFile> GetUnmappedFonts(Design design)
        {
            return GetDesignFonts(design).Where(font => FontMapper.GetCachedOrMappedFont(font) == null).ToList();
        }

        /// <summary>
        /// The fonts the design's texts are written in (a text's runs, or the text's own font when it has no
        /// runs), each once (a shared family is the same font).
        /// </summary>
        public static IEnumerable<FontFile> GetDesignFonts(Design design)
        {
            var fonts = new List<FontFile>();
            var texts = design.Regions.SelectMany(r => r.LabelEntities.GetAllEntities()).OfType<RichTextEntity>();
            foreach (var document in texts.Select(t => t.Value).Where(d => d != null))
            {
                var runFonts = document.Paragraphs.SelectMany(p => p.Runs).Select(r => r.Font).ToList();
                foreach (var udfFont in runFonts.Count > 0 ? runFonts : new List<UdfFont> { document.Font })
                {
                    var font = udfFont?.CreateFontFileFromUdfFont();
                    if (font != null && !fonts.Any(f => f.MatchesFontFile(font, false)))
                    {
                        fonts.Add(font);
                    }
                }
            }

            return fonts;
        }

        /// <summary>
        /// The font file a UDF font names: its family, and whether it is bold or italic.
        /// </summary>
        public static FontFile CreateFontFileFromUdfFont(this UdfFont udfFont)
        {
            return new FontFile
            {
                FullFontName = udfFont.FontFamily,
                FontFamily = udfFont.FontFamily,
                SupportsBold = udfFont.Bold,
                SupportsItalic = udfFont.Italic
            };
        }

        private static async Task AddHydratedFont(IFontServices fontServices, FontFile font)
        {
            try
            {
                await fontServices.HydrateFontFileFromPath(font);
                if (!string.IsNullOrWhiteSpace(font.FullFontName) || !string.IsNullOrWhiteSpace(font.FontFamily))
                {
                    FontMapper.AddFontToFontCache(font);
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Warn(typeof(FontHelper), $"Font {font.Path} not added to the font cache: {e.Message}");
            }
        }
    }
}
