/*
 * Holds an ordered list of points with stroke and fill settings for a polyline or polygon, with no
 * locking or change notification. Height and Width scan the points for their extent, and
 * AdjustPosition, Resize and ScaleToFit each build a new list and swap it in. Clone copies every
 * field, and Serialize and Deserialize share a fixed field order that ends in a count-prefixed
 * point list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CymeNia.UDF
{
    public class PolyLine : ICloneable, IUdfSerializable
    {
        #region [emeberts]
        private double m_thickness;
        private List<PointF> m_points = new List<PointF>();
        /// <summary>
        /// Defaults: not rounded, closed and filled, with an opaque black stroke and a transparent
        /// fill.
        /// </summary>
        private Boolean m_isLineRounded = false;
        private Boolean m_closed = true;
        private Boolean m_filled = true;
        protected Color m_strokeColor = Color.FromArgb(255, 0, 0, 0);
        protected Color m_fillColor = Color.Transparent;
        #endregion

        #region [ctor]
        public PolyLine()
        {
            m_thickness = 0.01;
        }
        #endregion

        #region [properties]
        /// <summary>
        /// Returns the live list, so callers can edit points in place; the setter swaps in the
        /// caller's list without copying it.
        /// </summary>
        public List<PointF> Points
        {
            get { return m_points; }
            set { m_points = value; }
        }
        public double Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
        }
        public Boolean IsLineRounded
        {
            get { return m_isLineRounded; }
            set { m_isLineRounded = value; }
        }
        public Boolean Closed
        {
            get { return m_closed; }
            set { m_closed = value; }
        }
        public Boolean Filled
        {
            get { return m_filled; }
            set { m_filled = value; }
        }
        public Color StrokeColor
        {
            get { return m_strokeColor; }
            set { m_strokeColor = value; }
        }
        public Color FillColor
        {
            get { return m_fillColor; }
            set { m_fillColor = value; }
        }

        public Double Height
        {
            get
            {
                // Extent of the Y values, e.g. 1, 4 and 2 give 3; an empty list gives 0.
                if (m_points.Count == 0) return 0;

                // The scan starts from fixed bounds of ±1000000 rather than from the first point.
                double min = 1000000;
                double max = -1000000;
                foreach (PointF pt in m_points)
                {
                    if (pt.Y < min) min = pt.Y;
                    if (pt.Y > max) max = pt.Y;
                }

                return max - min;
            }
        }

        public Double Width
        {
            get
            {
                // Same scan along X, giving max minus min.
                if (m_points.Count == 0) return 0;

                double minX = 1000000;
                double maxX = -1000000;
                foreach (PointF pt in m_points)
                {
                    if (pt.X < minX) minX = pt.X;
                    if (pt.X > maxX) maxX = pt.X;
                }

                return maxX - minX;
            }
        }

        #endregion

        #region [methods]

        /// <summary>
        /// Shifts every point by the offsets. The result is a new list, so a list taken earlier
        /// from Points keeps the old coordinates.
        /// </summary>
        public void AdjustPosition(Double xOffset, Double yOffset)
        {
            List<PointF> newPoints = new List<PointF>();
            foreach (PointF pt in m_points)
            {
                PointF newPt = new PointF((float)(pt.X + xOffset), (float)(pt.Y + yOffset));
                newPoints.Add(newPt);
            }

            m_points = newPoints;

        }

        /// <summary>
        /// Scales about the origin, not about the top-left point; e.g. (2,3) with factors 2 and 0.5
        /// becomes (4,1.5).
        /// </summary>
        public void Resize(double horizontalFactor, double verticalFactor)
        {
            List<PointF> newPoints = new List<PointF>();
            foreach (PointF pt in m_points)
            {
                PointF newPt = new PointF((float)(pt.X * horizontalFactor), (float)(pt.Y * verticalFactor));
                newPoints.Add(newPt);
            }

            m_points = newPoints;

        }

        /// <summary>
        /// Maps the current extent of the points onto bounds. An empty list throws, and a flat
        /// extent divides by zero.
        /// </summary>
        public void ScaleToFit(System.Drawing.RectangleF bounds)
        {
            double maxX = Points.Max((point) => point.X);
            double minX = Points.Min((point) => point.X);

            double maxY = Points.Max((point) => point.Y);
            double minY = Points.Min((point) => point.Y);

            // Example: X values from 1 to 3 mapped into bounds at X 10 with width 4 give a factor
            // of 2, so X 2 lands at 10 + (2 - 1) * 2 = 12.
            double xFactor = bounds.Width / (maxX - minX);
            double yFactor = bounds.Height / (maxY - minY);

            List<PointF> newPoints = new List<PointF>();

            foreach (PointF pt in m_points)
            {
                newPoints.Add(
                    new PointF((float)(bounds.X + (pt.X - minX) * xFactor),
                               (float)(bounds.Y + (pt.Y - minY) * yFactor)));
            }
            m_points = newPoints;
        }

        /// <summary>
        /// Takes the smallest X and the smallest Y separately, so the result need not be one of the
        /// points; an empty list returns Single.MaxValue for both.
        /// </summary>
        public PointF GetTopLeftPosition()
        {
            PointF pt = new PointF(Single.MaxValue, Single.MaxValue);
            foreach (PointF pts in m_points)
            {
                if (pts.X < pt.X) pt.X = pts.X;
                if (pts.Y < pt.Y) pt.Y = pts.Y;
            }

            return pt;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// The interface version forwards to the typed Clone.
        /// </summary>
        Object ICloneable.Clone()
        {
            return Clone();
        }

        public PolyLine Clone()
        {
            // Points are copied into the new object's own list, along with every style field.
            PolyLine pl = new PolyLine();
            foreach (PointF pt in m_points)
                pl.m_points.Add(new PointF(pt.X, pt.Y));
            pl.m_thickness = m_thickness;
            pl.m_closed = m_closed;
            pl.m_filled = m_filled;
            pl.m_fillColor = m_fillColor;
            pl.m_strokeColor = m_strokeColor;
            pl.m_isLineRounded = m_isLineRounded;
            return pl;
        }
        #endregion

        #region IUdfSerializable Members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            // Reads in exactly the order Serialize writes: thickness, closed, filled, stroke,
            // fill, rounded, then a count and that many points.
            m_thickness = reader.ReadDouble();
            m_closed = reader.ReadBoolean();
            m_filled = reader.ReadBoolean();
            m_strokeColor = reader.ReadColor();
            m_fillColor = reader.ReadColor();
            m_isLineRounded = reader.ReadBoolean();

            int count = reader.ReadInt32();
            // Existing points are cleared first, so reading into a used object replaces them
            // rather than appending.
            m_points.Clear();
            for (int i = 0; i < count; i++)
            {
                PointF pt = reader.ReadPoint();
                m_points.Add(pt);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            writer.Write(m_thickness);
            writer.Write(m_closed);
            writer.Write(m_filled);
            writer.Write(m_strokeColor);
            writer.Write(m_fillColor);
            writer.Write(m_isLineRounded);
            // The count goes before the points so the reader knows how many to read.
            writer.Write(m_points.Count);
            foreach (var point in m_points)
            {
                writer.Write(point);
            }
        }
        #endregion
    }
}
