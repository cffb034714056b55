using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders;

/// <summary>
/// Each field is nullable: null stands for "mixed or unknown" across the selection and is never
/// written to an entity.
/// </summary>
public class PolylineProperties : INotifyPropertyChanged, IEntityProperties, ICloneable
{
    #region Variables
    private double? m_lineThickness;
    private bool? m_filled;
    private bool? m_isLineRounded;
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets line rounded.
    /// </summary>
    public bool? IsLineRounded { get => m_isLineRounded; set { if (value != m_isLineRounded) { m_isLineRounded = value; OnPropertyChanged(nameof(IsLineRounded)); } } }
    /// <summary>
    /// Get or sets line fill.
    /// </summary>
    public bool? IsFilled { get => m_filled; set { if (value != m_filled) { m_filled = value; OnPropertyChanged(nameof(IsFilled)); } } }
    /// <summary>
    /// Get or sets line thickness
    /// </summary>
    public double? LineThickness
    {
        get => m_lineThickness;
        set
        {
            // Accepts null and the range 0 to 10 inclusive; anything outside throws before the
            // field changes. A mixed selection (null) passes this check.
            if (value < 0 || value > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(LineThickness));
            }
            // Raises PropertyChanged only on a real change, so setting the same value twice does
            // not refresh bindings.
            if (value != m_lineThickness)
            {
                m_lineThickness = value;
                OnPropertyChanged(nameof(LineThickness));
            }
        }
    }
    #endregion

    /// <summary>
    /// Occurs by notifying that property has been changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises on property changed event.
    /// </summary>
    /// <param name="propertyName"></param>
    public virtual void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Methods
    /// <summary>
    /// Apply all this properties to given entity if possible.
    /// </summary>
    /// <param name="e">Entity to apply this entities properties.</param>
    public void ApplyTo(EntityBase e)
    {
        // Wraps the single entity so a group passed here also has its direct polyline children
        // updated.
        var entities = GetPolylineEntities(new List<EntityBase>() { e });

        foreach (ISupportPolyline entity in entities)
        {
            ApplyTo(entity);
        }
    }
    protected void ApplyTo(ISupportPolyline polylineEntity)
    {
        if (m_filled.HasValue)
        {
            if (polylineEntity.IsFilled != m_filled.Value)
            {
                // A shape that is not closed is always set unfilled, whatever value was asked for.
                polylineEntity.IsFilled = polylineEntity.IsClosed ? m_filled.Value : false;
            }
        }
        if (m_isLineRounded.HasValue)
        {
            if (polylineEntity.IsLineRounded != m_isLineRounded.Value)
            {
                polylineEntity.IsLineRounded = m_isLineRounded.Value;
            }
        }
        if (m_lineThickness.HasValue)
        {
            // Writes only values that differ, so shapes already matching are left alone.
            if (polylineEntity.LineThickness != m_lineThickness.Value)
            {
                polylineEntity.LineThickness = m_lineThickness.Value;
            }
        }
    }

    protected IEnumerable<ISupportPolyline> GetPolylineEntities(IEnumerable<EntityBase> labelEntities)
    {
        var polyLineEntities = labelEntities.OfType<ISupportPolyline>().ToList();
        // As with lines, only one level of grouping is searched.
        var groupEntities = labelEntities.Where(x => x is GroupEntity);

        foreach (EntityBase group in groupEntities)
            polyLineEntities.AddRange((group as GroupEntity).EntityList.OfType<ISupportPolyline>());

        IEnumerable<ISupportPolyline> result = polyLineEntities;
        return result;
    }
    /// <summary>
    /// Reads data from entities.
    /// </summary>
    /// <param name="entity">Entity to read properties from.</param>
    public void ReadFrom(EntityBase entity)
    {
        // Sets the fields directly, so no PropertyChanged is raised and the range check on
        // thickness is skipped; entities that are not polylines leave the fields as they were.
        if (entity is ISupportPolyline polylineEntity)
        {
            m_filled = polylineEntity.IsFilled;
            m_isLineRounded = polylineEntity.IsLineRounded;
            m_lineThickness = polylineEntity.LineThickness;
        }
    }
    #endregion

    #region Copy
    /// <summary>
    /// Clones this entity.
    /// </summary>
    /// <returns>Returns cloned PolylineProperties</returns>
    public PolylineProperties Clone()
    {
        return CopyTo(new PolylineProperties());
    }
    object ICloneable.Clone()
    {
        return Clone();
    }
    #endregion

	#region Copy to
    /// <summary>
    /// Copies these properties to another given instance.
    /// </summary>
    /// <param name="properties">The instance to copy properties to.</param>
    /// <returns>Returns the same instance that has been given.</returns>
    protected PolylineProperties CopyTo(PolylineProperties properties)
    {
        properties.m_filled = m_filled;
		properties.m_lineThickness = m_lineThickness;
		properties.m_isLineRounded = m_isLineRounded;
        return properties;
	}
	#endregion

	#region Compering
    /// <summary>
    /// Compares two entities for equality.
    /// </summary>
    /// <param name="f1"></param>
    /// <param name="f2"></param>
    /// <returns>Returns true if entities are equal, otherwise false.</returns>
    public static bool operator ==(PolylineProperties f1, PolylineProperties f2)
    {
        // Same reference, including both null, counts as equal.
        if (ReferenceEquals(f1, f2))
        {
            return true;
        }

        if (ReferenceEquals(f1, null) || ReferenceEquals(f2, null))
        {
            return false;
        }

        return f1.Equals(f2);
    }

    /// <summary>
    /// Compares two entities for inequality.
    /// </summary>
    /// <param name="f1"></param>
    /// <param name="f2"></param>
    /// <returns>Returns true if entities are not equal, otherwise false.</returns>
    public static bool operator !=(PolylineProperties f1, PolylineProperties f2)
    {
        return !(f1 == f2);
    }

    /// <summary>
    /// Compares entities for equality.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public bool Equals(PolylineProperties obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Nullable comparison: two nulls are equal, while null and a value are not, so a mixed
        // value becoming a real value counts as a change.
        return
            obj.m_lineThickness == m_lineThickness &&
                obj.m_isLineRounded == m_isLineRounded &&
                    obj.m_filled == m_filled;
    }
    public override bool Equals(object obj) => Equals(obj as PolylineProperties);
    /// <summary>
    /// Uses the reference hash while Equals compares values, so equal instances may hash
    /// differently.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode();
    #endregion
}
