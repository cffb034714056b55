/*
 * Undo record for inserting a label: Undo deletes the label at the stored number, and Redo inserts
 * it again through the editor surface. In line mode, the label's zone containers are captured when
 * the record is made and handed back on Redo; outside line mode that list stays null.
 */
using PE.LabelEditor.Mobile;
using CymeNia.UDF;

namespace CymeNia.LabelEditor.CommandHistory;

public class InsertLabelHistoryItem : IHistoryItem
{
    private readonly int _labelNumber;
    private readonly EditorSurface _editorSurface;
    private readonly List<ZoneContainerEntity> _zoneContainerEntities;

    public InsertLabelHistoryItem(EditorSurface editorSurface, int labelNumber)
    {
        _labelNumber = labelNumber;
        _editorSurface = editorSurface;
        if (_editorSurface.IsLineMode)
        {
            // The label number is used as an index into the active region's label contents, so the
            // label must already exist when this runs.
            _zoneContainerEntities = _editorSurface.ActiveRegion.LabelContents[labelNumber].LabelEntities.OfType<ZoneContainerEntity>().ToList();
        }
    }

    public void Undo()
    {
        _editorSurface.DeleteLabelForInsertLabelUndo(_labelNumber);
    }

    public void Redo()
    {
        _editorSurface.InsertLabelForInsertLabelRedo(_labelNumber, _zoneContainerEntities);
    }
}
