/*
 * Builds a right-pointing block-arrow outline inside a rectangle as one polyline. GetArrowLine
 * takes stem points from BuildStem and head points from BuildHead, and turns the head with
 * RotateHead when the angle is non-zero. It then joins stem and head and scales the result into
 * the bounds.
 */
using System.Drawing;

using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using PointF = System.Drawing.PointF;

namespace PE.LabelEditor.Mobile.Tools
{
    internal static class ArrowHelper
    {
        public static PolyLine GetArrowLine(RectangleF bounds, double angle)
        {
            /*
                       TL   1
             stem      |    |
                       |    |6  head
                       |    ----
                       |    2   \
                   3   -------     ̶̵̴̷̲̬̻̳͌--̶̵̴̷̲̬̻̳͌   \4
                  BL   \     5   / BR
                        \------
                          TR    
                    
             **********************
                         
               TL    TR---1       
                     |    \      
                     |     \    2
                  3  ------/    
                 \            /
                   ----------
                   BL          BR   4                                  
            
            TL 0, BL 1, BR 2, TR 3
             */

            var stemWidth = bounds.Height * 0.25;
            var headWidth = bounds.Width * 0.40;
            var stemLength = bounds.Height - 2 * stemWidth;

            // For bounds (0,0,10,4), the stem is (5,3),(0,3),(0,1),(5,1) and the head is
            // (6,1),(6,0),(10,2),(6,4),(6,3).
            var stem = BuildStem(bounds, stemWidth);
            var head = BuildHead(bounds, stemWidth, headWidth);

            if (angle != 0)
            {
                RotateHead(angle, stem, head, stemLength);
            }

            var arrowLine = new PolyLine();

            arrowLine.Points.AddRange(stem);
            arrowLine.Points.AddRange(head);

            arrowLine.ScaleToFit(bounds);

            // A NaN coordinate collapses the result to one point at the bounds' location.
            if (arrowLine.Points.Any(point => double.IsNaN(point.X) || double.IsNaN(point.Y)))
                arrowLine.Points = new List<PointF> { bounds.Location };

            return arrowLine;
        }

        public static void RotateHead(double angle, List<PointF> stem, List<PointF> head, double stemWidth)
        {
            // Positive angles pivot on the stem's last (top-middle) point, and all other angles
            // pivot on its first (bottom-middle) point.
            PointF center = angle > 0 ? stem.Last() : stem.First();
            // angle·π/360 is half the angle in radians for an angle in degrees, so x is the miter
            // run of the outer stem edge: angle 90 with length 2 gives tan 45°·2 = 2.
            double x = Math.Tan((angle * Math.PI) / 360) * stemWidth;
            for (int i = 0; i < head.Count; i++)
            {
                head[i] = head[i].Rotate(center, -angle);
            }

            // The new corner goes on the stem edge opposite the pivot, placed so that in the
            // closed loop it falls between the head and that edge's stem point.
            if (angle > 0)
            {
                head.Add(new PointF((float)(stem.First().X + x), stem.First().Y));
            }
            else
            {
                head.Insert(0, new PointF((float)(stem.Last().X - x), stem.Last().Y));
            }
        }

        /// <summary>
        /// The second argument insets the inner corners from top and bottom, and the third is the
        /// head's depth back from bounds.Right.
        /// </summary>
        public static List<PointF> BuildHead(RectangleF bounds, double headWidth, double headLength)
        {
            var head = new List<PointF>
            {
                new PointF((float)(bounds.Right-headLength), (float)(bounds.Top + headWidth)),
                new PointF((float)(bounds.Right-headLength), (float)bounds.Top),
                new PointF((float)bounds.Right, (float)(bounds.Top+bounds.Height/2)),
                new PointF((float)(bounds.Right-headLength), (float)bounds.Bottom),
                new PointF((float)(bounds.Right-headLength), (float)(bounds.Bottom-headWidth))
            };

            return head;
        }

        /// <summary>
        /// The inset argument places the long edges away from top and bottom; the stem runs from
        /// bounds.Left to the horizontal middle, starting and ending at that middle.
        /// </summary>
        public static List<PointF> BuildStem(RectangleF bounds, double headWidth)
        {
            var stem = new List<PointF>()
            {
                new PointF((float)(bounds.Left+bounds.Width/2), (float)(bounds.Bottom - headWidth)),
                new PointF((float)bounds.Left, (float)(bounds.Bottom - headWidth)),
                new PointF((float)bounds.Left, (float)(bounds.Top + headWidth)),
                new PointF((float)(bounds.Left+bounds.Width/2), (float)(bounds.Top + headWidth))
            };

            return stem;
        }
    }
}
