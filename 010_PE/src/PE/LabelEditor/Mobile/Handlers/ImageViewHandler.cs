/*
 * Draws image shapes, telling the renderer to draw the actual image instead of a placeholder.
 */
using Android.Content;
using Android.Graphics;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;

namespace PE.LabelEditor.Mobile.Handlers
{
	public class ImageViewHandler : CompositeBaseHandler<ImageShape>
	{
		/// <summary>
		/// A new override object is built on each read.
		/// </summary>
		protected override RenderOverride RenderOverrides => new RenderOverride() { ImagePlaceholderMode = ImagePlaceholderMode.DrawImage };
		protected override void OnDraw(Canvas canvas)
		{
			// The renderer is looked up by the entity's type id on every draw, before the base
			// draw uses it.
			_renderer = RendererFactory.GetRenderer(_shape.LabelEntity.TypeId);
			base.OnDraw(canvas);
		}

		public ImageViewHandler()
		{
		}
	}

}
