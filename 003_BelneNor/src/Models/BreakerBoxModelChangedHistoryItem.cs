/*
 * Records a change of breaker-box model on a label as label inserts and deletes plus entity
 * creations and deletions, so the change can be undone and redone. Redo inserts created labels,
 * deletes deleted labels, removes deleted entities, re-adds created ones, sets the new continuous
 * length and calls the callback with Redo. Undo runs these steps in the opposite order and calls
 * it with Undo. Label edits go through the design's first side, while length overrides go through
 * its first region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.LabelPartsDB;
using PE.LabelEditor.Mobile;
using BelneNor.Models.BreakerBox;
using CymeNia.BuildUDF;

namespace BelneNor.Models
{
	public class BreakerBoxModelChangedHistoryItem : IHistoryItemEx
	{
		private readonly BreakerBoxModelChangedHistoryItemData _data;
		private readonly Action<BreakerBoxModelChangedHistoryItemData, HistoryChangeAction> _undoRedoAction;
		public IEditorSurface EditorSurface { get; set; }

		public BreakerBoxModelChangedHistoryItem(BreakerBoxModelChangedHistoryItemData data, Action<BreakerBoxModelChangedHistoryItemData, HistoryChangeAction> undoRedoAction)
		{
			_data = data;
			_undoRedoAction = undoRedoAction;
		}

		public void Undo()
		{
			if (_data.CreatedLabels != null)
			{
				foreach (var labelNumber in _data.CreatedLabels.Reverse())
				{
					// Labels created by the change are deleted first, then deleted ones are
					// reinserted, mirroring the reverse of redo's order. Each list is walked
					// backwards, as deleting or inserting a label renumbers the ones after it.
					_data.LabelDesign.FirstSide.LabelContents.DeleteLabel(labelNumber);
				}
			}

			if (_data.DeletedLabels != null)
			{
				foreach (var labelNumber in _data.DeletedLabels.Reverse())
				{
					_data.LabelDesign.FirstSide.LabelContents.InsertLabel(labelNumber);
				}
			}

			// Only created entities with dynamic properties are undone, and their FixedDataSet
			// mark is stripped before createdEntity.Undo runs.
			foreach (CreatedEntity createdEntity in _data.CreatedEntities)
			{
				if (createdEntity.LabelEntity is EntityWithDynamicProperties entityWithDynamicProperties)
				{
					entityWithDynamicProperties.RemoveStringProperty("FixedDataSet");
					createdEntity.Undo();
				}
			}

			// Every deleted entity goes back into its region, and rich-text ones get FixedDataSet
			// set to "1", the same mark Redo gives created rich-text entities.
			foreach (DeletedEntity deletedEntity in _data.DeletedEntities)
			{
				deletedEntity.AddEntityToRegion();
				if (deletedEntity.LabelEntity is RichTextEntity richTextEntity)
				{
					richTextEntity.SetProperty("FixedDataSet", "1");
				}
			}

			// Only continuous parts carry a length override; the label is found by LabelNumber
			// after the label edits above.
			if (_data.PartInfo.IsContinuous)
			{
				_data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.PreviousLabelLength;
			}

			_undoRedoAction?.Invoke(_data, HistoryChangeAction.Undo);
		}

		public void Redo()
		{
			if (_data.CreatedLabels != null)
			{
				foreach (var labelNumber in _data.CreatedLabels)
				{
					_data.LabelDesign.FirstSide.LabelContents.InsertLabel(labelNumber);
				}
			}

			if (_data.DeletedLabels != null)
			{
				foreach (var labelNumber in _data.DeletedLabels)
				{
					_data.LabelDesign.FirstSide.LabelContents.DeleteLabel(labelNumber);
				}
			}
			

			// Redo removes a deleted entity from its region only when it has dynamic properties;
			// any other deleted entity stays in place.
			foreach (DeletedEntity deletedEntity in _data.DeletedEntities)
			{
				if (deletedEntity.LabelEntity is EntityWithDynamicProperties entityWithDynamicProperties)
				{
					entityWithDynamicProperties.RemoveStringProperty("FixedDataSet");
					deletedEntity.RemoveEntityFromRegion();
				}
			}

			// Every created entity is redone here, while Undo skips those without dynamic
			// properties.
			foreach (var createdEntity in _data.CreatedEntities)
			{
				createdEntity.Redo();
				if (createdEntity.LabelEntity is RichTextEntity richTextEntity)
				{
					richTextEntity.SetProperty("FixedDataSet", "1");
				}
			}

			// The override is set only when a label with LabelNumber is found after the label
			// edits above.
			if (_data.PartInfo.IsContinuous && _data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber) != null)
			{
				_data.LabelDesign.Regions[0].LabelContents.Find(_data.LabelNumber).OverrideLabelLength = _data.NewLabelLength;
			}

			_undoRedoAction?.Invoke(_data, HistoryChangeAction.Redo);
		}
	}

	public class BreakerBoxModelChangedHistoryItemData
	{
		public Design LabelDesign { get; set; }
		public LabelPartInfo PartInfo { get; set; }
		public int LabelNumber { get; set; }
		public IEnumerable<CreatedEntity> CreatedEntities { get; set; }
		public IEnumerable<DeletedEntity> DeletedEntities { get; set; }
		/// <summary>
		/// PreviousModel and NewModel are not read by the history item; they reach the undo/redo
		/// callback through this data object.
		/// </summary>
		public BreakerBoxModel PreviousModel { get; set; }
		public BreakerBoxModel NewModel { get; set; }
		public int? PreviousLabelLength { get; set; }
		public int NewLabelLength { get; set; }
		/// <summary>
		/// Label numbers are applied in listed order on redo and in reverse on undo, and either
		/// list may be null to skip that step. The entity lists have no null check, so they must be
		/// set.
		/// </summary>
		public IEnumerable<int> CreatedLabels { get; set; }
		public IEnumerable<int> DeletedLabels { get; set; }
	}
}
