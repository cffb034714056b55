/*
 * Pairs an entity with the numbers of the labels it is selected on, starting with a single label.
 */
using System.Collections.Generic;
using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class SelectedEntity
    {
        public EntityBase Entity { get; private set; }
        public IList<int> Labels { get; private set; }

        public SelectedEntity(EntityBase entity, int label)
        {
            this.Entity = entity;
            Labels = new List<int> {label};
        }

        public void AddLabel(int labelNumber)
        {
            // The Contains check keeps label numbers unique, so adding the same label twice leaves
            // the list unchanged.
            if (!Labels.Contains(labelNumber)) Labels.Add(labelNumber);
        }
    }
}
