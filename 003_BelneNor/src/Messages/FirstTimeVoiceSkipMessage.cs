/*
 * An empty message whose arrival is the only information it sends.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    internal class FirstTimeVoiceSkipMessage
    {
    }
}
