/*
 * Renders a preview of a breaker layout in two modes and lets the user edit it. Vertical mode
 * stacks BreakerPoleHorizontalControl children, and horizontal mode lines up
 * BreakerPoleVerticalControl children. Each mode keeps its own list of pole counts, and that list
 * is the source of truth. AdjustNumberOfUiBreakerControlsToMatchList rebuilds the child controls
 * from the list by index. The pole-change handlers write edits from the children back into the
 * list and then rebuild. A SkiaSharp canvas for the active mode paints separator lines between the
 * children, using their layout bounds scaled to pixels.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace BelneNor.Controls;

public partial class BreakerSetupPreviewControl
{
    /// <summary>
    /// Changing the separator style only repaints the canvas of the current mode, because Canvas is
    /// chosen by IsVertical at the time of the change.
    /// </summary>
    public static readonly BindableProperty SeparatorProperty =
        BindableProperty.Create(nameof(Separator), typeof(BreakerSeparatorType), typeof(BreakerSetupPreviewControl), BreakerSeparatorType.None, BindingMode.TwoWay, propertyChanged: (bindable, _, _) => ((BreakerSetupPreviewControl) bindable).Canvas.InvalidateSurface());

    /// <summary>
    /// A spacing change also raises PolesLayoutPadding, since that value is derived from the
    /// spacing and bindings to it would not refresh otherwise.
    /// </summary>
    public static readonly BindableProperty BreakerSpacingProperty = BindableProperty.Create(
        nameof(BreakerSpacing), typeof(int), typeof(BreakerSetupPreviewControl), 0, BindingMode.TwoWay, propertyChanged: (bindable, _, _) =>
        {
            ((BreakerSetupPreviewControl)bindable).OnPropertyChanged(nameof(PolesLayoutPadding));
            ((BreakerSetupPreviewControl)bindable).Canvas.InvalidateSurface();
        });

    /// <summary>
    /// Pole counts for vertical mode, one entry per breaker, so the entry count equals
    /// NumberOfBreakers.
    /// </summary>
    private readonly List<double> _verticalPoleConfiguration = [];
    /// <summary>
    /// Pole counts for horizontal mode, one entry per child control; an entry of 2 fills two
    /// breaker slots and 0.5 fills one, so the breaker total is the sum of ceilings.
    /// </summary>
    private readonly List<double> _horizontalPoleConfiguration = [];
    private bool _isVertical = true;
    /// <summary>
    /// Set while children are being rebuilt, so the horizontal pole-change handler ignores events
    /// raised by that rebuild and does not edit the list being walked.
    /// </summary>
    private bool _ignorePoleCountChanges;
    private bool _isMultiPole;
    public bool IsMultiPole
    {
        get => _isMultiPole;
        set
        {
            if (_isMultiPole == value)
                return;
            
            // The field must be updated before the rebuild, because the rebuild copies IsMultiPole
            // onto every reused or new child.
            _isMultiPole = value;
            if (IsVertical)
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleHorizontalControl>(_verticalPoleConfiguration);
            else
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);

            OnPropertyChanged(nameof(IsMultiPole));
        }
    }

    public int NumberOfBreakers
    {
        // In horizontal mode the count is derived, so [2, 0.5, 1] reports 2 + 1 + 1 = 4 breakers
        // rather than 3 entries.
        get => IsVertical ? _verticalPoleConfiguration.Count : GetHorizontalNumberOfBreakersFromPoleConfiguration(_horizontalPoleConfiguration);
        set
        {
            if (IsVertical)
            {
                if (_verticalPoleConfiguration.Count == value)
                    return;

                AdjustNumberOfBreakersVertical(value);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleHorizontalControl>(_verticalPoleConfiguration);
            }
            else
            {
                // The early return compares breaker totals, not entry counts, so a value equal to
                // the current sum of ceilings leaves the list untouched.
                if (GetHorizontalNumberOfBreakersFromPoleConfiguration(_horizontalPoleConfiguration) == value)
                    return;

                AdjustNumberOfBreakersHorizontal(value);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);
            }

            OnPropertyChanged(nameof(NumberOfBreakers));
        }
    }

    /// <summary>
    /// The getter returns the live internal list of the active mode, so edits made by callers
    /// change the control's state directly without raising any notification.
    /// </summary>
    public List<double> BreakerPoleConfiguration
    {
        get => IsVertical ? _verticalPoleConfiguration : _horizontalPoleConfiguration;
        set
        {
            if (IsVertical)
            {
                // Contents are copied into the existing list instead of replacing it, so earlier
                // references from the getter stay valid; the new entries are not validated.
                _verticalPoleConfiguration.Clear();
                _verticalPoleConfiguration.AddRange(value);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleHorizontalControl>(_verticalPoleConfiguration);
            }
            else
            {
                _horizontalPoleConfiguration.Clear();
                _horizontalPoleConfiguration.AddRange(value);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);
            }

            OnPropertyChanged(nameof(NumberOfBreakers));
        }
    }

    public BreakerSeparatorType Separator
    {
        get => (BreakerSeparatorType) GetValue(SeparatorProperty);
        set => SetValue(SeparatorProperty, value);
    }

    public int BreakerSpacing
    {
        get => (int) GetValue(BreakerSpacingProperty);
        set => SetValue(BreakerSpacingProperty, value);
    }

    public double PolesLayoutPadding => BreakerSpacing / 2.0; // Divide by 2 as the padding is applied on both sides, but we must not overlap

    /// <summary>
    /// Each mode keeps its own list, so switching back restores the configuration that mode last
    /// had.
    /// </summary>
    public bool IsVertical
    {
        get => _isVertical;
        set
        {
            if (_isVertical == value)
                return;

            // The field must change before the branches below, because PolesLayout and Canvas pick
            // their element from it.
            _isVertical = value;
            OnPropertyChanged(nameof(IsVertical));

            // On the first switch into an empty mode it is seeded from the other mode with one
            // 1-pole entry per old entry, so horizontal [2, 1] becomes vertical [1, 1]. The
            // reverse switch appends 1s up to the old entry count.
            if (_isVertical && _verticalPoleConfiguration.Count == 0 && _horizontalPoleConfiguration.Count > 0)
            {
                // We're switching to vertical mode from horizontal mode
                AdjustNumberOfBreakersVertical(_horizontalPoleConfiguration.Count);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleHorizontalControl>(_verticalPoleConfiguration);
            }
            else if (!IsVertical && _horizontalPoleConfiguration.Count == 0 && _verticalPoleConfiguration.Count > 0)
            {
                // We're switching to horizontal mode from vertical mode
                AdjustNumberOfBreakersHorizontal(_verticalPoleConfiguration.Count);
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);
            }
            else if (_isVertical)
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleHorizontalControl>(_verticalPoleConfiguration);
            else
                AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);

            // The count is raised after the switch because its meaning changes with the mode even
            // when neither list changed.
            OnPropertyChanged(nameof(NumberOfBreakers));

            InvalidateCanvas();
            // Images are refreshed only for the children of the newly active layout.
            RefreshBreakerImagesBasedOnCurrentUnitOfMeasure();
        }
    }

    /// <summary>
    /// Both accessors depend on named elements from InitializeComponent, so they are only valid
    /// after the constructor's first step.
    /// </summary>
    private SKCanvasView Canvas => IsVertical ? CanvasVertical : CanvasHorizontal;
    private Layout PolesLayout => IsVertical ? PolesLayoutVertical : PolesLayoutHorizontal;

    public BreakerSetupPreviewControl()
    {
        InitializeComponent();
        // The control is its own binding context, so the bindings in its markup resolve against
        // properties such as PolesLayoutPadding and IsMultiPole.
        BindingContext = this;
    }

    public void RefreshBreakerImagesBasedOnCurrentUnitOfMeasure()
    {
        // Cast requires every child of the active layout to be a BreakerPoleBaseControl; any other
        // child makes the enumeration throw.
        foreach (var breakerPoleBaseControl in PolesLayout.Children.Cast<BreakerPoleBaseControl>()) 
            breakerPoleBaseControl.RefreshImageBasedOnCurrentUnitOfMeasure();
    }

    /// <summary>
    /// Paints horizontal separator lines across the canvas, one between each pair of stacked
    /// children, plus one through the centre of each half-pole child.
    /// </summary>
    private void OnPaintPreviewLabelVertical(object? sender, SKPaintSurfaceEventArgs e)
    {
        // the the canvas and properties
        e.Surface.Canvas.Clear(SKColors.White); // White, so that is blends in with the background
        
        // Nothing but the white clear is painted when the style is None or there are no children,
        // and this check also keeps Last() below from throwing on an empty layout.
        if (Separator == BreakerSeparatorType.None || !PolesLayout.Children.Cast<BreakerPoleBaseControl>().Any())
            return;

        // Child bounds are in device-independent units while e.Info is in pixels, so every
        // position is multiplied by this density.
        var density = DeviceDisplay.MainDisplayInfo.Density;
        var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };

        using (paint)
        {
            if (Separator == BreakerSeparatorType.FullFrame)
            {
                // Draw a square around the edges of the canvas (only on the FullFrame)
                e.Surface.Canvas.DrawRect(paint.StrokeWidth / 2, paint.StrokeWidth / 2, e.Info.Width - paint.StrokeWidth, e.Info.Height - paint.StrokeWidth, paint);
            }

            var lastChild = PolesLayout.Children.Cast<BreakerPoleBaseControl>().Last(); // We don't wanna draw a line on the bottom for the last child
            // Half the stack spacing moves each line into the middle of the gap between two
            // children instead of onto the edge of the upper one.
            var offset = PolesLayout is VerticalStackLayout verticalStackLayout ? verticalStackLayout.Spacing / 2.0 : 0;
            foreach (var child in PolesLayout.Children.Cast<BreakerPoleBaseControl>()) // We've checked for length at the top
            {
                var isLastChild = child == lastChild;
                // Returning ends the whole paint, which is fine because the last child is also the
                // last loop step; a trailing half-pole child falls through and draws only its
                // middle line.
                if (isLastChild && child.PoleCount != 0.5)
                    // Don't draw any lines on the last child, except if it's a 0.5 pole
                    return;

                // Example: density 2, a child bottom of 50 and spacing 10 give 2 × (50 + 5) − 2 =
                // 108 pixels; subtracting half the stroke width keeps the 4-pixel line centred on
                // that point.
                var bottom = (float) (density * (child.Bounds.Bottom + offset) - paint.StrokeWidth / 2);
                // Only a child with exactly 0.5 poles gets a middle line, drawn at its vertical
                // centre; for every other child the value stays null.
                var middle = child.PoleCount != 0.5 ? null : (float?) (density * (child.Bounds.Top + child.Height / 2) - paint.StrokeWidth / 2);
                switch (Separator)
                {
                    case BreakerSeparatorType.Solid or BreakerSeparatorType.FullFrame:
                        // Draw a line on the bottom
                        if (middle != null)
                            e.Surface.Canvas.DrawLine(0, (float) middle, e.Info.Width, (float) middle, paint);
                        if (!isLastChild)
                            e.Surface.Canvas.DrawLine(0, bottom, e.Info.Width, bottom, paint);
                        break;

                    case BreakerSeparatorType.Dashed:
                        // The dash pattern is 30 pixels on and 10 off. It is set on the shared
                        // paint, so it stays in place for the rest of this paint pass.
                        paint.PathEffect = SKPathEffect.CreateDash(new[] { 30.0f, 10.0f }, 0); // Dashed effect
                        // Create a path and move to the start point
                        if (middle != null)
                        {
                            using (var path = new SKPath())
                            {
                                path.MoveTo(0, (float) middle);
                                // Add a line to the end point
                                path.LineTo(e.Info.Width, (float) middle);
                                // Draw the path
                                e.Surface.Canvas.DrawPath(path, paint);
                            }
                        }

                        // Create a path and move to the start point
                        if (!isLastChild)
                        {
                            using (var path = new SKPath())
                            {
                                path.MoveTo(0, bottom);
                                // Add a line to the end point
                                path.LineTo(e.Info.Width, bottom);
                                // Draw the path
                                e.Surface.Canvas.DrawPath(path, paint);
                            }
                        }

                        break;

                    // Each tick covers one tenth of the canvas width, measured in from the left
                    // and from the right edge.
                    case BreakerSeparatorType.Ticks: // Draw a tick on the left and right
                        if (middle != null)
                        {
                            e.Surface.Canvas.DrawLine(0, (float) middle, e.Info.Width / 10f, (float) middle, paint);
                            e.Surface.Canvas.DrawLine(e.Info.Width - e.Info.Width / 10f, (float) middle, e.Info.Width, (float) middle, paint);
                        }

                        if (!isLastChild)
                        {
                            e.Surface.Canvas.DrawLine(0, bottom, e.Info.Width / 10f, bottom, paint);
                            e.Surface.Canvas.DrawLine(e.Info.Width - e.Info.Width / 10f, bottom, e.Info.Width, bottom, paint);
                        }

                        break;
                }
            }

            return;
        }
    }

    /// <summary>
    /// Mirrors the vertical painter with vertical lines, using each child's right edge and
    /// horizontal centre.
    /// </summary>
    private void OnPaintPreviewLabelHorizontal(object? sender, SKPaintSurfaceEventArgs e)
    {
        // the the canvas and properties
        e.Surface.Canvas.Clear(SKColors.White); // White, so that is blends in with the background
        
        // Children.Any() keeps Last() below from throwing on an empty layout.
        if (Separator == BreakerSeparatorType.None || !PolesLayout.Children.Any() )
            return;

        var density = DeviceDisplay.MainDisplayInfo.Density;
        var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };

        using (paint)
        {
            if (Separator == BreakerSeparatorType.FullFrame)
            {
                // Draw a square around the edges of the canvas (only on the FullFrame)
                e.Surface.Canvas.DrawRect(paint.StrokeWidth / 2, paint.StrokeWidth / 2, e.Info.Width - paint.StrokeWidth, e.Info.Height - paint.StrokeWidth, paint);
            }

            var lastChild = PolesLayout.Children.Cast<BreakerPoleBaseControl>().Last(); // We don't wanna draw a line on the bottom for the last child
            var offset = PolesLayout is VerticalStackLayout verticalStackLayout ? verticalStackLayout.Spacing / 2.0 : 0;
            foreach (var child in PolesLayout.Children.Cast<BreakerPoleBaseControl>()) // We've checked for length at the top
            {
                // A trailing half-pole child falls through, and since the cases below have no
                // last-child check it gets both its middle line and its right-edge line.
                if (child == lastChild && child.PoleCount != 0.5)
                    // Don't draw any lines on the last child, except if it's a 0.5-pole
                    return;

                // The offset is non-zero only when the active layout is a VerticalStackLayout;
                // otherwise the line sits on the child's right edge, shifted left by half the
                // stroke.
                var right = (float) (density * (child.Bounds.Right + offset) - paint.StrokeWidth / 2);
                var middle = child.PoleCount != 0.5 ? null : (float?) (density * (child.Bounds.Left + child.Width / 2) - paint.StrokeWidth / 2);
                switch (Separator)
                {
                    case BreakerSeparatorType.Solid or BreakerSeparatorType.FullFrame:
                        // Draw a line on the right
                        if (middle != null)
                            e.Surface.Canvas.DrawLine((float) middle, 0, (float) middle, e.Info.Height, paint);
                        e.Surface.Canvas.DrawLine(right, 0, right, e.Info.Height, paint);
                        break;

                    case BreakerSeparatorType.Dashed:
                        paint.PathEffect = SKPathEffect.CreateDash(new[] { 30.0f, 10.0f }, 0); // Dashed effect
                        // Create a path and move to the start point
                        if (middle != null)
                        {
                            using (var path = new SKPath())
                            {
                                path.MoveTo((float) middle, 0);
                                // Add a line to the end point
                                path.LineTo((float) middle, e.Info.Height);
                                // Draw the path
                                e.Surface.Canvas.DrawPath(path, paint);
                            }
                        }

                        // Create a path and move to the start point
                        using (var path = new SKPath())
                        {
                            path.MoveTo(right, 0);
                            // Add a line to the end point
                            path.LineTo(right, e.Info.Height);
                            // Draw the path
                            e.Surface.Canvas.DrawPath(path, paint);
                        }

                        break;

                    // Each tick covers one tenth of the canvas height, drawn down from the top and
                    // up from the bottom at each x position.
                    case BreakerSeparatorType.Ticks: // Draw a line on the right
                        if (middle != null)
                        {
                            e.Surface.Canvas.DrawLine((float) middle, 0, (float) middle, e.Info.Height / 10f, paint);
                            e.Surface.Canvas.DrawLine((float) middle, e.Info.Height - e.Info.Height / 10f, (float) middle, e.Info.Height, paint);
                        }

                        e.Surface.Canvas.DrawLine(right, 0, right, e.Info.Height / 10f, paint);
                        e.Surface.Canvas.DrawLine(right, e.Info.Height - e.Info.Height / 10f, right, e.Info.Height, paint);
                        break;
                }
            }

            return;
        }
    }

    /// <summary>
    /// New breakers are appended with 1 pole each, and surplus breakers are removed from the end,
    /// so entries that already exist keep their pole counts.
    /// </summary>
    private void AdjustNumberOfBreakersVertical(int numberOfBreakers)
    {
        var currentListCount = _verticalPoleConfiguration.Count;
        if (currentListCount == numberOfBreakers)
            return;

        if (currentListCount < numberOfBreakers)
        {
            for (var i = 0; i < numberOfBreakers - currentListCount; i++)
                _verticalPoleConfiguration.Add(1);
        }
        else
        {
            // Removal walks from the end so that each RemoveAt index is still valid after the
            // previous removal.
            for (var i = currentListCount - 1; i >= numberOfBreakers; i--)
                _verticalPoleConfiguration.RemoveAt(i);
        }

        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        InvalidateCanvas();
    }

    /// <summary>
    /// Grows or shrinks the horizontal list until its sum of ceilings matches the requested breaker
    /// count, changing only the end of the list.
    /// </summary>
    private void AdjustNumberOfBreakersHorizontal(int numberOfBreakers)
    {
        var numberOfHorizontalBreakers = GetHorizontalNumberOfBreakersFromPoleConfiguration(_horizontalPoleConfiguration);

        if (numberOfHorizontalBreakers == numberOfBreakers)
            return;

        if (numberOfHorizontalBreakers < numberOfBreakers)
        {
            // Each missing breaker slot becomes its own 1-pole entry.
            for (var i = 0; i < numberOfBreakers - numberOfHorizontalBreakers; i++)
                _horizontalPoleConfiguration.Add(1);
        }
        else
        {
            // Each step frees one breaker slot. Example: [3, 0.5] with a target of 2 first removes
            // the 0.5 entry, which drops its ceiling of 1, then lowers 3 to 2, giving [2].
            for (var i = 0; i < numberOfHorizontalBreakers - numberOfBreakers; i++)
            {
                if (_horizontalPoleConfiguration.Last() > 1)
                    _horizontalPoleConfiguration[^1]--;
                else
                    _horizontalPoleConfiguration.RemoveAt(_horizontalPoleConfiguration.Count - 1);
            }
        }

        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        InvalidateCanvas();
    }

    /// <summary>
    /// Reconciles the children of the active layout with the list by position: child i gets entry
    /// i, missing children are created as T, and extra children are removed from the end. The
    /// pole-change handlers depend on this index order.
    /// </summary>
    private void AdjustNumberOfUiBreakerControlsToMatchList<T>(IReadOnlyList<double> poleConfigurationList)
        where T : BreakerPoleBaseControl, new()
    {
        // The flag is cleared again at the end; if anything in between throws, it stays set and
        // the horizontal handler keeps ignoring changes.
        _ignorePoleCountChanges = true;

        // The snapshot is taken before any child is added, so the removal loop below indexes a
        // stable copy.
        var children = PolesLayout.Children.Cast<BreakerPoleBaseControl>().ToList();
        for (var i = 0; i < poleConfigurationList.Count; i++)
        {
            if (i < children.Count)
            {
                // Reused children are updated in place, and their event subscriptions from
                // creation are kept.
                children[i].PoleCount = poleConfigurationList[i];
                children[i].IsMultiPole = IsMultiPole;
            }
            else
            {
                var child = new T { IsMultiPole = IsMultiPole, PoleCount = poleConfigurationList[i] };
                // Children of vertical mode report only pole changes. Children of horizontal mode
                // also report taps past their minimum or maximum, which split or merge entries.
                if (typeof(T) == typeof(BreakerPoleHorizontalControl))  
                {
                    child.NumberOfPolesChangedEvent += OnPoleCountChangedVertical;
                }
                else
                {
                    child.NumberOfPolesChangedEvent += OnPoleCountChangedHorizontal;
                    child.DownTappedOnMinimumPoleCountEvent += OnDownTappedOnMinimumPoleCount;
                    child.UpTappedOnMaximumPoleCountEvent += OnUpTappedOnMaximumPoleCount;
                }

                children.Add(child);
                PolesLayout.Children.Add(child);
            }
        }

        // Walking backwards removes every child beyond the list length, starting with the last.
        for (var i = children.Count - 1; i >= poleConfigurationList.Count; i--)
            PolesLayout.Children.Remove(children[i]);

        _ignorePoleCountChanges = false;
        InvalidateCanvas();
    }

    /// <summary>
    /// Copies the new pole count of the sender into the vertical list at the sender's position
    /// among the children. No other entry changes, so the breaker count stays the same.
    /// </summary>
    private void OnPoleCountChangedVertical(object? sender, BreakerPoleBaseControl.NumberOfPolesChangedEventArgs e)
    {
        var controlChanged = (BreakerPoleBaseControl) sender!;
        var childrenBreakerPoleBaseControls = PolesLayout.Children.Cast<BreakerPoleBaseControl>().ToList();
        var indexOfChangedChild = childrenBreakerPoleBaseControls.IndexOf(controlChanged);
        _verticalPoleConfiguration[indexOfChangedChild] = e.NewValue;
        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        InvalidateCanvas();
    }

    /// <summary>
    /// Applies a pole change from a horizontal child and then rebalances the list so the breaker
    /// total stays fixed, except when the last entry itself changes.
    /// </summary>
    private void OnPoleCountChangedHorizontal(object? sender, BreakerPoleBaseControl.NumberOfPolesChangedEventArgs e)
    {
        var controlChanged = (BreakerPoleBaseControl) sender!;
        var childrenBreakerPoleBaseControls = PolesLayout.Children.Cast<BreakerPoleBaseControl>().ToList();
        var indexOfChangedChild = childrenBreakerPoleBaseControls.IndexOf(controlChanged);

        // The index is computed before this check, but nothing uses it when the change comes from
        // a rebuild.
        if (_ignorePoleCountChanges)
            return;

        // Growing the last entry simply adds breakers, and 0.5 → 1 keeps the same ceiling, so
        // neither needs compensation.
        if (e.NewValue > e.OldValue)
        {
            if (indexOfChangedChild == _horizontalPoleConfiguration.Count - 1)
                _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
            else
            {
                if (e.OldValue == 0.5 && e.NewValue == 1)
                    _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
                else
                {
                    // Otherwise one slot is taken back from the end. Example: [1, 1, 1] with child
                    // 0 going 1 → 2 gives [2, 1, 1], and the trailing 1 is removed, giving [2, 1],
                    // still 3 breakers.
                    _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
                    if (_horizontalPoleConfiguration[^1] is 0.5 or 1)
                        _horizontalPoleConfiguration.RemoveAt(_horizontalPoleConfiguration.Count - 1);
                    else
                        _horizontalPoleConfiguration[^1]--;
                }
            }
        }
        else
        {
            // Going from 1 to 0.5 on an entry that is not last keeps the ceiling at 1, and
            // shrinking the last entry is allowed to reduce the total.
            if (e.OldValue == 1 && e.NewValue == 0.5 && indexOfChangedChild < _horizontalPoleConfiguration.Count - 1)
                _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
            else if (indexOfChangedChild == _horizontalPoleConfiguration.Count - 1)
                _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
            else
            {
                _horizontalPoleConfiguration[indexOfChangedChild] = e.NewValue;
                // A freed slot becomes a new 1-pole entry at the end. Example: [2, 1] with child 0
                // going 2 → 1 becomes [1, 1, 1].
                _horizontalPoleConfiguration.Add(1);
            }
        }

        // The list may now have a different length, so the children are rebuilt, and the flag set
        // there stops this handler from re-entering.
        AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);

        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        OnPropertyChanged(nameof(NumberOfBreakers));
        InvalidateCanvas();
    }

    /// <summary>
    /// Handles a down tap on a child that is already at its minimum by deleting that entry, in
    /// horizontal mode only, which lowers NumberOfBreakers.
    /// </summary>
    private void OnDownTappedOnMinimumPoleCount(object? sender, EventArgs e)
    {
        if (IsVertical)
            return;

        // Do the opposite of during increase
        if (_horizontalPoleConfiguration.Count == 1)
            return;

        var childrenBreakerPoleBaseControls = PolesLayout.Children.Cast<BreakerPoleBaseControl>().ToList();
        var indexOfChangedChild = childrenBreakerPoleBaseControls.IndexOf((BreakerPoleBaseControl) sender!);

        // The child's position is used as the list index, which relies on the index order kept by
        // the rebuild.
        _horizontalPoleConfiguration.RemoveAt(indexOfChangedChild);

        AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);

        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        OnPropertyChanged(nameof(NumberOfBreakers));
        InvalidateCanvas();
    }

    /// <summary>
    /// Handles an up tap on a child already at its maximum by appending a new 1-pole entry, in
    /// horizontal mode only.
    /// </summary>
    private void OnUpTappedOnMaximumPoleCount(object? sender, EventArgs e)
    {
        if (IsVertical)
            return;

        var childrenBreakerPoleBaseControls = PolesLayout.Children.Cast<BreakerPoleBaseControl>().ToList();
        var indexOfChangedChild = childrenBreakerPoleBaseControls.IndexOf((BreakerPoleBaseControl) sender!);
        // Only the last child can extend the list; taps on other children at their maximum are
        // ignored.
        if (indexOfChangedChild < _horizontalPoleConfiguration.Count - 1)
            return;

        // The added control was the last one in the list, 
        // and pole limit was reached - add a new value to the poleConfigurationList (with default pole count) and create a new control
        _horizontalPoleConfiguration.Add(1);

        AdjustNumberOfUiBreakerControlsToMatchList<BreakerPoleVerticalControl>(_horizontalPoleConfiguration);

        OnPropertyChanged(nameof(BreakerPoleConfiguration));
        OnPropertyChanged(nameof(NumberOfBreakers));
        InvalidateCanvas();
    }

    private static int GetHorizontalNumberOfBreakersFromPoleConfiguration(IEnumerable<double> poleConfiguration)
    {
        // Each entry is rounded up before summing, so [0.5, 2, 1] gives 1 + 2 + 1 = 4; the int
        // cast truncates the double sum.
        return (int) poleConfiguration.Select(Math.Ceiling).Sum(poleCount => poleCount);
    }

    /// <summary>
    /// Only the canvas of the active mode is repainted, and a null canvas is skipped.
    /// </summary>
    private void InvalidateCanvas()
    {
        if (IsVertical)
            CanvasVertical?.InvalidateSurface();
        else
            CanvasHorizontal?.InvalidateSurface();
    }
}
