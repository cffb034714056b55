/*
 * Records the removal of a breaker-box label so it can be undone and redone. Undo puts the saved
 * model back into the design's app-data list, restores the label's saved length override and then
 * calls the optional callback with the same data object. Redo removes the model at that index
 * again. Both fetch the list through GetAppDataInstance with false on every call.
 */
using System;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.LabelPartsDB;
using PE.LabelEditor.Mobile;
using BelneNor.Models.BreakerBox;
using CymeNia.BuildUDF;

namespace BelneNor.Models
{
	public class BreakerBoxDeleteLabelHistoryItem : IHistoryItemEx
	{
		private readonly BreakerBoxDeleteLabelHistoryItemData _data;
		private readonly Action<BreakerBoxDeleteLabelHistoryItemData> _undoAction;

		public IEditorSurface EditorSurface { get; set; }

		public BreakerBoxDeleteLabelHistoryItem(BreakerBoxDeleteLabelHistoryItemData data, Action<BreakerBoxDeleteLabelHistoryItemData> undoAction)
		{
			_data = data;
			_undoAction = undoAction;
		}

		public void Undo()
		{
			// The model is reinserted at LabelNumber, so list order after undo matches the order
			// before the delete.
			BreakerBoxModelAppData.GetAppDataInstance(_data.Design, false).BreakerBoxModels.Insert(_data.LabelNumber, _data.BreakerBoxModel);
			_data.Design.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.LabelLength;
			_undoAction?.Invoke(_data);
		}

		public void Redo()
		{
			// Redo touches neither the label length nor the callback; it removes whatever sits at
			// LabelNumber, which after Undo is the restored model.
			BreakerBoxModelAppData.GetAppDataInstance(_data.Design, false).BreakerBoxModels.RemoveAt(_data.LabelNumber);
		}
	}

	public class BreakerBoxDeleteLabelHistoryItemData
	{
		public Design Design { get; set; }
		public LabelPartInfo Part { get; set; }
		public int LabelNumber { get; set; }
		public int? LabelLength { get; set; }
		public BreakerBoxModel BreakerBoxModel { get; set; }
	}
}
