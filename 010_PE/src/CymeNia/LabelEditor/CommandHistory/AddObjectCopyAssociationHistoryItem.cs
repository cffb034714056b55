/*
 * Records the tagging of an entity as part of an object-copy set laid out as an array. Redo writes
 * the set id and the Array layout type as string properties, and Undo removes both. Entities that
 * are not EntityWithDynamicProperties are left untouched.
 */
using System;
using CymeNia.UDF;

namespace CymeNia.LabelEditor.CommandHistory;

public class AddObjectCopyAssociationHistoryItem : IHistoryItem
{
    #region Constructors

    public AddObjectCopyAssociationHistoryItem(EntityBase eb)
    {
        _sourceEntity = eb;
        // The set id is taken from the entity once, at construction, so every Redo writes the same
        // value.
        _sourceEntity.GetObjectCopiedId(out var newGuid);
        _objectCopySetId = newGuid;
    }

    #endregion

    #region Fields

    private Guid _objectCopySetId; //  The SetId
    private readonly EntityBase _sourceEntity;

    #endregion

    #region IHistoryItem Implementations

    public void Undo()
    {
        var ewdp = _sourceEntity as EntityWithDynamicProperties;
        if (ewdp == null)
        {
            return;
        }

        ewdp.RemoveStringProperty(UdfPropertyKeys.ObjectCopyIdKey);
        ewdp.RemoveStringProperty(UdfPropertyKeys.ObjectCopyLayoutTypeKey);
    }

    public void Redo()
    {
        var ewdp = _sourceEntity as EntityWithDynamicProperties;
        if (ewdp == null)
        {
            return;
        }

        ewdp.SetProperty(UdfPropertyKeys.ObjectCopyIdKey, _objectCopySetId.ToString());
        ewdp.SetProperty(UdfPropertyKeys.ObjectCopyLayoutTypeKey, ObjectCopyLayoutType.Array.ToString());
    }

    #endregion
}
