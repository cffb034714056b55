/*
 * Converts double lengths between inches, typographic points and screen dots using the shared
 * display's horizontal dpi, optionally applying its density scale.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Extensions")]
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed.")]
	[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
	[DebuggerStepThrough]
	public static class DoubleExtensions
	{
		public static double InchesToScreenDots(this double inches, bool scaleToDeviceDensity = true)
		{
			// With scaling, the display's own inch-to-width calculation decides the result;
			// without it, the result is inches times Xdpi, e.g. 2 inches at 160 dpi gives 320.
			if (scaleToDeviceDensity)
			{
				var width = DisplayProperties.Display.WidthRequestInInches(inches);
				return width;
			}
			else return inches * DisplayProperties.Display.Xdpi;
		}

		public static double ScreenDotsToInches(this double dots, bool scaleToDeviceDensity = true)
		{
			// Dots divided by Xdpi give inches, which are then multiplied by the display scale
			// when scaling is requested.
			var inches = dots / DisplayProperties.Display.Xdpi;
			if (scaleToDeviceDensity) inches *= DisplayProperties.Display.Scale;
			return inches;
		}

		public static double PointsToScreenDots(this double points, bool scaleToDeviceDensity = true)
		{
			// Points become 96-per-inch units (12 points gives 16) before any density scaling;
			// Xdpi is not used here.
			var inches = points * 96 / 72;
			if (scaleToDeviceDensity) inches *= DisplayProperties.Display.Scale;
			return inches;
		}
	}
}
