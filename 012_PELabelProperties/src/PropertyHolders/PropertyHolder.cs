/*
 * Interfaces for a clonable property set that can be written onto an entity, and for a holder that
 * loads values from entities, compares them with a snapshot and applies them back.
 */
using System.Collections.Generic;
using CymeNia.UDF;

namespace PE.LabelProperties.PropertyHolders
{
    public interface IEntityProperties : System.ICloneable
    {
        void ApplyTo(EntityBase entity);
    }

    public interface IPropertyHolder
    {
        bool IsChanged();
        void ApplyChangesToEntities();
        void LoadFromEntities(IEnumerable<EntityBase> labelEntities);
        void ApplyPropertiesToEntities();
        void ResetOriginal();
        IEntityProperties CloneOriginalState();
        IEntityProperties CloneNewState();

    }
}
