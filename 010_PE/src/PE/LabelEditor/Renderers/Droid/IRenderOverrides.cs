/*
 * Per-draw overrides for the Android renderer. Most members are nullable, which leaves null
 * available as the unset state. Colors use System.Drawing.Color and the pen is an Android Paint.
 * The remaining members toggle or tune backgrounds, image placeholders, hint and template text,
 * opacity, cut outlines and a position offset.
 */
using CymeNia.UDF;
using System.Drawing;
using PE.Renderers;
using CymeNia.Common;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Renderers.Droid
{
    public interface IRenderOverrides
    {
        Color? OverrideForeColor { get; set; }

        Color? OverrideBackColor { get; set; }

        Color? OverrideRichTextColor { get; set; }

        bool? DrawTransparentBackground { get; set; }

        bool? MonochromizeImage { get; set; }

        PointF? PositionOffset { get; set; }

        Android.Graphics.Paint OverridePen { get; set; }

        bool? DrawEmptyTextRectangle { get; set; }

        bool? GrayTemplateObjects { get; set; }

        bool? DrawHintText { get; set; }

        double? Opacity { get; set; }

        ImagePlaceholderMode ImagePlaceholderMode { get; set; }

        IBitmapImage ImagePlaceholderSource { get; set; }

        RichTextRun ImageHintText { get; set; }

        bool? HideCutOutline { get; set; }

        FullColorBlackTextDwgMode? fullColorBlackTextDwgMode { get; set; }
    }
}
