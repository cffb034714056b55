/*
 * Converts points between MAUI's double-based Point and System.Drawing's float-based PointF,
 * converts both types between inches and screen dots axis by axis, and compares PointF positions
 * after rounding. The aliases make Point mean the MAUI type and PointF the System.Drawing type
 * throughout.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Microsoft.Maui.Graphics;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Extensions")]
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed.")]
	[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
	[DebuggerStepThrough]
	public static class PointExtensions
	{
		public static Point ToMauiPoint(this PointF pePoint)
		{
			return new Point(pePoint.X, pePoint.Y);
		}

		/// <summary>
		/// Narrowing doubles to float can lose precision, so a round trip through PointF may not
		/// return the same Point.
		/// </summary>
		public static PointF ToCymeNiaPoint(this Point xamarinPoint)
		{
			return new PointF((float)xamarinPoint.X, (float)xamarinPoint.Y);
		}

		public static PointF InchesToScreenDots(this PointF pointInInches, bool scaleToDeviceDensity = true)
		{
			// Each axis goes through the float conversion, so both axes use the horizontal dpi and
			// the same scale setting.
			return new PointF(
				pointInInches.X.InchesToScreenDots(scaleToDeviceDensity),
				pointInInches.Y.InchesToScreenDots(scaleToDeviceDensity));
		}

		public static Point InchesToScreenDots(this Point pointInInches, bool scaleToDeviceDensity = true)
		{
			// The MAUI point's doubles go through the double overloads and are not narrowed to
			// float.
			return new Point(
				pointInInches.X.InchesToScreenDots(scaleToDeviceDensity),
				pointInInches.Y.InchesToScreenDots(scaleToDeviceDensity));
		}

		public static PointF ScreenDotsToInches(this PointF pointInDots, bool scaleToDeviceDensity = true)
		{
			return new PointF(
				pointInDots.X.ScreenDotsToInches(scaleToDeviceDensity),
				pointInDots.Y.ScreenDotsToInches(scaleToDeviceDensity));
		}

		public static Point ScreenDotsToInches(this Point pointInDots, bool scaleToDeviceDensity = true)
		{
			return new Point(
				pointInDots.X.ScreenDotsToInches(scaleToDeviceDensity),
				pointInDots.Y.ScreenDotsToInches(scaleToDeviceDensity));
		}

		public static bool AreRoundedPositionsEqual(this PointF point1, PointF point2, int decimalPlaces = 6)
		{
			// Rounding both points first makes near-equal positions match: 0.5000001 and 0.4999999
			// both round to 0.5 at six places.
			point1 = point1.RoundPostion(decimalPlaces);
			point2 = point2.RoundPostion(decimalPlaces);

			return point1 == point2;
		}

		public static PointF RoundPostion(this PointF position, int decimalPlaces = 6)
		{
			// Each coordinate is widened to double for Math.Round, which rounds midpoints to even
			// and throws for decimalPlaces outside 0 to 15, and is then narrowed back to float.
			return new PointF((float)Math.Round(position.X, decimalPlaces), (float)Math.Round(position.Y, decimalPlaces));
		}
	}
}
