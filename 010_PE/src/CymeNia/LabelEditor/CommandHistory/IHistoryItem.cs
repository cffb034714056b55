using PE.LabelEditor.Mobile;
using CymeNia.UDF;
using System.Collections.ObjectModel;

//Resources/CommandHistory/IHistoryItem.cs

namespace CymeNia.LabelEditor.CommandHistory
{
    /// <summary>
    /// It is the base interface of state manager (undo/redo).
    /// Each commands that supports "undo" and "redo" can use this interface.
    /// </summary>
    public interface IHistoryItem
    {
        // restore the event and status to the state it was at the point of "peace";
        void Undo();
        // Performs the action. First call is the actual event which causes the command to be executed. From then on out each Redo call causes the command to repeat its action (Used for doing one command after another).
        void Redo();
    }

    /// <summary>
    /// Entities touched by a history item, used to find the labels to reselect after undo or redo.
    /// </summary>
    public interface IHistoryItemEntities
    {
        ReadOnlyCollection<EntityBase> Entities { get; }
    }

    /// <summary>
    /// Lets a history item be given the editor surface it acts on.
    /// </summary>
    public interface IHistoryItemEx : IHistoryItem
    {
        IEditorSurface EditorSurface { get; set; }
    }
}
