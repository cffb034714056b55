using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the Image Selection List)
    internal class ImagesChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly List<string> _originalImages;
        private readonly List<string> _newImages;

        public ImagesChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, IEnumerable<string> originalImages, IEnumerable<string> newImages)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            // ToList copies both sequences, so later changes to the caller's collections do not
            // change the saved states.
            _originalImages = originalImages.ToList();
            _newImages = newImages.ToList();
        }

        //The undo command for the history item: Sets the original image list back to the pipe marker
        public void Undo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            // The stored list instance itself is handed to the view model, so changes made to it
            // there also change the saved state.
            _usPipemarkerViewModel.Images = _originalImages;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the new image list back to the pipe marker
        public void Redo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.Images = _newImages;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
