using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using CymeNia.UDF.Entities;

namespace CymeNia.UDF
{
    /// <summary>Provides a grouping mechanism.</summary>
    public class GroupEntity : EntityWithDynamicProperties, ICloneable, IImageStorageReferences, IDataBoundEntity
    {
        /// <summary>The type identifier of the GroupEntity.</summary>
        public static readonly Guid TYPE_ID = new Guid("71240D61-B38D-4dc4-92BB-25AA34E9F5ED");

        /// <summary>
        /// Created lazily as a wrapper over the internal list, so it always shows the current
        /// contents without copying.
        /// </summary>
        private ReadOnlyCollection<EntityBase> m_EntityList;
        private readonly List<EntityBase> m_InternalEntityList = new List<EntityBase>();

        /// <summary>Creates a new GroupEntity instance.</summary>
        public GroupEntity()
        {
            m_typeId = TYPE_ID;
            m_shapeTypeId = TYPE_ID;
            
            // -1 and an empty scheme id mark the group as not bound to data.
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
            ColumnFormatIndex = -1;
        }

        /// <summary>The position of the top-left corner of the object.</summary>
        public override PointF Position
        {
            get
            {
                // Child-dependent bounds are the minimum X and Y over the children; with no
                // children the position is infinity cast to float.
                if (IsChildDepended)
                {
                    var y = m_InternalEntityList.Count > 0 ? m_InternalEntityList.Min(lamItem => lamItem.Position.Y) : Double.PositiveInfinity;
                    var x = m_InternalEntityList.Count > 0 ? m_InternalEntityList.Min(lamItem => lamItem.Position.X) : Double.PositiveInfinity;
                    return new PointF((float)x, (float)y);
                }
                else
                    return base.Position;
            }
            set
            {
                // Moving shifts every child by the same offset. Example: a top-left of (10,20)
                // moved to (15,18) adds (5,-2) to every child.
                var originalTopLeftPoint = Position;
                var originalTopLeftX = originalTopLeftPoint.X;
                var originalTopLeftY = originalTopLeftPoint.Y;
                var newTopLeftPoint = value;
                var newTopLeftX = newTopLeftPoint.X;
                var newTopLeftY = newTopLeftPoint.Y;

                var horizontalOffset = newTopLeftX - originalTopLeftX;
                var verticalOffset = newTopLeftY - originalTopLeftY;

                foreach (var entity in m_InternalEntityList)
                {
                    entity.Position = new PointF((float)(entity.Position.X + horizontalOffset), (float)(entity.Position.Y + verticalOffset));
                }

                // Position is stored only when bounds are fixed, since child-dependent bounds are
                // derived from the children.
                if (!IsChildDepended)
                    base.Position = value;
            }
        }

        /// <summary>The height of the rectangle bounds.</summary>
        public override double Height
        {
            get
            {
                // Extent to the lowest child edge, measured from the group top. Example: children
                // at y 10 and 30 with heights 5 and 8 give 38 - 10 = 28.
                if (IsChildDepended)
                    return m_InternalEntityList.Count > 0 ? m_InternalEntityList.Max(lamItem => lamItem.Position.Y + lamItem.Height - Position.Y) : 0;
                else
                    return base.Height;
            }
            set
            {
                // Ignored while bounds come from the children.
                if (IsChildDepended) return;
                base.Height = value;
            }
        }
        
        /// <summary>The width of the rectangle bounds.</summary>
        public override double Width
        {
            get
            {
                if (IsChildDepended)
                    return m_InternalEntityList.Count > 0 ? m_InternalEntityList.Max(lamItem => lamItem.Position.X + lamItem.Width - Position.X) : 0;
                else
                    return base.Width;
            }
            set
            {
                if (IsChildDepended) return;
                base.Width = value;
            }
        }

        /// <summary> The region to which the entity belongs. </summary>
        public override Region ParentRegion
        {
            get
            {
                return base.ParentRegion;
            }
            set
            {
                // Children always follow the group into the same region.
                base.ParentRegion = value;
                foreach (var entity in EntityList)
                {
                    entity.ParentRegion = value;
                }                
            }
        }

        /// <summary>Resize the GroupEntity.</summary>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            // Each child is scaled and then its offset from the group origin is scaled by the same
            // factors, so the layout keeps its proportions.
            base.Resize(horizontalFactor, verticalFactor);

