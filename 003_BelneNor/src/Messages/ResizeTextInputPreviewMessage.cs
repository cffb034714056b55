using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries no data; receivers resize the text input preview on arrival.
    /// </summary>
    internal sealed class ResizeTextInputPreviewMessage
    {
    }
}
