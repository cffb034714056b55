/*
 * Wraps one LabelSurface as a content view, rotates it about its centre or its top-left corner,
 * and reports the surface's cached measured size. In print preview of landscape parts the reported
 * width and height are swapped, with 6 added to the width.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PE.LabelEditor.Mobile
{
    public class LabelSurfaceView : ContentView
    {
        public LabelSurface? MainSurface => Content as LabelSurface;

        public SizeRequest MeasuredSize { get; private set; }

        private bool IsPrintPreview { get; set; }
        public LabelSurfaceView(CymeNia.UDF.Design design, int labelSurfaceNumber, IEditorSurface editorSurfaceProperties, bool isPrintPreview)
        {
            Content = new LabelSurface(design, labelSurfaceNumber, editorSurfaceProperties);
            IsPrintPreview = isPrintPreview;
        }

        /// <summary>
        /// Rotation pivots about the centre here; RotateFromTopLeft pivots about the top-left
        /// corner.
        /// </summary>
        public void RotateAroundCenter(int rotation)
        {
            Content.AnchorX = 0.5;
            Content.AnchorY = 0.5;
            Content.Rotation = rotation;
        }

        public void RotateFromTopLeft(int rotation)
        {
            Content.AnchorX = 0;
            Content.AnchorY = 0;
            Content.Rotation = rotation;
        }

        /// <summary>
        /// Returns an empty size when no visible surface exists. Measuring the surface first
        /// refreshes its MeasuredSize, which is then copied; a 220 x 120 surface in landscape
        /// preview reports 126 x 220.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var mainSurface = MainSurface;
            if (mainSurface is null || !mainSurface.IsVisible)
                return default;

            mainSurface.Measure(double.PositiveInfinity, double.PositiveInfinity);
            MeasuredSize = mainSurface.MeasuredSize;

            if (IsPrintPreview && mainSurface.EditorSurfaceProperties.PartInfo.OutputOrientation == CymeNia.LabelPartsDB.LabelOutputOrientation.Landscape)
            {
                MeasuredSize = new SizeRequest(new Size(MeasuredSize.Request.Height + 6, MeasuredSize.Request.Width));
            }
            return MeasuredSize;
        }
    }
}
