/*
 * Records one change of the pipe marker's copy count so it can be undone and redone. Both counts
 * are captured at construction; Undo writes the original back to the view model and Redo writes
 * the new one.
 */
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the copies count)
    internal class CopiesChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly int _originalCopiesCount;
        private readonly int _newCopiesCount;

        public CopiesChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, int originalCopiesCount, int newCopiesCount)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalCopiesCount = originalCopiesCount;
            _newCopiesCount = newCopiesCount;
        }

        public void Undo()
        {
            // The assignment runs while PauseUndoRedoHistory is true, and the flag is set back to
            // false right after. Redo uses the same bracket.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.Copies = _originalCopiesCount;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        public void Redo()
        {
            // Redo matches Undo step for step, only with the new count.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.Copies = _newCopiesCount;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
