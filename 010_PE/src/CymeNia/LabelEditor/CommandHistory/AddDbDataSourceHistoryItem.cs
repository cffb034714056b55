/*
 * Records the binding of design entities to a data scheme so that the change can be undone and
 * redone. The constructor takes a snapshot of every non-container entity, in all regions, whose
 * DataSchemeId matches the new scheme, together with its region, label number and zone. It also
 * records the label numbers those entities touch. Undo and Redo replay those CreatedEntity records
 * and refresh autofit text and fit-to-content sizing when a fixed data set key is involved. They
 * update combined fields through EditorSurface and then swap the new scheme for the old one, or
 * back. EditorSurface must be assigned before either method is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using PE.LabelEditor.Mobile;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.Renderers;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;

namespace CymeNia.LabelEditor.CommandHistory;

public class AddDbDataSourceHistoryItem : IHistoryItemEx, IHistoryAffectedLabels
{
    #region Constructors

    /// <summary>
    /// This is only used to undo the command
    /// </summary>
    /// <param name="design"></param>
    /// <param name="newUdfDataScheme"></param>
    /// <param name="oldUdfDataScheme"></param>
    public AddDbDataSourceHistoryItem(Design design, UdfDataScheme newUdfDataScheme, UdfDataScheme oldUdfDataScheme)
    {
        _design = design;
        _newUdfDataScheme = newUdfDataScheme;
        _oldUdfDataScheme = oldUdfDataScheme;

        // This runs after the fields are set because GetBoundedEntities reads _design and the new
        // scheme id. Entities are found only if they are already bound to that scheme when this
        // item is built.
        _affectedEntities = GetBoundedEntities();

        _affectedLabels = _affectedEntities.Select(x => x.LabelEntity).GetLabelNumbers().ToArray();
    }

    #endregion

    #region Fields

    private readonly Design _design;
    private readonly UdfDataScheme _newUdfDataScheme;
    private readonly UdfDataScheme _oldUdfDataScheme;
    /// <summary>
    /// Holds the list built by GetBoundedEntities, so every Undo and Redo works on the same
    /// snapshot instead of querying the design again.
    /// </summary>
    private readonly IEnumerable<CreatedEntity> _affectedEntities;

    private readonly int[] _affectedLabels;

    #endregion

    #region IHistoryItem Implementations

    public void Undo()
    {
        foreach (var entity in _affectedEntities)
        {
            entity.Undo();
        }

        if (_affectedEntities.Any(de => de.LabelEntity.HasFixedDataSetKey()))
        {
            // The cast to the concrete EditorSurface is needed for the autofit and resize calls,
            // and it is reached only when some affected entity has a fixed data set key.
            var editorSurface = (EditorSurface)EditorSurface;

            foreach (var richTextEntity in _affectedEntities.Select(de => de.LabelEntity).OfType<RichTextEntity>())
            {
                editorSurface.UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
            }

            editorSurface.ResizeContinuousFitToContentLabelContents();
        }

        EditorSurface.UpdateCombinedFieldsForTemplates();

        // Only the first region is cleaned, and only for the label numbers of the affected
        // entities.
        if (DeleteEmptyContentsOnRedo)
        _design.Regions.First().RemoveEmptyLabelContents(_affectedEntities.SelectMany(ae => ae.LabelNumbers), false);

        _design.RemoveDataScheme(_newUdfDataScheme.SchemeId);
        if (_oldUdfDataScheme != null)
        {
            _design.AddDataScheme(_oldUdfDataScheme);
        }
    }

    public void Redo()
    {
        foreach (var entity in _affectedEntities)
        {
            entity.Redo();
        }

        if (_affectedEntities.Any(de => de.LabelEntity.HasFixedDataSetKey()))
        {
            var editorSurface = (EditorSurface)EditorSurface;

            foreach (var richTextEntity in _affectedEntities.Select(de => de.LabelEntity).OfType<RichTextEntity>())
            {
                editorSurface.UpdateRichtextEntityBasedOnAutofitProperties(richTextEntity);
            }

            editorSurface.ResizeContinuousFitToContentLabelContents();
        }

        // Unlike Undo, this checks every label content index of FirstSide, from 0 to Count-1, and
        // not just the affected labels.
        if (DeleteEmptyContentsOnRedo)
        _design.FirstSide.RemoveEmptyLabelContents(Enumerable.Range(0, _design.FirstSide.LabelContents.Count), false);

        EditorSurface.UpdateCombinedFieldsForTemplates();

        if (_oldUdfDataScheme != null)
        {
            _design.RemoveDataScheme(_oldUdfDataScheme.SchemeId);
        }

        _design.AddDataScheme(_newUdfDataScheme);
    }

    #endregion

    /// <summary>
    /// Pairs each matching entity with its region and label content, then looks for the first zone
    /// container in that content that holds it; an entity outside any zone gets a null zone id.
    /// </summary>
    private List<CreatedEntity> GetBoundedEntities()
    {
        var result = _design.Regions
            .SelectMany(region => region.LabelContents
                .Select(labelContent => new { region, labelContent }))
            .SelectMany(c => c.labelContent.LabelEntities.GetNonContainerEntities()
                .Select(labelEntity => new { c.region, c.labelContent, labelEntity }))
            .Where(c => c.labelEntity is IDataBoundEntity dbe && dbe.DataSchemeId.Equals(_newUdfDataScheme.SchemeId))
            .Select(c => new
            {
                c.region,
                c.labelContent,
                c.labelEntity,
                zoneContainerEntity = c.labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.LabelEntities.Contains(c.labelEntity))
            })
            .Select(c => new CreatedEntity(c.region, c.labelEntity, c.labelContent.LabelNumber, c.zoneContainerEntity?.ZoneId))
            .ToList();

        return result;
    }

    IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels() => _affectedLabels;

    public ReadOnlyCollection<EntityBase> Entities
        => new List<EntityBase>(_affectedEntities.Select(x => x.LabelEntity)).AsReadOnly();

    public IEditorSurface EditorSurface { get; set; }

    /// <summary>
    ///  If there is only 1 Label the, Contents must remain, otherwise if empty, they should be deleted.
    /// </summary>
    public bool DeleteEmptyContentsOnRedo { get; set; } = false;
}
