using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
     /// <summary>
     /// An empty message whose type alone is the usage-reporting signal.
     /// </summary>
     public sealed class UsageReportingMessage
    {
    }
}
