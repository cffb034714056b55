using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using System.Drawing;
using System.Reflection;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    //Is used to created a history item for a graphic header changed
    public class GraphicHeaderChangedHistoryItem : ISafetyAppUndoHistoryItem
    {
        /// <summary>
        /// Returns or sets the editor surface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }
        /// <summary>
        /// Returns or sets the safetyViewModel
        /// </summary>
        public SafetyViewModel SafetyViewModel { get; set; }

        private readonly GroupEntity _graphicImageEntity; //Stores the object that stores the image header (it is a GroupEntity)
        private readonly string _newFilePath; //Stores the file name and path to the image header file (this is the file path and name that will be used after the change)
        private readonly string _oldFilePath; //Stores the file name and path to the image header file (this is the file path and filename that was used prior to the change)
        private readonly string _newCultureCode; //Stores the new culture code (this is the culture code that will be used after the change)
        private readonly string _oldCultureCode;//Stores the old culture code (this is the culture code that ius used before the change)
        private readonly RichTextDocument _existingCustomHeader; //Stores the custom header
        private readonly RichTextEntity _customHeaderEntity; //Stores the custom header entity object
        private readonly RectangleF _oldBounds; //Stores the bounds (will be the same in the undo case and the redo case)
        private readonly bool _oldMonochrome; //Stores the old monochrome state
        public readonly bool _newMonochrome; //Stores the new monochrome state

        /// <summary>
        /// Old path, language and monochrome are read from the view model, so the item must be
        /// created before the view model takes the new image header.
        /// </summary>
        public GraphicHeaderChangedHistoryItem(SafetyViewModel safetyViewModel, GroupEntity graphicImageEntity, RectangleF bounds, string filePath, string cultureCode, RichTextDocument customHeaderText, RichTextEntity customHeaderEntity, bool monochrome)
        {
            SafetyViewModel = safetyViewModel;
            _graphicImageEntity = graphicImageEntity;
            _oldBounds = bounds;
            _newFilePath = filePath;
            _oldFilePath = SafetyViewModel.HeaderImageFilePath;
            _newCultureCode = cultureCode;
            _oldCultureCode = SafetyViewModel.HeaderLanguage;
            _newMonochrome = monochrome;
            _oldMonochrome = SafetyViewModel.HeaderMonochrome;
            // The null-conditional allows for a null document; the snapshot is cloned so later
            // header edits cannot change what Undo restores.
            _existingCustomHeader = customHeaderText?.Clone();
            _customHeaderEntity = customHeaderEntity;
        }

        //Undo the Graphic Header change
        public void Undo()
        {
            // An old image path takes the image branch; any saved custom text is then restored on
            // top of it.
            if (_oldFilePath != null)//In case there was an image header before - show the image header
            {
                // The path is used as a manifest resource name and must name a resource embedded
                // in this assembly.
                using (Stream headerStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(_oldFilePath))
                {
                    SafetyViewModel.UpdateHeader(_graphicImageEntity, _oldBounds, headerStream, _oldFilePath, _oldMonochrome);
                }
                SafetyViewModel.HeaderImageFilePath = _oldFilePath; //set the image header filePath back to the old image header file path
                SafetyViewModel.HeaderLanguage = _oldCultureCode;  //set the new culture code to the old culture code (before the change)
                SafetyViewModel.HeaderMonochrome = _oldMonochrome; //set the new monochrome state to the old monochrome state (before the change)
                // Hidden text header is the default here; ApplyCustomHeader below may switch the
                // text header back to visible.
                SafetyViewModel.SetHeaderVisibilityAndSelection(false, false);

                //Now check if we have to add a custom header again (in case there was an old custom header before)
                ApplyCustomHeader();
            }
            else//If there was no old image header then set the custom header back (if there was a custom header before)
            {
                // With no old image, every image reference is cleared before the text header or
                // placeholder is restored.
                SafetyViewModel.HeaderImageFilePath = null;
                SafetyViewModel.HeaderLanguage = null;
                _graphicImageEntity.SetProperty("SafetyHeaderFilePathProperty", string.Empty);

                // Empty or missing text, or no text entity, means nothing existed before, so the
                // placeholder image is shown.
                if (string.IsNullOrEmpty(_existingCustomHeader?.Text) || _customHeaderEntity == null)
                {
                    SafetyViewModel.UpdateHeaderPlaceholderImage();
                }
                else
                {
                    ApplyCustomHeader();
                }
            }
        }

        //Adds the old custom header back to the editor (if any)
        private void ApplyCustomHeader()
        {
            // Does nothing when there is no saved text or no entity, so callers may call it
            // without checking first.
            if (!string.IsNullOrEmpty(_existingCustomHeader?.Text) && _customHeaderEntity != null)
            {
                // The view model gets a clone so it does not share the stored snapshot.
                SafetyViewModel.CustomHeaderText = _existingCustomHeader.Clone();
                _customHeaderEntity.Value.Text = _existingCustomHeader.Text;
                ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = _existingCustomHeader.Text;
                EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);
                SafetyViewModel.SetHeaderVisibilityAndSelection(true, false);
            }
        }

        //Redo the Graphic Header change
        public void Redo()
        {
            // The text header is cleared on the view model, the entity and the selection
            // properties first, so only the new image header remains.
            SafetyViewModel.CustomHeaderText = new RichTextDocument();
            _customHeaderEntity.Value.Text = string.Empty;
            ((RichTextProperties)EditorSurface.SelectionPropertiesInstance.RichTextProperties).Value = null;
            EditorSurface.SelectionPropertiesInstance.ApplyChanges(false);

            using (Stream headerStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(_newFilePath))
            {
                // The bounds captured at creation are used for both undo and redo.
                SafetyViewModel.UpdateHeader(_graphicImageEntity, _oldBounds, headerStream, _newFilePath, _newMonochrome);
            }
            SafetyViewModel.HeaderImageFilePath = _newFilePath; //set the image header filePath to the new image header file path
            SafetyViewModel.HeaderLanguage = _newCultureCode;  //set the new culture code to the new culture code (used after the change)
            SafetyViewModel.HeaderMonochrome = _newMonochrome; //set the new monochrome state (used after the change)
            SafetyViewModel.SetHeaderVisibilityAndSelection(false, false);
        }
    }
}
