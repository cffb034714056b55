using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries a boolean in Value giving the new error-reporting allowed state.
    /// </summary>
    public sealed class ErrorReportingAllowedChangedMessage : ValueChangedMessage<bool>
    {
        public ErrorReportingAllowedChangedMessage(bool allowed)
            : base(allowed)
        {
        }
    }
}
