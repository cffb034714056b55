using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using System.Drawing;
using System.Reflection;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    //This Class is used to created a history item for an icon change
    public class IconChangedHistoryItem : ISafetyAppUndoHistoryItem
    {
        /// <summary>
        /// Returns and sets the editor surface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }
        /// <summary>
        /// Returns and sets the safetyViewModel
        /// </summary>
        public SafetyViewModel SafetyViewModel { get; set; }

        private readonly string _oldFileName; //Stores the old file name of the svg that was used before the change occurred
        private readonly string _newFileName; //Stores the new file name of the svg (that was changed)
        private readonly GroupEntity _imageEntity; //Stores the svg icon image entity (is a GroupEntity)
        private readonly RectangleF _oldBounds; //Stores old bounds
        private readonly bool _oldMonochrome; //Stores the old state of monochrome
        private readonly bool _newMonochrome; //Stores the new monochrome state

        /// <summary>
        /// The old icon path and monochrome state are read during construction, so the item must be
        /// created before the new icon is applied.
        /// </summary>
        public IconChangedHistoryItem(SafetyViewModel safetyViewModel, GroupEntity graphicImageEntity, RectangleF bounds, string newFilename, bool newMonochrome)
        {
            SafetyViewModel = safetyViewModel;
            _imageEntity = graphicImageEntity;
            _oldBounds = bounds;
            _oldFileName = SafetyViewModel.SVGImageFilePath;
            _oldMonochrome = _imageEntity.Monochrome;
            _newFileName = newFilename;
            _newMonochrome = newMonochrome;
        }

        //Redo command - replaces the svg icon with the new icon changed for the UI
        public void Redo()
        {
            // Does nothing when there is no new file name or image entity.
            if (!string.IsNullOrEmpty(_newFileName) && _imageEntity != null)
            {
                using (Stream svgStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(_newFileName))
                {
                    SafetyViewModel.UpdateSVG(_imageEntity, _oldBounds, svgStream, _newFileName, _newMonochrome);
                }
            }
        }

        //Undo command - replaces the svg icon with the old svg icon that was changed for the undo command
        public void Undo()
        {
            if (!string.IsNullOrEmpty(_oldFileName)) //If there was an old svg icon file
            {
                // Without an image entity, undo does nothing in this branch.
                if (_imageEntity != null)
                {
                    using (Stream svgStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(_oldFileName))
                    {
                        SafetyViewModel.UpdateSVG(_imageEntity, _oldBounds, svgStream, _oldFileName, _oldMonochrome);
                    }
                }
            }
            else //if there was no old svg icon file
            {
                //We will replace with the place_holder_image.svg file
                string imageName = "BelneNor.SVG.UI.placeholder_image.svg";
                // With no earlier icon, the embedded placeholder is loaded always in monochrome
                // and the stored SVG path is cleared so the placeholder is not taken for a chosen
                // icon.
                using (Stream svgStream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(imageName))
                {
                    SafetyViewModel.UpdateSVG(_imageEntity, _oldBounds, svgStream, imageName, true);
                }
                SafetyViewModel.SVGImageFilePath = string.Empty;
            }
        }
    }
}
