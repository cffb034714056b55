/*
 * Shows one preview per label of the current design's first region in a scrolling strip, and acts
 * as its own layout manager. The strip runs vertically when the device is landscape and
 * horizontally otherwise. RealizeLabels gets the visible window along that axis. It creates
 * previews only for slots that overlap the window and removes previews outside it. Every slot is
 * placed by label index times pitch (first child's size plus SpaceBetweenLabels), and Measure,
 * ArrangeChildren and the realize logic all use that same pitch. Initialize must supply the
 * EditorSurface first; until then there is no region and the strip measures as zero.
 */
using AsyncAwaitBestPractices;
using PE.LabelEditor.Mobile;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Messages;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;
using Microsoft.Maui.Layouts;
using static Microsoft.Maui.ApplicationModel.Platform;
using Microsoft.Maui;
using BelneNor.Pages;
namespace BelneNor.Controls;

public class PageSelectControl : Layout, ILayoutManager
{
    #region Constants
    /// <summary>
    /// Requested delete permission. A preview's actual permission also requires the active region
    /// to hold more than one label, so with a single label every preview reports delete as not
    /// allowed.
    /// </summary>
    private bool _isDeleteLabelAllowed = true;
    #endregion

    #region Events
    /// <summary>
    /// Raised from the messenger callback in HandleMessageSubscriptions, after the selection state
    /// has been updated.
    /// </summary>
    public EventHandler<PreviewLabelView>? LabelPreviewSelectedEvent;
    /// <summary>
    /// Delete and print are re-raised from each preview's own events, with this control as sender
    /// and the preview as the argument.
    /// </summary>
    public EventHandler<PreviewLabelView>? LabelPreviewDeleteEvent;
    public EventHandler<PreviewLabelView>? LabelPreviewPrintEvent;
    public EventHandler<PreviewLabelView>? LabelPreviewEditEvent;
    #endregion

    #region Properties
    /// <summary>
    /// Last value given to CanPrintStatusChanged; previews created later in RealizeLabels get it so
    /// they match the ones already shown.
    /// </summary>
    private bool _canPrint;

    /// <summary>
    /// Gap between slots in layout units. With 100-wide previews in portrait, the pitch is 105, so
    /// label index 3 starts at 315.
    /// </summary>
    public int SpaceBetweenLabels { get; set; } = 5;

    /// <summary>
    /// Picks the strip axis: landscape stacks slots by height, portrait by width.
    /// </summary>
    private bool DeviceIsLandscape => EditorPage.DeviceIsLandscape;

    internal EditorSurface? EditorSurfaceProperties { get; set; }

    private Design? CurrentDesign
    {
        get
        {
            if (EditorSurfaceProperties is not null)
            {
                return EditorSurfaceProperties.LabelDesign;
            }

            return null;
        }
    }

