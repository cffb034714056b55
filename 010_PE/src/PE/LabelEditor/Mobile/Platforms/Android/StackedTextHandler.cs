/*
 * Draws a stacked-text shape on Android, replacing the base OnDraw with its own sizing. The
 * drawing context is sized from the shape's zone container entity in inches converted at device
 * DPI, or from the shape's region when there is no entity. On multi-column parts the context takes
 * the label width and the clip is widened to cover every column plus its gaps. The renderer is
 * fetched on each draw by the stacked-text group type id, not taken from ConnectHandler.
 */
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using PE.LabelEditor.Renderers.Droid;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace PE.LabelEditor.Mobile.Platforms.Android
{
    public class StackedTextHandler : BaseViewHandler<StackedTextShape>
    {
        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            double scaledWidth, scaledHeight;
            // A direct cast, so this is null only when LabelEntity is null.
            var zoneContainerEntity = (ZoneContainerEntity)_shape.LabelEntity;
            if (zoneContainerEntity != null)
            {
                scaledWidth = zoneContainerEntity.Width.InchesToDots(_device.Display.Xdpi);
                scaledHeight = zoneContainerEntity.Height.InchesToDots(_device.Display.Ydpi);
            }
            else
            {
                scaledWidth = _shape.Region.Width.InchesToDots(_device.Display.Xdpi);
                scaledHeight = _shape.Region.Height.InchesToDots(_device.Display.Ydpi);
            }
            var label = _shape.ParentOfType<Label>();
            
            // Column count and label width in dots are passed to the renderer so it can repeat the
            // content across columns.
            var renderOverride = new RenderOverride
            {
                ColumnsPerSheet = label.EditorSurfaceProperties.PartInfo.ColumnsPerSheet,
                MultiColumnLabelWidth = label.Width.ScreenDotsToInches(true).InchesToDots(),
            };

            var canvasWidth = canvas.Width;
            // For example, a 300 px canvas on a 3-column part with GapHorizontal 10 gets a clip
            // width of 300×3 + 10×3 = 930.
            if (renderOverride.ColumnsPerSheet > 1)
            {
                scaledWidth = label.Width;
                canvasWidth = canvasWidth * renderOverride.ColumnsPerSheet.Value + label.EditorSurfaceProperties.PartInfo.GapHorizontal * renderOverride.ColumnsPerSheet.Value;
            }

            using (var dc = _dcFactory.CreateDrawingContext(scaledWidth, scaledHeight, _device.Display.Xdpi, _device.Display.Ydpi))
            {
                var droidDrawingContext = (DroidDrawingContext)dc;
                droidDrawingContext.Canvas = canvas;
                // The canvas is attached first, then clipped to the widened width at full height
                // before rendering.
                canvas.ClipRect(new global::Android.Graphics.Rect(0, 0, canvasWidth, canvas.Height));

                var renderer = RendererFactory.GetRenderer(StackedTextShape.GroupTypeGuid);

                renderer.Render(dc, _shape.LabelEntity, label?.DrawMode ?? DrawMode.Design, renderOverride);

            }
        }
    }
}
