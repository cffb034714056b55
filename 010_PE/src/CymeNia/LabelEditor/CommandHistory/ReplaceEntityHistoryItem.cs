/*
 * Swaps one entity for another within a single label of a region so the swap can be undone and
 * redone. Redo removes the original and adds the replacement; Undo does the reverse, both at the
 * same label number.
 */
using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class ReplaceEntityHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }
        private readonly EntityBase _originalEntity;
        private readonly EntityBase _replacementEntity;
        private readonly int _labelNumber;
        private readonly Region _region;

        public ReplaceEntityHistoryItem(EntityBase originalEntity, EntityBase replacementEntity, int labelNumber)
        {
            _originalEntity = originalEntity;
            _replacementEntity = replacementEntity;
            _labelNumber = labelNumber;
            // Captured while the original still belongs to its region, so both directions work on
            // that region even after the original has been removed from it.
            _region = _originalEntity.ParentRegion;
        }

        
        public void Undo()
        {
            _region.RemoveLabelEntity(_replacementEntity, _labelNumber);
            _region.AddLabelEntity(_originalEntity, _labelNumber);
        }

        public void Redo()
        {
            _region.RemoveLabelEntity(_originalEntity, _labelNumber);
            _region.AddLabelEntity(_replacementEntity, _labelNumber);
        }
    }
}
