/*
 * Undo record for moving entities: each MovedEntity keeps its entity's old and new positions, and
 * Undo or Redo writes one of them back. Entities linked to a moved one through ObjectCopiesHelper
 * get the same old or new position. All touched entities are then reported to the editor surface,
 * and the selection properties are reloaded.
 */
using CymeNia.BuildUDF;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using System.Collections.ObjectModel;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class MoveSelectionHistoryItem : IHistoryItemEx
    {
        /// <summary>
        /// Kept as passed, not copied, so it is enumerated again by Entities, Undo and Redo.
        /// </summary>
        private readonly IEnumerable<MovedEntity> _movedObjects;

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                IList<EntityBase> entities = new List<EntityBase>(_movedObjects.Select((MovedEntity x) => x.LabelEntity));
                return new ReadOnlyCollection<EntityBase>(entities);
            }
        }

        public IEditorSurface EditorSurface { get; set; }

        public MoveSelectionHistoryItem(IEnumerable<MovedEntity> movedObjects)
        {
            _movedObjects = movedObjects;
        }

        public MoveSelectionHistoryItem(MovedEntity movedObject)
        {
            _movedObjects = new List<MovedEntity> { movedObject };
        }

        public void Undo()
        {
            List<EntityBase> movedEntities = new List<EntityBase>();
            foreach (MovedEntity movedObject in _movedObjects)
            {
                movedObject.LabelEntity.Position = movedObject.PreviousPosition;
                movedEntities.Add(movedObject.LabelEntity);

                // Each related copy gets the moved entity's positions, not positions of its own,
                // and a temporary MovedEntity applies them.
                foreach (EntityBase relatedEntity in ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, movedObject.LabelEntity))
                {
                    MovedEntity movedEntity = new MovedEntity(relatedEntity, movedObject.PreviousPosition, movedObject.NewPosition);
                    movedEntity.ToPreviousPosition();
                    movedEntities.Add(relatedEntity);
                }
            }

            if (EditorSurface != null)
            {
                // The notification covers both the moved entities and their related copies.
                EditorSurface.NotifyShapesOfPropertyChange(movedEntities);
                EditorSurface.SelectionPropertiesInstance.Reload();
            }
        }

        public void Redo()
        {
            List<EntityBase> movedEntities = new List<EntityBase>();

            foreach (MovedEntity movedObject in _movedObjects)
            {
                // Mirrors Undo, using NewPosition for the entity and for its related copies.
                movedObject.LabelEntity.Position = movedObject.NewPosition;

                movedEntities.Add(movedObject.LabelEntity);

                foreach (EntityBase relatedEntity in ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, movedObject.LabelEntity))
                {
                    MovedEntity movedEntity = new MovedEntity(relatedEntity, movedObject.PreviousPosition, movedObject.NewPosition);
                    movedEntity.ToNewPosition();
                    movedEntities.Add(relatedEntity);
                }
            }

            if (EditorSurface != null)
            {
                EditorSurface.NotifyShapesOfPropertyChange(movedEntities);
                EditorSurface.SelectionPropertiesInstance.Reload();
            }
        }
    }
}
