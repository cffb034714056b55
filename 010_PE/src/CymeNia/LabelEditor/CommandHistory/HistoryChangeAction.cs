/*
 * Kinds of undo-history change reported: push, undo, redo, or a stack clear.
 */
namespace CymeNia.LabelEditor.CommandHistory
{
    public enum HistoryChangeAction
    {
        Push,
        Undo,
        Redo,
        ClearUndo,
        ClearRedo
    }
}
