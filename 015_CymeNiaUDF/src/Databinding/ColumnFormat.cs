/*
 * Records how one data-source column is placed on a template: entity type, optional zone and line,
 * template object, side, rotation anchor, label offset and bounds, plus a back-reference to the
 * owning column. Serialize always writes the newest layout, while Deserialize branches on schema
 * versions 41, 45 and 46 to read older files. EntityBounds and DefaultProperties are copied by
 * Clone but never written by Serialize, so they do not survive a save and load.
 */
using System.Drawing;
using System;


namespace CymeNia.UDF.Databinding
{
    public class ColumnFormat: ICloneable, IUdfSerializable
    {
        #region Member Values
        private Guid entityTypeId;
        private RectangleF? entityBounds;
	    private IPropertiesStorage _defaultProperties;
        #endregion

        public ColumnFormat()
        {
            // Every new instance starts with this fixed entity type id; Deserialize overwrites it.
            EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
        }

        /// <summary>
        /// Set by DataSourceColumnMetadata.AddColumnFormat; Clone leaves it null, so a copy gets
        /// its owner only when it is added to a column.
        /// </summary>
        public DataSourceColumnMetadata Column { get; set; }

        public Guid EntityTypeId
        {
            get { return entityTypeId; }
            set
            {
                entityTypeId = value;
            }
        }

        public Guid? ZoneId { get; set; }

        public int? LineNumber { get; set; }

        public Guid TemplateObjectId { get; set; }

	    public IPropertiesStorage DefaultProperties
	    {
	        get { return _defaultProperties; }
            set { _defaultProperties = value; }
	    }
        public RectangleF? EntityBounds
        {
            get { return entityBounds; }
            set { entityBounds = value; }
        }

        public PositionPoint? RotationAnchor { get; set; }
        public int SideIndex { get; set; }

        public int LabelNumberOffset { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies every value except Column; DefaultProperties is copied by reference, so both
        /// instances point at the same storage object.
        /// </summary>
        public ColumnFormat Clone()
        {
            ColumnFormat instance = new ColumnFormat();
            instance.EntityTypeId = EntityTypeId;
            instance.ZoneId = ZoneId;
            instance.LineNumber = LineNumber;
            instance.TemplateObjectId = TemplateObjectId;
            instance.DefaultProperties = DefaultProperties;
            instance.SideIndex = SideIndex;
            instance.LabelNumberOffset = LabelNumberOffset;
            instance.EntityBounds = EntityBounds;
            instance.RotationAnchor = RotationAnchor;

            return instance;
        }


        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            EntityTypeId = reader.ReadGuid();
            SideIndex = reader.ReadInt32();
            // Before schema 41 zone and line had no presence flags and were always stored, so
            // older files always load them as non-null values.
            if (context.UdfSchemaVersion >= 41)
            {
                bool isZoneIdSet = reader.ReadBoolean();
                if (isZoneIdSet)
                {
                    ZoneId = reader.ReadGuid();
                }
                else
                {
                    ZoneId = null;
                }
                bool isLineNumberSet = reader.ReadBoolean();
                if (isLineNumberSet)
                {
                    LineNumber = reader.ReadInt32();
                }
                else
                {
                    LineNumber = null;
                }
            }
            else
            {
                ZoneId = reader.ReadGuid();
                LineNumber = reader.ReadInt32();
            }
            TemplateObjectId = reader.ReadGuid();
            // Before schema 45, or when the flag is false, RotationAnchor is left as it was, which
            // is null on a fresh instance.
            if (context.UdfSchemaVersion >= 45)
            {
                bool rotationAnchorIsSet = reader.ReadBoolean();
                if (rotationAnchorIsSet)
                {
                    RotationAnchor = (PositionPoint)reader.ReadInt32();
                }
            }
            // Older files leave LabelNumberOffset at 0 on a fresh instance.
            if (context.UdfSchemaVersion >= 46)
            {
                LabelNumberOffset = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Each nullable value is preceded by a presence flag, which is the layout Deserialize
        /// expects from schema 46 on.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(EntityTypeId);
            writer.Write(SideIndex);
            writer.Write(ZoneId.HasValue);
            if (ZoneId.HasValue)
            {
                writer.Write(ZoneId.Value);
            }
            writer.Write(LineNumber.HasValue);
            if (LineNumber.HasValue)
            {
                writer.Write(LineNumber.Value);
            }
            writer.Write(TemplateObjectId);
            writer.Write(RotationAnchor.HasValue);
            if (RotationAnchor.HasValue)
            {
                writer.Write((int)RotationAnchor.Value);
            }
            writer.Write(LabelNumberOffset);
        }
    }
}
