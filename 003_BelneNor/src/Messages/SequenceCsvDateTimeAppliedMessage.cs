using CommunityToolkit.Mvvm.Messaging.Messages;
using CymeNia.UDF;

namespace BelneNor.Messages
{
    /// <summary>
    /// Delivers an EntityBase, which may be null, as Value to receivers of the applied date-time.
    /// </summary>
    internal sealed class SequenceCsvDateTimeAppliedMessage : ValueChangedMessage<EntityBase?>
    {
        public SequenceCsvDateTimeAppliedMessage(EntityBase? value)
            : base(value)
        {
        }
    }
}
