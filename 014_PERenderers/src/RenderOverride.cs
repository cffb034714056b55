/*
 * Carries the per-render options that renderers read through IRenderOverrides: optional colours, a
 * pen, a position offset and drawing flags. A null colour override leaves the entity's own colour
 * in use. The four static print offsets are shared by every instance, so setting one affects all
 * later renders that read it.
 */
using System.Drawing;
using CymeNia.Common;
using CymeNia.UDF;

namespace PE.Renderers
{

    public class RenderOverride : IRenderOverrides
    {

        /// <summary>
        /// Added to the entity position, in the entity's own units, before print placement is
        /// scaled by 96.
        /// </summary>
        public static double PrintOffsetX
        {
            get;
            set;
        }

        public static double PrintOffsetY
        {
            get;
            set;
        }

        public static double PreviewPrintOffsetX
        {
            get;
            set;
        }

        public static double PreviewPrintOffsetY
        {
            get;
            set;
        }

        public Color? OverrideForeColor
        {
            get;
            set;
        }

        public Color? OverrideRichTextColor
        {
            get;
            set;
        }

        public Color? OverrideBackColor
        {
            get;
            set;
        }

        public bool? DrawTransparentBackground
        {
            get;
            set;
        }

        public bool? MonochromizeImage
        {
            get;
            set;
        }

        public PointF? PositionOffset
        {
            get;
            set;
        }

        public Pen OverridePen { get; set; }
        /// <summary>
        /// Unlike most members, these two have defaults, red and 2, so a fresh instance already
        /// draws the Design-mode error border.
        /// </summary>
        public Color? OverrideErrorBorderColor { get; set; } = Color.Red;
        public double? OverrideErrorBorderWidth { get; set; } = 2;
        public bool? DrawEmptyTextRectangle { get; set; }
        public bool? GrayTemplateObjects { get; set; }
        public bool? DrawHintText { get; set; }
        public bool? OverrideShowLinemodeLines { get; set; } = false;

        public double? Opacity { get; set; }

        public ImagePlaceholderMode ImagePlaceholderMode { get; set; }

        public IBitmapImage ImagePlaceholderSource { get; set; }

        public RichTextRun ImageHintText { get; set; }

        public bool? HideCutOutline { get; set; }
        public FullColorBlackTextDwgMode? FullColorBlackTextDwgMode { get; set; }
        public bool? BDrawGroupEntityCutElements { get; set; }

        public int? ColumnsPerSheet { get; set; }
        public double? MultiColumnLabelWidth { get; set; }

        /// <summary>
        /// Placeholder images default to the DrawX mode.
        /// </summary>
        public RenderOverride()
        {
            ImagePlaceholderMode = ImagePlaceholderMode.DrawX;
        }

    }
}
