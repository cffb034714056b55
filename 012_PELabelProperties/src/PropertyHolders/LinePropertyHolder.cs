using PE.LabelProperties.PropertyHolders;
using CymeNia.LabelProperties;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PE.LabelProperties.PropertyHolders;

/// <summary>
/// Provides functionality to show and change line entities properties.
/// </summary>
public class LinePropertyHolder : CymeNia.LabelProperties.LineProperties, IPropertyHolder
{
    #region Variables
    /// <summary>
    /// Containing all line entities are where will apply new properties.
    /// </summary>
	private System.Collections.Generic.IEnumerable<LineEntity> m_lineEntities;

    /// <summary>
    /// Containing original property values when changed old one.
    /// </summary>
	private readonly CymeNia.LabelProperties.LineProperties m_original;
    #endregion

    /// <summary>
    /// Create instance of <see cref="LinePropertyHolder"/> class.
    /// </summary>
    public LinePropertyHolder()
	{
        // Starts empty so applying before any load writes to no entity instead of failing on null.
        m_lineEntities = new System.Collections.Generic.List<LineEntity>();
        m_original = new CymeNia.LabelProperties.LineProperties();
	}

    /// <summary>
    /// Copy constructor: shares the same entity collection with the source but takes its own copy
    /// of the original values, so resetting one holder's original leaves the other's alone.
    /// </summary>
    public LinePropertyHolder(LinePropertyHolder properties)
    {
        m_lineEntities = properties.m_lineEntities;
        m_original = properties.m_original.Clone();
        // Copies the current (edited) values last, after the original has been cloned.
        properties.CopyTo(this);
    }

    #region Properties
    /// <summary>
    /// Containing original propert values before makes changes.
    /// </summary>
    public CymeNia.LabelProperties.LineProperties Original => m_original;
    #endregion
    #region Metodos
    /// <summary>
    /// Loads data from line entities.
    /// </summary>
    /// <param name="labelEntities">Containing entities to load</param>
    public void LoadFromEntities(System.Collections.Generic.IEnumerable<EntityBase> labelEntities)
    {
        // Loading first and then copying into Original makes the loaded state the baseline, so
        // IsChanged is false right after a load.
        ReloadNewValues(labelEntities);
        CopyTo(Original);
    }
    /// <summary>
    /// Loads new properties from line entities.
    /// </summary>
    /// <param name="labelEntities">Entities to load</param>
    public void ReloadNewValues(System.Collections.Generic.IEnumerable<EntityBase> labelEntities)
    {
        // Get all line entities from given collection entities
        m_lineEntities = GetAllLineEntities(labelEntities);
        // Load properties values
        Point1 = GetPoint1(m_lineEntities);
        // Each value is read separately, so a selection can share Point1X but not Point1; the
        // shared coordinate still shows while the whole point shows null.
        Point2 = GetPoint2(m_lineEntities);
        Point1X = GetPoint1X(m_lineEntities);
        Point2X = GetPoint2X(m_lineEntities);
        Point1Y = GetPoint1Y(m_lineEntities);
        Point2Y = GetPoint2Y(m_lineEntities);
        // Height and Width follow the same rule: null unless every line has the same value, and
        // null for an empty selection because zero distinct values is not one.
        Height = GetHeight(m_lineEntities);
        Width = GetWidth(m_lineEntities);
    }
    /// <summary>
    /// Returns whether changes were made after the values were loaded.
    /// </summary>
    /// <returns>Return true if the vaule has changed, false otherwise.</returns>
    public bool IsChanged()
    {
        // Compares the current values with the copy taken at load time; how equality is decided
        // rests on the LineProperties base type.
        return !Equals(m_original);
    }
    /// <summary>
    /// Apply changes to entityes.
    /// </summary>
    public void ApplyChangesToEntities()
    {
        // Skips writing when nothing was edited, so entities are not touched just because the
        // panel was opened.
        if (!IsChanged()) return;
        ApplyPropertiesToEntities();
    }
    /// <summary>
    /// Applies line properties to line entities.
    /// </summary>
    public void ApplyPropertiesToEntities()
    {
        // Writes every current value through the base ApplyTo; which null values are left alone
        // depends on that method.
        foreach (LineEntity e in m_lineEntities) ApplyTo(e);
    }

