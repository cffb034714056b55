using Microsoft.Maui.Graphics;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;

namespace BelneNor.Models
{
	/// <summary>
	/// Undo record for taking one text item out of a DualEntity.
	/// </summary>
	public class DeleteFromDualEntityHistoryItem : IHistoryItem
	{
		private readonly DualEntity _dualEntity;
		private readonly EntityWithDynamicProperties _deleteEntity;
		
		public DeleteFromDualEntityHistoryItem(DualEntity dualEntity, EntityWithDynamicProperties entity)
		{
			_dualEntity = dualEntity;
			_deleteEntity = entity;
		}

		public void Redo()
		{
			_dualEntity.RemoveEntity(_deleteEntity);
		}

		public void Undo()
		{
			// AddEntity throws if the pair is already full, so other changes must be undone first.
			// An entity removed from slot 1 goes back on top: the one promoted in its place is taken
			// out and added again after it.
			var promoted = _deleteEntity.GetIntProperty("DualEntityVerticalPositionProperty") == 1 ? _dualEntity.Entity1 : null;
			if (promoted != null) _dualEntity.RemoveEntity(promoted);
			_dualEntity.AddEntity(_deleteEntity);
			if (promoted != null) _dualEntity.AddEntity(promoted);
		}
	}
}
