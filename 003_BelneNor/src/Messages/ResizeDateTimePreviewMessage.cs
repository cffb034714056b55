using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries no data; receivers resize the date-time preview on arrival.
    /// </summary>
    internal sealed class ResizeDateTimePreviewMessage
    {
    }
}
