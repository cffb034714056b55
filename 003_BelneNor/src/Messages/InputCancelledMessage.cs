using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Holds no data; the message type alone signals the cancellation.
    /// </summary>
    internal sealed class InputCancelledMessage
    {
    }
}
