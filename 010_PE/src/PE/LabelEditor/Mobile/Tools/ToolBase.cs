/*
 * Common contract for drawing tools: turn a box in inches on a label into a shape, with optional
 * text.
 */
using System.Drawing;
using PE.LabelEditor.Mobile.Shapes;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
	public abstract class ToolBase : ITool
	{
		public abstract IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null);
	}
}
