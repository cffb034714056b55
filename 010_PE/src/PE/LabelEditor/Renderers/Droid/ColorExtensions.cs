/*
 * Converts a System.Drawing color to an Android color, copying alpha, red, green and blue
 * unchanged.
 */
using System.Drawing;

namespace PE.LabelEditor.Renderers.Droid
{
    public static class ColorExtensions
    {
        public static Android.Graphics.Color FromPEColor(this System.Drawing.Color peColor)
        {
            return new Android.Graphics.Color { A = peColor.A, R = peColor.R, G = peColor.G, B = peColor.B };
        }
    }
}
