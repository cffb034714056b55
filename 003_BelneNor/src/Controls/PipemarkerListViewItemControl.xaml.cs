using System.Windows.Input;
using Microsoft.Maui.Layouts;
using BelneNor.ExtensionMethods;
using BelneNor.Models;

namespace BelneNor.Controls;

public partial class PipemarkerListViewItemControl : AbsoluteLayout
{
    #region Fields

    private ICommand _tappedCommand;

    /// <summary>
    /// The preview control for what to display as the contents for this item.
    /// </summary>
    private readonly ArrowAndPipePreviewControlBase _arrowAndPipePreviewControlBase;
    
    private int _numberOfCopies;

    #endregion

    #region Events

    /// <summary>
    /// Raised when the item is tapped.
    /// </summary>
    public event EventHandler TappedEvent;

    #endregion

    #region Properties

    /// <summary>
    /// Command to execute when the item is tapped.
    /// </summary>
    public ICommand TappedCommand
    {
        // Created lazily once, so the XAML gesture binding always sees the same command instance.
        get => _tappedCommand ??= new Command(() =>
        {
            TappedEvent?.Invoke(this, EventArgs.Empty);
        });
    }

    /// <summary>
    /// The preview control for what to display as the contents for this item.
    /// </summary>
    public ArrowAndPipePreviewControlBase ArrowAndPipePreviewControl
    {
        get => _arrowAndPipePreviewControlBase;
    }
    
    /// <summary>
    /// Gets or sets the number of copies that should be printed for this item.
    /// </summary>
    public int NumberOfCopies
    {
        get => _numberOfCopies;
        set
        {
            if (_numberOfCopies != value)
            {
                _numberOfCopies = value;
                OnPropertyChanged();
                // ShowCopiesBadge is derived from this value, so it must be re-notified here or
                // the badge visibility binding would not update.
                OnPropertyChanged(nameof(ShowCopiesBadge));
            }
        }
    }

    /// <summary>
    /// Gets whether the copies badge should be displayed (true when NumberOfCopies > 1).
    /// </summary>
    public bool ShowCopiesBadge
    {
        // One copy or fewer shows no badge.
        get => NumberOfCopies > 1;
    }

    /// <summary>
    /// Gets the unique ID for the pipemarker instance displayed in this item.
    /// </summary>
    public Guid InstanceId
    {
        get;
    }

    #endregion

    #region Constructors

    public PipemarkerListViewItemControl(ArrowAndPipeInstanceModelBase arrowTapeOrPipemarkerModel, Func<Guid, Stream> getThumbnailFunc)
    {
        ArgumentNullException.ThrowIfNull(arrowTapeOrPipemarkerModel);
        ArgumentNullException.ThrowIfNull(getThumbnailFunc);
        
        InitializeComponent();

        InstanceId = arrowTapeOrPipemarkerModel.Id;
        
        //position the controls that can't be positioned in XAML
        HorizontalOptions = LayoutOptions.Start;
        
        switch (arrowTapeOrPipemarkerModel)
        {
            case ArrowTapeInstanceModel arrowModel:
                _arrowAndPipePreviewControlBase = new ArrowTapePreviewControl(3.0,
                    arrowModel.BuilderModel.PipemarkerWidth,
                    arrowModel.BuilderModel.PipemarkerLength,
                    arrowModel.Id,
                    () => getThumbnailFunc(arrowModel.Id));
                break;
            // Any model that is not an arrow tape is cast to PipeInstanceModel; another subtype
            // would throw InvalidCastException here.
            default:
                var pipemarkerModel = (PipeInstanceModel)arrowTapeOrPipemarkerModel;
                _arrowAndPipePreviewControlBase = new PipemarkerPreviewControl(pipemarkerModel.BuilderModel.PipemarkerWidth,
                    pipemarkerModel.BuilderModel.PipemarkerLength,
                    pipemarkerModel.Id,
                    () => getThumbnailFunc(pipemarkerModel.Id));
                break;
        }
        
        _arrowAndPipePreviewControlBase.HorizontalOptions = LayoutOptions.Start;
        _arrowAndPipePreviewControlBase.VerticalOptions = LayoutOptions.Fill;
        // Taps on the preview are re-raised with this item as the sender, so owners receive one
        // source for both tap paths.
        _arrowAndPipePreviewControlBase.TappedEvent += OnPreviewControlTapped;
        
        NumberOfCopies = arrowTapeOrPipemarkerModel.NumberOfCopies;
        
        //add the preview control next
        Children.Add(_arrowAndPipePreviewControlBase);
        
        //raise the copies badge so it'll be on top again
        this.RaiseChild(CopiesBadgeBorder);
        
        // Set last so the badge bindings resolve against this control once NumberOfCopies is
        // already assigned.
        BindingContext = this;
    }

    private void OnPreviewControlTapped(object sender, EventArgs e)
    {
        TappedEvent?.Invoke(this, e);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Layout can be allocated a zero or negative size before the control is measured;
        // positioning is skipped until a real size arrives.
        if (width <= 0 || height <= 0)
        {
            return;
        }

        double copiesBadgeDimension = CopiesBadgeBorder.HeightRequest;

        AbsoluteLayout.SetLayoutFlags(CopiesBadgeBorder, AbsoluteLayoutFlags.None);
        // The badge is vertically centred on the item's height, e.g. a 30-unit badge in a 50-unit
        // row is placed at y = (50 - 30) / 2 = 10.
        AbsoluteLayout.SetLayoutBounds(CopiesBadgeBorder, new Rect(0, (height - copiesBadgeDimension) / 2, copiesBadgeDimension, copiesBadgeDimension));
        
        AbsoluteLayout.SetLayoutFlags(_arrowAndPipePreviewControlBase, AbsoluteLayoutFlags.None);
        // The preview is shifted right by half the badge width (15 for a 30-unit badge), so the
        // badge overlaps its left edge, and the preview keeps its own requested size rather than
        // the allocated one.
        AbsoluteLayout.SetLayoutBounds(_arrowAndPipePreviewControlBase, new Rect(copiesBadgeDimension / 2, 0, _arrowAndPipePreviewControlBase.WidthRequest, _arrowAndPipePreviewControlBase.HeightRequest));
    }

    #endregion
}
