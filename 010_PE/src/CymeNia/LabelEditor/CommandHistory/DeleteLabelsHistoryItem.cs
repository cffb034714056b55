/*
 * Holds the undo record for a deleted label. Undo re-inserts the label at its old number through
 * the editor surface, adds each removed entity back, into its zone when it had one, and then
 * restores the saved wiremark state. Redo deletes the label again through the editor surface.
 */
using System.Collections.Generic;
using PE.LabelEditor.Mobile;
using CymeNia.UDF;

// ReSharper disable once CheckNamespace
using Region = CymeNia.UDF.Region;
namespace CymeNia.LabelEditor.CommandHistory
{
    public class DeleteLabelsHistoryItem : IHistoryItem, IHistoryAffectedLabels
    {
        private readonly EditorSurface _editorSurface;
        private readonly RemovedContent _removedContent;
        private readonly Region _region;
        private readonly WiremarkState _wiremarkState;

        public DeleteLabelsHistoryItem(EditorSurface editorSurface, Region region, RemovedContent removedContent, WiremarkState wiremarkState)
        {
            _wiremarkState = wiremarkState;
            _removedContent = removedContent;
            _editorSurface = editorSurface;
            _region = region;
        }

        public void Undo()
        {
            // The label is inserted first, before any entity is added under that number.
            _editorSurface.InsertLabelForInsertLabelRedo(_removedContent.LabelNumber);
            
            foreach (var labelEntity in _removedContent.LabelEntities)
            {
                if (labelEntity.ZoneId != null)
                    _region.AddLabelEntity(labelEntity.Entity, _removedContent.LabelNumber, labelEntity.ZoneId.Value);
                else 
                    _region.AddLabelEntity(labelEntity.Entity, _removedContent.LabelNumber);
            }

            // Wiremark state is restored only after every entity is back on the label.
            _wiremarkState.Restore();
        }

        public void Redo()
        {
            _editorSurface.DeleteLabelForInsertLabelUndo(_removedContent.LabelNumber);
        }

        /// <summary>
        /// Only the single removed label is reported.
        /// </summary>
        public IEnumerable<int> GetAffectedLabels()
        {
            return new[] { _removedContent.LabelNumber };
        }
    }
}
