/*
 * Implements IRenderOverrides as a settable property bag for Android rendering. Every value starts
 * as null except ImagePlaceholderMode, which starts as DrawX. The nullable types let a caller
 * leave any single setting unset. The pen override is an Android Paint.
 */
namespace PE.LabelEditor.Renderers.Droid
{
    using PE.Renderers;
    using CymeNia.UDF;

    public class CustomOverrides : IRenderOverrides
    {
        #region IRenderOverrides

        public System.Drawing.Color? OverrideForeColor { get; set; }
        public System.Drawing.Color? OverrideRichTextColor { get; set; }
        public System.Drawing.Color? OverrideBackColor { get; set; }
        public bool? DrawTransparentBackground { get; set; }
        public bool? MonochromizeImage { get; set; }
        public System.Drawing.PointF? PositionOffset { get; set; }
        public Android.Graphics.Paint OverridePen { get; set; }
        public bool? DrawEmptyTextRectangle { get; set; }
        public bool? GrayTemplateObjects { get; set; }
        public bool? DrawHintText { get; set; }
        public double? Opacity { get; set; }
        /// <summary>
        /// Unlike the other properties, this one starts with a value rather than null.
        /// </summary>
        public ImagePlaceholderMode ImagePlaceholderMode { get; set; } = ImagePlaceholderMode.DrawX;
        public IBitmapImage ImagePlaceholderSource { get; set; }
        public RichTextRun ImageHintText { get; set; }
        public bool? HideCutOutline { get; set; }
        public CymeNia.Common.FullColorBlackTextDwgMode? fullColorBlackTextDwgMode { get; set; }

        #endregion
    }
}
