/*
 * Carries no payload; receiving the message is the whole signal.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    public  class FirstTimeVoiceNextMessage
    {
    }
}
