using CommunityToolkit.Mvvm.Messaging.Messages;
using BelneNor.ViewModels;

namespace BelneNor.Messages
{
    /// <summary>
    /// Carries the changed SequenceData as Value. Its declared type is nullable, so receivers
    /// should allow for null.
    /// </summary>
    internal sealed class SequenceDataChangedMessage : ValueChangedMessage<SequenceData?>
    {
        public SequenceDataChangedMessage(SequenceData? sequenceData)
            : base(sequenceData)
        {
        }
    }
}
