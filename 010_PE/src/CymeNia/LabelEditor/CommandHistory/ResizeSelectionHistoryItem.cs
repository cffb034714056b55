/*
 * Undoes and redoes a resize of a selection from ResizedEntity records, each holding an entity's
 * before and after size and position. Undo and Redo apply every record. When an editor surface is
 * attached, they also apply the same values to each object copy related to that entity. They then
 * refit auto-fitting rich text and fit-to-content labels, notify the shapes and reload the
 * selection properties. Without a surface, only the recorded entities change.
 */
using PE.LabelEditor.Mobile;
using CymeNia.BuildUDF;
using CymeNia.UDF;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CymeNia.LabelEditor.CommandHistory
{

    public class ResizeSelectionHistoryItem : IHistoryItemEx, IHistoryItemEntities
    {
        /// <summary>
        /// Stored as given and enumerated again on every Undo and Redo, so a lazy sequence is
        /// re-evaluated each time.
        /// </summary>
        private readonly IEnumerable<ResizedEntity> _resizedObjects;
        public IEditorSurface EditorSurface { get; set; }

        public ReadOnlyCollection<EntityBase> Entities { get; }

        public ResizeSelectionHistoryItem(IEnumerable<ResizedEntity> resizedObjects)
        {
            _resizedObjects = resizedObjects;

            // Entities is a fixed snapshot of the recorded entities; related object copies are not
            // part of it.
            IList<EntityBase> entityList = new System.Collections.Generic.List<EntityBase>(resizedObjects.Select(x => x.LabelEntity));
            Entities = new ReadOnlyCollection<EntityBase>(entityList);
        }


        public void Undo()
        {
            List<EntityBase> changedEntities = new List<EntityBase>();

            foreach (var rec in _resizedObjects)
            {
                rec.ToPreviousSize();
                changedEntities.Add(rec.LabelEntity);

                // Object copies are looked up in the surface's design, so without a surface only
                // the recorded entity is resized.
                if (EditorSurface == null) continue;
                foreach (var objCopy in ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, rec.LabelEntity))
                {
                    // Builds a temporary record for the copy from the original record's values,
                    // using the constructor without text, so a copy's rich-text value is not
                    // changed.
                    var objCpyEntity = new ResizedEntity(objCopy, rec.PreviousSizeF, rec.NewSizeF, rec.PreviousPosition, rec.NewPosition, rec.PreviousPoint1, rec.NewPoint1, rec.PreviousPoint2, rec.NewPoint2, rec.PreviousDensity, rec.NewDensity);
                    objCpyEntity.ToPreviousSize();
                    changedEntities.Add(objCpyEntity.LabelEntity);
                }
            }
            // Refitting and notification run once, after all sizes are applied, so shapes are told
            // about the final layout; the casts require the surface to be the concrete
            // EditorSurface.
            if (EditorSurface != null)
            {
                // If any of the affected shapes are autofit to fit to the contents, refits them.
                foreach (var richText in changedEntities.OfType<RichTextEntity>())
                {
                    ((EditorSurface)EditorSurface).UpdateRichtextEntityBasedOnAutofitProperties(richText);
                }
                // If any of the affected shapes are fit to contents, refits them.
                ((EditorSurface)EditorSurface).ResizeContinuousFitToContentLabelContents();

                EditorSurface.NotifyShapesOfPropertyChange(changedEntities);
                EditorSurface.SelectionPropertiesInstance.Reload();
            }
        }
        /// <summary>
        /// Mirrors Undo step for step, applying the new values instead of the previous ones.
        /// </summary>
        public void Redo()
        {
            List<EntityBase> changedEntities = new List<EntityBase>();

            foreach (var rec in _resizedObjects)
            {
                rec.ToNewSize();
                changedEntities.Add(rec.LabelEntity);

                if (EditorSurface == null) continue;
                foreach (var objCopy in ObjectCopiesHelper.GetRelatedEntities(EditorSurface.LabelDesign, rec.LabelEntity))
                {
                    var objCpyEntity = new ResizedEntity(objCopy, rec.PreviousSizeF, rec.NewSizeF, rec.PreviousPosition, rec.NewPosition, rec.PreviousPoint1, rec.NewPoint1, rec.PreviousPoint2, rec.NewPoint2, rec.PreviousDensity, rec.NewDensity);
                    objCpyEntity.ToNewSize();
                    changedEntities.Add(objCpyEntity.LabelEntity);
                }
            }
            if (EditorSurface != null)
            {
                // If any of the affected shapes are autofit to fit to the contents, refits them.
                foreach (var richText in changedEntities.OfType<RichTextEntity>())
                {
                    ((EditorSurface)EditorSurface).UpdateRichtextEntityBasedOnAutofitProperties(richText);
                }
                // If any of the affected shapes are fit to contents, refits them.
                ((EditorSurface)EditorSurface).ResizeContinuousFitToContentLabelContents();

                EditorSurface.NotifyShapesOfPropertyChange(changedEntities);
                EditorSurface.SelectionPropertiesInstance.Reload();
            }
        }
    }
}
