/*
 * Holds a drawing entity made of several polylines that share one bounding box and one set of line
 * and fill settings. AddPolyLine grows the box to take in each new polyline and stores that
 * polyline relative to the box's top-left corner. The style setters hold the entity-level value
 * and push it to every stored polyline, and each raises a change notification only when the value
 * actually changes. The entity and its polylines are written by Serialize and read back by
 * Deserialize in the same fixed order, and Clone gives the new entity its own copies of the
 * polylines.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using PE.UDF.Enumerations;

namespace CymeNia.UDF
{
    public class PolyPolyLineEntity : EntityWithDynamicProperties, ISupportPolyline
    {
        /// <summary>
        /// Entity-level style values that the setters below copy to every stored polyline; m_Filled
        /// is kept false whenever m_Closed is false.
        /// </summary>
        protected bool m_Filled;
        protected bool m_Closed;
        protected bool m_IsLineRounded;
        protected double m_LineThickness;

        /// <summary>
        /// Polylines stored in coordinates relative to m_position; AddPolyLine keeps that origin at
        /// the top-left of all of them.
        /// </summary>
        private List<PolyLine> m_polyLines = new List<PolyLine>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public PolyPolyLineEntity()
        {
            m_typeId = new System.Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
            m_shapeTypeId = new System.Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");

            m_Filled = false;
            m_Closed = false;
            m_IsLineRounded = false;
            m_LineThickness = 0.01;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Puts the type id back after deserialization, using the same value the constructor
            // assigns.
            m_typeId = new System.Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
        }

        /// <summary>
        /// Gets collections of <see cref="PolyLine">polylines</see>
        /// </summary>
        public List<PolyLine> PolyLines
        {
            // The lock covers only the read of the reference; the caller gets the live list
            // itself, not a copy.
            get
            {
                lock (m_lockObj)
                {
                    return this.m_polyLines;
                }
            }
        }

        /// <summary>
        /// Adds a polyline and widens the bounding box to include it. Example: the box is at
        /// (10,10) with size 5x5 and the new polyline's top-left is (4,12) with size 3x1. The X
        /// offset is 6, so the origin moves to (4,10), existing polylines get AdjustPosition(6,0)
        /// and the width grows to 11. The new right edge 7 and bottom edge 13 fit inside 15 and 15,
        /// so the box stays 11x5.
        /// </summary>
        public void AddPolyLine(PolyLine newPolyLine)
        {
            lock (m_lockObj)
            {
                var pos = newPolyLine.GetTopLeftPosition();
                double deltaX = 0, deltaY = 0;
                double width = newPolyLine.Width;
                double height = newPolyLine.Height;

                if (m_polyLines.Count() == 0)
                {
                    // The first polyline sets the box and the style. IsClosed is set before
                    // IsFilled because SetFilled forces false while the entity is not closed.
                    this.m_position = pos;
                    this.m_height = height;
                    this.m_width = width;
                    this.IsClosed = newPolyLine.Closed;
                    this.IsFilled = newPolyLine.Filled;
                    this.BackColor = newPolyLine.FillColor;
                }
                else
                {
                    //Calculate delta X
                    if (pos.X < this.m_position.X)
                    {
                        deltaX = this.m_position.X - pos.X;
                        this.m_position.X = pos.X;
                    }

                    //Calculate delta Y
                    if (pos.Y < this.m_position.Y)
                    {
                        deltaY = this.m_position.Y - pos.Y;
                        this.m_position.Y = pos.Y;
                    }

                    // Stored polylines are moved by the amount the origin moved, so their absolute
                    // placement stays the same.
                    if (deltaX != 0 || deltaY != 0)
                    {
                        foreach (var polyline in m_polyLines)
                            polyline.AdjustPosition(deltaX, deltaY);
                    }

                    // Moving the origin left or up must not move the far edges, so the size grows
                    // by the same offset.
                    this.m_width += deltaX;
                    this.m_height += deltaY;

                    //Adjust width and height
                    var maxX = this.m_position.X + this.m_width;
                    var newMaxX = pos.X + width;
                    // Example: the box starts at x=0 with width 5 and the new polyline starts at
                    // x=3 with width 4. The right edge becomes 7, so the width becomes 7.
                    if (newMaxX > maxX) this.m_width += newMaxX - maxX;

                    var maxY = this.m_position.Y + this.m_height;
                    var newMaxY = pos.Y + height;
                    if (newMaxY > maxY) this.m_height += newMaxY - maxY;
                }

                // A single straight horizontal or vertical line has zero height or width, so a
                // small positive size is kept instead.
                if (this.m_width <= 0) this.m_width = 0.00001;
                if (this.m_height <= 0) this.m_height = 0.00001;
                // Converts the new polyline into coordinates relative to the possibly updated
                // origin before it is stored.
                newPolyLine.AdjustPosition(-m_position.X, -m_position.Y);

                this.m_polyLines.Add(newPolyLine);
            }
        }

        /// <summary>
        /// Builds a polyline from the points (at least two are required) and gives it the entity's
        /// current style, then adds it through AddPolyLine so the bounding box is updated.
        /// </summary>
        public void AddPolyLineByPoints(List<PointF> points)
        {
            if (points.Count < 2)
                throw new System.ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");

            var polyline = new PolyLine();
            for (int c = 0; c < points.Count; ++c)
            {
                polyline.Points.Add(points[c]);
            }

            polyline.Closed = this.IsClosed;
            polyline.Filled = this.IsFilled;
            polyline.Thickness = this.LineThickness;
            polyline.FillColor = this.BackColor;
            polyline.StrokeColor = this.ForeColor;

            this.AddPolyLine(polyline);
        }

        /// <summary>
        /// Scales each polyline under the lock, then lets the base class scale the entity itself
        /// outside the lock.
        /// </summary>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (m_lockObj)
            {
                foreach (var polyline in m_polyLines)
                    polyline.Resize(horizontalFactor, verticalFactor);
            }

            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// A plain auto-property: changing it raises no notification and nothing is passed to the
        /// polylines.
        /// </summary>
        public PE.UDF.Enumerations.FillRule FillRule { get; set; }

        /// <summary>
        /// True only when the entity holds exactly one polyline with exactly two points whose Y
        /// values are exactly equal; there is no tolerance.
        /// </summary>
        public bool IsHorizontalLine
        {
            get
            {
                if (PolyLines.Count == 1)
                {
                    if (PolyLines[0].Points.Count == 2 && PolyLines[0].Points[0].Y == PolyLines[0].Points[1].Y)
                        return true;
                }
                return false;
            }
        }

        public bool IsVerticalLine
        {
            get
            {
                if (PolyLines.Count == 1)
                {
                    if (PolyLines[0].Points.Count == 2 && PolyLines[0].Points[0].X == PolyLines[0].Points[1].X)
                        return true;
                }
                return false;
            }
        }

        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                var poly = new PolyPolyLineEntity();
                this.CopyFields(poly);

                return poly;
            }
        }

        /// <summary>
        /// Each polyline is cloned so the copy shares no polyline objects with the source. Styles
        /// go through the setters, which pass them to the cloned polylines, and IsClosed comes
        /// before IsFilled so a closed, filled source stays filled.
        /// </summary>
        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            var p = destination as PolyPolyLineEntity;
            if (p != null)
            {
                foreach (var polyline in m_polyLines)
                    p.m_polyLines.Add((PolyLine)polyline.Clone());

                p.FillRule = this.FillRule;
                p.IsClosed = this.IsClosed;
                p.IsFilled = this.IsFilled;
                p.LineThickness = this.LineThickness;
                p.IsLineRounded = this.IsLineRounded;
            }
        }

        public virtual bool IsFilled
        {
            get
            {
                return m_Filled;
            }
            set
            {
                SetFilled(value);
            }
        }

        public virtual bool IsLineRounded
        {
            get
            {
                return m_IsLineRounded;
            }
            set
            {
                SetIsLineRounded(value);
            }
        }

        public virtual bool IsClosed
        {
            get
            {
                return m_Closed;
            }
            set
            {
                SetClosed(value);
            }
        }

        public virtual double LineThickness
        {
            get
            {
                return m_LineThickness;
            }
            set
            {
                SetLineThickness(value);
            }
        }

        public override Color ForeColor
        {
            get
            {
                // When polylines exist, the first polyline's colour wins over the stored field.
                if (PolyLines.Count != 0)
                {
                    return PolyLines[0].StrokeColor;
                }

                return this.m_foreColor;
            }
            set
            {
                // The value is stored through the base class and also written to every polyline,
                // so the getter returns it afterwards.
                base.ForeColor = value;

                foreach (var polyline in PolyLines)
                {
                    polyline.StrokeColor = value;
                }
            }
        }

        public override Color BackColor
        {
            get
            {
                if (PolyLines.Count != 0)
                {
                    return PolyLines[0].FillColor;
                }

                return this.m_backColor;
            }
            set
            {
                base.BackColor = value;
                foreach (var polyline in PolyLines)
                {
                    polyline.FillColor = value;
                }
            }
        }

        private void SetClosed(bool closed)
        {
            lock (m_lockObj)
            {
                if (this.m_Closed != closed)
                {
                    this.m_Closed = closed;
                    foreach (var polyline in m_polyLines)
                    {
                        polyline.Closed = this.m_Closed;
                    }

                    this.NotifyPropertyChanged("Closed");
                    // When the entity opens, this clears the fill. m_Closed is already updated at
                    // this point, so SetFilled sees the new state. Reassigning the same value when
                    // closing changes nothing.
                    this.IsFilled = this.m_Closed ? this.IsFilled : false;
                }
            }
        }

        private void SetFilled(bool filled)
        {
            lock (m_lockObj)
            {
                // Fill is only allowed on closed shapes, so a request to fill an open entity is
                // turned into false.
                filled = this.m_Closed ? filled : false;
                if (this.m_Filled != filled)
                {
                    this.m_Filled = filled;
                    foreach (var polyline in m_polyLines)
                    {
                        polyline.Filled = this.m_Filled;
                    }

                    this.NotifyPropertyChanged("Filled");
                }
            }
        }

        private void SetIsLineRounded(bool isLineRounded)
        {
            lock (m_lockObj)
            {
                if (this.m_IsLineRounded != isLineRounded)
                {
                    this.m_IsLineRounded = isLineRounded;
                    foreach (var polyline in m_polyLines)
                    {
                        polyline.IsLineRounded = this.m_IsLineRounded;
                    }

                    this.NotifyPropertyChanged("IsLineRounded");
                }
            }
        }

        private void SetLineThickness(double lineThickness)
        {
            lock (m_lockObj)
            {
                if (this.m_LineThickness != lineThickness)
                {
                    this.m_LineThickness = lineThickness;
                    foreach (var polyline in m_polyLines)
                    {
                        polyline.Thickness = this.m_LineThickness;
                    }

                    this.NotifyPropertyChanged("LineThickness");
                }
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them. It assigns the fields directly,
        /// so the values are not pushed to the polylines and no notification is raised. Read
        /// polylines are appended to the existing list.
        /// </summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            int linesCount = reader.ReadInt32();
            for (int c = 0; c < linesCount; ++c)
            {
                var polyline = new PolyLine();
                polyline.Deserialize(reader, fileContext);
                this.m_polyLines.Add(polyline);
            }

            this.FillRule = (FillRule)reader.ReadInt32();
            this.m_Filled = reader.ReadBoolean();
            this.m_Closed = reader.ReadBoolean();
            this.m_IsLineRounded = reader.ReadBoolean();
            this.m_LineThickness = reader.ReadDouble();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);

            writer.Write(m_polyLines.Count);
            foreach (var polyline in m_polyLines)
            {
                polyline.Serialize(writer, fileContext);
            }

            // The fill rule is written as its integer value, and Deserialize casts it back to the
            // enumeration.
            writer.Write((int)this.FillRule);
            writer.Write(this.m_Filled);
            writer.Write(this.m_Closed);
            writer.Write(this.m_IsLineRounded);
            writer.Write(this.m_LineThickness);
        }
    }
}
