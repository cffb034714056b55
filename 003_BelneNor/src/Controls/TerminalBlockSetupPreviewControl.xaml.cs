/*
 * Keeps an ordered list of pitches in step with a stack of per-block child controls, and paints
 * separator lines for those children on a SkiaSharp canvas. Setters for
 * TerminalPitchConfiguration, NumberOfBlocks and IsVertical change the list first, then reconcile
 * the children of the current orientation's layout so that child i shows entry i. Pitch edits made
 * on a child flow back into the list through OnTerminalBlockPitchChanged. A tap is turned into the
 * child's index and passed to PitchTappedCommand. Reconciling children and child pitch changes
 * both end by invalidating the active canvas, which redraws the separators from the children's
 * bounds.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Windows.Input;

namespace BelneNor.Controls;

/// <summary>
/// Control used to present terminal block preview.
/// </summary>
public partial class TerminalBlockSetupPreviewControl : Grid
{
    /// <summary>
    /// Changing the separator type only needs a repaint, so the callback just invalidates the
    /// canvas of the current orientation.
    /// </summary>
    public static readonly BindableProperty SeparatorProperty =
        BindableProperty.Create(nameof(Separator), typeof(TerminalBlockSeparatorType),
            typeof(TerminalBlockSetupPreviewControl),
            TerminalBlockSeparatorType.None, BindingMode.TwoWay,
            propertyChanged: (bindable, _, _) => ((TerminalBlockSetupPreviewControl)bindable).Canvas.InvalidateSurface());

    /// <summary>
    /// Has no change callback; OnTerminalBlockPitchTapped reads it at tap time and passes the
    /// tapped child's index as the parameter.
    /// </summary>
    public static readonly BindableProperty PitchTappedCommandProperty =
        BindableProperty.Create(nameof(PitchTappedCommand), typeof(ICommand),
            typeof(TerminalBlockSetupPreviewControl),
            null, BindingMode.TwoWay);

    private bool _isVertical = true;

    /// <summary>
    /// Indicates if preview should be vertical or horizontal. 
    /// </summary>
    public bool IsVertical
    {
        get => _isVertical;
        set
        {
            if (_isVertical == value)
            {
                return;
            }

            _isVertical = value;
            OnPropertyChanged(nameof(IsVertical));
            
            // _isVertical is already updated, so TerminalLayout now returns the new orientation's
            // layout and that one is reconciled; a vertical preview is built from
            // TerminalBlockHorizontalControl children, and a horizontal one from
            // TerminalBlockVerticalControl children.
            if (_isVertical)
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockHorizontalControl>(_pitchConfiguration);
            }
            else
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockVerticalControl>(_pitchConfiguration);
            }
            
            OnPropertyChanged(nameof(NumberOfBlocks));
            InvalidateCanvas();
        }
    }
    
    /// <summary>
    /// Type of separator line to be drawn.
    /// </summary>
    public TerminalBlockSeparatorType Separator
    {
        get => (TerminalBlockSeparatorType)GetValue(SeparatorProperty);
        set => SetValue(SeparatorProperty, value);
    }

    /// <summary>
    /// Gets or sets number of terminal blocks in preview control.
    /// </summary>
    public int NumberOfBlocks
    {
        get => _pitchConfiguration.Count;
        set
        {
            if (_pitchConfiguration.Count == value)
            {
                return;
            }
            
            // Pads the list with DefaultPitch or trims it from the end, then the children are
            // reconciled to the new length; for example, going from 3 entries to 5 appends two
            // DefaultPitch entries and two new child controls.
            AdjustNumberOfTerminalBlocks(value, _pitchConfiguration);

            if (IsVertical)
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockHorizontalControl>(_pitchConfiguration);
            }
            else
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockVerticalControl>(_pitchConfiguration);
            }
            
            OnPropertyChanged(nameof(NumberOfBlocks));
        }
    }

    /// <summary>
    /// Gets or sets terminal pitch configuration.
    /// </summary>
    public List<double> TerminalPitchConfiguration 
    { 
        get => _pitchConfiguration; 
        set
        {
            // The copy is taken before Clear because value may be this same list, which the getter
            // returns; clearing first would leave nothing for AddRange. A null value makes ToList
            // throw, and with no equality check every set reconciles the children.
            var newPitches = value.ToList();
            _pitchConfiguration.Clear();
            _pitchConfiguration.AddRange(newPitches);
            
            if (IsVertical)
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockHorizontalControl>(_pitchConfiguration);
            }
            else
            {
                this.AdjustNumberOfUiTerminalBlockControlsToMatchList<TerminalBlockVerticalControl>(_pitchConfiguration);
            }
            
            OnPropertyChanged(nameof(NumberOfBlocks));
        } 
    }

    /// <summary>
    /// Starts at 0 and is read only for entries appended by AdjustNumberOfTerminalBlocks and by the
    /// setter below.
    /// </summary>
    private double _defaultPitch;

    /// <summary>
    /// Get or sets the default pitch if one is not provided in <see cref="TerminalPitchConfiguration"/>.
    /// </summary>
    public double DefaultPitch
    {
        get => _defaultPitch;
        set
        {
            if (_defaultPitch == value)
                return;
            var previousDefaultPitch = _defaultPitch;
            _defaultPitch = value;
            // Only children whose pitch exactly equals the old default follow the new one, and
            // each change raises PitchChangedEvent, which writes the value into the list; for
            // example, changing the default from 0.15 to 0.3 turns pitches [0.15, 0.2] into [0.3,
            // 0.2].
            foreach (TerminalBlockBaseControl baseControl in TerminalLayout.Children.Cast<TerminalBlockBaseControl>())
            {
                if (baseControl.Pitch == previousDefaultPitch)
                {
                    baseControl.Pitch = _defaultPitch;
                }
            }

            OnPropertyChanged(nameof(DefaultPitch));
        }
    }

    /// <summary>
    /// Gets or sets the command to execute when pitch event is triggered.
    /// </summary>
    public ICommand PitchTappedCommand
    {
        get => (ICommand)GetValue(PitchTappedCommandProperty);
        set => SetValue(PitchTappedCommandProperty, value);
    }

    /// <summary>
    /// A single list instance for the control's lifetime: setters change it in place and
    /// TerminalPitchConfiguration hands it out directly.
    /// </summary>
    private readonly List<double> _pitchConfiguration = new();
    private double _terminalBlockControlMultiplierSizeInScreenDots = 48d;

    public double TerminalBlockControlMultiplierSizeInScreenDots
    {
        get => _terminalBlockControlMultiplierSizeInScreenDots;
        set
        {
            if (_terminalBlockControlMultiplierSizeInScreenDots == value)
            {
                return;
            }

            _terminalBlockControlMultiplierSizeInScreenDots = value;

            // Each child recomputes its size from its own pitch as pitch / 0.15 × this value, so
            // pitch 0.3 with 48 gives 96 dots.
            foreach (TerminalBlockBaseControl baseControl in TerminalLayout.Children.Cast<TerminalBlockBaseControl>())   
            {
                baseControl.BaseControlSizeInScreenDots = value;
            }
            
            OnPropertyChanged(nameof(TerminalBlockControlMultiplierSizeInScreenDots));
        }
    }

    /// <summary>
    /// Canvas of the currently used orientation.
    /// </summary>
    private SKCanvasView Canvas => IsVertical ? CanvasVertical : CanvasHorizontal;

    /// <summary>
    /// Layout holding terminal block controls of the currently used orientation.
    /// </summary>
    private Layout TerminalLayout => IsVertical ? TerminalLayoutVertical : TerminalLayoutHorizontal;

    /// <inheritdoc />
    public TerminalBlockSetupPreviewControl()
    {
        InitializeComponent();
        BindingContext = this;
    }

    /// <summary>
    /// Changes only the list and raises the property change; callers must reconcile the child
    /// controls afterwards. Shrinking removes from the last index down, so going from 5 entries to
    /// 2 removes indexes 4, 3 and 2 and keeps the leading entries.
    /// </summary>
    private void AdjustNumberOfTerminalBlocks(int numberOfBlocks, List<double> pitchConfiguration)
    {
        int numberOfTerminalBlocks = pitchConfiguration.Count;
        
        if (numberOfTerminalBlocks == numberOfBlocks)
        {
            return;
        }
        
        if (numberOfTerminalBlocks < numberOfBlocks)
        {
            for (int i = 0; i < numberOfBlocks - numberOfTerminalBlocks; i++)
            {
                pitchConfiguration.Add(DefaultPitch);
            }
        }
        else
        {
            for (int i = numberOfTerminalBlocks - 1; i >= numberOfBlocks; i--)
            {
                pitchConfiguration.RemoveAt(i);
            }
        }

        OnPropertyChanged(nameof(TerminalPitchConfiguration));
    }
    
    /// <summary>
    /// T decides only the type of newly created children; existing children are reused in place
    /// whatever their type. The snapshot is extended as controls are created, so the trailing loop
    /// removes only children beyond the list length.
    /// </summary>
    private void AdjustNumberOfUiTerminalBlockControlsToMatchList<T>(IReadOnlyList<double> pitchConfigurationList) where T : TerminalBlockBaseControl, new()
    {
        var terminalBlockControls = TerminalLayout.Children.Cast<TerminalBlockBaseControl>().ToList();

        for (int i = 0; i < pitchConfigurationList.Count; i++)
        {
            if (i < terminalBlockControls.Count)
            {
                // Existing controls are reused, resized and repitched, which raises PitchChangedEvent and
                // writes the same value back into the list.
                terminalBlockControls[i].BaseControlSizeInScreenDots = TerminalBlockControlMultiplierSizeInScreenDots;
                terminalBlockControls[i].Pitch = pitchConfigurationList[i];
            }
            else
            {
                // Size and pitch are set in the initializer before the handlers are attached, so
                // creating a control does not call OnTerminalBlockPitchChanged; the list already
                // holds that value.
                TerminalBlockBaseControl tbControl = new T { BaseControlSizeInScreenDots = TerminalBlockControlMultiplierSizeInScreenDots, Pitch = pitchConfigurationList[i] };
                tbControl.PitchChangedEvent += OnTerminalBlockPitchChanged;
                tbControl.PitchTappedEvent += OnTerminalBlockPitchTapped;
                terminalBlockControls.Add(tbControl);
                
                TerminalLayout.Children.Add(tbControl);
            }
        }
        
        // Removes from the end of the snapshot, so with 5 children and 3 pitches, children 4 and 3
        // are removed.
        for (int i = terminalBlockControls.Count - 1; i >= pitchConfigurationList.Count; i--)
        {
            TerminalLayout.Children.Remove(terminalBlockControls[i]);
        }

        InvalidateCanvas();
    }

    private void OnTerminalBlockPitchChanged(object? sender, TerminalBlockBaseControl.PitchChangedEventArgs e)
    {
        var terminalBlockControl = (TerminalBlockBaseControl)sender!;
        // The child's position in the active layout serves as its list index, which depends on
        // reconciliation keeping child i paired with entry i.
        var terminalBlockControlIndex =
            TerminalLayout.Children.Cast<TerminalBlockBaseControl>().ToList().IndexOf(terminalBlockControl);

        TerminalPitchConfiguration[terminalBlockControlIndex] = e.NewValue;
        OnPropertyChanged(nameof(TerminalPitchConfiguration));
        
        InvalidateCanvas();
    }

    private void OnTerminalBlockPitchTapped(object? sender, EventArgs e)
    {
        var terminalBlockControl = (TerminalBlockBaseControl)sender!;
        var terminalBlockControlIndex =
            TerminalLayout.Children.Cast<TerminalBlockBaseControl>().ToList().IndexOf(terminalBlockControl);

        // A null command ignores taps; otherwise the tapped child's index is the parameter for
        // both CanExecute and Execute.
        if (PitchTappedCommand != null && PitchTappedCommand.CanExecute(terminalBlockControlIndex))
        {
            PitchTappedCommand.Execute(terminalBlockControlIndex);
        }
    }

    /// <summary>
    /// Drawing is in pixels: child Bounds are in device-independent units and are scaled by the
    /// display density. With Separator set to None, the surface is only cleared.
    /// </summary>
    private void OnPaintPreviewLabelVertical(object? sender, SKPaintSurfaceEventArgs e)
    {
        e.Surface.Canvas.Clear(SKColors.White);

        if (Separator == TerminalBlockSeparatorType.None)
            return;

        var density = DeviceDisplay.MainDisplayInfo.Density;

        using var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };

        // Solid spans the full width; Ticks draws only the outer tenth at each side, so a
        // 200-pixel-wide surface gets segments 0–20 and 180–200.
        void DrawSeparator(float yPoint)
        {
            switch (Separator)
            {
                case TerminalBlockSeparatorType.Solid:
                    e.Surface.Canvas.DrawLine(0, yPoint, e.Info.Width, yPoint,
                        paint);
                    break;
                case TerminalBlockSeparatorType.Ticks:
                {
                    e.Surface.Canvas.DrawLine(0, yPoint, e.Info.Width / 10f, yPoint, paint);
                    e.Surface.Canvas.DrawLine(e.Info.Width - e.Info.Width / 10f, yPoint, e.Info.Width, yPoint,
                        paint);
                    break;
                }
            }
        }

        var terminalBlocks = TerminalLayout.Children.Cast<TerminalBlockBaseControl>().ToList();

        double spacing = 0;

        if (TerminalLayout is VerticalStackLayout verticalStackLayout)
        {
            // Half the spacing puts each separator midway in the gap between a block and the next
            // one.
            spacing = verticalStackLayout.Spacing / 2;
        }

        // Each block gets a line midway below it; the first block also gets one at its top and the
        // last block one at its bottom, each moved inward by the 4-pixel stroke width. With
        // density 2, spacing 10 and a first block spanning 0 to 48, lines fall at y 4 and 106. A
        // single block gets all three lines, and no blocks means no lines.
        foreach (var terminalBlock in terminalBlocks)
        {
            if (terminalBlock == terminalBlocks.First())
            {
                var yPoint = (float)(density * terminalBlock.Bounds.Top + paint.StrokeWidth);
                DrawSeparator(yPoint);
            }

            var yPointSeparator = (float)(density * (terminalBlock.Bounds.Bottom + spacing));
            DrawSeparator(yPointSeparator);
            
            if (terminalBlock == terminalBlocks.Last())
            {
                var yPoint = (float)(density * terminalBlock.Bounds.Bottom - paint.StrokeWidth);
                DrawSeparator(yPoint);
            }
        }
    }

    /// <summary>
    /// Mirrors OnPaintPreviewLabelVertical along the x axis: lines are vertical, Ticks cover the
    /// top and bottom tenth of the height, and half the HorizontalStackLayout spacing moves each
    /// separator past a block's right edge.
    /// </summary>
    private void OnPaintPreviewLabelHorizontal(object? sender, SKPaintSurfaceEventArgs e)
    {
        e.Surface.Canvas.Clear(SKColors.White);

        if (Separator == TerminalBlockSeparatorType.None)
            return;

        var density = DeviceDisplay.MainDisplayInfo.Density;

        using var paint = new SKPaint
        {
            Color = SKColors.Black,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Butt
        };

        void DrawSeparator(float xPoint)
        {
            switch (Separator)
            {
                case TerminalBlockSeparatorType.Solid:
                    e.Surface.Canvas.DrawLine(xPoint, 0, xPoint, e.Info.Height,
                        paint);
                    break;
                case TerminalBlockSeparatorType.Ticks:
                {
                    e.Surface.Canvas.DrawLine(xPoint, 0, xPoint, e.Info.Height / 10f, paint);
                    e.Surface.Canvas.DrawLine(xPoint, e.Info.Height - e.Info.Height / 10f, xPoint, e.Info.Height,
                        paint);
                    break;
                }
            }
        }
        
        var terminalBlocks = TerminalLayout.Children.Cast<TerminalBlockBaseControl>().ToList();

        double spacing = 0;
        
        if (TerminalLayout is HorizontalStackLayout horizontalStackLayout)
        {
            spacing = horizontalStackLayout.Spacing / 2;
        }

        foreach (var terminalBlock in TerminalLayout.Children.Cast<TerminalBlockBaseControl>())
        {
            if (terminalBlock == terminalBlocks.First())
            {
                var xPoint = (float)(density * terminalBlock.Bounds.Left + paint.StrokeWidth);
                DrawSeparator(xPoint);
            }

            {
                var xPoint = (float)(density * (terminalBlock.Bounds.Right + spacing));
                DrawSeparator(xPoint);
            }
            
            if (terminalBlock == terminalBlocks.Last())
            {
                var xPoint = (float)(density * terminalBlock.Bounds.Right - paint.StrokeWidth);
                DrawSeparator(xPoint);
            }
        }
    }
    
    /// <summary>
    /// Only the current orientation's canvas is repainted; the null-conditional skips the call
    /// while that named canvas field is still null.
    /// </summary>
    private void InvalidateCanvas()
    {
        if (IsVertical)
        {
            CanvasVertical?.InvalidateSurface();
        }
        else
        {
            CanvasHorizontal?.InvalidateSurface();
        }
    }

}
