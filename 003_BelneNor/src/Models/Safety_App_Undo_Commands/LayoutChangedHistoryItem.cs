/*
 * Records a switch between safety layouts. The layout in use before the switch is found by the
 * view model's current LayoutName when the item is built. Undo and Redo apply the old or new
 * layout, then call CopyExistingDesignToNewLayout.
 */
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using System.Linq;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    //This class is a history item for a changed layout
    public class LayoutChangedHistoryItem : ISafetyAppUndoHistoryItem
    {
        /// <summary>
        /// Stores the safetyViewModel
        /// </summary>
        public SafetyViewModel SafetyViewModel { get; set; }
        /// <summary>
        /// Stores the editorSurface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        private readonly SafetyLayout _newLayout;
        private readonly SafetyLayout _oldLayout;

        public LayoutChangedHistoryItem(SafetyViewModel safetyViewModel, SafetyLayout newLayout)
        {
            SafetyViewModel = safetyViewModel;
            _newLayout = newLayout;
            // The item must be built while LayoutName still names the layout in use before the
            // switch, or _oldLayout would be the new one. First throws InvalidOperationException
            // when no layout has that name.
            _oldLayout = SafetyViewModel.AllSafetyLayouts.First(l => l.Name == SafetyViewModel.LayoutName);
        }

        public void Undo()
        {
            SafetyViewModel.UpdateLayoutElements(_oldLayout);
            SafetyViewModel.CopyExistingDesignToNewLayout();
        }

        public void Redo()
        {
            // Redo mirrors Undo with the new layout, in the same two-step order.
            SafetyViewModel.UpdateLayoutElements(_newLayout);
            SafetyViewModel.CopyExistingDesignToNewLayout();
        }
    }
}
