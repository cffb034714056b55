using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries no data; its arrival alone reports the added printer.
    /// </summary>
    internal sealed class PrinterAddedViaPopupMessage
    {
    }
}
