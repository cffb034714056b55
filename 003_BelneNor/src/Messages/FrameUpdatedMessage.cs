using CommunityToolkit.Mvvm.Messaging.Messages;
using PE.LabelEditor.Mobile.Enums;

namespace BelneNor.Messages
{
    /// <summary>
    /// Publishes a frame type that may be null. The same value is readable both as Value from the
    /// base class and as FrameType.
    /// </summary>
    public sealed class FrameUpdatedMessage : ValueChangedMessage<FrameTypes?>
    {
        public FrameTypes? FrameType { get; }

        public FrameUpdatedMessage(FrameTypes? frameType)
            : base(frameType)
        {
            FrameType = frameType;
        }
    }
}
