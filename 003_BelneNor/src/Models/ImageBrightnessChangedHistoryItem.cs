using BelneNor.ExtensionMethods;
using CymeNia.BuildUDF;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using System.Linq;
using PE.LabelEditor.Mobile;

namespace BelneNor.Models
{
	/// <summary>
	/// Undo record for an image brightness change, applied to the image and every related image
	/// copy so they stay alike.
	/// </summary>
	public class ImageBrightnessChangedHistoryItem : IHistoryItemEx
	{
		/// <summary>
		/// Image whose brightness is being changed.
		/// </summary>
		private readonly ImageEntity _imageEntity;

		/// <summary>
		/// Old brightness value
		/// </summary>
		private readonly double _originalBrightness;

		/// <summary>
		/// New brightness value
		/// </summary>
		private readonly double _newBrightness;

		public IEditorSurface EditorSurface { get; set; }

		public ImageBrightnessChangedHistoryItem(ImageEntity imageEntity, double originalBrightness, double newBrightness)
		{
			_imageEntity = imageEntity;
			_originalBrightness = originalBrightness;
			_newBrightness = newBrightness;
		}

		/// <summary>
		/// Be called on Undo.
		/// </summary>
		public void Undo()
		{
			// Revert the image and all copies to the original brightness.
			_imageEntity.SetImageMonoBrightness(_originalBrightness);
			// Related entities of other types are skipped.
			var copiesOfDateImage = _imageEntity.GetRelatedEntities().OfType<ImageEntity>();
			foreach (ImageEntity copy in copiesOfDateImage)
			{
				copy.SetImageMonoBrightness(_originalBrightness);
			}
			// The shape may not be on the current label; then only the entities change and nothing
			// is redrawn.
			var shape = EditorSurface.GetShapeOnCurrentLabelByEntityId(_imageEntity.ID);
			shape?.Draw(true);
		}

		/// <summary>
		/// Be called on Redo.
		/// </summary>
		public void Redo()
		{
			// Apply the new brightness to the image and all copies.
			_imageEntity.SetImageMonoBrightness(_newBrightness);
			// Same steps as Undo with the new value, so both paths must stay in step.
			var copiesOfDateImage = _imageEntity.GetRelatedEntities().OfType<ImageEntity>();
			foreach (ImageEntity copy in copiesOfDateImage)
			{
				copy.SetImageMonoBrightness(_newBrightness);
			}
			var shape = EditorSurface.GetShapeOnCurrentLabelByEntityId(_imageEntity.ID);
			shape?.Draw(true);
		}
	}
}
