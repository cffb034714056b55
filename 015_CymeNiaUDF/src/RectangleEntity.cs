/*
 * Holds a rectangle entity that has a line thickness and a fill flag, and forwards position and
 * size handling to the base entity class. It is always closed and never rounded: those properties
 * are fixed and their setters do nothing. Changes to the thickness and fill flag happen under the
 * shared lock and raise a notification only when the value differs. The two values are written
 * after the base data and read back in the same order.
 */
using System;
using System.Runtime.Serialization;

namespace CymeNia.UDF
{
    public class RectangleEntity : EntityWithDynamicProperties, ISupportPolyline
    {
        private double m_thickness;
        private bool m_filled;

        public RectangleEntity()
        {
            m_typeId = new System.Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6");
            m_shapeTypeId = new System.Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6");
            m_thickness = 0.01;
            m_filled = false;
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Puts the type id back after deserialization, to the value set in the constructor.
            m_typeId = new System.Guid("2B0AA1D3-9929-4dca-8D3D-278440B6CAD6");
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (m_lockObj)
            {
                // Rejects negative scale factors with ArgumentException before the base class
                // resizes. A factor of zero is allowed.
                if (horizontalFactor < 0 || verticalFactor < 0)
                    throw new ArgumentException();
            }

            base.Resize(horizontalFactor, verticalFactor);
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            var rectangle = destination as RectangleEntity;
            if (rectangle != null)
            {
                // Copies go through the setters, so the destination raises change notifications
                // for values that differ from its defaults.
                rectangle.LineThickness = this.LineThickness;
                rectangle.IsFilled = this.IsFilled;
            }
        }

        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                var rectangle = new RectangleEntity();
                this.CopyFields(rectangle);

                return rectangle;
            }
        }

        public virtual bool IsFilled
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_filled;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_filled)
                    {
                        m_filled = value;
                        NotifyPropertyChanged("IsFilled");
                    }
                }
            }
        }

        /// <summary>
        /// Fixed at false; assignments are ignored.
        /// </summary>
        public virtual bool IsLineRounded
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Fixed at true, so the fill flag here never depends on the closed state.
        /// </summary>
        public virtual bool IsClosed
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public virtual double LineThickness
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_thickness;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_thickness)
                    {
                        m_thickness = value;
                        NotifyPropertyChanged("LineThickness");
                    }
                }
            }
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            // Must mirror Serialize: thickness as a double, then the fill flag. Fields are set
            // directly, so no notifications are raised.
            m_thickness = reader.ReadDouble();
            m_filled = reader.ReadBoolean();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);

            writer.Write(m_thickness);
            writer.Write(m_filled);
        }
    }
}
