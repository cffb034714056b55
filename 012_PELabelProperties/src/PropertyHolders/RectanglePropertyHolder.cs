using PE.LabelProperties.PropertyHolders;
using CymeNia.UDF;
using System.Collections.Generic;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders;


/// Provides functionality to show and change rectangle entities properties.
public class RectanglePropertyHolder : RectangleProperties, IPropertyHolder
{
    #region Variables
    /// Containing all rectangle entities are where will apply new properties.
    private System.Collections.Generic.IEnumerable<RectangleEntity> m_rectangleEntities;

    /// Containing original property values when changed old one.   
    private readonly RectangleProperties m_original;
    #endregion

    /// Create instance of <see cref="RectanglePropertyHolder"/> class.
    public RectanglePropertyHolder()
    {
        m_rectangleEntities = new System.Collections.Generic.List<RectangleEntity>();
        m_original = new RectangleProperties();
    }

    /// Create instance of <see cref="RectanglePropertyHolder"/> class.
    public RectanglePropertyHolder(RectanglePropertyHolder properties)
    {
        m_rectangleEntities = properties.m_rectangleEntities;
        m_original = properties.m_original.Clone();
        // Current values are copied after cloning the original, keeping this copy's baseline
        // separate.
        properties.CopyTo(this);
    }

    #region Properties
    /// Containing original properties values before they changed.   
    public RectangleProperties Original => m_original;
    #endregion

    #region Metodos
    /// Load data from rectangle entities.
    public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
    {
        ReloadNewValues(labelEntities);
        // Loading and then copying sets the baseline, so IsChanged is false right after a load.
        CopyTo(Original);
    }

    /// Loads new properties from entities.
    public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
    {
        m_rectangleEntities = GetAllRectangleEntities(labelEntities);
        Filled = GetFilled(m_rectangleEntities);
    }

    /// Return this is changes was made.
    public bool IsChanged()
    {
        // Compares only Filled with the value taken at load time.
        return !Equals(m_original);
    }

    /// Apply all changes to entities.
    public void ApplyChangesToEntities()
    {
        if (!IsChanged()) return;
        ApplyPropertiesToEntities();
    }

    /// Apply properties to rectangle entities.
    public void ApplyPropertiesToEntities()
    {
        // ApplyTo writes only when Filled has a value and differs from the rectangle's current
        // state.
        foreach (RectangleEntity e in m_rectangleEntities) ApplyTo(e);
    }

    /// Make this state as original.
    public void ResetOriginal()
    {
        // Uses the setter, so listeners on the original are notified too.
        m_original.Filled = Filled;
    }

    /// Clones original properties.
    public IEntityProperties CloneOriginalState()
    {
        return m_original.Clone();
    }

    /// Clones new properties.
    public IEntityProperties CloneNewState()
    {
        return Clone();
    }

    /// Return all rectangle entities. 
    private IEnumerable<RectangleEntity> GetAllRectangleEntities(IEnumerable<EntityBase> labelEntities)
    {
        var allRectangleEntities = labelEntities.OfType<RectangleEntity>().ToList();
        // Only direct children of groups are added; deeper nesting is not searched.
        var groupEntities = labelEntities.Where(x => x is GroupEntity);

        foreach (EntityBase group in groupEntities)
            allRectangleEntities.AddRange((group as GroupEntity).EntityList.OfType<RectangleEntity>());

        IEnumerable<RectangleEntity> result = allRectangleEntities;
        return result;
    }
    /// Gets all the property <see cref="Filled"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static bool? GetFilled(IEnumerable<RectangleEntity> entities)
    {
        IEnumerable<bool> values = entities.Select(e => e.IsFilled).Distinct();
        // Example: fills {true, true} give true; {true, false} or no rectangles give null.
        bool? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    #endregion
}
