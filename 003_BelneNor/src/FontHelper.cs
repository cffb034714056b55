using BelneNor.Data;
using CymeNia.Logging;
using PE.Fonts;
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
