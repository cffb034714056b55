/*
 * Line shape defined by two endpoints in System.Drawing PointF coordinates.
 */
using System.Drawing;

//Resources/Shapes/ILineShape.cs
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Shapes.Interfaces
{
    public interface ILineShape : IShape
    {
        PointF Point1 { get; set; }

        PointF Point2 { get; set; }
    }
}
