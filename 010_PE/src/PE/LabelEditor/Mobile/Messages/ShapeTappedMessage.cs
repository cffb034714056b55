namespace PE.LabelEditor.Mobile.Messages
{
    using Microsoft.Maui.Controls;
    using PE.LabelEditor.Mobile.Shapes;

    /// <summary>
    /// A class representing a message sent when a <see cref="Shape" /> has been tapped.
    /// https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger
    /// </summary>
    public sealed class ShapeTappedMessage
    {
        /// <summary>
        /// Gets a <see cref="Label" /> for which an event occured.
        /// </summary>
        public Mobile.Label Label
        {
            // Set only by the constructor; the label holding the tapped shape.
            get;
        }

        /// <summary>
        /// Gets a <see cref="Shape" /> that was tapped.
        /// </summary>
        public ShapeBase Shape
        {
            // The shape that received the tap.
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeTappedMessage" /> class.
        /// </summary>
        /// <param name="label">The label holding the shape.</param>
        /// <param name="shape">The shape that was tapped.</param>
        public ShapeTappedMessage(Mobile.Label label, ShapeBase shape)
        {
            Label = label;
            Shape = shape;
        }
    }
}
