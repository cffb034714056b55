using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Pipemarker_Undo_Commands
{
    //Used for Undo History Item (when changing the ChemicalCategoriesInfoModel)
    internal class ChemicalInfoChangedHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set; }

        private readonly UsPipemarkerViewModel _usPipemarkerViewModel;
        private readonly ChemicalCategoriesInfoModel _originalChemicalInfo;
        private readonly ChemicalCategoriesInfoModel _newChemicalInfo;

        public ChemicalInfoChangedHistoryItem(UsPipemarkerViewModel usPipemarkerViewModel, ChemicalCategoriesInfoModel originalChemicalInfo, ChemicalCategoriesInfoModel newChemicalInfo)
        {
            _usPipemarkerViewModel = usPipemarkerViewModel;
            _originalChemicalInfo = originalChemicalInfo;
            _newChemicalInfo = newChemicalInfo;
        }

        //The undo command for the history item: Sets the the old chemical info model back to the pipe marker
        public void Undo()
        {
            // Pausing history recording keeps this restore from adding a new undo entry; the
            // stored model objects are assigned as they are.
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            _usPipemarkerViewModel.ChemicalInfoModel = _originalChemicalInfo;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }

        //The redo command for the history item: Sets the the new chemical info back to the pipe marker
        public void Redo()
        {
            _usPipemarkerViewModel.PauseUndoRedoHistory = true;
            // The stored model instance is assigned again, so redo relies on no one changing that
            // object in between.
            _usPipemarkerViewModel.ChemicalInfoModel = _newChemicalInfo;
            _usPipemarkerViewModel.PauseUndoRedoHistory = false;
        }
    }
}
