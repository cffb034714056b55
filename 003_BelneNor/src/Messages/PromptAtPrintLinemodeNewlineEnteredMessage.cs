using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Holds no payload; arrival alone marks the newline being entered.
    /// </summary>
    internal sealed class PromptAtPrintLinemodeNewlineEnteredMessage
    {
    }
}