    /// <summary>
    /// Make new state the original again.
    /// </summary>
    public void ResetOriginal()
    {
        // Copies field by field into the existing instance so the Original reference handed out
        // before stays valid.
        m_original.Point1 = Point1;
        m_original.Point2 = Point2;
        m_original.Point1X = Point1X;
        m_original.Point2X = Point2X;
        m_original.Point1Y = Point1Y;
        m_original.Point2Y = Point2Y;
        m_original.Height = Height;
        m_original.Width = Width;
    }
    /// <summary>
    /// Clones original properties state.
    /// </summary>
    /// <returns>Returns original state.</returns>
    public IEntityProperties CloneOriginalState()
    {
        return m_original.Clone();
    }
    /// <summary>
    /// Clones new properties state.
    /// </summary>
    /// <returns>Returns new state.</returns>
    public IEntityProperties CloneNewState()
    {
        return Clone();
    }

    /// <summary>
    /// Get all line entities.
    /// </summary>
    /// <param name="labelEntities">Containing label entities</param>
    private IEnumerable<LineEntity> GetAllLineEntities(IEnumerable<EntityBase> labelEntities)
    {
        // Only direct children of a group are added; lines in nested groups are not collected.
        List<LineEntity> allLineEntities = labelEntities.OfType<LineEntity>().ToList();
        IEnumerable<EntityBase> groupEntities = labelEntities.Where(x => x is GroupEntity);

        foreach (EntityBase group in groupEntities)
            allLineEntities.AddRange((group as GroupEntity).EntityList.OfType<LineEntity>());

        // Returns a snapshot array so later changes to the selection do not alter the set of lines
        // edited.
        IEnumerable<LineEntity> result = allLineEntities.ToArray();
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point1"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static PointF? GetPoint1(IEnumerable<LineEntity> entities)
    {
        IEnumerable<PointF> values = entities.Select(e => e.Point1).Distinct();
        // Exactly one distinct value gives that value; none (empty selection) or several give
        // null. Example: X values 5, 5, 7 give {5, 7}, so null.
        PointF? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point1X"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetPoint1X(IEnumerable<LineEntity> entities)
    {
        IEnumerable<float> values = entities.Select(e => e.Point1.X).Distinct();
        // The float is widened to double, so the shown number can carry float rounding, e.g. 0.1f
        // shows as about 0.100000001.
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point1Y"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetPoint1Y(IEnumerable<LineEntity> entities)
    {
        IEnumerable<float> values = entities.Select(e => e.Point1.Y).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point2"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static PointF? GetPoint2(IEnumerable<LineEntity> entities)
    {
        IEnumerable<PointF> values = entities.Select(e => e.Point2).Distinct();
        PointF? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point2X"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetPoint2X(IEnumerable<LineEntity> entities)
    {
        IEnumerable<float> values = entities.Select(e => e.Point2.X).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="Point2Y"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetPoint2Y(IEnumerable<LineEntity> entities)
    {
        IEnumerable<float> values = entities.Select(e => e.Point2.Y).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="EntityBase.Height"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetHeight(IEnumerable<LineEntity> entities)
    {
        IEnumerable<double> values = entities.Select(e => e.Height).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    /// <summary>
    /// Gets all the property <see cref="EntityBase.Width"/> values and returns single one only if all are the same.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    /// <param name="entities">Entities to be parsed</param>
    /// <returns>Returns property value if all values equals otherwise null.</returns>
    private static double? GetWidth(IEnumerable<LineEntity> entities)
    {
        IEnumerable<double> values = entities.Select(e => e.Width).Distinct();
        double? result = (values.Count() == 1) ? values.First() : null;
        return result;
    }
    #endregion
}
