/*
 * Extends IHistoryItemEx with a SafetyViewModel property that can be read and set.
 */
using BelneNor.ViewModels;
using CymeNia.LabelEditor.CommandHistory;

namespace BelneNor.Models.Safety_App_Undo_Commands
{
    public interface ISafetyAppUndoHistoryItem : IHistoryItemEx
    {
        SafetyViewModel SafetyViewModel { get; set; }
    }
}
