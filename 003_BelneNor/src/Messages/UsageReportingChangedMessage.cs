using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries in Value whether usage may now be tracked, as a boolean.
    /// </summary>
    public sealed class UsageReportingChangedMessage : ValueChangedMessage<bool>
    {
        public UsageReportingChangedMessage(bool canTrackUsage) : base(canTrackUsage)
        {

        }
    }
}
