/*
 * Tool contract that builds a shape on a label from bounds in inches, with optional default text.
 */
using PE.LabelEditor.Mobile.Shapes;
using Microsoft.Maui.Graphics;
using System.Drawing;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;

namespace PE.LabelEditor.Mobile.Tools
{
    public interface ITool
    {
        IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null);
    }
}