    /// <summary>
    /// Only the design's first region is ever shown or counted.
    /// </summary>
    private Region? ActiveRegion
    {
        get
        {
            if (CurrentDesign is not null)
            {
                return CurrentDesign.Regions[0];
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// 1-based LabelNumber of the selected preview. It lets a preview recreated after scrolling
    /// back into view be marked selected again.
    /// </summary>
    internal int CurrentSelectedLabelNumber { get; set; }

    public bool IsDeleteLabelAllowed
    {
        get => _isDeleteLabelAllowed;
        // The equality guard skips pushing an unchanged value to every realized preview.
        set
        {
            if (_isDeleteLabelAllowed == value) return;
            _isDeleteLabelAllowed = value;
            var children = Children.OfType<PreviewLabelView>();
            foreach (var child in children)
            {
                child.IsDeleteLabelAllowed = value && ActiveRegion is not null && ActiveRegion.LabelContents.Count > 1;
            }
        }
    }

    #endregion



    #region Public Methods
    /// <summary>
    /// Until this runs, CurrentDesign and ActiveRegion are null, so RealizeLabels and
    /// UpdateAllLabelPreviews do nothing and Measure returns zero.
    /// </summary>
    public void Initialize(EditorSurface editorSurface)
    {
        EditorSurfaceProperties = editorSurface;
    }
    /// <summary>
    /// position and dimension are the window's start and length on the strip axis. A slot is
    /// realized when it overlaps the window. With pitch 105, width 100, position 200 and dimension
    /// 300, index 0 ends at 100 and is skipped, indices 1 to 4 overlap, and index 5 starts at 525
    /// and is skipped, so labels 2 to 5 are shown.
    /// </summary>
    public void RealizeLabels(double position, double dimension)
    {
        var labelNumber = 0;

        // Update the number of labels in display to equal the number that should be in the label design
        if (ActiveRegion is null) return;

        // labelNumber is the 0-based index in this list; a preview's LabelNumber is that index
        // plus one.
        var labelContents = ActiveRegion.LabelContents.ToList();
        foreach (var label in labelContents)
        {
            // Orientation is resolved inside GetChildEdge, so the landscape and portrait branches
            // run the same steps.
            if (DeviceIsLandscape)
            {
                // Determine the edge, and size of the current label
                var edge = GetChildEdge(labelNumber, out var dimensions);
                // Check for whether the label is in the visible range
                var isInUpdateRange = edge + dimensions >= position && edge < position + dimension;

                if (isInUpdateRange)
                {
                    

                    // This function realizes only. So we check for the presence of the label first
                    var labelPreview = Children.OfType<PreviewLabelView>()
                        .FirstOrDefault(labelPreview => labelPreview.LabelNumber == labelNumber + 1);
                    // Previews already present keep their state; their error flag is refreshed
                    // only by UpdateAllLabelPreviews.
                    if (labelPreview is null)
                    {
                        // The error flag is set when any non-container entity of the label reports
                        // an error.
                        labelPreview = new PreviewLabelView
                        {
                            LabelNumber = labelNumber + 1,
                            ShowError = label.LabelEntities.GetNonContainerEntities().Any(t => t.HasError),
                            IsDeleteLabelAllowed = _isDeleteLabelAllowed && ActiveRegion.LabelContents.Count > 1,
                        };
                        labelPreview.CanPrintStatusChanged(_canPrint);
                        labelPreview.DeleteLabelEvent += (sender, _) =>
                        {
                            LabelPreviewDeleteEvent?.Invoke(this, (PreviewLabelView)sender!);
                        };
                        labelPreview.PrintLabelEvent += (sender, _) =>
                        {
                            LabelPreviewPrintEvent?.Invoke(this, (PreviewLabelView)sender!);
                        };
                        Add(labelPreview);
                        labelPreview.ShowLabelPreview(EditorSurfaceProperties!);
                        // Restores the selection mark on a preview that was removed while out of
                        // view and is now recreated.
                        if (labelPreview.LabelNumber == CurrentSelectedLabelNumber)
                        {
                            labelPreview.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                // Determine the edge, and size of the current label
                var edge = GetChildEdge(labelNumber, out var dimensions);
                // Check for whether the label is in the visible range
                var isInUpdateRange = edge + dimensions >= position && edge < position + dimension;

                if (isInUpdateRange)
                {
                    // This function realizes only. So we check for the presence of the label first
                    var labelPreview = Children.OfType<PreviewLabelView>()
                        .FirstOrDefault(labelPreview => labelPreview.LabelNumber == labelNumber + 1);
                    if (labelPreview is null)
                    {
                        labelPreview = new PreviewLabelView
                        {
                            LabelNumber = labelNumber + 1,
                            ShowError = label.LabelEntities.GetNonContainerEntities().Any(t => t.HasError),
                            IsDeleteLabelAllowed = _isDeleteLabelAllowed && ActiveRegion.LabelContents.Count > 1,
                        };
                        labelPreview.CanPrintStatusChanged(_canPrint);
                        labelPreview.DeleteLabelEvent += (sender, _) =>
                        {
                            LabelPreviewDeleteEvent?.Invoke(this, (PreviewLabelView)sender!);
                        };
                        labelPreview.PrintLabelEvent += (sender, _) =>
                        {
                            LabelPreviewPrintEvent?.Invoke(this, (PreviewLabelView)sender!);
                        };
                        Add(labelPreview);
                        labelPreview.ShowLabelPreview(EditorSurfaceProperties!);
                        if (labelPreview.LabelNumber == CurrentSelectedLabelNumber)
                        {
                            labelPreview.IsSelected = true;
                        }
                    }
                }
            }

            // Increment the label number
            labelNumber++;
        }

        // Check all children to see if they should be removed
        for (var i = 0; i < Children.Count; i++)
        {
            // Children that are not previews are never removed.
            if (Children[i] is not PreviewLabelView child) continue;
            if (DeviceIsLandscape)
            {
                // Get the child edge
                var edge = GetChildEdge(child.LabelNumber - 1, out var dimensions);
                // Check to see whether the child is out of the update range
                if (edge + dimensions < position || edge > position + dimension)
                {
                    Remove(child);
                    // Remove shifts later children down by one index; without this step the next
                    // child would be skipped.
                    i--;
                }
            }
            else
            {
                // Get the child edge
                var edge = GetChildEdge(child.LabelNumber - 1, out var dimensions);
                // Check to see whether the child is out of the update range
                if (edge + dimensions < position || edge > position + dimension)
                {
                    Remove(child);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Same pitch as GetChildEdge, but with no fallback: First throws when there are no children,
    /// so at least one must be present.
    /// </summary>
    public double GetChildLocation(int labelNumber)
    {
        double location;
        var first = (SizeRequest)Children.First().Measure(double.PositiveInfinity, double.PositiveInfinity);

        if (DeviceIsLandscape)
        {
            location = labelNumber * (first.Request.Height + SpaceBetweenLabels);
        }
        else
        {
            location = labelNumber * (first.Request.Width + SpaceBetweenLabels);
        }

        return location;
    }

    /// <summary>
    /// Works only on a realized preview. For an unrealized label nothing changes, including
    /// CurrentSelectedLabelNumber.
    /// </summary>
    public void SelectLabel(int labelNumber)
    {
        var labelPreview = Children.OfType<PreviewLabelView>().FirstOrDefault(p => p.LabelNumber == labelNumber);
        if (labelPreview is not null)
        {
            OnLabelPreviewSelected(labelPreview);
            labelPreview.SelectLabel();
        }
    }

    /// <summary>
    /// Refreshes the error flag of realized previews only; previews created later compute it
    /// themselves in RealizeLabels.
    /// </summary>
    public void UpdateAllLabelPreviews()
    {
        if (ActiveRegion?.LabelContents is null) return;


        var labelNumber = 0;

        var labelContents = ActiveRegion.LabelContents.ToList();
        foreach (var label in labelContents)
        {
            var labelView = Children.OfType<PreviewLabelView>()
                .FirstOrDefault(labelPreview => labelPreview.LabelNumber == labelNumber + 1);

            if (labelView is not null)
            {
                labelView.ShowError = label.LabelEntities.GetNonContainerEntities().Any(t => t.HasError);
            }
            // Increment the label number
            labelNumber++;
        }
    }

    /// <summary>
    /// Looks the preview up by CurrentSelectedLabelNumber and leaves that number unchanged; if the
    /// preview isn't realized, nothing happens.
    /// </summary>
    public void ClearCurrentSelection()
    {
        var labelPreview = Children.OfType<PreviewLabelView>().FirstOrDefault(e => e.LabelNumber == CurrentSelectedLabelNumber);
        if (labelPreview is not null)
        {
            labelPreview.IsSelected = false;
        }
    }

    public void HandleMessageSubscriptions(bool subscribe)
    {
        if (subscribe)
        {
            // WeakReferenceMessenger keeps this recipient weakly. Selection is updated before the
            // event is raised, so handlers already see the new CurrentSelectedLabelNumber.
            WeakReferenceMessenger.Default.Register<LabelPreviewSelectedMessage>(this, (recipient, message) =>
            {
                OnLabelPreviewSelected(message.Value);
                LabelPreviewSelectedEvent?.Invoke(this, message.Value);
            });
        }
        else
        {
            WeakReferenceMessenger.Default.Unregister<LabelPreviewSelectedMessage>(this);
        }
    }

    /// <summary>
    /// Stores the value for previews created later and pushes it to all current previews.
    /// </summary>
    public void CanPrintStatusChanged(bool canPrint)
    {
        _canPrint = canPrint;
        var children = Children.OfType<PreviewLabelView>();
        foreach (var child in children)
        {
            child.CanPrintStatusChanged(_canPrint);
        }
    }

    /// <summary>
    /// Scrolls the strip that holds the previews back to its start (the first label); the strip's
    /// scroll handler then shows the previews there.
    /// </summary>
    public void ResetScrollPosition()
    {
        // Does nothing unless the direct parent is a ScrollView. The scroll runs without awaiting,
        // and any exception is only logged.
        if (Parent is ScrollView scrollView)
        {
            scrollView.ScrollToAsync(0, 0, false).SafeFireAndForget(ex =>
                CymeNia.Logging.ProxyLogger.Instance.Error(GetType(), ex, "Error when resetting the scroll position of the label previews."));
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The order matters: ClearCurrentSelection finds the old preview through
    /// CurrentSelectedLabelNumber, so the number is changed only after clearing.
    /// </summary>
    private void OnLabelPreviewSelected(PreviewLabelView sender)
    {
        ClearCurrentSelection();
        sender.IsSelected = true;
        CurrentSelectedLabelNumber = sender.LabelNumber;
    }

    #endregion

    #region Layout Handling

    /// <summary>
    /// ILayoutManager function for measuring
    /// </summary>
    /// <param name="widthConstraint"></param>
    /// <param name="heightConstraint"></param>
    /// <returns></returns>
    public Size Measure(double widthConstraint, double heightConstraint)
    {
        // The strip length covers every label, not just realized ones, and includes one trailing
        // gap. With a first preview of 100×60, a gap of 5 and 4 labels, portrait gives 420×60 and
        // landscape gives 100×260.
        SizeRequest result;
        foreach (var child in Children)
        {
            child.Measure(widthConstraint, heightConstraint);
        }
        if (CurrentDesign is not null)
        {
            // Cast requires every child to be a PreviewLabelView.
            var preview = Children.Cast<PreviewLabelView>().ToList();
            if (preview.Count == 0)
            {
                // With nothing realized yet, an empty preview supplies the slot size, so the strip
                // still gets its full length.
                preview.Add(new PreviewLabelView());
            }
            var first = preview.First().Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.None);
            if (DeviceIsLandscape)
            {
                result = new SizeRequest(new Size(first.Request.Width, (first.Request.Height + SpaceBetweenLabels) * ActiveRegion.LabelContents.Count));
            }
            else
            {
                result = new SizeRequest(new Size((first.Request.Width + SpaceBetweenLabels) * ActiveRegion.LabelContents.Count,first.Request.Height));
            }
        }
        else
        {
            result = new SizeRequest(new Size(0, 0));
        }


        DesiredSize = result;
        return result;
    }

    /// <summary>
    /// ILayoutManager function for arranging
    /// </summary>
    /// <param name="bounds"></param>
    /// <returns></returns>
    public Size ArrangeChildren(Rect bounds)
    {
        // All returns true for no children, so an empty strip also returns zero here, before First
        // is reached.
        var allInvisible = Children.OfType<PreviewLabelView>().All(ls => !ls.IsVisible);
        if (allInvisible)
        {
            return Size.Zero;
        }

        var first = (SizeRequest)Children.First().Measure(double.PositiveInfinity, double.PositiveInfinity);
        foreach (var child in Children.OfType<PreviewLabelView>())
        {
            // Placement comes from the label number, not child order, so previews added out of
            // order still land in their slots.
            var edge = GetChildLocation(child.LabelNumber - 1);
            if (DeviceIsLandscape)
            {
                // Every preview gets the first child's size, with the cross-axis origin at 0.
                child.Arrange(new Rect(0, edge, first.Request.Width, first.Request.Height));
            }
            else
            {
                child.Arrange(new Rect(edge, 0, first.Request.Width, first.Request.Height));
            }
        }

        return bounds.Size;
    }

    /// <summary>
    /// Returns a slot's start and, through dimension, its length on the strip axis. With no
    /// children it measures a fresh preview, so RealizeLabels can place the first slots.
    /// </summary>
    private double GetChildEdge(int labelNumber, out double dimension)
    {
        double location;
        SizeRequest first;
        if (Children.Count != 0)
        {
            first = (SizeRequest)Children.First().Measure(double.PositiveInfinity, double.PositiveInfinity);
        }
        else
        {
            var previewLabelView = new PreviewLabelView();

            first = previewLabelView.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.None);
        }


        if (DeviceIsLandscape)
        {
            location = labelNumber * (first.Request.Height + SpaceBetweenLabels);
            dimension = first.Request.Height;
        }
        else
        {
            location = labelNumber * (first.Request.Width + SpaceBetweenLabels);
            dimension = first.Request.Width;
        }

        return location;
    }

    /// <summary>
    /// Returning this makes the Measure and ArrangeChildren above drive this layout.
    /// </summary>
    protected override ILayoutManager CreateLayoutManager()
    {
        return this;
    }

    #endregion
}
