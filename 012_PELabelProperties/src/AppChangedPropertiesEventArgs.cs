/*
 * Event data for a completed property change: the affected entities plus two maps from each entity
 * to its property set, one for before the change and one for after. All three are fixed once
 * constructed.
 */
using System;
using System.Collections.Generic;
using PE.LabelProperties.PropertyHolders;

using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class AppChangedPropertiesEventArgs : EventArgs
    {
        public IEnumerable<EntityBase> Entities { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> PreviousState { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> NewState { get; private set; }

        /// <summary>
        /// The references passed in are stored as they are, without copying or null checks, so
        /// later edits to these collections show through this object.
        /// </summary>
        public AppChangedPropertiesEventArgs(IEnumerable<EntityBase> entities,
                                             IDictionary<EntityBase, IEntityProperties> previousState,
                                             IDictionary<EntityBase, IEntityProperties> newState)
        {
            this.Entities = entities;
            this.PreviousState = previousState;
            this.NewState = newState;
        }
    }
}
