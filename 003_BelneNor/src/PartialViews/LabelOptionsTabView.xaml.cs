using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using PE.LabelEditor.Mobile;

namespace BelneNor.PartialViews
{
    /// <summary>
    /// View for label options
    /// </summary>
    public partial class LabelOptionsTabView
    {
        private ICommand _addFrameCommand;

        /// <summary>
        /// Event fired when [return to label setup view]
        /// </summary>
        public event EventHandler ReturnToLabelSetupView;

        /// <summary>
        /// Event fired when [on advance drawer]
        /// </summary>
        public event EventHandler AdvanceDrawer;

        /// <summary>
        /// Gets the add frame command.
        /// </summary>
        public ICommand AddFrameCommand => _addFrameCommand ?? (_addFrameCommand = new Command(OnAddFrame));

        /// <summary>
        /// Gets the editor surface instance.
        /// </summary>
        public EditorSurface EditorSurfaceInstance { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="LabelOptionsTabView" /> can add frame.
        /// </summary>
        public bool CanAddFrame { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelOptionsTabView"/> class.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        [SuppressMessage("ReSharper", "HeuristicUnreachableCode")]
        public LabelOptionsTabView(EditorSurface editorSurface)
        {
            EditorSurfaceInstance = editorSurface;

            // A frame is offered only on a label with no zones that is not in line mode; either
            // condition alone hides the frame row through the CanAddFrame binding.
            if (EditorSurfaceInstance.PartInfo.Zones.Count > 0 || EditorSurfaceInstance.IsLineMode)
            {
                CanAddFrame = false;
            }
            else
            {
                CanAddFrame = true;
            }

            // CanAddFrame has no change notification, so it must be set before the XAML loads and
            // the binding context is assigned, or the row would read the default false.
            InitializeComponent();
            BindingContext = this;
        }

        private void OnAddFrame()
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = AdvanceDrawer;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void OnBackFromNewObject()
        {
            EventHandler handler = ReturnToLabelSetupView;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
