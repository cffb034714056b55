/*
 * Event data for checking a pending property change: the entities, their previous and proposed
 * property sets, and a writable IsValid flag for handlers to answer through.
 */
using System;
using System.Collections.Generic;

using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class AppValidateChangingPropertiesEventArgs : EventArgs
    {
        public IEnumerable<EntityBase> Entities { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> PreviousState { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> NewState { get; private set; }
        public bool IsValid { get; set; }

        public AppValidateChangingPropertiesEventArgs(IEnumerable<EntityBase> entities, IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            this.Entities = entities;
            this.PreviousState = previousState;
            this.NewState = newState;
            // IsValid starts true, so the change counts as valid unless some handler sets it
            // false. Handlers that leave it alone therefore count as approving the change.
            IsValid = true;
        }
    }
}
