using CommunityToolkit.Mvvm.Messaging.Messages;
using BelneNor.ViewModels;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries the PromptItemViewModel whose entity was cleared, available to receivers as the
    /// message's Value.
    /// </summary>
    internal sealed class EntityClearedMessage : ValueChangedMessage<PromptItemViewModel>
    {
        public EntityClearedMessage(PromptItemViewModel promptItemViewModel)
            : base(promptItemViewModel)
        {
        }
    }
}
