using System.Windows.Input;
using PE.LabelProperties;
using CymeNia.UDF;

namespace BelneNor.PartialViews
{
    /// <summary>
    /// Base class for input preview area views
    /// </summary>
    public abstract class InputPreviewAreaBase : VerticalStackLayout
    {
        /// <summary>
        /// Message sent when the cancel button is pressed
        /// </summary>
        public const string CancelButtonPressedMessage = "Cancel button pressed";

        /// <summary>
        /// Empty constructor needed by XAML
        /// </summary>
        public InputPreviewAreaBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputPreviewAreaBase"/> class.
        /// This constructor needs to be explicitly called by derived classes since C# doesn't have
        /// a way to start execution in a derived class constructor and then jump to the base constructor
        /// </summary>
        protected InputPreviewAreaBase(EntityBase entity, SelectionProperties selectionProperties, ICommand showInputTypesCommand)
        {
            // Anchored to the top so the preview area takes only the height of its content instead
            // of stretching to fill the space given by its parent.
            this.VerticalOptions = LayoutOptions.Start;
            this.Padding = new Thickness(0, 10, 0, 6);
            this.Spacing = 0;
            // Throws if the resource is missing or is not a Color, because the cast and the
            // dictionary lookup are not guarded; the key must exist in the app's resources before
            // a derived view is built.
            this.BackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"];
            // Entity, selection state and command are only assigned here, so a derived view
            // created through the parameterless constructor leaves all three null until it sets
            // them itself.
            this.Entity = entity;
            this.SelectionPropertiesInstance = selectionProperties;
            this.ShowInputTypesCommand = showInputTypesCommand;
        }

        /// <summary>
        /// Gets the entity
        /// </summary>
        public EntityBase Entity { get; protected set; }

        /// <summary>
        /// The SelectionProperties instance containing the state of the inputs in the LabelInfo instance
        /// for the associated LabelEditor instance
        /// </summary>
        public SelectionProperties SelectionPropertiesInstance { get; private set; }

        /// <summary>
        /// Gets or sets the command to show the input types
        /// </summary>
        public ICommand ShowInputTypesCommand { get; set; }

        /// <summary>
        /// Cleans up any pagewide event handlers or other things that might not
        /// get garbage collected if you navigate away from the MainPage directly to
        /// a different page.
        /// </summary>
        public virtual void Cleanup(bool cleanViewModel = false)
        {
        }
    }
}
