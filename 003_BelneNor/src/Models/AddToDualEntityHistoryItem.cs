/*
 * Records an entity added to a DualEntity so the step can be replayed: Redo adds the stored entity
 * again and Undo removes that same entity.
 */
using CymeNia.UDF;

namespace BelneNor.Models;

public class AddToDualEntityHistoryItem : CymeNia.LabelEditor.CommandHistory.IHistoryItem
{
    private readonly DualEntity _dualEntity;
    private readonly CymeNia.UDF.EntityWithDynamicProperties _addedEntity;

    public AddToDualEntityHistoryItem(DualEntity dualEntity, EntityWithDynamicProperties entity)
    {
        _dualEntity = dualEntity;
        _addedEntity = entity;
    }

    public void Redo()
    {
        _dualEntity.AddEntity(_addedEntity);
    }

    public void Undo()
    {
        _dualEntity.RemoveEntity(_addedEntity);
    }
}
