/*
 * Draws a group shape on Android by handing the view's canvas to the renderer configured for the
 * shape. When the element changes, it resolves the device and the drawing-context factory from DI
 * and picks the renderer by ConfigTypeId. On each draw it wraps the canvas in a drawing context
 * sized to the canvas at the display DPI. It then renders the shape's label entity in the parent
 * label's draw mode.
 */
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using SharedCommonUtilities;
using Android.Content;
using Android.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Platform;

namespace PE.LabelEditor.Renderers.Droid
{
    public sealed class GroupViewRenderer : BaseViewRenderer<GroupShape>
    {
        private PE.LabelEditor.Mobile.Shapes.ShapeBase _shape;
        private IDevice _device;
        private IRenderer _renderer;
        private IDrawingContextFactory _dcFactory;

        public GroupViewRenderer(Context context) : base(context)
        {
            // Without this, Android skips OnDraw for the view group and nothing would be rendered.
            SetWillNotDraw(false);
        }

        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<GroupShape> e)
        {
            base.OnElementChanged(e);

            _device = CymeNia.Common.DI.Container.GetInstance<IDevice>();
            _shape = Element;

            _dcFactory = CymeNia.Common.DI.Container.GetInstance<IDrawingContextFactory>();

			// With no element, no renderer is chosen, and OnDraw then returns early.
			if (_shape != null)
				_renderer = RendererFactory.GetRenderer(_shape.ConfigTypeId);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (_shape == null || _renderer == null)
                return;

            // The label can be absent, in which case the draw mode falls back to Print below.
            var label = _shape.ParentOfType<Mobile.Label>();


            PE.Renderers.IRenderOverrides renderOverrides = new RenderOverride();
            // A fresh context is created for each draw and disposed when the draw ends.
            using (DrawingContext context = _dcFactory.CreateDrawingContext(canvas.Width, canvas.Height, _device.Display.Xdpi, _device.Display.Ydpi))
            {
                ((DroidDrawingContext)context).Canvas = canvas;
                _renderer.Render(context, _shape.LabelEntity, label?.DrawMode ?? DrawMode.Print, renderOverrides);
            }
        }
    }
}
