using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// Base of every object placed on a label: text, barcodes, images, lines, shapes, groups and
    /// zone containers. Position, Width and Height are in inches, Position being the top-left
    /// corner before rotation. One entity instance may stand on several labels of its region; the
    /// label contents it stands on are its <see cref="Contents"/>.
    /// </summary>
    public abstract class EntityBase : IUdfSerializable, ICloneable, INotifyPropertyChanged
    {
        protected readonly object m_lockObj = new object();

        protected Guid m_typeId;
        protected Guid m_shapeTypeId;
        protected PointF m_position;
        protected double m_width;
        protected double m_height;
        protected double m_rotation;
        protected PositionPoint m_rotationAnchorPoint = PositionPoint.Center;
        protected Color m_foreColor = Color.FromArgb(255, 0, 0, 0);
        protected Color m_backColor = Color.FromArgb(0, 255, 255, 255);
        protected bool m_canMove = true;
        protected bool m_canPrint = true;
        protected bool m_canSelect = true;
        protected bool m_canResize = true;
        protected bool m_isLocked;
        protected ResizeHandleType m_resizePattern = ResizeHandleType.Both;
        protected bool m_isInGroup;
        protected double m_zOrder;
        protected bool m_canCut;
        protected bool m_canShowOnScreen = true;
        protected bool m_drawBorder;
        protected Color m_borderColor = Color.FromArgb(255, 0, 0, 0);
        protected double m_borderWidth = 1;
        private bool m_hasError;

        private Guid m_id;
        private string m_name = string.Empty;
        private bool m_isTemplate;
        private Guid m_templateObjectId;
        private Region m_parentRegion;
        private readonly List<LabelContent> m_contents = new List<LabelContent>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected EntityBase()
        {
            m_id = Guid.NewGuid();
        }

        #region Identity

        /// <summary>
        /// Unique within a design. A clone gets an ID of its own.
        /// </summary>
        public Guid ID
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    m_id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// Identifies the entity class; EntityFactory creates the class from it.
        /// </summary>
        public Guid TypeId
        {
            get { return m_typeId; }
        }

        /// <summary>
        /// Identifies the tool the entity was made with, so several tools can share one class.
        /// </summary>
        public Guid ShapeTypeId
        {
            get { return m_shapeTypeId; }
            set { m_shapeTypeId = value; }
        }

        public string Name
        {
            get { lock (m_lockObj) { return m_name; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_name != value)
                    {
                        m_name = value;
                        NotifyPropertyChanged("Name");
                    }
                }
            }
        }

        #endregion

        #region Geometry

        public virtual PointF Position
        {
            get { lock (m_lockObj) { return m_position; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_position != value)
                    {
                        m_position = value;
                        NotifyPropertyChanged("Position");
                    }
                }
            }
        }

        public virtual double Width
        {
            get { lock (m_lockObj) { return m_width; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_width != value)
                    {
                        m_width = value;
                        NotifyPropertyChanged("Width");
                    }
                }
            }
        }

        public virtual double Height
        {
            get { lock (m_lockObj) { return m_height; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_height != value)
                    {
                        m_height = value;
                        NotifyPropertyChanged("Height");
                    }
                }
            }
        }

        /// <summary>
        /// Clockwise rotation in degrees about <see cref="RotationAnchor"/>.
        /// </summary>
        public double Rotation
        {
            get { lock (m_lockObj) { return m_rotation; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_rotation != value)
                    {
                        m_rotation = value;
                        NotifyPropertyChanged("Rotation");
                    }
                }
            }
        }

        public PositionPoint RotationAnchor
        {
            get { lock (m_lockObj) { return m_rotationAnchorPoint; } }
        }

        /// <summary>
        /// A null anchor leaves the current one in place.
        /// </summary>
        public void SetRotationAnchorPoint(PositionPoint? anchorPoint)
        {
            if (!anchorPoint.HasValue)
                return;

            lock (m_lockObj)
            {
                if (m_rotationAnchorPoint != anchorPoint.Value)
                {
                    m_rotationAnchorPoint = anchorPoint.Value;
                    NotifyPropertyChanged("RotationAnchor");
                }
            }
        }

        /// <summary>
        /// Scales the size by the factors. The position stays where it is.
        /// </summary>
        public virtual void Resize(double horizontalFactor, double verticalFactor)
        {
            Width = Width * horizontalFactor;
            Height = Height * verticalFactor;
        }

        /// <summary>
        /// Turns the entity by <paramref name="angle"/> degrees about <paramref name="center"/>:
        /// its centre moves around that point and the angle is added to its rotation.
        /// </summary>
        public void Rotate(PointF center, double angle)
        {
            double radians = angle * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);

            PointF position = Position;
            double width = Width;
            double height = Height;
            double centerX = position.X + width / 2.0 - center.X;
            double centerY = position.Y + height / 2.0 - center.Y;
            double newCenterX = center.X + centerX * cos - centerY * sin;
            double newCenterY = center.Y + centerX * sin + centerY * cos;

            Position = new PointF((float)(newCenterX - width / 2.0), (float)(newCenterY - height / 2.0));
            Rotation = ((Rotation + angle) % 360.0 + 360.0) % 360.0;
        }

        #endregion

        #region Appearance and behaviour

        public virtual Color ForeColor
        {
            get { lock (m_lockObj) { return m_foreColor; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_foreColor != value)
                    {
                        m_foreColor = value;
                        NotifyPropertyChanged("ForeColor");
                    }
                }
            }
        }

        public virtual Color BackColor
        {
            get { lock (m_lockObj) { return m_backColor; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_backColor != value)
                    {
                        m_backColor = value;
                        NotifyPropertyChanged("BackColor");
                    }
                }
            }
        }

        public bool CanMove
        {
            get { lock (m_lockObj) { return m_canMove; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canMove != value)
                    {
                        m_canMove = value;
                        NotifyPropertyChanged("CanMove");
                    }
                }
            }
        }

        public bool CanPrint
        {
            get { lock (m_lockObj) { return m_canPrint; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canPrint != value)
                    {
                        m_canPrint = value;
                        NotifyPropertyChanged("CanPrint");
                    }
                }
            }
        }

        public bool CanSelect
        {
            get { lock (m_lockObj) { return m_canSelect; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canSelect != value)
                    {
                        m_canSelect = value;
                        NotifyPropertyChanged("CanSelect");
                    }
                }
            }
        }

        public bool CanResize
        {
            get { lock (m_lockObj) { return m_canResize; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canResize != value)
                    {
                        m_canResize = value;
                        NotifyPropertyChanged("CanResize");
                    }
                }
            }
        }

        public bool IsLocked
        {
            get { lock (m_lockObj) { return m_isLocked; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isLocked != value)
                    {
                        m_isLocked = value;
                        NotifyPropertyChanged("IsLocked");
                    }
                }
            }
        }

        public ResizeHandleType ResizePattern
        {
            get { lock (m_lockObj) { return m_resizePattern; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_resizePattern != value)
                    {
                        m_resizePattern = value;
                        NotifyPropertyChanged("ResizePattern");
                    }
                }
            }
        }

        /// <summary>
        /// Set on the members of a group entity.
        /// </summary>
        public bool IsInGroup
        {
            get { lock (m_lockObj) { return m_isInGroup; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isInGroup != value)
                    {
                        m_isInGroup = value;
                        NotifyPropertyChanged("IsInGroup");
                    }
                }
            }
        }

        /// <summary>
        /// Drawing order on the label: lower values are drawn first, so behind the others.
        /// </summary>
        public double ZOrder
        {
            get { lock (m_lockObj) { return m_zOrder; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_zOrder != value)
                    {
                        m_zOrder = value;
                        NotifyPropertyChanged("ZOrder");
                    }
                }
            }
        }

        /// <summary>
        /// A cutter cuts along the entity's outline (kiss cut on die-cuttable supplies).
        /// </summary>
        public bool CanCut
        {
            get { lock (m_lockObj) { return m_canCut; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canCut != value)
                    {
                        m_canCut = value;
                        NotifyPropertyChanged("CanCut");
                    }
                }
            }
        }

        /// <summary>
        /// False hides the entity in the editor's design view; it is still printed and previewed.
        /// </summary>
        public bool CanShowOnScreen
        {
            get { lock (m_lockObj) { return m_canShowOnScreen; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_canShowOnScreen != value)
                    {
                        m_canShowOnScreen = value;
                        NotifyPropertyChanged("CanShowOnScreen");
                    }
                }
            }
        }

        /// <summary>
        /// Draws a frame of <see cref="BorderColor"/> and <see cref="BorderWidth"/> (dots) around the entity.
        /// </summary>
        public bool DrawBorder
        {
            get { lock (m_lockObj) { return m_drawBorder; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_drawBorder != value)
                    {
                        m_drawBorder = value;
                        NotifyPropertyChanged("DrawBorder");
                    }
                }
            }
        }

        /// <summary>
        /// The colour of the frame <see cref="DrawBorder"/> draws.
        /// </summary>
        public Color BorderColor
        {
            get { lock (m_lockObj) { return m_borderColor; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_borderColor != value)
                    {
                        m_borderColor = value;
                        NotifyPropertyChanged("BorderColor");
                    }
                }
            }
        }

        /// <summary>
        /// The thickness, in dots, of the frame <see cref="DrawBorder"/> draws.
        /// </summary>
        public double BorderWidth
        {
            get { lock (m_lockObj) { return m_borderWidth; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_borderWidth != value)
                    {
                        m_borderWidth = value;
                        NotifyPropertyChanged("BorderWidth");
                    }
                }
            }
        }

        /// <summary>
        /// Set while the entity's data is invalid; the editor outlines it in its error colour. Not
        /// stored in the file.
        /// </summary>
        public bool HasError
        {
            get { lock (m_lockObj) { return m_hasError; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_hasError != value)
                    {
                        m_hasError = value;
                        NotifyPropertyChanged("HasError");
                    }
                }
            }
        }

        /// <summary>
        /// Only entities that implement IDataBoundEntity can say yes.
        /// </summary>
        public virtual bool SupportsDataBinding
        {
            get { return false; }
        }

        #endregion

        #region Templates

        /// <summary>
        /// True for entities that come from (or make up) the design's template.
        /// </summary>
        public bool IsTemplate
        {
            get { lock (m_lockObj) { return m_isTemplate; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isTemplate != value)
                    {
                        m_isTemplate = value;
                        NotifyPropertyChanged("IsTemplate");
                    }
                }
            }
        }

        /// <summary>
        /// The ID of the template entity this entity was cloned from, or Guid.Empty.
        /// </summary>
        public virtual Guid TemplateObjectId
        {
            get { lock (m_lockObj) { return m_templateObjectId; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_templateObjectId != value)
                    {
                        m_templateObjectId = value;
                        NotifyPropertyChanged("TemplateObjectId");
                    }
                }
            }
        }

        /// <summary>
        /// The entity of the owner design's template regions whose ID is <see cref="TemplateObjectId"/>,
        /// or null.
        /// </summary>
        public EntityBase TemplatePrototype
        {
            get
            {
                Guid templateObjectId = TemplateObjectId;
                Design design = ParentRegion?.OwnerDesign;
                if (templateObjectId == Guid.Empty || design == null)
                    return null;

                return design.TemplateRegions
                             .SelectMany(r => r.LabelEntities.GetAllEntities())
                             .FirstOrDefault(e => e.ID == templateObjectId);
            }
        }

        public T GetTemplateEntity<T>() where T : EntityBase
        {
            return TemplatePrototype as T;
        }

        /// <summary>
        /// True when the entity still shows its template's default value. Entities without a
        /// value of their own never do.
        /// </summary>
        public virtual bool IsTemplateEntityWithDefaultValue()
        {
            return false;
        }

        #endregion

        #region Placement

        /// <summary>
        /// The container entity this entity sits in (a zone container), or null for an entity that
        /// sits directly on its labels.
        /// </summary>
        public EntityBase Parent { get; set; }

        public virtual Region ParentRegion
        {
            get { return m_parentRegion; }
            set { m_parentRegion = value; }
        }

        /// <summary>
        /// The label contents this entity stands on.
        /// </summary>
        public IEnumerable<LabelContent> Contents
        {
            get { return m_contents; }
        }

        public virtual void AddContent(LabelContent content)
        {
            if (content != null && !m_contents.Contains(content))
                m_contents.Add(content);
        }

        public virtual void RemoveContent(LabelContent content)
        {
            m_contents.Remove(content);
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Gives a newly made entity its defaults. Called before the entity is used or read from
        /// a file; the colour of a new entity comes from its region when it has one.
        /// </summary>
        public virtual void Initialize()
        {
            if (ParentRegion != null)
                ForeColor = ParentRegion.ForeColor;
        }

        /// <summary>
        /// Lets an entity take the values stored for one label before that label is shown or
        /// printed.
        /// </summary>
        public virtual void UpdateEntityState(int currentLabelNbr)
        {
        }

        /// <summary>
        /// True when both entities are of one class and would look the same wherever placed: same
        /// size, rotation and colours.
        /// </summary>
        public virtual bool IsVisuallyEquivalent(EntityBase target)
        {
            if (target == null || target.GetType() != GetType())
                return false;

            return target.Width == Width
                && target.Height == Height
                && target.Rotation == Rotation
                && target.ForeColor == ForeColor
                && target.BackColor == BackColor;
        }

        /// <summary>
        /// A copy with an ID of its own, in the same region and parent, placed on no label.
        /// </summary>
        public abstract EntityBase Clone();

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies every field but the ID and the label contents.
        /// </summary>
        protected virtual void CopyFields(EntityBase destination)
        {
            destination.m_shapeTypeId = m_shapeTypeId;
            destination.m_name = m_name;
            destination.m_position = m_position;
            destination.m_width = m_width;
            destination.m_height = m_height;
            destination.m_rotation = m_rotation;
            destination.m_rotationAnchorPoint = m_rotationAnchorPoint;
            destination.m_foreColor = m_foreColor;
            destination.m_backColor = m_backColor;
            destination.m_canMove = m_canMove;
            destination.m_canPrint = m_canPrint;
            destination.m_canSelect = m_canSelect;
            destination.m_canResize = m_canResize;
            destination.m_isLocked = m_isLocked;
            destination.m_resizePattern = m_resizePattern;
            destination.m_isInGroup = m_isInGroup;
            destination.m_zOrder = m_zOrder;
            destination.m_canCut = m_canCut;
            destination.m_canShowOnScreen = m_canShowOnScreen;
            destination.m_drawBorder = m_drawBorder;
            destination.m_borderColor = m_borderColor;
            destination.m_borderWidth = m_borderWidth;
            destination.m_isTemplate = m_isTemplate;
            destination.m_templateObjectId = m_templateObjectId;
            destination.m_parentRegion = m_parentRegion;
            destination.Parent = Parent;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells listeners that <paramref name="propertyName"/> changed where the change was made
        /// inside a value the entity holds (a font, a document).
        /// </summary>
        public void NotifyProperty(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        #endregion

        #region IUdfSerializable

        /// <summary>
        /// Reads the fields Serialize writes, in the same order. Placement (region, labels, parent)
        /// is kept by the stores, not here.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            m_id = reader.ReadGuid();
            m_shapeTypeId = reader.ReadGuid();
            m_name = reader.ReadString();
            m_position = reader.ReadPoint();
            m_width = reader.ReadDouble();
            m_height = reader.ReadDouble();
            m_rotation = reader.ReadDouble();
            m_rotationAnchorPoint = (PositionPoint)reader.ReadInt32();
            m_foreColor = reader.ReadColor();
            m_backColor = reader.ReadColor();
            m_canMove = reader.ReadBoolean();
            m_canPrint = reader.ReadBoolean();
            m_canSelect = reader.ReadBoolean();
            m_canResize = reader.ReadBoolean();
            m_isLocked = reader.ReadBoolean();
            m_resizePattern = (ResizeHandleType)reader.ReadInt32();
            m_isInGroup = reader.ReadBoolean();
            m_isTemplate = reader.ReadBoolean();
            m_templateObjectId = reader.ReadGuid();
            m_zOrder = reader.ReadDouble();
            m_canCut = reader.ReadBoolean();
            m_canShowOnScreen = reader.ReadBoolean();
            m_drawBorder = reader.ReadBoolean();
            m_borderColor = reader.ReadColor();
            m_borderWidth = reader.ReadDouble();
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            writer.Write(m_id);
            writer.Write(m_shapeTypeId);
            writer.Write(m_name);
            writer.Write(m_position);
            writer.Write(m_width);
            writer.Write(m_height);
            writer.Write(m_rotation);
            writer.Write((int)m_rotationAnchorPoint);
            writer.Write(m_foreColor);
            writer.Write(m_backColor);
            writer.Write(m_canMove);
            writer.Write(m_canPrint);
            writer.Write(m_canSelect);
            writer.Write(m_canResize);
            writer.Write(m_isLocked);
            writer.Write((int)m_resizePattern);
            writer.Write(m_isInGroup);
            writer.Write(m_isTemplate);
            writer.Write(m_templateObjectId);
            writer.Write(m_zOrder);
            writer.Write(m_canCut);
            writer.Write(m_canShowOnScreen);
            writer.Write(m_drawBorder);
            writer.Write(m_borderColor);
            writer.Write(m_borderWidth);
        }

        #endregion
    }
}
