using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries in Value a double giving how much extra drawer height the sender needs.
    /// </summary>
    internal sealed class NeedMoreDrawerHeightMessage : ValueChangedMessage<double>
    {
        public NeedMoreDrawerHeightMessage(double extraHeightNeeded)
                     : base(extraHeightNeeded)
        {
           
        }
    }
}
