using Microsoft.Maui.Controls;

namespace PE.LabelEditor.Mobile.Messages
{
    /// <summary>
    /// A class representing a message sent when a <see cref="Label" /> is being pinched and resized.
    /// </summary>
    internal sealed class PinchActionMessage
    {
        /// <summary>
        /// Gets a <see cref="Label" /> for which an event occurred.
        /// </summary>
        public Mobile.Label Label { get; }
        /// <summary>
        /// The MAUI pinch arguments that go with the label.
        /// </summary>
        public PinchGestureUpdatedEventArgs PinchArgs { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PinchActionMessage" /> class.
        /// </summary>
        /// <param name="label">The label for which the data has been changed.</param>
        public PinchActionMessage(Mobile.Label label, PinchGestureUpdatedEventArgs pinchArgs)
        {
            this.Label = label;
            PinchArgs = pinchArgs;
        }
    }
}
