/*
 * Undo-history entry for a terminal block edit that creates and deletes label entities. Undo
 * reverses the created entities, puts the deleted ones back, restores the previous label length,
 * then calls the callback with Undo. Redo repeats the change in mirror order and sets the new
 * length. It calls the callback with Redo only when the label is found. Rich text entities put
 * back by either path get the "FixedDataSet" property set to "1".
 */
using System;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models
{
    public class TerminalBlockModelChangedHistoryItem : IHistoryItemEx
    {
        private readonly TerminalBlockModelChangedHistoryItemData _data;
        private readonly Action<TerminalBlockModelChangedHistoryItemData, HistoryChangeAction> _undoRedoAction;

        public IEditorSurface EditorSurface { get; set; }

        public TerminalBlockModelChangedHistoryItem(TerminalBlockModelChangedHistoryItemData data, Action<TerminalBlockModelChangedHistoryItemData, HistoryChangeAction> undoRedoAction)
        {
            _data = data;
            _undoRedoAction = undoRedoAction;
        }

        public void Undo()
        {
            foreach (var createdEntity in _data.CreatedEntities)
            {
                // Only created entities whose LabelEntity has dynamic properties are undone; their
                // "FixedDataSet" property is removed first.
                if (createdEntity.LabelEntity is EntityWithDynamicProperties deDynamicProp)
                {
                    deDynamicProp.RemoveStringProperty("FixedDataSet");
                    createdEntity.Undo();
                }
            }
            foreach (var deletedEntity in _data.DeletedEntities)
            {
                // Every deleted entity is added back to its region, and rich text ones are marked
                // with "FixedDataSet" = "1".
                deletedEntity.AddEntityToRegion();
                if (deletedEntity.LabelEntity is RichTextEntity rtEntity)
                {
                    rtEntity.SetProperty("FixedDataSet", "1");
                }
            }

            // Writes PreviousLabelLength, possibly null, onto the label at LabelNumber in the
            // first region.
            _data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength =
                _data.PreviousLabelLength;

            _undoRedoAction?.Invoke(_data, HistoryChangeAction.Undo);
        }

        public void Redo()
        {
            // Only deleted entities whose LabelEntity has dynamic properties are removed again,
            // after their "FixedDataSet" property is cleared.
            foreach (var deletedEntity in _data.DeletedEntities)
            {
                if (deletedEntity.LabelEntity is EntityWithDynamicProperties deDynamicProp)
                {
                    deDynamicProp.RemoveStringProperty("FixedDataSet");
                    deletedEntity.RemoveEntityFromRegion();
                }
            }

            // Every created entity is redone whatever its type, and rich text ones are then marked
            // with "FixedDataSet" = "1".
            foreach (var createdEntity in _data.CreatedEntities)
            {
                createdEntity.Redo();
                if (createdEntity.LabelEntity is RichTextEntity rtEntity)
                {
                    rtEntity.SetProperty("FixedDataSet", "1");
                }
            }


            // If no label exists at LabelNumber, neither the new length nor the callback is
            // applied.
            if (_data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber) != null)
            {
                _data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.NewLabelLength;

                _undoRedoAction?.Invoke(_data, HistoryChangeAction.Redo);
            }
        }
    }
}
