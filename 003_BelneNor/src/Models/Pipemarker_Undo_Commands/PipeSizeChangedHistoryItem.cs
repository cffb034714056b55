using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the pipe size)
    internal class PipeSizeChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly PipemarkerSize _originalPipeSize;
        private readonly PipemarkerSize _newPipeSize;

        public PipeSizeChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, PipemarkerSize originalPipeSize, PipemarkerSize newPipeSize)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalPipeSize = originalPipeSize;
            _newPipeSize = newPipeSize;
        }

        //The undo command for the history item: Sets the the old pipe size back to the pipe marker
        public void Undo()
        {
            // Pausing history recording keeps this restore from adding a new undo entry.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.PipeSize = _originalPipeSize;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the the new pipe size  back to the pipe marker
        public void Redo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            // Recording is paused while the redo pipe size is set, so no new history entry is
            // added.
            _usPipemarkerViewModel.PipeSize = _newPipeSize;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
