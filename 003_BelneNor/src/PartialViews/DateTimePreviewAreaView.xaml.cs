/*
 * Shows a text preview of a date/time input for an entity on the editor surface and reports height
 * changes to listeners. The constructor subscribes to DateTimeUpdatedMessage to refresh
 * PreviewText, binds the view to itself and schedules one delayed remeasure. Each size allocation
 * then measures the needed height and sends ResizeDateTimePreviewMessage when it differs from the
 * last one. Cleanup must be called to drop the subscription.
 */
using CommunityToolkit.Mvvm.Messaging;

using BelneNor.Messages;

using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;

using PE.LabelEditor.Mobile;

using CymeNia.UDF;

using System.Windows.Input;


namespace BelneNor.PartialViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DateTimePreviewAreaView : InputPreviewAreaBase
{
    public const string ApplyDateTimeMessage = "ApplyDateTimeMessage";
    public const string ResizePreviewMessage = "ResizePreviewMessage";

    private ICommand _cancelCommand;
    /// <summary>
    /// Created lazily on first access and reused; it sends an InputCancelledMessage with no
    /// payload.
    /// </summary>
    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Microsoft.Maui.Controls.Command(() => WeakReferenceMessenger.Default.Send(new InputCancelledMessage())));

    public EditorSurface EditorSurfaceInstance { get; }

    public string PreviewText { get; private set; }
    private PE.LabelEditor.Mobile.Shapes.ShapeBase ShapeToSelect { get; set; }

    private double _currentHeight;

    public DateTimePreviewAreaView(EntityBase entity, EditorSurface editorSurface, ICommand showInputTypesCommand)
        : base(entity, editorSurface.SelectionPropertiesInstance, showInputTypesCommand)
    {
        EditorSurfaceInstance = editorSurface;
        WeakReferenceMessenger.Default.Register<DateTimeUpdatedMessage>(this, (recipient, message) =>
        {
            PreviewText = message.Value;
            // PreviewText has a private setter that raises no notification, so the change is
            // announced here for bindings.
            OnPropertyChanged(nameof(PreviewText));
        });

        InitializeComponent();
        BindingContext = this;


        //We need this so we can keep track of ALL Size changes. We do not get the callback if the size is changed within the
        //SizeChnaged callback.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(250), () =>
        {
            this.InvalidateMeasure();
            // Returning false makes the timer fire only once, 250 ms after construction.
            return false;
        });
    }

    public override void Cleanup(bool cleanViewModel = true)
    {
        base.Cleanup(cleanViewModel);
        WeakReferenceMessenger.Default.Unregister<DateTimeUpdatedMessage>(this);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        RecalculateSizeNeededAndSendMessage();
    }

    private void RecalculateSizeNeededAndSendMessage()
    {
        // The width is fixed and the height unbounded, so the request gives the height the content
        // wants at the current width.
        var result = Measure(Width, double.PositiveInfinity, MeasureFlags.IncludeMargins);
        var currentSize = result.Request.Height;
        // _currentHeight starts at 0, so the first nonzero measurement sends a message, while an
        // unchanged height sends nothing.
        if (currentSize != _currentHeight)
        {
            _currentHeight = currentSize;
            WeakReferenceMessenger.Default.Send(new ResizeDateTimePreviewMessage());
        }
    }
}
