using CommunityToolkit.Mvvm.Messaging.Messages;
using BelneNor.ViewModels;

namespace BelneNor.Messages
{
    /// <summary>
    /// Wraps SpreadsheetData as Value. The generic argument is nullable, so receivers should be
    /// ready for a null value.
    /// </summary>
    internal sealed class SpreadsheetDataChangedMessage : ValueChangedMessage<SpreadsheetData?>
    {
        public SpreadsheetDataChangedMessage(SpreadsheetData spreadsheetData)
            : base(spreadsheetData)
        {
        }
    }
}
