/*
 * Per-call settings that change how a renderer draws an entity, such as colours, opacity, pen,
 * position offset, hint text and image placeholders; most are nullable, so a caller sets only what
 * it needs.
 */
using CymeNia.UDF;
using CymeNia.Common;
using System.Drawing;

namespace PE.Renderers;

public interface IRenderOverrides
{
	Color? OverrideForeColor { get; set; }

	Color? OverrideBackColor { get; set; }

	Color? OverrideRichTextColor { get; set; }

	bool? DrawTransparentBackground { get; set; }

	bool? MonochromizeImage { get; set; }

	PointF? PositionOffset { get; set; }

	Pen OverridePen { get; set; }

	bool? DrawEmptyTextRectangle { get; set; }

	bool? GrayTemplateObjects { get; set; }

	bool? DrawHintText { get; set; }

	double? Opacity { get; set; }

	/// <summary>
	/// Flags, so modes combine, e.g. DrawX | DrawHintText.
	/// </summary>
	ImagePlaceholderMode ImagePlaceholderMode { get; set; }

	IBitmapImage ImagePlaceholderSource { get; set; }

	RichTextRun ImageHintText { get; set; }

	bool? HideCutOutline { get; set; }

	FullColorBlackTextDwgMode? FullColorBlackTextDwgMode { get; set; }

	bool? BDrawGroupEntityCutElements { get; set; }

	Color? OverrideErrorBorderColor { get; set; }

	double? OverrideErrorBorderWidth { get; set; }

	bool? OverrideShowLinemodeLines { get; set; }

	int? ColumnsPerSheet { get; set; }

	double? MultiColumnLabelWidth { get; set; }
}
