using CymeNia.UDF;
using System;
using System.ComponentModel;

namespace PE.LabelProperties.PropertyHolders;

/// Provides functionality to show and change rectangle entities properties.
public class RectangleProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
{
    #region Variables
    /// <summary>
    /// Null means the selected rectangles disagree, or none are selected; it is never applied.
    /// </summary>
    private bool? filled;
    #endregion

    #region Properties
    /// Gets or sets rectangle entity property.
    public bool? Filled { get => filled; set { filled = value; OnPropertyChanged(nameof(Filled)); } }
    #endregion

    #region Methods
    /// Aply this properties to given entity.
    public void ApplyTo(EntityBase entity)
    {
        var rectangle = entity as RectangleEntity;
        // Entities that are not rectangles are skipped without error, and so are groups; the
        // holder gathers group children beforehand.
        if (rectangle == null) return;

        if (filled.HasValue)
            if (rectangle.IsFilled != Filled.Value) rectangle.IsFilled = Filled.Value;
    }
    #region Copy
    /// <summary>
    /// Clones this entity.
    /// </summary>
    /// <returns>Returns cloned RectangleProperties</returns>
    public RectangleProperties Clone()
    {
        return CopyTo(new RectangleProperties());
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
    protected RectangleProperties CopyTo(RectangleProperties properties)
    {
        properties.filled = filled;
        return properties;
    }
    #endregion

    #region Events
    /// Occurs by notifuing that property has been changed.
    public event PropertyChangedEventHandler PropertyChanged;
    /// Raises on property changed event.
    public virtual void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region Override
    public override bool Equals(object obj)
    {
        var p = obj as RectangleProperties;
        // Two nulls are equal, so an untouched mixed selection counts as unchanged.
        return p != null && p.Filled == Filled;
    }

    public override int GetHashCode()
    {
        // Hashes the same value Equals compares, so equal instances hash the same.
        return Filled.GetHashCode();
    }
    #endregion
    #endregion
}
