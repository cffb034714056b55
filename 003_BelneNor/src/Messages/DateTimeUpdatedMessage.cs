using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Sends a date-time expression string to receivers through the base class's Value property.
    /// </summary>
    internal sealed class DateTimeUpdatedMessage : ValueChangedMessage<string>
    {
    
        public DateTimeUpdatedMessage(string dateTimeExpressionValue)
            : base(dateTimeExpressionValue)
        {

        }
    }
}
