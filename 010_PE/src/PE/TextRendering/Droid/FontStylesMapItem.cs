using Android.Text;
using PE.Fonts;
using CymeNia.UDF;
using Typeface = Android.Graphics.Typeface;

namespace PE.TextRendering.Droid
{
    /// <summary>
    /// For making maps of fontstylecontext lookup table
    /// </summary>
    class FontStylesMapItem
    {
        public UdfFont UdfFont { get; set; }

        public FontStyleContext FontStyleContext { get; set; }
    }
}