            foreach (var internalEntity in EntityList)
            {
                internalEntity.Resize(horizontalFactor, verticalFactor);

                // Position is read again on each pass and, when bounds are child dependent, may
                // move as children are moved.
                double distanceFromPositionX = internalEntity.Position.X - Position.X;
                double distanceFromPositionY = internalEntity.Position.Y - Position.Y;
                double newHorizontalDistance = distanceFromPositionX * horizontalFactor;
                double newVerticalDistance = distanceFromPositionY * verticalFactor;
                
                internalEntity.Position = new PointF((float)(Position.X + newHorizontalDistance), (float)(Position.Y + newVerticalDistance));
            }
        }
        
        /// <summary>Gets an identical copy of the GroupEntity instance.</summary>
        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                var aClone = new GroupEntity();
                CopyFields(aClone);
                return aClone;
            }
        }

        /// <summary> Copies all internal class fields to the destination group object. </summary>
        protected override void CopyFields(EntityBase destination)
        {
        	   base.CopyFields(destination);
        
        	   var clonedGroup = destination as GroupEntity;
        	   
        	   if (clonedGroup != null)
        	   {
        		   // Copied before the children so the clone reports bounds the same way as the
        		   // source.
        		   clonedGroup._isChildDepended = _isChildDepended;
					   
	        		// Children are cloned deeply, so a cloned group never shares child instances
	        		// with the source.
	        		foreach (var innerEntity in EntityList)
        				clonedGroup.m_InternalEntityList.Add(innerEntity.Clone());

                // Binding fields are copied only when bound; otherwise the clone keeps the unbound
                // defaults from its constructor.
                if (IsDataBound)
                {
                    clonedGroup.DataSchemeId = DataSchemeId;
                    clonedGroup.DataColumn = DataColumn;
                    clonedGroup.DataRow = DataRow;
                    clonedGroup.ColumnFormatIndex = ColumnFormatIndex;
                }
			}
        }
        
        /// <summary>Add an entity to the Inner entity list</summary>
        public GroupEntity AddEntity(EntityBase entity)
        {
            // A child takes on the group's region when it is added.
            entity.ParentRegion = ParentRegion;
            m_InternalEntityList.Add(entity);
            return this;
        }

        /// <summary>Insert an entity to the Inner entity list at the specific index</summary>
        public void InsertEntity(int index,EntityBase entity)
        {
            entity.ParentRegion = ParentRegion;
            m_InternalEntityList.Insert(index,entity);
        }

        /// <summary>Adds an entity as local to the group determined by current groups position. Note that the assigned Parentregion migth be changed</summary>
        public void AddEntityAsLocal(EntityBase entity)
        {
            // The entity's position is treated as an offset from the group's top-left corner and
            // turned into an absolute position.
            // An empty child-dependent group has no derived position, so its stored position is used.
            var groupPosition = IsChildDepended && m_InternalEntityList.Count == 0 ? base.Position : Position;
            entity.Position = new PointF(groupPosition.X + entity.Position.X, groupPosition.Y + entity.Position.Y);
            AddEntity(entity);
        }

        /// <summary>Remove an entity from the Inner entity list</summary>
        public bool RemoveEntity(EntityBase entity)
        {
            return m_InternalEntityList.Remove(entity);
        }
        
        /// <summary>Remove all the inner entities</summary>
        public void ClearEntities()
        {
            m_InternalEntityList.Clear();
        }

        /// <summary>ReadOnlyCollection of the entities within the current Group Entity </summary>
        public ReadOnlyCollection<EntityBase> EntityList
        {
            get
            {
                if (m_EntityList == null)
                    m_EntityList = new ReadOnlyCollection<EntityBase>(m_InternalEntityList);
                return m_EntityList;
            }
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_typeId = TYPE_ID;
        }

        /// <summary> Indicates if the group recalculates its bounds based on its child entities bounds. </summary>
        public bool IsChildDepended
        {
            get { return _isChildDepended; }
            // On switching to fixed bounds, the bounds derived from the children are stored first,
            // so the group does not jump to its old stored values.
            set
            {
                if (!value)
                {
                    // Read while the flag is still true, which is why the flag is written last.
                    base.Position = Position;
                    base.Height = Height;
                    base.Width = Width;
                }
                _isChildDepended = value;
            }
        }

        private bool _isChildDepended = true;

        #region Read Write

        /// <summary> Indicates if the label should be printed on a monochrome image/file format. </summary>
        public bool Monochrome
        {
            get
            {
                var monochrome = true;
                var fe = this.EntityList.FirstOrDefault();
                // Only the first child decides the result; an empty group counts as monochrome.
                if (fe != null && (fe).PreventRecoloring())
                {
                    monochrome = false;
                }
                return monochrome;
            }
        }

        /// <summary>
        /// Writes the group data to the stream.
        /// The ids and types of all inner entities are written first, followed by the entities themselves.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            // Order of fields must match Deserialize: flag, count, all id/type pairs, all
            // children, then binding fields.
            writer.Write(_isChildDepended);

            // Save groupentity contents: number of elements
            writer.Write(m_InternalEntityList.Count);

            // Store the ids and types of the entities to be written
            foreach (var childEntity in m_InternalEntityList)
            {
                // All ids and types come before any child data so a reader can create each child
                // before reading its contents.
                writer.Write(childEntity.ID); 
                writer.Write(childEntity.TypeId);
            }

            // Store entities    
            foreach (var childEntity in m_InternalEntityList)
            {          
                childEntity.Serialize(writer, fileContext);
            }

            writer.Write(DataSchemeId);
            writer.Write(DataColumn);
            writer.Write(DataRow);
            writer.Write(ColumnFormatIndex);
            writer.Write(IsUnique);
        }
        
        /// <summary>
        /// Reads data from the stream.        
        /// </summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
			_isChildDepended = reader.ReadBoolean();            
            // Get how many
            var count = reader.ReadInt32();

            // Read the ids and types of the entities
            var wasRead = new Dictionary<Guid, Guid>();
            for (int i = 0; i < count; i++)
            {
                // Before schema 48 only ids were written, so no children are rebuilt for those
                // files.
                var id = reader.ReadGuid();

                if (fileContext.UdfSchemaVersion >= 48)
                    {
                        var type = reader.ReadGuid();
                        // Add throws on a duplicate child id.
                        wasRead.Add(id, type);
                    }
            }

            if (fileContext.UdfSchemaVersion >= 48)
            {
                // Children are read in dictionary key order, which matches the write order only
                // while ids are unique and none are removed; the stream holds child data in
                // written order.
                foreach (var id in wasRead.Keys)
                {
                    var entity = EntityFactory.GetLabelObject(wasRead[id]);
                    // Each child is created from its type id and initialized before its own data
                    // is read.
                    entity.Initialize();
                    entity.Deserialize(reader, fileContext);
                    AddEntity(entity);
                }
            }

            // Binding fields exist from schema 51 and the uniqueness flag from schema 53; older
            // files keep the constructor defaults.
            if (fileContext.UdfSchemaVersion >= 51)
            {
                this.DataSchemeId = reader.ReadGuid();
                this.DataColumn = reader.ReadInt32();
                this.DataRow = reader.ReadInt32();
                this.ColumnFormatIndex = reader.ReadInt32();
            }
            if (fileContext.UdfSchemaVersion >= 53)
            {                
                this.IsUnique = reader.ReadBoolean();
            }
        }

        #endregion

        #region Image Helpers

        /// <summary> See base class. </summary>
        public IEnumerable<string> GetHashes()
        {
            foreach (var entity in m_InternalEntityList.OfType<IImageStorageReferences>())
            {
                foreach (var imageHash in entity.GetHashes())
                    yield return imageHash;
            }
        }

        #endregion

        #region Data bound entity

        public override bool SupportsDataBinding
        {
            get { return true; }
        }

        public bool IsDataBound
        {
            get
            {
                // Bound means only that a data scheme is set; column and row are not checked.
                if (DataSchemeId == Guid.Empty)
                    return false;
                
                return true;
            }
        }

        public Guid DataSchemeId { get; set; }         
        public int DataColumn { get; set; }
        public int DataRow { get; set; }
        /// <summary>
        /// Always reports false; values written to it are discarded, though it is still serialized.
        /// </summary>
        public bool IsUnique
        {
            get { return false; }
            set {}
        }
        public int ColumnFormatIndex { get; set; }
        
        public void SetValueFromData(RichTextDocument data)
        {           
        }
        
        public void SetValueToData()
        {
        }

        /// <summary>
        /// ColumnFormatIndex is left as is when unbinding.
        /// </summary>
        public void Unbind()
        {
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
        }

        #endregion
    }
}
