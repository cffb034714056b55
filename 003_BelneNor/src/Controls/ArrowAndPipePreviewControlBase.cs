/*
 * Abstract tappable preview view: subclasses draw a preview from a pipe width and length in
 * inches. Each instance keeps a pipe model ID and raises TappedEvent when tapped.
 */
using PE.LabelProperties;

namespace BelneNor.Controls
{
    public abstract class ArrowAndPipePreviewControlBase : ContentView
    {
        public abstract void UpdatePreview(double pipeWidthInInches, double pipeLengthInInches);

        public  Guid     PipeModelId { get; }
        public event EventHandler TappedEvent;

        protected ArrowAndPipePreviewControlBase(Guid pipeModelId)
        {
            // A tap runs the command, which raises TappedEvent with this control as sender and
            // empty args. Nothing is raised when no handler is attached.
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => TappedEvent?.Invoke(this, EventArgs.Empty))
            });

            this.PipeModelId = pipeModelId;
        }
    }
}
