/*
 * Draws one rich-text entity onto an Android canvas through a renderer. It wraps the canvas in a
 * drawing context and chooses colors and hint text from the enclosing label and the wiremark
 * state.
 */
using System.Linq;
using Android.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Platforms.Android;
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelEditor.Renderers.Droid;
using PE.Renderers;
using CymeNia.UDF;
using IRenderOverrides = PE.Renderers.IRenderOverrides;

namespace PE.LabelEditor.Mobile.Handlers
{
	public class RichTextViewHandler : CompositeBaseHandler<RichTextShape>
	{
		protected override void OnDraw(Canvas canvas)
		{
			// Nothing is drawn when there is no shape or no rich-text entity.
			if (_shape == null) return;
			var entity = base.VirtualView.UdfRichText;
			if (entity == null) return;
			// The renderer is looked up once by config type id and reused on later draws.
			_renderer ??= RendererFactory.GetRenderer(_shape.ConfigTypeId);

			// Without a Label ancestor, hint text is off and rendering falls back to Design mode.
			var labelElement = _shape.ParentOfType<Label>();

			IRenderOverrides renderOverrides = new RenderOverride
			{
				OverrideForeColor = entity.ForeColor,
				DrawHintText = labelElement?.DrawMode == DrawMode.Design,
				DrawTransparentBackground = true
			};

			// The context is sized to the canvas at the device's dpi and disposed after rendering;
			// the canvas is attached to it so the renderer draws onto this canvas.
			using (var dc = _dcFactory.CreateDrawingContext(canvas.Width, canvas.Height, _device.Display.Xdpi, _device.Display.Ydpi) as DroidDrawingContext)
			{
				dc.Canvas = canvas;

				// Lines numbered past the zone's last original text take the override color only
				// when some shape in the stacked group is selected and an override color is set.
				// The parent group must be a StackedTextShape, or the cast throws.
				if (entity.Parent is ZoneContainerEntity zone && zone.IsWiremarked)
				{
					if (((StackedTextShape)_shape.ParentGroup).Shapes.Any(s => s.IsSelected)
						&& entity.LineNumber > zone.LineNumberOfLastOriginalText
						&& StackedTextRenderer.OverrideWiremarkRichtextColor != null)
					{
						renderOverrides.OverrideRichTextColor = StackedTextRenderer.OverrideWiremarkRichtextColor.Value;
						renderOverrides.OverrideForeColor = StackedTextRenderer.OverrideWiremarkRichtextColor;
					}
				}
				_renderer
					.Render(
						dc,
						entity,
						labelElement?.DrawMode ?? DrawMode.Design,
						renderOverrides
					);
			}
		}

		public RichTextViewHandler()
		{
		}
	}
}
