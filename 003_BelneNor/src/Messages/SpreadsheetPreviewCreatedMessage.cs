using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries no payload; arrival alone reports the spreadsheet preview was created.
    /// </summary>
    internal sealed class SpreadsheetPreviewCreatedMessage
    {
    }
}
