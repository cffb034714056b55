/*
 * Undo entry for a patch panel configuration change that swaps the label entities the change
 * created with those it deleted. Undo takes back the created entities and re-adds the deleted
 * ones; Redo does the reverse. Each direction then sets the matching override length, previous or
 * new, and calls the callback with the action. This happens only if LabelNumber still has contents
 * in the first region.
 */
using System;
using BelneNor.Models.PatchPanel;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel_Undo_Commands
{
    /// <summary>
    /// Undo/Redo command history item for an updated patch panel model.
    /// </summary>
    public class PatchPanelModelChangedHistoryItem : IHistoryItemEx
    {
        private readonly PatchPanelModelChangedHistoryItemData _data;
        private readonly Action<PatchPanelModelChangedHistoryItemData, HistoryChangeAction> _undoRedoAction;

        public IEditorSurface EditorSurface { get; set; }

        public PatchPanelModelChangedHistoryItem(PatchPanelModelChangedHistoryItemData data, Action<PatchPanelModelChangedHistoryItemData, HistoryChangeAction> undoRedoAction)
        {
            _data = data;
            _undoRedoAction = undoRedoAction;
        }

        /// <summary>
        /// Undos the update of the patch panel model.
        /// </summary>
        public void Undo()
        {
            // Removing new entities
            foreach (var entity in _data.CreatedEntities)
            {
                // Only created entities with dynamic properties are undone; their FixedDataSet
                // flag is dropped first.
                if (entity.LabelEntity is EntityWithDynamicProperties dynamicPropertyLabelEntity)
                {
                    dynamicPropertyLabelEntity.RemoveStringProperty("FixedDataSet");
                    entity.Undo();

                }
            }

            // Adding old entities
            foreach (var deletedEntity in _data.DeletedEntities)
            {
                deletedEntity.AddEntityToRegion();

                // Every deleted entity is re-added, but only rich text ones get FixedDataSet set
                // to "1" again.
                if (deletedEntity.LabelEntity is RichTextEntity dynamicPropertyLabelEntity)
                {
                    dynamicPropertyLabelEntity.SetProperty("FixedDataSet", "1");
                }
            }

            // With no contents for LabelNumber, neither the length nor the callback is applied.
            if (_data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber) != null)
            {
                _data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.PreviousLabelLength;

                _undoRedoAction?.Invoke(_data, HistoryChangeAction.Undo);
            }
        }

        /// <summary>
        /// Redoes the update of the patch panel model.
        /// </summary>
        public void Redo()
        {
            // Removing old entities
            foreach (var deletedEntity in _data.DeletedEntities)
            {
                // Mirrors Undo: only deleted entities with dynamic properties lose the flag and
                // leave the region.
                if (deletedEntity.LabelEntity is EntityWithDynamicProperties dynamicPropertyLabelEntity)
                {
                    dynamicPropertyLabelEntity.RemoveStringProperty("FixedDataSet");
                    deletedEntity.RemoveEntityFromRegion();
                }
            }

            // Adding new entities
            foreach (var entity in _data.CreatedEntities)
            {
                // Every created entity is redone, whatever its type.
                entity.Redo();

                if (entity.LabelEntity is RichTextEntity dynamicPropertyLabelEntity)
                {
                    dynamicPropertyLabelEntity.SetProperty("FixedDataSet", "1");
                }
            }

            if (_data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber) != null)
            {
                _data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.NewLabelLength;

                _undoRedoAction?.Invoke(_data, HistoryChangeAction.Redo);
            }
        }
    }
}
