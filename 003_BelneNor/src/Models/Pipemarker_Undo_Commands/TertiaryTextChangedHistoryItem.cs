using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the TertiaryText of the pipe marker)
    internal class TertiaryTextChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly string _originalText;
        private readonly string _newText;

        public TertiaryTextChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, string originalText, string newText)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalText = originalText;
            _newText = newText;
        }

        //The undo command for the history item: Sets the the old tertiary text back to the pipe marker
        public void Undo()
        {
            // Pausing history recording keeps this restore from adding a new undo entry; null text
            // is passed through as it is.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.TertiaryText = _originalText;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the the new tertiary text back to the pipe marker
        public void Redo()
        {
            // Recording is paused while the redo text is set, so redo adds no new history entry.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.TertiaryText = _newText;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
