using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries no text itself; receivers must read any changed input elsewhere.
    /// </summary>
    internal sealed class InputTextChangedMessage
    {

    }
}
