using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    //This class is a history item for a changed text change
    public class TextChangedHistoryItem : ISafetyAppUndoHistoryItem
    {
        /// <summary>
        /// Stores the safetyViewModel
        /// </summary>
        public SafetyViewModel SafetyViewModel { get; set; }
        /// <summary>
        /// Stores the editorSurface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        private readonly RichTextEntity _textEntity; //Stores the object that has text
        private readonly string _newText; //Stores the new text (after the change)
        private readonly string _oldText; //Stores the old text (prior to the change)

        /// <summary>
        /// The new text is read from the entity, so the entity must already hold the edited text; a
        /// null old document gives null old text.
        /// </summary>
        public TextChangedHistoryItem(SafetyViewModel safetyViewModel, RichTextEntity textEntity, RichTextDocument oldText)
        {
            SafetyViewModel = safetyViewModel;
            _textEntity = textEntity;
            _newText = _textEntity.Value.Clone().Text;
            _oldText = oldText?.Text;
        }

        public void Undo()
        {
            _textEntity.Value.Text = _oldText;
            // The view model is refreshed from the design after the entity's text changes.
            SafetyViewModel.UpdateModelFromExistingDesign(false);
        }

        public void Redo()
        {
            _textEntity.Value.Text = _newText;
            SafetyViewModel.UpdateModelFromExistingDesign(false);
        }
    }
}
