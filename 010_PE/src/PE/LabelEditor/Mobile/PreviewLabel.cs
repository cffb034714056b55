/*
 * Shows one label as a fixed 98 x 56 thumbnail. CreateLabel builds the Label at its real size in
 * screen dots. ZoomToFit then picks one scale factor that fits its bounds inside the control less
 * LabelMargin on each side. The class is its own layout manager, reporting the fixed size once a
 * label exists and placing the scaled label centred horizontally at the top.
 */
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile
{
    public class PreviewLabel : Layout, ILayoutManager
    {
        private Label LabelInstance { get; set; }
        private Size LabelScaledSize { get; set; }
        private Size ControlSize => new Size(98, 56);
        private Size ControlSizeMinusMargins => new Size(ControlSize.Width - 2 * LabelMargin,
            ControlSize.Height - 2 * LabelMargin);

        /// <summary>
        /// Margin kept on each side during ZoomToFit; a new value takes effect only on the next
        /// ZoomToFit call.
        /// </summary>
        public int LabelMargin { get; set; }

        public PreviewLabel()
        {
            LabelScaledSize = new Size(ControlSize.Width, ControlSize.Height);
            LabelMargin = 4;
            BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"];
        }

        /// <summary>
        /// labelNumber is one-based here: it is reduced by one for the Label and the override
        /// lookup. Sizes follow LabelSurface's rules without the unprintable offsets.
        /// </summary>
        public void CreateLabel(int regionNumber, int labelNumber, IEditorSurface editorSurfaceProperties)
        {
            LabelInstance = new Label(regionNumber, labelNumber - 1, editorSurfaceProperties);
            LabelInstance.RefreshLabelShapes();
            double Width;

            double Height;
            var overridableLabelContent = editorSurfaceProperties.ActiveRegion.LabelContents.Find(labelNumber - 1);

            if (editorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
            {
                Width = (editorSurfaceProperties.PartInfo.Width / 10000.0).InchesToScreenDots();
                Height = (editorSurfaceProperties.PartInfo.Height / 10000.0).InchesToScreenDots();
                if (overridableLabelContent != null && overridableLabelContent.OverrideLabelLength.HasValue)
                {
					Height = (overridableLabelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
				}
			}
            else
            {
                Height = (editorSurfaceProperties.PartInfo.Width / 10000.0).InchesToScreenDots();
                Width = (editorSurfaceProperties.PartInfo.Height / 10000.0).InchesToScreenDots();
				if (overridableLabelContent != null && overridableLabelContent.OverrideLabelLength.HasValue)
				{
					Width = (overridableLabelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
				}
			}

			LabelInstance.WidthRequest = Width;
            LabelInstance.HeightRequest = Height;
            LabelInstance.IsClippedToBounds = false;

            LabelInstance.InputTransparent = true;
            // Scale is set before the Label is added, and shapes are refreshed again once it is a
            // child.
            ZoomToFit();
            Children.Add(LabelInstance);
            LabelInstance.RefreshLabelShapes();
        }

        /// <summary>
        /// Example: with margins of 4 the fit area is 90 x 48; a 180 x 60 label gives factors 0.5
        /// and 0.8, the smaller 0.5 is used, and the scaled size is 90 x 30.
        /// </summary>
        public void ZoomToFit()
        {
            if (LabelInstance is not null)
            {
                var w = LabelInstance.GetBoundsInDots().Width;
                var h = LabelInstance.GetBoundsInDots().Height;

                var wk = ControlSizeMinusMargins.Width / w;
                var hk = ControlSizeMinusMargins.Height / h;
                var k = wk <= hk ? wk : hk;

                // iOS scales about the centre, other platforms about the top-left corner.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    LabelInstance.AnchorX = 0.5;
                    LabelInstance.AnchorY = 0.5;
                }
                else
                {
                    LabelInstance.AnchorX = 0;
                    LabelInstance.AnchorY = 0;
                }

                LabelInstance.Scale = k;

                LabelScaledSize = new Size(w * k, h * k);
            }
        }

        public void Refresh()
        {
            LabelInstance.RefreshLabelShapes();
        }

        /// <summary>
        /// Ignores the constraints: the size is fixed once a label exists and zero before.
        /// </summary>
        public Size Measure(double widthConstraint, double heightConstraint)
        {
            if (LabelInstance is null)
                return Size.Zero;

            DesiredSize = ControlSize;
            return ControlSize;
        }

        /// <summary>
        /// Ignores the given bounds. Example: a 90-wide scaled label is placed at x = (98 - 90) / 2
        /// = 4, y = 0.
        /// </summary>
        public Size ArrangeChildren(Rect bounds)
        {
            if (LabelInstance is null)
                return Size.Zero;

            var labelBounds = new Rect((ControlSize.Width - LabelScaledSize.Width) / 2, 0,
                LabelScaledSize.Width, LabelScaledSize.Height);

            DesiredSize = labelBounds.Size;
            LabelInstance.Measure(double.PositiveInfinity, double.PositiveInfinity);
            LabelInstance.Arrange(labelBounds);
            return DesiredSize;
        }

        protected override ILayoutManager CreateLayoutManager() => this;
    }
}
