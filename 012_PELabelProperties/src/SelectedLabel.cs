/*
 * Groups the entities selected on one label number, and collects such groups together with the
 * region they belong to.
 */
using System.Collections.Generic;
using CymeNia.UDF;

namespace PE.LabelProperties
{
    public class SelectedLabel
    {
        public int LabelNumber { get; set; }
        public IList<EntityBase> SelectedEntities { get; private set; }

        public SelectedLabel(int labelNumber)
        {
            LabelNumber = labelNumber;
            SelectedEntities = new List<EntityBase>();
        }
    }

    public class SelectedLabelCollection : List<SelectedLabel>
    {
        /// <summary>
        /// Creates a label entry with an empty entity list, adds it to the collection and returns
        /// it so the caller can fill it. Numbers are not checked for duplicates.
        /// </summary>
        public SelectedLabel Add(int labelNumber)
        {
            var newLabel = new SelectedLabel(labelNumber);
            base.Add(newLabel);
            return newLabel;
        }

        /// <summary>
        /// There is no parameterless constructor, so every collection must be given its region when
        /// it is created.
        /// </summary>
        public SelectedLabelCollection(Region currentRegion)
        {
            this.CurrentRegion = currentRegion;
        }

        public Region CurrentRegion { get; private set; }
    }
}
