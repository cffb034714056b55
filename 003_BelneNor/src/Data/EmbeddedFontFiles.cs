/*
 * Builds the list of embedded font files on first access and caches it in a static field for every
 * later read. Five base fonts are always listed. Android adds one more unless Common.IsELMLite is
 * set. Every other platform adds three condensed variants flagged for bold, italic, or both.
 */
using PE.Fonts;
using FontFile = PE.Fonts.FontFile;

namespace BelneNor.Data;

internal static class EmbeddedFontFiles
{
    private static List<FontFile> _fontFilesList;
    public static IEnumerable<FontFile> FontFiles
    {
        get
        {
            if (_fontFilesList != null)
            {
                return _fontFilesList;
            }
            _fontFilesList = new List<FontFile>
            {
                new() {IsEmbedded = true, Path = "Syranex Alpine.ttf"},
                new() {IsEmbedded = true, Path = "Syranex Alpine Bold.ttf"},
                new() {IsEmbedded = true, Path = "Syranex Fixed Width.ttf"},
                new() {IsEmbedded = true, Path = "Syranex Fixed Width Bold.ttf"},
                new() {IsEmbedded = true, Path = "Syranex Fixed Width Condensed.ttf"}
            };
            // The platform and lite checks run only once, because the list is cached after the
            // first access.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                if (!Common.IsELMLite)
                {
                    _fontFilesList.Add(new() {IsEmbedded = true, Path = "ARIALUNI.ttf"});
                }
            }
            else
            {
                _fontFilesList.Add(new() {IsEmbedded = true, SupportsBold = true, Path = "Syranex Fixed Width Condensed Bold.ttf"});
                _fontFilesList.Add(new() {IsEmbedded = true, SupportsItalic = true, Path = "Syranex Fixed Width Condensed Italic.ttf"});
                _fontFilesList.Add(new() {IsEmbedded = true, SupportsBold = true, SupportsItalic = true, Path = "Syranex Fixed Width Condensed Bold Italic.ttf"});
            }
            return _fontFilesList;
        }
    }
}
