using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using System.Drawing;
using System.Reflection;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    //Is used to created a history item for a CustomHeader Change
    public class CustomHeaderChangedHistoryItem : ISafetyAppUndoHistoryItem
    {
        /// <summary>
        /// Returns or sets the editor surface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }
        /// <summary>
        /// Returns or sets the safetyViewModel
        /// </summary>
        public SafetyViewModel SafetyViewModel { get; set; }

        /// <summary>
        /// Cloned in the constructor, so later edits to the caller's document do not change what
        /// Undo restores.
        /// </summary>
        private readonly RichTextDocument _oldCustomHeader; //Stores the old custom header (before changed) / in case there is no header - it stores the image header
        private readonly RichTextDocument _newCustomHeader; //Stores the new custom header (after changed)
        private readonly RichTextEntity _customHeaderEntity; //Stores the RichTextEntity object that stores the header
        private readonly GroupEntity _graphicImageEntity; //Stores the object that stores the image header (it is a GroupEntity)
        private readonly string _oldFilePath; //Will be set in case the custom header was replaced with an image header
        private readonly string _oldCultureCode; //Will be set in case the custom header was replaced with an image header
        private readonly RectangleF _oldBounds; //Stores the old bounds (in case the custom header was replaced with an image header)
        private readonly bool _oldMonochrome; //Stores the old monochrome state (in case the custom header was replaced with an image header)

        /// <summary>
        /// Old header image path, language and monochrome are read from the view model here, so the
        /// item must be built before the view model takes the new header values.
        /// </summary>
        public CustomHeaderChangedHistoryItem(SafetyViewModel safetyViewModel, RichTextDocument oldCustomHeader, RichTextEntity customHeaderEntity, GroupEntity graphicImageEntity, RectangleF bounds)
        {
            SafetyViewModel = safetyViewModel;
            _oldBounds = bounds;
            _oldCustomHeader = oldCustomHeader.Clone();
            // Snapshot of the entity's current value, so the entity must already hold the new
            // header text when this item is created.
            _newCustomHeader = customHeaderEntity.Value.Clone();
            _customHeaderEntity = customHeaderEntity;
            _graphicImageEntity = graphicImageEntity;
            _oldFilePath = SafetyViewModel.HeaderImageFilePath;
            _oldCultureCode = SafetyViewModel.HeaderLanguage;
            _oldMonochrome = SafetyViewModel.HeaderMonochrome;
        }

        //Undo (go to the old state - the state before the change happened)
        public void Undo()
        {
            //In case there was a custom header before - we return back to the custom header
            if (!string.IsNullOrEmpty(_oldCustomHeader.Text))
            {
                // Non-empty old text wins over any old image path, so a header that had both comes
                // back as text.
                _customHeaderEntity.Value = SafetyViewModel.CustomHeaderText = _oldCustomHeader; //sets the values to the _oldCustomHeader (before the change)
                ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = _oldCustomHeader.Text;
                EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);
                SafetyViewModel.SetHeaderVisibilityAndSelection(true, false);
            }
            //In case there was an image header before - show the image header
            else if (_oldFilePath != null)
            {
                // Text is cleared on the view model, the entity and the selection properties
                // before the image is restored, so the image header is not shown beside stale
                // text.
                SafetyViewModel.CustomHeaderText = new RichTextDocument();
                _customHeaderEntity.Value.Text = string.Empty;
                ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = null;
                EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);

                // The path is used as a manifest resource name, so it must match a resource
                // embedded in this assembly.
                using (Stream str = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(_oldFilePath))
                {
                    SafetyViewModel.UpdateHeader(_graphicImageEntity, _oldBounds, str, _oldFilePath, _oldMonochrome);
                }
                // Path and language are set after UpdateHeader, so these stored values win over
                // whatever UpdateHeader leaves behind.
                SafetyViewModel.HeaderImageFilePath = _oldFilePath;
                SafetyViewModel.HeaderLanguage = _oldCultureCode;

                SafetyViewModel.SetHeaderVisibilityAndSelection(false, false);
            }
            else//Initial state
            {
                // Neither text nor image was present before the change, so the header goes back to
                // the placeholder image.
                SafetyViewModel.CustomHeaderText = new RichTextDocument();
                _customHeaderEntity.Value.Text = string.Empty;
                ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = null;
                EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);
                SafetyViewModel.UpdateHeaderPlaceholderImage();
            }
        }

        //Redo (go towards the state that should have occured if the undo command wasn't called)
        public void Redo()
        {
            // The image header path is cleared on the entity and on the view model first, so the
            // redone text header does not keep an image reference.
            _graphicImageEntity.SetProperty("SafetyHeaderFilePathProperty", string.Empty);
            SafetyViewModel.HeaderImageFilePath = null;
            SafetyViewModel.HeaderLanguage = null;

            _customHeaderEntity.Value = _newCustomHeader.Clone(); //sets the values to the _newCustomHeader (after the change)
            // The view model gets a clone, so later edits there do not change the stored document.
            SafetyViewModel.CustomHeaderText = _customHeaderEntity.Value.Clone();
            ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = _newCustomHeader.Text;
            EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);
            SafetyViewModel.SetHeaderVisibilityAndSelection(true, false);
        }
    }
}
