using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// An empty message that asks receivers to reload printer information.
    /// </summary>
    internal sealed class ReloadPrinterInformationMessage
    {
    }
}
