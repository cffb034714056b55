/*
 * A brush of one System.Drawing colour, transparent unless one is given; the colour stays settable
 * afterwards.
 */
namespace PE.Renderers
{
    using System.Drawing;
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
            Color = System.Drawing.Color.Transparent;
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
