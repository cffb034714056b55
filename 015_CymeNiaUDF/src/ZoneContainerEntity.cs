using System;
using System.Drawing;
using System.Linq;
using PE.UDF.Enumerations;

namespace CymeNia.UDF
{
    /// <summary>
    /// A zone of a label in line mode: its text lines are stacked inside its bounds. The lines
    /// stand on every label the zone stands on. A wiremarked zone repeats its original lines (up to
    /// <see cref="LineNumberOfLastOriginalText"/>) down the zone.
    /// </summary>
    public class ZoneContainerEntity : EntityWithDynamicProperties, IEntityContainer
    {
        public static readonly Guid TYPE_ID = new Guid("43186070-E858-4A40-AFBC-25245C4823F6");

        private readonly EntityCollection m_labelEntities;
        private Guid m_zoneId;
        private bool m_isWiremarked;
        private int m_lineNumberOfLastOriginalText;
        private VerticalAlignment m_verticalAlignment = VerticalAlignment.Top;
        private bool m_isFixedSize;

        public ZoneContainerEntity()
        {
            m_typeId = TYPE_ID;
            m_shapeTypeId = TYPE_ID;
            m_labelEntities = new ContainerEntityCollection<ZoneContainerEntity>(this);
        }

        /// <summary>
        /// The text lines, top to bottom.
        /// </summary>
        public EntityCollection LabelEntities
        {
            get { return m_labelEntities; }
        }

        /// <summary>
        /// Names the zone of the label part; the same zone on different labels shares the id.
        /// </summary>
        public Guid ZoneId
        {
            get { lock (m_lockObj) { return m_zoneId; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_zoneId != value)
                    {
                        m_zoneId = value;
                        NotifyPropertyChanged("ZoneId");
                    }
                }
            }
        }

        public bool IsWiremarked
        {
            get { lock (m_lockObj) { return m_isWiremarked; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isWiremarked != value)
                    {
                        m_isWiremarked = value;
                        NotifyPropertyChanged("IsWiremarked");
                    }
                }
            }
        }

        public int LineNumberOfLastOriginalText
        {
            get { lock (m_lockObj) { return m_lineNumberOfLastOriginalText; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_lineNumberOfLastOriginalText != value)
                    {
                        m_lineNumberOfLastOriginalText = value;
                        NotifyPropertyChanged("LineNumberOfLastOriginalText");
                    }
                }
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { lock (m_lockObj) { return m_verticalAlignment; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_verticalAlignment != value)
                    {
                        m_verticalAlignment = value;
                        NotifyPropertyChanged("VerticalAlignment");
                    }
                }
            }
        }

        /// <summary>
        /// The zone's box on the label, in inches: its position and size.
        /// </summary>
        public RectangleF ZoneBounds
        {
            get { return new RectangleF(Position, new SizeF((float)Width, (float)Height)); }
            set
            {
                Position = value.Location;
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// A fixed size zone keeps its bounds; its lines are fitted into it.
        /// </summary>
        public bool IsFixedSize
        {
            get { lock (m_lockObj) { return m_isFixedSize; } }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isFixedSize != value)
                    {
                        m_isFixedSize = value;
                        NotifyPropertyChanged("IsFixedSize");
                    }
                }
            }
        }

        /// <summary>
        /// The height of one line of the zone, in dots, as the file that made the zone gives it;
        /// 0 when it gives none.
        /// </summary>
        public double DefaultLineHeightHint { get; set; }

        /// <summary>
        /// The zone holds a fixed number of lines, so no line is added or taken away as the text
        /// changes.
        /// </summary>
        public bool IsFixedLineCountImplemented { get; set; }

        /// <summary>
        /// The lines follow the zone into its region.
        /// </summary>
        public override Region ParentRegion
        {
            get { return base.ParentRegion; }
            set
            {
                base.ParentRegion = value;
                foreach (EntityBase entity in m_labelEntities)
                    entity.ParentRegion = value;
            }
        }

        /// <summary>
        /// Puts a text line at the place of its line number (other entities at the end).
        /// </summary>
        public void AddLabelEntity(EntityBase labelEntity)
        {
            int index = labelEntity is RichTextEntity line
                ? Math.Max(0, Math.Min(line.LineNumber, m_labelEntities.Count))
                : m_labelEntities.Count;

            AttachEntity(labelEntity);
            m_labelEntities.Insert(index, labelEntity);
        }

        /// <summary>
        /// Puts the entity below the last line.
        /// </summary>
        public void AppendEntityToEnd(EntityBase labelEntity)
        {
            AttachEntity(labelEntity);
            m_labelEntities.Add(labelEntity);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity)
        {
            return m_labelEntities.Remove(labelEntity);
        }

        public override void AddContent(LabelContent content)
        {
            base.AddContent(content);
            foreach (EntityBase entity in m_labelEntities)
                entity.AddContent(content);
        }

        public override void RemoveContent(LabelContent content)
        {
            base.RemoveContent(content);
            foreach (EntityBase entity in m_labelEntities)
                entity.RemoveContent(content);
        }

        public override EntityBase Clone()
        {
            return Clone(true);
        }

        /// <summary>
        /// A copy of the zone; with <paramref name="cloneEntities"/> it holds copies of the lines.
        /// </summary>
        public EntityBase Clone(bool cloneEntities)
        {
            lock (m_lockObj)
            {
                var zone = new ZoneContainerEntity();
                CopyFields(zone);
                if (cloneEntities)
                {
                    foreach (EntityBase entity in m_labelEntities)
                        zone.AppendEntityToEnd(entity.Clone());
                }

                return zone;
            }
        }

        public ZoneContainerEntity CreateCopyWithoutEntities()
        {
            return (ZoneContainerEntity)Clone(false);
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            if (destination is ZoneContainerEntity zone)
            {
                zone.m_zoneId = m_zoneId;
                zone.m_isWiremarked = m_isWiremarked;
                zone.m_lineNumberOfLastOriginalText = m_lineNumberOfLastOriginalText;
                zone.m_verticalAlignment = m_verticalAlignment;
                zone.m_isFixedSize = m_isFixedSize;
                zone.DefaultLineHeightHint = DefaultLineHeightHint;
                zone.IsFixedLineCountImplemented = IsFixedLineCountImplemented;
            }
        }

        public override bool IsVisuallyEquivalent(EntityBase target)
        {
            if (!base.IsVisuallyEquivalent(target))
                return false;

            var zone = (ZoneContainerEntity)target;
            return zone.VerticalAlignment == VerticalAlignment
                && zone.IsWiremarked == IsWiremarked
                && zone.LabelEntities.Count == LabelEntities.Count;
        }

        /// <summary>
        /// The lines are written after the zone as child entities of the object store.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write(m_zoneId);
            writer.Write(m_isWiremarked);
            writer.Write(m_lineNumberOfLastOriginalText);
            writer.Write((int)m_verticalAlignment);
            writer.Write(m_isFixedSize);

            foreach (EntityBase entity in m_labelEntities.ToList())
                fileContext.WriteChildEntity(entity);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            m_zoneId = reader.ReadGuid();
            m_isWiremarked = reader.ReadBoolean();
            m_lineNumberOfLastOriginalText = reader.ReadInt32();
            m_verticalAlignment = (VerticalAlignment)reader.ReadInt32();
            m_isFixedSize = reader.ReadBoolean();
        }

        private void AttachEntity(EntityBase labelEntity)
        {
            labelEntity.Parent = this;
            labelEntity.ParentRegion = ParentRegion;
        }
    }
}
