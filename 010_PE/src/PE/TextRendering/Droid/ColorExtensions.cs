/*
 * Converts a System.Drawing color to an Android color by copying the alpha, red, green and blue
 * channels unchanged.
 */
using Android.Graphics;
using Color = System.Drawing.Color;

namespace PE.TextRendering.Droid
{
    public static class ColorExtensions
    {
        public static Android.Graphics.Color FromPEColor(this Color peColor)
        {
            return new Android.Graphics.Color()
            {
                A = peColor.A,
                R = peColor.R,
                G = peColor.G,
                B = peColor.B
            };
        }
    }
}
