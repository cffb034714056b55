/*
 * Lets the removal of an entity's object-copy association be undone and redone. Redo strips the id
 * and layout-type string properties. Undo writes back the id read at construction, with the layout
 * type set to None. Entities that are not EntityWithDynamicProperties are left untouched.
 */
using CymeNia.UDF;
using System;

namespace CymeNia.LabelEditor.CommandHistory
{
    public class RemoveObjectCopyAssociationHistoryItem : IHistoryItem
    {
        private Guid _objectCopySetId;
        private readonly EntityBase _sourceEntity;

        public RemoveObjectCopyAssociationHistoryItem(EntityBase eb)
        {
            _sourceEntity = eb;
            // The id is read here, so the item must be built before the properties are removed.
            _sourceEntity.GetObjectCopiedId(out Guid guid);
            _objectCopySetId = guid;                
        }

        public void Undo()
        {
            if (!(_sourceEntity is EntityWithDynamicProperties dp))
                return;

            dp.SetProperty(UdfPropertyKeys.ObjectCopyIdKey, _objectCopySetId.ToString());
            dp.SetProperty(UdfPropertyKeys.ObjectCopyLayoutTypeKey, ObjectCopyLayoutType.None.ToString());
        }

        public void Redo()
        {
            if (!(_sourceEntity is EntityWithDynamicProperties dp))
                return;

            dp.RemoveStringProperty(UdfPropertyKeys.ObjectCopyIdKey);
            dp.RemoveStringProperty(UdfPropertyKeys.ObjectCopyLayoutTypeKey);
        }
    }
}
