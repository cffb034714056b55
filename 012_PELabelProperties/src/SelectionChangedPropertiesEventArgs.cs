/*
 * Event data that carries the current selection as a map from Guid to selected entity. The
 * dictionary is stored as given, not copied.
 */
using System;
using System.Collections.Generic;

namespace PE.LabelProperties
{
    public class SelectionChangedPropertiesEventArgs : EventArgs
    {
        public Dictionary<Guid, SelectedEntity> SelectedEntities { get; private set; }

        public SelectionChangedPropertiesEventArgs(Dictionary<Guid, SelectedEntity> selectedEntities)
        {
            SelectedEntities = selectedEntities;
        }
    }
}
