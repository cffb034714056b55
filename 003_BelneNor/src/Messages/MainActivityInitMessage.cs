using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries only the AppCommon instance that sent it, exposed as the read-only Sender.
    /// </summary>
    public sealed class MainActivityInitMessage
    {
        public AppCommon Sender { get; }

        public MainActivityInitMessage(AppCommon sender)
        {
            Sender = sender;
        }
    }
}
