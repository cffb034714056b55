/*
 * Undo record for property edits: it stores a property snapshot per entity ID from before and
 * after the change, and Undo or Redo applies one set back. When every affected entity, counting
 * direct group members, has a mirror-linked key, a mirror path applies the state to each entity
 * and its mirror partners and skips the general path. Otherwise each snapshot goes to the entity
 * itself if it sits directly in its region, or to its related copies, and zone containers of rich
 * text are laid out again. EditorSurface has to be set, because the general path reads it without
 * a check.
 */
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.BuildUDF;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using CymeNia.UDF.Extensions;
using PE.LabelProperties.PropertyHolders;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class PropertiesChangedHistoryItem : IHistoryItemEx, IHistoryAffectedLabels
    {
        /// <summary>
        /// Keyed by entity ID, so snapshots can be matched to entities that are found later by ID.
        /// </summary>
        private readonly IDictionary<Guid, IEntityProperties> _previousState;
        private readonly IDictionary<Guid, IEntityProperties> _newState;

        /// <summary>
        /// Label numbers are computed once, at construction, and returned unchanged.
        /// </summary>
        private readonly int[] _affectedLabels;

        private readonly EntityBase[] _entities;

        public ReadOnlyCollection<EntityBase> Entities 
        {
            get
            {
                if (_entities is null || !_entities.Any()) 
                    return new ReadOnlyCollection<EntityBase>(new EntityBase[0]);

                return new ReadOnlyCollection<EntityBase>(_entities);
            }
        }

        public IEditorSurface EditorSurface { get; set; }

        public PropertiesChangedHistoryItem(IEnumerable<EntityBase> entities, 
            IDictionary<EntityBase, IEntityProperties> previousState,
            IDictionary<EntityBase, IEntityProperties> newState)
        {
            _entities = entities.ToArray();

            // ToDictionary throws if two entities in a state map share an ID.
            _previousState = previousState.ToDictionary(x => x.Key.ID, x => x.Value);

            _newState = newState.ToDictionary(x => x.Key.ID, x => x.Value);

            _affectedLabels = entities.GetLabelNumbers().ToArray();
        }

        public void Undo()
        {
            if (UndoMirrorEntities())
                return;

            List<EntityBase> changedEntities = new List<EntityBase>();

            // Lookup by ID across the selection and the direct members of its groups; an ID that
            // appears twice makes ToDictionary throw.
            var entityDictionary = GetAllEntities().ToDictionary(x => x.ID);

            foreach (var kvp in _previousState)
            {
                var propertyHolder = kvp.Value;

                if (!entityDictionary.TryGetValue(kvp.Key, out var kvpEntity))
                    return;

                var entities = new List<EntityBase>();
                // An entity that sits directly among its region's non-container entities gets the
                // snapshot itself; otherwise the snapshot goes to the related entities from
                // ObjectCopiesHelper.
                if (kvpEntity.ParentRegion.LabelEntities.GetNonContainerEntities().Contains(kvpEntity))
                    entities.Add(kvpEntity);
                else
                    entities.AddRange(ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, kvpEntity).ToList());

                foreach (var entity in entities)
                {
                    propertyHolder.ApplyTo(entity);

                    UpdateLineModeItems(entity);

                    changedEntities.Add(entity);
                }
            }

            EditorSurface.UpdateCombinedFieldsForTemplates();

            // Shape notification happens only outside line mode, while the selection properties
            // reload in both modes.
            if (!EditorSurface.IsLineMode)
                EditorSurface.NotifyShapesOfPropertyChange(changedEntities);
            EditorSurface.SelectionPropertiesInstance.Reload();
        }


        public void Redo()
        {
            if (RedoMirrorEntities())
                return;

            List<EntityBase> changedEntities = new List<EntityBase>();

            var entityDictionary = GetAllEntities().ToDictionary(x => x.ID);

            foreach (var kvp in _newState)
            {
                var propertyHolder = kvp.Value;

                if (!entityDictionary.TryGetValue(kvp.Key, out var kvpEntity))
                    return;

                var entities = new List<EntityBase>();
                if (kvpEntity.ParentRegion.LabelEntities.GetNonContainerEntities().Contains(kvpEntity))
                    entities.Add(kvpEntity);
                else
                    entities.AddRange(ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, kvpEntity).ToList());

                foreach (var entity in entities)
                {
                    propertyHolder.ApplyTo(entity);
                    UpdateLineModeItems(entity);
                    changedEntities.Add(entity);
                }
            }

            EditorSurface.UpdateCombinedFieldsForTemplates();

            if (!EditorSurface.IsLineMode)
                EditorSurface.NotifyShapesOfPropertyChange(changedEntities);
            EditorSurface.SelectionPropertiesInstance.Reload();
        }

         
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels() => _affectedLabels;


        /// <summary>
        /// Returns the selection plus the direct members of each top-level group, without expanding
        /// nested groups; a null or empty selection gives an empty array.
        /// </summary>
        private EntityBase[] GetAllEntities()
        {
            if (_entities is null || !_entities.Any()) 
                return new EntityBase[0];

            var allEntities = _entities.ToList();

            // Get nested entities for groups
            foreach (var group in _entities.OfType<GroupEntity>()) 
                allEntities.AddRange(group.EntityList);

            return allEntities.ToArray();
        }

        /// <summary>
        /// Handles Undo and returns true when every entity has a mirror-linked key; an empty list
        /// also passes, since All is true for no items. Returns false, so the general path runs,
        /// when the surface is unset or any entity lacks the key.
        /// </summary>
        private bool UndoMirrorEntities()
        {
            if (EditorSurface is null)
                return false;

            var entities = GetAllEntities();

            if(!entities.All(e=>e.HasMirrorLinkedEntitiesKey()))
                return false;

            var notifyEntities=new List<EntityBase>();
            foreach (var entity in entities)
            if(_previousState.TryGetValue(entity.ID, out var propertyHolder))
            {
                    propertyHolder.ApplyTo(entity);
                    notifyEntities.Add(entity);

                 foreach (var mirrorLinkedEntity in EditorSurface.ActiveRegion.GetAllMirrorLinkedEntities(entity))
                    {
                        // The partner's position is saved and restored around ApplyTo, so it keeps
                        // its own place while taking the other properties; its mirrored rotation
                        // is then set.
                        var position = mirrorLinkedEntity.Position;
                        propertyHolder.ApplyTo(mirrorLinkedEntity);
                        mirrorLinkedEntity.SetMirroredRotation();
                        notifyEntities.Add(mirrorLinkedEntity);
                        mirrorLinkedEntity.Position = position;
                    }
            }

             EditorSurface.NotifyShapesOfPropertyChange(notifyEntities);
             EditorSurface.SelectionPropertiesInstance.Reload();
             return true;
        }
        
        /// <summary>
        /// Same as the undo mirror path but with the new state, and entities no longer found by ID
        /// in the label design are skipped.
        /// </summary>
        private bool RedoMirrorEntities()
        {
            if (EditorSurface is null)
                return false;

            var entities = GetAllEntities();

            if(!entities.All(e=>e.HasMirrorLinkedEntitiesKey()))
                return false;

            var notifyEntities=new List<EntityBase>();
            foreach (var entity in entities)
            if(_newState.TryGetValue(entity.ID, out var propertyHolder))
            {
                    if (EditorSurface.LabelDesign.Find(entity.ID) is null) continue;
                    propertyHolder.ApplyTo(entity);
                    notifyEntities.Add(entity);

                 foreach (var mirrorLinkedEntity in EditorSurface.ActiveRegion.GetAllMirrorLinkedEntities(entity))
                    {
                        var position = mirrorLinkedEntity.Position;
                        propertyHolder.ApplyTo(mirrorLinkedEntity);
                        mirrorLinkedEntity.SetMirroredRotation();
                        notifyEntities.Add(mirrorLinkedEntity);
                        mirrorLinkedEntity.Position = position;
                    }
            }

             EditorSurface.NotifyShapesOfPropertyChange(notifyEntities);
             EditorSurface.SelectionPropertiesInstance.Reload();
             return true;
        }

        /// <summary>
        /// Acts only on rich text inside a zone container: it notifies the container's entities,
        /// stops and starts a wire mark again, then adds or removes stacked lines and arranges the
        /// text items.
        /// </summary>
        private void UpdateLineModeItems(EntityBase entity)
        {
            if (entity is not RichTextEntity textEntity) return;

            var zoneContainer = textEntity.ParentZoneContainer;

            if (zoneContainer == null) return;

            EditorSurface.NotifyShapesOfPropertyChange(zoneContainer.LabelEntities);

            if (zoneContainer.IsWiremarked)
            {
                if (EditorSurface != null)
                    EditorSurface.NotifyShapesOfPropertyChange(new List<EntityBase> { textEntity });
                zoneContainer.StopWireMark(true);
                zoneContainer.StartWireMark();
            }

            zoneContainer.AddRemoveLinesToStackedText();
            zoneContainer.ArrangeTextItems();
        }
    }
}
