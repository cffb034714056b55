/*
 * Gathers the polyline-capable entities of a selection, shows their shared settings and writes
 * edits back to them. ReloadNewValues flattens the input (top-level entities plus members of each
 * GroupEntity) and reduces each setting to its one common value, or null when values differ.
 * LoadFromEntities then snapshots those values into m_original, so IsChanged compares edits
 * against that snapshot and ApplyChangesToEntities writes to the remembered entities.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders;

public class PolylinePropertyHolder : PolylineProperties, IPropertyHolder
{
    #region Variables
    /// <summary>
    /// Containing all polyline entities are where will apply new properties.
    /// </summary>
    IEnumerable<ISupportPolyline> m_PolyLineEntities;

    /// <summary>
    /// Containing original property values when changed old one to new one.
    /// </summary>
    readonly PolylineProperties m_original;
    #endregion

    #region Constructor
    /// <summary>
    /// Create instance of <see cref="PolylinePropertyHolder"/> class.
    /// </summary>
    public PolylinePropertyHolder()
        : base()
    {
        m_PolyLineEntities = new List<ISupportPolyline>();
        m_original = new PolylineProperties();
    }

    public PolylinePropertyHolder(PolylinePropertyHolder properties)
    {
        // The entity collection is shared with the source holder, while the snapshot is cloned so
        // the two holders keep separate originals.
        m_PolyLineEntities = properties.m_PolyLineEntities;
        m_original = properties.m_original.Clone();
        properties.CopyTo(this);
    }
    #endregion

    #region Propertiesss
    public PolylineProperties Original => m_original;
    #endregion

    #region Methods
    public bool IsChanged()
    {
        // The base operator compares thickness, rounding and fill, with null meaning mixed or
        // empty.
        return m_original != this;
    }

    public void ApplyChangesToEntities()
    {
        if (IsChanged())
        {
            ApplyPropertiesToEntities();
        }
    }

    public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
    {
        // Loading first lets the snapshot capture the fresh values, so IsChanged is false right
        // after loading.
        ReloadNewValues(labelEntities);
        CopyTo(m_original);
    }

    public void ApplyPropertiesToEntities()
    {
        foreach (ISupportPolyline e in m_PolyLineEntities)
        {
            // Null settings are skipped, and fill is forced to false on entities that are not
            // closed.
            ApplyTo(e);
        }
    }

    public void ResetOriginal()
    {
        m_original.IsFilled = IsFilled;
        m_original.IsLineRounded = IsLineRounded;
        m_original.LineThickness = LineThickness;
    }

    public IEntityProperties CloneOriginalState()
    {
        return m_original.Clone();
    }

    public IEntityProperties CloneNewState()
    {
        return Clone();
    }

    public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
    {
        // Get all polyline entities from given collection entities
        m_PolyLineEntities = GetPolylineEntities(labelEntities);
        // Load properties values
        IsFilled = GetFilled(m_PolyLineEntities);
        IsLineRounded = GetIsLineRounded(m_PolyLineEntities);
        // This goes through the LineThickness setter, so a shared thickness outside 0 to 10 throws
        // ArgumentOutOfRangeException here; null passes.
        LineThickness = GetLineThickness(m_PolyLineEntities);
    }

    private static bool? GetFilled(IEnumerable<ISupportPolyline> entities)
    {
        IEnumerable<bool> values = entities.Select(e => e.IsFilled).Distinct();
        // For example, fills of true, true, false give two distinct values and so null; no
        // entities also gives null.
        bool? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }

    private static bool? GetIsLineRounded(IEnumerable<ISupportPolyline> entities)
    {
        IEnumerable<bool> values = entities.Select(e => e.IsLineRounded).Distinct();
        bool? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }

    private static double? GetLineThickness(IEnumerable<ISupportPolyline> entities)
    {
        IEnumerable<double> values = entities.Select(e => e.LineThickness).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    #endregion
}
