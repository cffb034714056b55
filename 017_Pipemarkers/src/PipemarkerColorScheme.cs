/*
 * A value type pairing the ribbon and tape colors with their display names. ToString joins the two
 * names with a slash, so "Black" and "Yellow" give "Black/Yellow".
 */
using System.Drawing;

namespace Pipemarkers
{
    public struct PipemarkerColorScheme
    {
        public Color RibbonColor { get; set; }
        public string RibbonColorName { get; set; }
        public Color TapeColor { get; set; }
        public string TapeColorName { get; set; }

        public PipemarkerColorScheme(Color ribbonColor, string ribbonColorName, Color tapeColor, string tapeColorName)
        {
            RibbonColor = ribbonColor;
            RibbonColorName = ribbonColorName;
            TapeColor = tapeColor;
            TapeColorName = tapeColorName;
        }

        public override string ToString()
        {
            return $"{RibbonColorName}/{TapeColorName}";
        }
    }
}
