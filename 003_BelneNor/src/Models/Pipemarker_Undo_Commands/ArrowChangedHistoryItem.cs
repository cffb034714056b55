using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when flipping the arrows)
    internal class ArrowChangedHistoryItem : IHistoryItemEx
    {
        /// <summary>
        /// Not used by this item; undo and redo work only through the view model.
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly UsPipemarkerViewModel.PipeArrowData _originalArrowData;
        private readonly UsPipemarkerViewModel.PipeArrowData _newArrowData;

        public ArrowChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, UsPipemarkerViewModel.PipeArrowData originalArrowData, UsPipemarkerViewModel.PipeArrowData newArrowData)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalArrowData = originalArrowData;
            _newArrowData = newArrowData;
        }

        //The undo command for the history item: Sets the the old arrow data back to the pipe marker
        public void Undo()
        {
            // Pausing the view model's history recording keeps this assignment from adding a new
            // undo entry; the flag is reset right after.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.ArrowData = _originalArrowData;
            // The flag is reset without try/finally, so an exception from the setter leaves
            // recording paused.
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the the new arrow data to the pipe marker
        public void Redo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.ArrowData = _newArrowData;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
