/*
 * Converts colors between MAUI's floating-point channels and System.Drawing's byte channels, in
 * both directions, keeping alpha.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Color = System.Drawing.Color;

namespace PE.LabelEditor.Mobile.ExtensionMethods
{
	[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Extensions")]
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed.")]
	[SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
	[DebuggerStepThrough]
	public static class ColorExtensions
	{
		public static Color ToCymeNiaColor(this Microsoft.Maui.Graphics.Color xamarinColor)
		{
			// Each 0–1 channel is scaled by 255 and truncated by the byte cast, so 0.5 gives 127,
			// not 128.
			return Color.FromArgb((byte)(xamarinColor.Alpha * 255d), (byte)(xamarinColor.Red * 255d), (byte)(xamarinColor.Green * 255d), (byte)(xamarinColor.Blue * 255d));
		}

		public static Microsoft.Maui.Graphics.Color ToMauiColor(this Color peColor)
		{
			// Byte channels are divided back to 0–1 floats; MAUI's constructor takes alpha last,
			// while FromArgb takes it first.
			return new Microsoft.Maui.Graphics.Color((float)peColor.R / 255, (float)peColor.G / 255, (float)peColor.B / 255, (float)peColor.A / 255);
		}
	}
}
