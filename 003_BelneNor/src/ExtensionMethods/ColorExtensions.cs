/*
 * Compares two colors by their straight-line distance in RGB space, divided by the largest
 * possible distance, so the threshold is a fraction from 0 to 1.
 */
using System.Drawing;
using Color = System.Drawing.Color;

namespace BelneNor.ExtensionMethods
{
	public static class ColorExtensions
	{
		public static bool AreColorsSimilar(this Color rgbColor1, Color rgbColor2, double threshold = 0.05)
		{
			// This is the distance from black to white, about 441.67, so the default 0.05 allows a
			// distance of about 22 units.
			var rgbMaxDifference = Math.Sqrt((Math.Pow(255, 2) + Math.Pow(255, 2) + Math.Pow(255, 2)));
			var currentDifference = Math.Sqrt(Math.Pow(rgbColor1.R - rgbColor2.R, 2) + Math.Pow(rgbColor1.G - rgbColor2.G, 2) + Math.Pow(rgbColor1.B - rgbColor2.B, 2));
			var percentDifference = currentDifference / rgbMaxDifference;

			return percentDifference <= threshold;
		}
	}
}
