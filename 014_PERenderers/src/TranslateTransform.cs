/*
 * A transform holding X and Y offsets fixed at construction; the PointF constructor forwards the
 * point's X and Y.
 */
namespace PE.Renderers
{
	public class TranslateTransform : Microsoft.Maui.Controls.Shapes.Transform
	{
		public double OffsetX { get; private set; }

		public double OffsetY { get; private set; }

		public TranslateTransform(double offsetX, double offsetY)
        {
			OffsetX = offsetX;
			OffsetY = offsetY;
        }

		public TranslateTransform(System.Drawing.PointF offset): this(offset.X, offset.Y)
		{
		}
	}
}
