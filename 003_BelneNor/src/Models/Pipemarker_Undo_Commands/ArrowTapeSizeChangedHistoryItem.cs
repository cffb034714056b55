using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the arrow tape size)
    internal class ArrowTapeSizeChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly ArrowTapeSize _originalArrowTapeSize;
        private readonly ArrowTapeSize _newArrowTapeSize;

        public ArrowTapeSizeChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, ArrowTapeSize originalArrowTapeSize, ArrowTapeSize newArrowTapeSize)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalArrowTapeSize = originalArrowTapeSize;
            _newArrowTapeSize = newArrowTapeSize;
        }

        //The undo command for the history item: Sets the the old Arrow Tape size back to the pipe marker
        public void Undo()
        {
            // Pausing the view model's history recording keeps this restore from adding a new undo
            // entry of its own.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.ArrowTapeSize = _originalArrowTapeSize;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the the new Arrow Tape size back to the pipe marker
        public void Redo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            // Recording is paused while the redo value is set, so redo does not add a new history
            // entry.
            _usPipemarkerViewModel.ArrowTapeSize = _newArrowTapeSize;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
