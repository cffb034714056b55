/*
 * Float versions of the inch, point and screen-dot conversions, computed through the same display
 * properties and narrowed to float.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Extensions")]
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed.")]
	[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
	[DebuggerStepThrough]
	public static class FloatExtensions
	{
		public static float InchesToScreenDots(this float inches, bool scaleToDeviceDensity = true)
		{
			if (scaleToDeviceDensity)
			{
				// With scaling, the display's width calculation decides the result, narrowed to
				// float; without it, the result is inches times Xdpi.
				var width = DisplayProperties.Display.WidthRequestInInches(inches);
				return (float)width;
			}
			else return (float)(inches * DisplayProperties.Display.Xdpi);
		}

		public static float ScreenDotsToInches(this float dots, bool scaleToDeviceDensity = true)
		{
			// Inches are dots divided by Xdpi, multiplied by the display scale when scaling is on.
			var inches = dots / DisplayProperties.Display.Xdpi;
			if (scaleToDeviceDensity) inches *= DisplayProperties.Display.Scale;
			return (float)inches;
		}

		public static float PointsToScreenDots(this float points, bool scaleToDeviceDensity = true)
		{
			// The double literals make the 96/72 conversion run in double, e.g. 9 points gives 12,
			// before the scale is applied and the result is cast to float.
			var inches = points * 96d / 72d;
			if (scaleToDeviceDensity) inches *= DisplayProperties.Display.Scale;
			return (float)inches;
		}
	}
}
