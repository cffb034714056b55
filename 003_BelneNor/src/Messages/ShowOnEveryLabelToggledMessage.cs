using CommunityToolkit.Mvvm.Messaging.Messages;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries the new toggle state as a boolean Value, true when switched on.
    /// </summary>
    internal sealed class ShowOnEveryLabelToggledMessage : ValueChangedMessage<bool>
    {
        public ShowOnEveryLabelToggledMessage(bool toggledOn)
            : base(toggledOn)
        {
        }
    }
}
