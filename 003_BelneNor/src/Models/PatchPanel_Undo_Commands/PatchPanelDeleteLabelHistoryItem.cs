/*
 * Undo entry for deleting a patch panel label. Redo removes the model at LabelNumber from the
 * design's patch panel app data. Undo reinserts the saved model at that index, restores the
 * label's override length and then calls the supplied callback.
 */
using System;
using BelneNor.Models.PatchPanel;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel_Undo_Commands
{
    /// <summary>
    /// Undo/Redo command history item for deleting a patch panel label entity.
    /// </summary>
    public class PatchPanelDeleteLabelHistoryItem : IHistoryItemEx
    {
        private readonly PatchPanelDeleteLabelHistoryItemData _data;
        private readonly Action<PatchPanelDeleteLabelHistoryItemData> _undoAction;

        public IEditorSurface EditorSurface { get; set; }

        public PatchPanelDeleteLabelHistoryItem(PatchPanelDeleteLabelHistoryItemData data, Action<PatchPanelDeleteLabelHistoryItemData> undoAction)
        {
            _data = data;
            _undoAction = undoAction;
        }

        /// <summary>
        /// Undos deletion action.
        /// </summary>
        public void Undo()
        {
            // createIfNotExists is false, so the design must already hold patch panel app data;
            // none is created here.
            PatchPanelModelAppData appData = PatchPanelModelAppData.GetAppDataInstance(_data.Design, createIfNotExists: false);

            // Inserts at LabelNumber, the same index Redo removes.
            appData.PatchPanelModels.Insert(_data.LabelNumber, _data.PatchPanelModel);
            // Writes back the length saved before deletion into the first region's contents; a
            // null LabelLength is restored as null.
            _data.Design.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.LabelLength;
            // Runs after the model and length are restored, so the callback sees the undone state.
            _undoAction?.Invoke(_data);
        }

        /// <summary>
        /// Redoes deletion action.
        /// </summary>
        public void Redo()
        {
            PatchPanelModelAppData appData = PatchPanelModelAppData.GetAppDataInstance(_data.Design, createIfNotExists: false);

            appData.PatchPanelModels.RemoveAt(_data.LabelNumber);
        }
    }
}
