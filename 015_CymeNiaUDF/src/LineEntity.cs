/*
 * Stores a two-point line as the entity's position plus two points relative to it; setting either
 * endpoint moves the position to the top-left corner of the pair's bounding box. Point1 and Point2
 * add the position back on read. Width and Height are derived from the relative points and cached
 * into the base fields, and their setters move one endpoint to reach the new extent. Resize scales
 * the relative points, Clone deep-copies them, and the serialized form is the thickness followed
 * by both relative points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CymeNia.UDF
{
    [Serializable]
    public class LineEntity : EntityWithDynamicProperties, ISupportPolyline
    {
        #region "members"
        /// <summary>
        /// Line width, starting at 0.01.
        /// </summary>
        private double m_lineThickness;

        // We use the m_points list in order to enable easy
        // future expansion to a multi-point line (this of course
        // will require it's own specific entity...).
        private List<PointF> m_points = new List<PointF>(2);
        #endregion

        #region "ctor"
        public LineEntity()
            : base()
        {
            m_typeId = new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3");
            m_shapeTypeId = new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3");
            // Two entries must exist from the start, because the point properties, Width, Height,
            // Resize and Deserialize index entries 0 and 1 directly.
            m_points.Add(new PointF(0, 0));
            m_points.Add(new PointF(0, 0));
            m_lineThickness = 0.01;
        }
        #endregion

        [System.Runtime.Serialization.OnDeserializedAttribute]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Sets the type id after runtime deserialization to the constructor's value.
            m_typeId = new Guid("013E87E5-604E-4e45-A7A4-F12DCC08DCA3");
        }

        #region "properties"

        public PointF Point1
        {
            get
            {
                lock (m_lockObj)
                {
                    // Absolute endpoint: relative point 0 plus the entity position.
                    PointF pt = new PointF(m_points[0].X + m_position.X, m_points[0].Y + m_position.Y);
                    return pt;
                }
            }
            set
            {
                // Point2 is read before the lock and kept fixed while Point1 moves. For example,
                // Point1 (5,1) with Point2 (2,3) puts the position at (2,1) and the relative
                // points at (3,0) and (0,2).
                PointF point2 = Point2;
                lock (m_lockObj)
                {
                    m_position = GetTopLeftPosition(value, point2);
                    m_points[0] = GetRelativePos(value, m_position);
                    m_points[1] = GetRelativePos(point2, m_position);
                    NotifyPropertyChanged("Point1");
                }
            }
        }
        public PointF Point2
        {
            get
            {
                lock (m_lockObj)
                {
                    PointF pt = new PointF(m_points[1].X + m_position.X, m_points[1].Y + m_position.Y);
                    return pt;
                }
            }
            set
            {
                // Mirror of the Point1 setter: the old Point1 stays fixed while the position and
                // both relative points are rebuilt around the new Point2.
                PointF point1 = Point1;
                lock (m_lockObj)
                {
                    m_position = GetTopLeftPosition(value, point1);
                    m_points[0] = GetRelativePos(point1, m_position);
                    m_points[1] = GetRelativePos(value, m_position);
                    NotifyPropertyChanged("Point2");
                }
            }
        }

        #region [overrides to manipulate points and relative points]
        public override double Height
        {
            get
            {
                lock (m_lockObj)
                {
                    // The extent is recomputed on every read and stored in m_height, so the base
                    // field follows the points.
                    m_height = Math.Abs(m_points[1].Y - m_points[0].Y);
                    return m_height;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != Math.Abs(m_points[1].Y - m_points[0].Y))
                    {
                        // The endpoint with the larger Y moves and the upper one stays fixed; on
                        // equal Y, Point1 moves. For example, Y values 0 and 3 with a new height
                        // of 5 move the second point to 5.
                        if (m_points[0].Y < m_points[1].Y)
                        {
                            PointF point2 = m_points[1];
                            point2.Y = (float)(m_points[0].Y + value);
                            m_points[1] = point2;
                        }
                        else
                        {
                            PointF point1 = m_points[0];
                            point1.Y = (float)(m_points[1].Y + value);
                            m_points[0] = point1;
                        }

                        m_height = value;
                        NotifyPropertyChanged("Height");
                    }
                }
            }
        }
        public override double Width
        {
            get
            {
                lock (m_lockObj)
                {
                    m_width = Math.Abs(m_points[1].X - m_points[0].X);
                    return m_width;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != Math.Abs(m_points[1].X - m_points[0].X))
                    {
                        // Same rule along X: the endpoint with the larger X moves, and on a tie
                        // Point1 moves.
                        if (m_points[0].X < m_points[1].X)
                        {
                            PointF pointh2 = m_points[1];
                            pointh2.X = (float)(m_points[0].X + value);
                            m_points[1] = pointh2;
                        }
                        else
                        {
                            PointF pointh1 = m_points[0];
                            pointh1.X = (float)(m_points[1].X + value);
                            m_points[0] = pointh1;
                        }

                        m_width = value;
                        NotifyPropertyChanged("Width");
                    }
                }
            }
        }

        /// <summary>
        /// Scales only the farther endpoint's coordinate on each axis, so the nearer endpoint and
        /// the position stay put. For example, relative points (0,0) and (3,2) with factors 2 and
        /// 0.5 become (0,0) and (6,1).
        /// </summary>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (m_lockObj)
            {
                PointF p1 = new PointF(m_points[0].X, m_points[0].Y);
                PointF p2 = new PointF(m_points[1].X, m_points[1].Y);

                if (m_points[0].X < m_points[1].X)
                {
                    p2.X = (float)(m_points[1].X * horizontalFactor);
                }
                else
                {
                    p1.X = (float)(m_points[0].X * horizontalFactor);
                }

                if (m_points[0].Y < m_points[1].Y)
                {
                    p2.Y = (float)(m_points[1].Y * verticalFactor);
                }
                else
                {
                    p1.Y = (float)(m_points[0].Y * verticalFactor);
                }

                m_points[0] = p1;
                m_points[1] = p2;

                // The cached extents are refreshed directly, and no change notification is raised
                // here.
                m_width = Math.Abs(m_points[1].X - m_points[0].X);
                m_height = Math.Abs(m_points[1].Y - m_points[0].Y);
            }
        }
        #endregion

        #endregion

        #region "methods"
        #region [clone methods]

        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                LineEntity entity = new LineEntity();
                CopyFields(entity);
                return entity;
            }
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            LineEntity clone = destination as LineEntity;
            if (clone != null)
            {
                // Points go into the clone's own list, so later edits to either line leave the
                // other alone.
                clone.m_points.Clear();
                foreach (PointF pt in m_points)
                    clone.m_points.Add(new PointF(pt.X, pt.Y));

                // Thickness goes through the property, so the clone raises LineThickness when the
                // value differs from its 0.01 default.
                clone.LineThickness = LineThickness;
            }
        }
        #endregion

        #region [helper methods]

        /// <summary>
        /// Offset of value from relativeTo.
        /// </summary>
        private PointF GetRelativePos(PointF value, PointF relativeTo)
        {
            lock (m_lockObj)
            {
                PointF pt = new PointF(value.X - relativeTo.X, value.Y - relativeTo.Y);
                return pt;
            }
        }

        /// <summary>
        /// Component-wise minimum, which need not be either input point; e.g. (5,1) and (2,3) give
        /// (2,1).
        /// </summary>
        private PointF GetTopLeftPosition(PointF pt1, PointF pt2)
        {
            lock (m_lockObj)
            {
                PointF pt = new PointF(0, 0);
                if (pt1.X < pt2.X)
                    pt.X = pt1.X;
                else
                    pt.X = pt2.X;

                if (pt1.Y < pt2.Y)
                    pt.Y = pt1.Y;
                else
                    pt.Y = pt2.Y;

                return pt;
            }
        }

        #endregion
        #endregion

        #region ISupportPolyline
        /// <summary>
        /// A single line is never filled, rounded or closed; these setters ignore the value.
        /// </summary>
        public virtual bool IsFilled
        {
            get { return false; }
            set { }
        }

        public virtual bool IsLineRounded
        {
            get { return false; }
            set { }
        }

        public virtual bool IsClosed
        {
            get { return false; }
            set { }
        }

        public virtual double LineThickness
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_lineThickness;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // Notifies only on a real change.
                    if (value != m_lineThickness)
                    {
                        m_lineThickness = value;
                        NotifyPropertyChanged("LineThickness");
                    }
                }
            }
        }

        #endregion

        #region IUdfSerializable

        override public void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            m_lineThickness = reader.ReadDouble();
            // Thickness and both relative points are read in the order Serialize writes them,
            // overwriting the two constructor entries in place.
            m_points[0] = reader.ReadPoint();
            m_points[1] = reader.ReadPoint();

        }
        override public void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write(m_lineThickness);
            writer.Write(m_points[0]);
            writer.Write(m_points[1]);
        }

        #endregion
    }
}
