/*
 * Event data for a property change still in progress: the entities, their earlier and proposed
 * property sets, and a writable Cancel flag that handlers can set.
 */
using System;
using System.Collections.Generic;

using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class AppChangingPropertiesEventArgs : EventArgs
    {
        public IEnumerable<EntityBase> Entities { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> PreviousState { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> NewState { get; private set; }
        public bool Cancel { get; set; }

        public AppChangingPropertiesEventArgs(IEnumerable<EntityBase> entities, IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            this.Entities = entities;
            this.PreviousState = previousState;
            this.NewState = newState;
            // Cancel starts false, so it becomes true only when a handler sets it. It is the only
            // member here with a public setter, so it is the one value a handler can write back to
            // whoever raised the event.
            this.Cancel = false;
        }
    }
}
