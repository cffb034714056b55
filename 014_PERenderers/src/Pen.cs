/*
 * Holds the stroke settings that renderers pass to drawing calls: brush, thickness, dash style and
 * line join. Each constructor starts from a solid dash and a miter join, and a copied pen gets its
 * own brush and dash objects.
 */
namespace PE.Renderers
{
    using System;
    using System.Drawing;
    using PE.UDF;

    public class Pen
    {
        public SolidColorBrush Brush { get; set; }
        public double Thickness { get; set; }
        public DashStyle DashStyle { get; set; }
        public Microsoft.Maui.Controls.Shapes.PenLineJoin LineJoin { get; set; }
        /// <summary>
        /// Leaves Brush null, so a brush must be assigned before the pen is drawn with.
        /// </summary>
        public Pen()
        {
            this.Thickness = 1;
            this.DashStyle = DashStyles.Solid;
            this.LineJoin = Microsoft.Maui.Controls.Shapes.PenLineJoin.Miter;
        }
        public Pen(Color color) : this(new SolidColorBrush(color), 1)
        {
        }
        public Pen(SolidColorBrush brush, double thickness)
        {
            this.Brush = brush;
            this.Thickness = thickness;
            this.DashStyle = DashStyles.Solid;
            this.LineJoin = Microsoft.Maui.Controls.Shapes.PenLineJoin.Miter;
        }
        /// <summary>
        /// A null source brush stays null, and a source dash style without a dash array leaves the
        /// solid default.
        /// </summary>
        public Pen(Pen pen)
            : this()
        {
            if (pen == null) throw new ArgumentNullException("pen");
            if(pen.Brush != null)
                this.Brush = new SolidColorBrush(pen.Brush.Color);
            this.Thickness = pen.Thickness;
            if(pen.DashStyle?.Dashes != null)
                this.DashStyle = new DashStyle(pen.DashStyle.Dashes);
            this.LineJoin = pen.LineJoin;
        }
    }
}
