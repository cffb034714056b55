/*
 * Builds a right-pointing arrow outline as a PolyLine inside a rectangle, and can bend the head by
 * an angle. GetArrowLine sizes the parts from the bounds, takes the stem from BuildStem and the
 * head from BuildHead, and lets RotateHead change the head list in place. It then joins the stem
 * and head points, in that order, and scales the result to the bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;

namespace CymeNia.BuildUDF
{
    static class ArrowHelper
    {
        public static PolyLine GetArrowLine(RectangleF bounds, double angle)
        {
            // With bounds of 100×40, headWidth is 10, headLength is 40 and stemHeight is 20.
            var headWidth = bounds.Height*0.25;
            var headLength = bounds.Width * 0.4;
            var stemHeight = bounds.Height - 2f*headWidth;
            var stem = BuildStem(bounds, headWidth);
            var head = BuildHead(bounds, headWidth, headLength);
            // Without rotation the head keeps its five points. With rotation, RotateHead adds a
            // sixth.
            if (angle != 0)
            {
                RotateHead(angle, stem, head, stemHeight );
            }
            var result = new PolyLine();
            result.Points.AddRange(stem);
            result.Points.AddRange(head);
            result.ScaleToFit(bounds);
            // Any NaN coordinate replaces the whole line with one point at the top-left corner of
            // the bounds.
            if ( result.Points.Any( point => double.IsNaN( point.X ) || double.IsNaN( point.Y ) ) )
                result.Points = new List<PointF> { bounds.Location };
            return result;
        }

        /// <summary>
        /// The head turns about a stem corner. For a positive angle that is the stem's top-right
        /// corner, and otherwise its bottom-right corner. GetArrowLine passes the stem height as
        /// stemWidth.
        /// </summary>
        public static void RotateHead(double angle, List<PointF> stem, List<PointF> head, double stemWidth)
        {
            var origin = angle > 0 ? stem.Last() : stem.First();
            // For an angle in degrees, this is tan(angle/2) × stemHeight. With 90 and 20, the
            // shift is 20.
            var shift = Math.Tan(angle * Math.PI / 360) * stemWidth;
            for (var i = 0; i < head.Count; i++)
            {
                head[i] = head[i].Rotate(origin, -angle);
            }
            // The joint point is shifted along the opposite stem edge. It is added at the end or
            // at the start so the outline keeps its order.
            if (angle > 0)
            {
                head.Add(new PointF((float)(stem.First().X + shift), stem.First().Y));
            } else {
                head.Insert(0, new PointF((float) (stem.Last().X - shift), stem.Last().Y));
            }
        }

        /// <summary>
        /// With bounds of 100×40, the head is (60,10), (60,0), the tip (100,20), (60,40) and
        /// (60,30).
        /// </summary>
        public static List<PointF> BuildHead(RectangleF  bounds, double headWidth, double headLength)
        {
            var result = new List<PointF> {
                new PointF((float) (bounds.Right - headLength), (float) (bounds.Top + headWidth)),
                new PointF((float) (bounds.Right - headLength), (float) bounds.Top),
                new PointF((float) bounds.Right, (float) (bounds.Top + bounds.Height/2)),
                new PointF((float) (bounds.Right - headLength), (float) bounds.Bottom),
                new PointF((float) (bounds.Right - headLength), (float) (bounds.Bottom - headWidth)),
            };
            return result;
        }

        /// <summary>
        /// The stem covers the left half of the width and the middle rows. With bounds of 100×40 it
        /// is (50,30), (0,30), (0,10) and (50,10).
        /// </summary>
        public static List<PointF> BuildStem(RectangleF bounds,  double headWidth)
        {

            var result = new List<PointF>
            {
                new PointF((float)(bounds.Left + bounds.Width / 2), (float)(bounds.Bottom - headWidth)),
                new PointF((float)bounds.Left, (float)(bounds.Bottom - headWidth)),
                new PointF((float)bounds.Left, (float)(bounds.Top + headWidth)),
                new PointF((float)(bounds.Left + bounds.Width / 2), (float)(bounds.Top + headWidth)),
            };
            return result;
        }
    }
}
