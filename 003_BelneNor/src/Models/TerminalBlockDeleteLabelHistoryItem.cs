/*
 * Undo-history entry for deleting a terminal block label. Redo removes the model at LabelNumber
 * from the design's terminal block app data. Undo inserts the saved model back at that index,
 * restores the label's override length in the first region, then calls the callback with the saved
 * data.
 */
using System;
using BelneNor.Models.TerminalBlock;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models
{
    public class TerminalBlockDeleteLabelHistoryItem : IHistoryItemEx
    {
        private readonly TerminalBlockDeleteLabelHistoryItemData _data;
        /// <summary>
        /// Called only from Undo, after the model and label length are restored.
        /// </summary>
        private readonly Action<TerminalBlockDeleteLabelHistoryItemData> _undoAction;

        public IEditorSurface EditorSurface { get; set; }

        public TerminalBlockDeleteLabelHistoryItem(TerminalBlockDeleteLabelHistoryItemData data, Action<TerminalBlockDeleteLabelHistoryItemData> undoAction)
        {
            _data = data;
            _undoAction = undoAction;
        }

        public void Undo()
        {
            var llc = TerminalBlockModelAppData.GetAppDataInstance(_data.Design, false);
            // Undo inserts the model back at LabelNumber, matching the index Redo removes.
            llc.TerminalBlockModels.Insert(_data.LabelNumber, _data.TerminalBlockModel);
            // Restores the saved override length, which may be null, on the label found at
            // LabelNumber in the first region.
            _data.Design.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.LabelLength;

            _undoAction?.Invoke(_data);
        }

        public void Redo()
        {
            var llc = TerminalBlockModelAppData.GetAppDataInstance(_data.Design, false);
            llc.TerminalBlockModels.RemoveAt(_data.LabelNumber);
        }
    }
}
