/*
 * Carries no data; sending an instance is itself the close signal.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    internal class CloseVoicePromptMessage
    {
    }
}
