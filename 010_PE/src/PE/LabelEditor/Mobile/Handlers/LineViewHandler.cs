/*
 * Declares view handlers for line and multi-polyline shapes, each inheriting all of its behavior
 * from the generic composite handler.
 */
using PE.LabelEditor.Mobile.Platforms.Android;
using PE.LabelEditor.Mobile.Shapes;

namespace PE.LabelEditor.Mobile.Handlers
{
	public class LineViewHandler : CompositeBaseHandler<LineShape>
	{
		public LineViewHandler()
		{
		}
	}

	public class PolyPolyLineViewHandler : CompositeBaseHandler<PolyPolyLineShape>
	{
		public PolyPolyLineViewHandler()
		{
		}
	}
}
