using BelneNor.Helpers;
using PE.Fonts;
using FontFile = PE.Fonts.FontFile;

namespace BelneNor
{
    /// <summary>
    /// The fonts the app can draw with (the font cache) and the substitutes chosen for fonts it does not have
    /// (the font map: missing font -> font of the cache).
    /// </summary>
    public static class FontMapper
    {
        private static readonly object _lock = new object();
        private static readonly List<FontFile> _fontCache = new List<FontFile>();

        /// <summary>
        /// Thrown when a font is to be mapped and there is no font to map it to.
        /// </summary>
        public class NoReplacementFontException : Exception
        {
            public NoReplacementFontException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// A snapshot of the fonts in the cache.
        /// </summary>
        public static IEnumerable<FontFile> FontCache
        {
            get
            {
                lock (_lock)
                {
                    return _fontCache.ToList();
                }
            }
        }

        public static ObservableDictionary<FontFile, FontFile> FontMap { get; } = new ObservableDictionary<FontFile, FontFile>();

        /// <summary>
        /// The font drawn with when a font is neither in the cache nor mapped.
        /// </summary>
        public static FontFile DefaultFont { get; set; }

        /// <summary>
        /// Adds a font to the cache; a font that matches one already there (same names and styles) is not
        /// added again.
        /// </summary>
        public static void AddFontToFontCache(FontFile fontFile)
        {
            if (fontFile == null)
                return;

            lock (_lock)
            {
                if (!_fontCache.Any(f => f.MatchesFontFile(fontFile, true)))
                    _fontCache.Add(fontFile);
            }
        }

        /// <summary>
        /// The font of the cache that <paramref name="fontFile"/> names, else the font it is mapped to, else
        /// null. Without <paramref name="exactMatch"/> a shared full name or family is enough.
        /// </summary>
        public static FontFile GetCachedOrMappedFont(FontFile fontFile, bool exactMatch = false)
        {
            if (fontFile == null)
                return null;

            lock (_lock)
            {
                var cached = _fontCache.FirstOrDefault(f => f.MatchesFontFile(fontFile, true))
                             ?? (exactMatch ? null : _fontCache.FirstOrDefault(f => f.MatchesFontFile(fontFile, false)));
                if (cached != null)
                    return cached;
            }

            var mappedKey = FontMap.Keys.FirstOrDefault(k => k.MatchesFontFile(fontFile, true))
                            ?? (exactMatch ? null : FontMap.Keys.FirstOrDefault(k => k.MatchesFontFile(fontFile, false)));
            return mappedKey != null ? FontMap[mappedKey] : null;
        }

        /// <summary>
        /// Maps <paramref name="font"/> to <paramref name="replacement"/> (to its copy in the cache when the cache
        /// holds it), replacing an earlier mapping of the same font. With <paramref name="saveMap"/> the map is
        /// saved in the app settings.
        /// </summary>
        public static void AddOrReplaceFontMapping(FontFile font, FontFile replacement, bool saveMap = false)
        {
            if (font == null)
                throw new ArgumentNullException(nameof(font));

            if (replacement == null)
                throw new NoReplacementFontException($"No replacement font for {font.FullFontName}.");

            FontFile cachedReplacement;
            lock (_lock)
            {
                cachedReplacement = _fontCache.FirstOrDefault(f => f.MatchesFontFile(replacement, true)) ?? replacement;
            }

            var existingKey = FontMap.Keys.FirstOrDefault(k => k.MatchesFontFile(font, true));
            if (existingKey != null)
                FontMap.Remove(existingKey);

            FontMap[font] = cachedReplacement;

            if (saveMap)
                AppSettings.NotifyFontMapChanged(FontMap);
        }
    }
}
