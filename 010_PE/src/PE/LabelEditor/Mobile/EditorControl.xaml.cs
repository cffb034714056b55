/*
 * Hosts one editor surface inside a content view and controls how that surface is zoomed and
 * panned on screen. Zoom scales the surface around an anchor point, and panning changes its
 * translation. CalculateZoomMargins works out a minimum zoom and the pan limits from the current
 * zoom, and AdjustTranslationToKeepOnScreen clamps a translation to those limits. DisplayLabel and
 * UpdateLabel pass a design to the surface, and UpdateLabel also schedules a fit-to-screen zoom a
 * few milliseconds later. When a pan or pinch starts, the surface's CanZoomToFit flag is cleared,
 * and ZoomToFit then does nothing until a pinch completes and sets the flag again.
 */
using System.Runtime.CompilerServices;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using DoubleExtensions = PE.LabelEditor.Mobile.ExtensionMethods.DoubleExtensions;

namespace PE.LabelEditor.Mobile;

public partial class EditorControl : ContentView
{
    #region Constants

        public const string ShapeTappedMessage          = "Shape tapped";
        public const string LabelTappedMessage          = "Label tapped";
        public const string EditorControlTappedMessage  = "Editor control tapped";
        public const string PinchActionMessage          = "Pinch Action";
        public const string LabelPreviewSelected        = "Label Preview Selected";
        public const string EditorDesignChangedMessage  = "Design Changed";
        public const string TextChangedMessage          = "Text Changed";
        public const string ShowSpinnerMessage          = "Show Spinner";
        public const string HideSpinnerMessage          = "Hide Spinner";

        public const int    MinimumPanDistance    = 4;
        public const double MinimumPinchDistance  = 1;

        public const int PinchScaleConverter    = 90;
        public const double MinimumObjectSize   = 10.0;
        /// <summary>
        /// Starting value for ZoomAllMargin, which the constructor assigns. The fit calculations
        /// subtract it from each side of the control's width.
        /// </summary>
        public const double ZoomMarginConst     = 48.0;

        #endregion

    #region properties

        /// <summary>
        /// Two-way bindable draw mode of this control, which is separate from the surface's own
        /// DrawMode. ZoomToFit reads only this one, and only to choose the iOS status bar offset.
        /// </summary>
        public static readonly BindableProperty DrawModeProperty = BindableProperty.Create("DrawMode",
        typeof(DrawMode), typeof(EditorControl),
        default(DrawMode), BindingMode.TwoWay);

        public DrawMode DrawMode
        {
            get => (DrawMode)GetValue(DrawModeProperty);
            set => SetValue(DrawModeProperty, value);
        }
        
        /// <summary>
        /// Backing store for ZoomFactor. Its default of 0 holds until DisplayLabel, ZoomTo,
        /// ZoomToFit or a pinch assigns a value.
        /// </summary>
        public static readonly BindableProperty ZoomFactorProperty = BindableProperty.Create("ZoomFactorProperty",
        typeof (double), typeof (EditorControl),
        default (double), BindingMode.TwoWay);

        /// <summary>
        /// Current scale of the editor surface. The setter is private, so only this class changes
        /// the zoom. Every pan limit and every inch-to-screen conversion here is multiplied by this
        /// value.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                return (double)GetValue(ZoomFactorProperty);
            }
            private set
            {
                SetValue(ZoomFactorProperty, value);
                OnPropertyChanged(nameof(ZoomFactor));

                // Passes the new zoom to each label hosted by each LabelSurfaceView child of the
                // surface, so that the labels can adjust their own rendering to the scale.
                foreach (var label in EditorSurfaceInstance.Children.OfType<LabelSurfaceView>().SelectMany(lsv => lsv?.MainSurface?.Labels))
                {
                    label.SetZoom(value);
                }
            }
        }

        /// <summary>
        /// When the value changes, OnHandleColorChanged copies it to the inner editor surface, so
        /// the surface always draws its handles in the bound color.
        /// </summary>
        public static readonly BindableProperty HandleColorProperty = BindableProperty.Create("HandleColor",
            typeof (Color), typeof (EditorControl), Color.FromArgb("#42A5F5"), BindingMode.TwoWay,
            propertyChanged:OnHandleColorChanged);

        public Color HandleColor
        {
            get
            {
                return (Color)GetValue(HandleColorProperty);
            }
            set
            {
                SetValue(HandleColorProperty, value);
            }
        }
        
        /// <summary>
        /// Forwarded to the inner surface by OnSecondaryHandleColorChanged whenever it changes.
        /// </summary>
        public static readonly BindableProperty SecondaryHandleColorProperty = BindableProperty.Create("SecondaryHandleColor",
            typeof (Color), typeof (EditorControl), Colors.White, BindingMode.TwoWay, propertyChanged:OnSecondaryHandleColorChanged);

        public Color SecondaryHandleColor
        {
            get
            {
                return (Color)GetValue(SecondaryHandleColorProperty);
            }
            set
            {
                SetValue(SecondaryHandleColorProperty, value);
            }
        }

        /// <summary>
        /// The change callback writes the new value straight through to the inner editor surface,
        /// and the surface does the rendering.
        /// </summary>
        public static readonly BindableProperty DrawHashLinesOnUnprintableZonesProperty = BindableProperty.Create(nameof(DrawHashLinesOnUnprintableZones),
            typeof(bool), typeof(EditorSurface),
            default(bool), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((EditorControl)bindable).EditorSurfaceInstance.DrawHashLinesOnUnprintableZones = (bool)newValue);

        
        /// <summary>
        /// Sets every LabelSurface in the control to render unprintable
        /// borders with hash lines to demonstrate the unprintable portion
        /// of the label visually to the user
        /// </summary>
        public bool DrawHashLinesOnUnprintableZones
        {
            get => (bool)GetValue(DrawHashLinesOnUnprintableZonesProperty);
            set => SetValue(DrawHashLinesOnUnprintableZonesProperty, value);
        }

        /// <summary>
        /// Gets or sets the minimum zoom factor allowed. This is calculated
        /// after a new image is loaded.
        /// </summary>
        private double MinZoomFactor { get; set; }

        /// <summary>
        /// Gets or sets the top left corner pan limit. This is calculated
        /// when the image is zoomed or panned.
        /// </summary>
        private double PanLimitLeft { get; set; }

        /// <summary>
        /// Gets or sets the bottom right corner pan limit. This is calculated
        /// when the image is zoomed or panned.
        /// </summary>
        private double PanLimitRight { get; set; }
        
        /// <summary>
        /// Largest allowed vertical translation. CalculateZoomMargins sets it to the amount the
        /// scaled surface grows above its unscaled top edge.
        /// </summary>
        private double PanLimitTop { get; set; }
        
        /// <summary>
        /// Smallest allowed vertical translation. It equals PanLimitTop minus the height by which
        /// the scaled surface overflows the control, so it is never greater than PanLimitTop.
        /// </summary>
        private double PanLimitBottom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if a pan is currently running.
        /// </summary>
        private bool PanRunning { get; set;}

        /// <summary>
        /// Gets or sets the previous pan position.
        /// </summary>
        /// <value>The previous pan position.</value>
        private Point? PreviousPanPosition { get; set; }
        
        /// <summary>
        /// Exposes the inner <see cref="EditorSurface"/>
        /// </summary>
        public EditorSurface EditorSurfaceInstance => TheEditorSurface;

        /// <summary>
        ///This ScrollViewChild if it exists. This property is only valid when
        ///child is ScrollView. This property simplifies the syntax when working
        ///with ScrollView only.
        /// </summary>
        private ScrollView ScrollViewChild => Content as ScrollView;

        /// <summary>
        /// Read-through to the surface. It decides whether pinches are handled (Single only) and
        /// which anchor ZoomTo uses.
        /// </summary>
        public DisplayType CurrentDisplayType => EditorSurfaceInstance.CurrentDisplayType;

        /// <summary>
        /// Static, so the value is shared by every EditorControl instance and is not tied to this
        /// one.
        /// </summary>
        public static bool IsCurrentlyPinching { get; set; }
        
        /// <summary>
        /// Horizontal blank space, in screen units, kept on each side when fitting. The fit zoom
        /// divides (Width - 2 × margin) by the content width, and PanToUpperLeftCorner shifts right
        /// by it.
        /// </summary>
        public double ZoomAllMargin { get; set; } 

    #endregion
    /// <summary>
    /// InitializeComponent has to run first, because EditorSurfaceInstance is the XAML-created
    /// TheEditorSurface and is unset until then. MinZoomFactor starts at 1 until
    /// CalculateZoomMargins recomputes it.
    /// </summary>
    public EditorControl()
    {
        InitializeComponent();
        PanRunning = false;
        EditorSurfaceInstance.CanZoomToFit = true;
        
        HandleMessageSubscriptions(true);

        MinZoomFactor = 1;
        ZoomAllMargin = ZoomMarginConst;
    }

    #region Events

    /// <summary>
    /// Subscribe/Unsubscribe to Editor Surface EntityBase selected property changed
    /// </summary>
    /// <param name="subscribe">True will subscribe to the changed, false will unsubscribe. Subscribe in the constructor of the view/viewmodel then unsubscribe 
    /// when Disposed or otherwise no longer needed.</param>
    public void HandleMessageSubscriptions(bool subscribe)
    {
        // The surface's own subscriptions follow the subscribe flag in both directions. The pinch
        // registration below is made only when subscribing.
        EditorSurfaceInstance.HandleMessageSubscriptions(subscribe);

        if (subscribe)
        {
            // The pinch message is acted on only when its label belongs to one of this control's
            // label surface views, so several editor controls can share the default messenger
            // without zooming each other. Even then it applies only in Single display.
            WeakReferenceMessenger.Default.Register<PinchActionMessage>(this, (recipient,message) =>
            {
                if (EditorSurfaceInstance.Children.OfType<LabelSurfaceView>()
                    .SelectMany(lsv => lsv?.MainSurface?.Labels)
                    .Any(l => l == message.Label))
                {
                    if(EditorSurfaceInstance.CurrentDisplayType == DisplayType.Single) PinchGestureExecuted(message.PinchArgs);
                }
            });
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the control to display a new label.
    /// </summary>
    /// <param name="design">New label.</param>
    public void DisplayLabel(Design design, LabelPartInfo partInfo)
    {
        // Resets the zoom to 1 before the new design is shown, unlike UpdateLabel, which keeps the
        // current zoom and pan.
        ZoomFactor = 1;
        try
        {
            EditorSurfaceInstance.Display(design, partInfo);
            EditorSurfaceInstance.ShowLabelInSingleView(EditorSurfaceInstance.CurrentSelectedLabelNumber);
        }
        catch(Exception ex)
        {
            // Failures while displaying are logged and swallowed, so the caller gets no exception
            // and the surface may keep showing the previous content.
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error when attempting to display a label from EditorControl.");
        }
    }

    /// <summary>
    /// Sets the control to display a new label without resetting zoom or pan.
    /// </summary>
    /// <param name="design">Label design.</param>
    public void UpdateLabel(Design design, LabelPartInfo partInfo)
    {

        // In line mode the surface first adjusts its line-mode label for the new part, and only
        // then shows the design.
        if (EditorSurfaceInstance.IsLineMode)
            EditorSurfaceInstance.UpdateLineModeLabelForPartChange(design, partInfo);

        try
        {
            EditorSurfaceInstance.Display(design, partInfo);
            EditorSurfaceInstance.ShowLabelInSingleView(EditorSurfaceInstance.CurrentSelectedLabelNumber);
            // Runs ZoomToFit once, 5 ms later, through FinishZoomAll rather than inside this call.
            // FinishZoomAll returns false, which stops the timer after its first tick.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishZoomAll);
        }
        catch(Exception ex)
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error when attempting to display a label from EditorControl.");
        }
    }

    /// <summary>
    /// Scrolls the control to the specified label.
    /// </summary>
    /// <param name="labelNumber">Label number.</param>
    /// <remarks>Scrolling is only performed in print preview when the child is a ScrollView.</remarks>
    public void ScrollToLabel(int labelNumber)
    {
        // Scrolling only makes sense when the content is a ScrollView showing the stacked print
        // preview. In any other case the call returns without doing anything.
        if (CurrentDisplayType != DisplayType.PrintPreview || ScrollViewChild == null)
            return;

        var location = EditorSurfaceInstance.GetLabelSurfacePosition(labelNumber);
        // Scrolls vertically to the label surface's position without animation. The returned task
        // is not awaited, so this method returns before the scroll has finished.
        ScrollViewChild.ScrollToAsync(0, location, false);
    }

    /// <summary>
    /// Updates the LabelSurface's zoom factor.
    /// </summary>
    /// <param name="zoomFactor">Zoom factor.</param>
    public void ZoomTo(double zoomFactor)
    {
        // The zoom is stored first, because CalculateZoomMargins below reads the new ZoomFactor to
        // work out the pan limits.
        ZoomFactor = zoomFactor;

        if (CurrentDisplayType == DisplayType.PrintPreview)
        {
            // In print preview the surface is scaled from near its left edge and from its top,
            // using a slightly different horizontal anchor on iOS. No pan clamping is done in this
            // mode.
            EditorSurfaceInstance.AnchorX = DeviceInfo.Platform == DevicePlatform.iOS ? 0.3 : 0.38;
            EditorSurfaceInstance.AnchorY = 0;
            EditorSurfaceInstance.ScaleTo(ZoomFactor);
        }
        else
        {
            EditorSurfaceInstance.AnchorX = 0.5;
            EditorSurfaceInstance.AnchorY = 0.5;
            EditorSurfaceInstance.ScaleTo(ZoomFactor);
            // In single view the surface is scaled about its center. The pan limits are then
            // recomputed for the new zoom, and the current translation is clamped to them.
            CalculateZoomMargins();

            Point newTranslation = AdjustTranslationToKeepOnScreen(EditorSurfaceInstance.TranslationX,
                            EditorSurfaceInstance.TranslationY);

            // Centers a surface that is narrower than the control once scaled. For example, Width
            // 400, surface width 300 and zoom 1 add (400 − 300) / 2 = 50 to X.
            if (Width > EditorSurfaceInstance.Width * ZoomFactor)
            {
                newTranslation =
                    new Point(
                        newTranslation.X + ((Width - EditorSurfaceInstance.Width * ZoomFactor) / 2),
                        newTranslation.Y);
            }

            if (Height > EditorSurfaceInstance.Height * ZoomFactor)
            {
                // When the scaled surface is shorter than the control, it is nudged down by a
                // fixed 3 units instead of being centered vertically.
                newTranslation.Y += 3;
            }

            // ScaleTo and TranslateTo are animations that are not awaited, so they run after this
            // method returns.
            EditorSurfaceInstance.TranslateTo(newTranslation.X, newTranslation.Y);

        }
    }

    /// <summary>
    /// Zooms the control's display to fit as much of the image's size on screen as possible.
    /// </summary>
    /// <param name="zoomType"></param>
    /// <param name="overRideSize">When passed this values will be used to determine zoom factor</param>
    /// <param name="maxZoomSize"></param>
    /// <remarks>This method uses the height and width of the image compared to the height and width of the "screen" for calculations.</remarks>
    public async Task ZoomToFit(ZoomType zoomType, Size overRideSize, double maxZoomSize = 4.0)
    {
        // Does nothing while CanZoomToFit is false, which is the case after a pan or pinch starts
        // until a pinch completes.
        if (EditorSurfaceInstance is {CanZoomToFit: true})
        {
            if (!MainThread.IsMainThread)
            {
                // When called off the UI thread, the method queues itself to the main thread and
                // returns at once. The caller's task then completes before the zoom happens, and
                // errors from the queued call are only logged.
                MainThread.BeginInvokeOnMainThread(() => ZoomToFit(zoomType, overRideSize, maxZoomSize).SafeFireAndForget(ex =>
                        ProxyLogger.Instance.Error(GetType(), ex, "Error zooming to fit.")));
                return;
            }

            // Reserves 76 units of height for the status bar on iOS, but only when this control's
            // DrawMode is the default value. On other platforms the offset is 0.
            var statusBarHeight = Math.Abs(DeviceInfo.Platform == DevicePlatform.iOS && DrawMode == default(DrawMode)
        ? 76
        : 0);

            double editorSurfaceWidth
                = EditorSurfaceInstance.Width;
            double editorSurfaceHeight
                = EditorSurfaceInstance.Height;

            // The available height excludes the status bar offset. Both the vertical zoom and the
            // vertical centering check use this value.
            var thisHeightWithOffset = Height - statusBarHeight;

            var activeLabelContent = EditorSurfaceInstance?.ActiveRegion?.LabelContents?
                .FirstOrDefault(lc => lc.LabelNumber == EditorSurfaceInstance?.CurrentSelectedLabelNumber);

            // In a Both fit of a landscape part, an override label length replaces the surface
            // width. The value is in ten-thousandths of an inch, so 20000 becomes 2.0 inches
            // before it is converted to screen dots. The label surface's left and right offsets
            // are then added to that width.
            if (activeLabelContent != null 
                && activeLabelContent.OverrideLabelLength.HasValue
                && zoomType == ZoomType.Both
                && EditorSurfaceInstance.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape 
                && EditorSurfaceInstance.CurrentSelectedLabelSurface != null)
            {
                editorSurfaceWidth = (activeLabelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
                var currentSelectedLabelSurface = EditorSurfaceInstance.CurrentSelectedLabelSurface;
                editorSurfaceWidth += currentSelectedLabelSurface.LabelOffsetLeft +
                         currentSelectedLabelSurface.LabelOffsetRight;
                // Also resizes the surface itself to the override width, so layout matches the
                // width used in the zoom calculation.
                EditorSurfaceInstance.WidthRequest = editorSurfaceWidth;
                currentSelectedLabelSurface = null;
            }
            else if(EditorSurfaceInstance.Children.Count > 0 && EditorSurfaceInstance.DrawMode == DrawMode.Print && EditorSurfaceInstance.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                //Rotate 90 degrees when in canvas and output is across (this physically rotates the image not the output orientation)
                editorSurfaceWidth = EditorSurfaceInstance.Content.Height;
                // In print draw mode with landscape output the content is drawn rotated by 90
                // degrees, so its width and height are swapped for the fit.
                editorSurfaceHeight = EditorSurfaceInstance.Content.Width;
            }

            // Widens the width to be fitted so that it covers every column on the sheet. For
            // example, a width of 300 with 3 columns becomes (300 + gap) × 3, where the gap is the
            // part's horizontal gap.
            if (EditorSurfaceInstance.DrawMode == DrawMode.Print)
            {
                //We are zooming with extra margins to zoom to fit all, so calculate zoom without including extra blank space between labels,
                //then add in extra blank space away
                editorSurfaceWidth = (editorSurfaceWidth + EditorSurfaceInstance.PartInfo.GapHorizontal.PartDimensionInInches()) * EditorSurfaceInstance.PartInfo.ColumnsPerSheet;
            }

            //print preview zoom should be based on the width of all the columns, single display should 
            //have extra axis maximize the view without regard to the potenital of scroll bars
            double horizontalZoom;
            // The override size is used only when both of its sides are non-zero. Otherwise the
            // zoom comes from the surface size. For example, Width 400 and margin 48 give (400 −
            // 96) / 152 = 2.0 for a surface 152 wide.
            if (overRideSize.Width == 0 || overRideSize.Height == 0)
            {
                horizontalZoom = (Width - (ZoomAllMargin * 2)) / editorSurfaceWidth;
            }
            else
            {
                // With an override size, the horizontal zoom uses the full control width, with no
                // margins.
                horizontalZoom = Width / overRideSize.Width;
            }
  
            double verticalZoom;
            
            if (overRideSize.Width == 0 || overRideSize.Height == 0)
            {
                verticalZoom = thisHeightWithOffset / editorSurfaceHeight;
            }
            else
            {
                verticalZoom = thisHeightWithOffset / overRideSize.Height;
            }

            switch (zoomType)
            {
                case ZoomType.Horizontal:
                    ZoomFactor = horizontalZoom;
                    break;
                case ZoomType.Verticle:
                    ZoomFactor = verticalZoom;
                    break;
                case ZoomType.Both:
                    // Both picks the smaller zoom so the whole content fits. If that result is 0,
                    // the larger one is used so the surface does not collapse. For example, 2.0
                    // and 1.5 give 1.5.
                    ZoomFactor = (horizontalZoom <= verticalZoom) ? horizontalZoom : verticalZoom;
                    if (ZoomFactor == 0)
                        ZoomFactor = Math.Max(horizontalZoom, verticalZoom);
                    break;
            }

                EditorSurfaceInstance.AnchorX = 0.5;
                EditorSurfaceInstance.AnchorY = 0.5;
            
            // The fit result is capped at maxZoomSize, which is 4.0 by default, so small content
            // is not blown up without limit. There is no lower clamp here.
            if (ZoomFactor > maxZoomSize)
                ZoomFactor = maxZoomSize;

                // The scale is set directly rather than animated, so CalculateZoomMargins below
                // works from the final scale straight away.
                EditorSurfaceInstance.Scale = ZoomFactor;

                CalculateZoomMargins();
                
                var newTranslation = AdjustTranslationToKeepOnScreen(EditorSurfaceInstance.TranslationX,
                    EditorSurfaceInstance.TranslationY);

                // Centers horizontally using the adjusted width from above (the override, rotated
                // or multi-column value) rather than the surface's own width.
                if (Width > editorSurfaceWidth * ZoomFactor)
                {
                    newTranslation =
                        new Point(
                            newTranslation.X + ((Width - editorSurfaceWidth * ZoomFactor) / 2),
                            newTranslation.Y);
                }

                if (thisHeightWithOffset > editorSurfaceHeight * ZoomFactor)
                {
                    newTranslation.Y += 3;
                }
                
                // Moves the content down by the status bar offset, which was excluded from the
                // available height above.
                newTranslation.Y += statusBarHeight;
                
                await EditorSurfaceInstance.TranslateTo(newTranslation.X, newTranslation.Y);
                // Marked as zoomed to fit only after the translation animation has finished.
                EditorSurfaceInstance.IsZoomedToFit = true;
        }
    }

    /// <summary>
    /// Moves the surface so that its scaled top-left corner sits at the control's top-left corner,
    /// then shifts it right by ZoomAllMargin. Scaling about the center grows each side by (W × z −
    /// W) / 2, so W = 300 and z = 2 give a translation of 150, which becomes 198 with the default
    /// margin.
    /// </summary>
    public void PanToUpperLeftCorner()
    {
        EditorSurfaceInstance.AnchorX = 0.5;
        EditorSurfaceInstance.AnchorY = 0.5;
        EditorSurfaceInstance.TranslationX = (EditorSurfaceInstance.Width * ZoomFactor - 
                                             EditorSurfaceInstance.Width) / 2;

        EditorSurfaceInstance.TranslationY = (EditorSurfaceInstance.Height * ZoomFactor -
                                             EditorSurfaceInstance.Height) / 2;
        EditorSurfaceInstance.TranslationX += ZoomAllMargin;
    }
        
    /// <summary>
    /// Gesture handler for pinch action.
    /// </summary>
    /// <param name="e">Pinch args.</param>
    public void Pinched(PinchGestureArg e)
    {
        // Handled only in Single display. The pinch scale is passed on with the origin fixed at
        // (0, 0), and PinchGestureExecuted ignores the origin.
        if (EditorSurfaceInstance.CurrentDisplayType == DisplayType.Single)
            PinchGestureExecuted(new PinchGestureUpdatedEventArgs(e.PinchStatus, e.PinchScale, new Point(0, 0)));
    }

    public void Touched(TouchGestureArg arg)
    {
        if (EditorSurfaceInstance.CurrentSelectedLabel != null)
        {
            // A tap on the control clears every shape selection on the current label before the
            // tap is broadcast.
            EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes();
        }

        // Broadcast on the default messenger, so every registered recipient of
        // EditorControlTappedMessage receives it, not only this control's owner.
        WeakReferenceMessenger.Default.Send(new EditorControlTappedMessage());
    }
    
    public void DoPan(object sender, PanUpdatedEventArgs e)
    {
        double newTranslationX = EditorSurfaceInstance.TranslationX;
        double newTranslationY = EditorSurfaceInstance.TranslationY;
        var totalX = e.TotalX;
        var totalY = e.TotalY;

        // For a label whose content is rotated 270 degrees, the pan deltas are rotated into
        // surface coordinates: (x, y) becomes (y, −x). For example, totalX 10 and totalY 0 become
        // totalX 0 and totalY −10. The cast assumes the label's grandparent is a LabelSurfaceView
        // and throws otherwise.
        if (sender is Label)
        {
            var label = sender as Label;

            if (((LabelSurfaceView)label.Parent.Parent).Content .Rotation == 270)
            {
                var tempX = totalX;
                totalX = totalY;
                totalY = tempX * -1.0;
            }
        }

        switch (e.StatusType)
        {
            // Starting a pan turns off fit-to-screen. DoPan never turns it back on; only a
            // completed pinch does.
            case GestureStatus.Started:
                PanRunning = true;
                // store the current translation
                EditorSurfaceInstance.CanZoomToFit = false;
                EditorSurfaceInstance.IsZoomedToFit = false;
                break;
            case GestureStatus.Running:
                // Running updates are applied only after a Started update has set PanRunning. A
                // pinch that starts clears PanRunning, which stops a pan that is in progress.
                if (PanRunning)
                {
                    // Adds the gesture's running totals to the surface's current translation. The
                    // pan limits are not applied here.
                    newTranslationX += totalX;
                    newTranslationY += totalY;
                    EditorSurfaceInstance.TranslationX = newTranslationX;
                    EditorSurfaceInstance.TranslationY = newTranslationY;
                }

                break;
            case GestureStatus.Completed:
                PanRunning = false;
                break;
        }
    }

    public void PanEntityToYPosition(EntityBase entity, double yPosition)
    {
       // A null entity leaves the translation unchanged.
       if (entity == null)
        {
            return;
        }
       Point currentLocationOfEntity;
       double currentXOffsetFromCenter, currentYOffsetFromCenter;
       // These values are the translations that line up the scaled surface's top-left corner with
       // the control's, the same as in PanToUpperLeftCorner.
       var halfOfX = (EditorSurfaceInstance.Width * ZoomFactor - EditorSurfaceInstance.Width) / 2;
       var halfOfY = (EditorSurfaceInstance.Height * ZoomFactor - EditorSurfaceInstance.Height) / 2;

      // Uses the first label of the selected label surface as the reference. This requires a
      // selected surface that has at least one label.
      var labelX = EditorSurfaceInstance.CurrentSelectedLabelSurface.Labels[0].X;
      var labelY = EditorSurfaceInstance.CurrentSelectedLabelSurface.Labels[0].Y;



        // Records the surface's translation only the first time, so that later calls keep the
        // original pan position.
        if (!IsPreviousPanPointValid())
        {
            PreviousPanPosition = new Point(EditorSurfaceInstance.TranslationX, EditorSurfaceInstance.TranslationY);
        }

            if (entity != null)
            {
                // Converts the entity's top-center point from inches to scaled screen coordinates.
                currentLocationOfEntity = ConvertInchToScreenLocation(entity.Position.X + entity.Width / 2, entity.Position.Y);
                currentXOffsetFromCenter = halfOfX - currentLocationOfEntity.X;
                currentYOffsetFromCenter = halfOfY - currentLocationOfEntity.Y;
                currentXOffsetFromCenter += Width / 2;
                currentYOffsetFromCenter += yPosition;
                // Only the vertical translation changes. It is halfOfY − entityY + yPosition −
                // labelY × zoom. For example, 250 − 200 + 100 − 10 × 2 = 130, which places the
                // entity's top at yPosition on screen.
                EditorSurfaceInstance.TranslationY = currentYOffsetFromCenter - (labelY * ZoomFactor);
            }
        }

    /// <summary>
    /// The timer trigger to indicate if zoom all is safe to run. Happens after a short delay.
    /// </summary>
    /// <returns><c>false</c>, to always set the expiration value</returns>
    private bool FinishZoomAll()
    {
        // The ZoomToFit task is started but not awaited. If the user has panned or pinched since,
        // CanZoomToFit is false and the call does nothing.
        ZoomToFit(ZoomType.Both, new Size(0,0));
        // Returning false tells the dispatcher timer not to repeat, so the fit runs only once for
        // each UpdateLabel call.
        return false;
    }

    #endregion

    #region Private Utilities
    private bool IsPreviousPanPointValid()
    {
        return PreviousPanPosition != null;
    }
    /// <summary>
    /// Converts a point in inches to screen dots at the current zoom. Each axis is converted
    /// through InchesToScreenDots and then multiplied by ZoomFactor.
    /// </summary>
    private Point ConvertInchToScreenLocation(double inchX, double inchY)
    {
        var ratio = 1.00;

        ratio = ratio.InchesToScreenDots();
        ratio = ratio * ZoomFactor;

        var screenX = inchX.InchesToScreenDots();
        screenX = screenX * ZoomFactor;
        var screenY = inchY.InchesToScreenDots();
        screenY = screenY * ZoomFactor;

        var location = new Point(screenX, screenY);

        return location;
    }

    private void PinchGestureExecuted(PinchGestureUpdatedEventArgs e)
    {
        // When a pinch starts, fit-to-screen is disabled and any pan in progress is stopped, so
        // the two gestures do not both move the surface.
        if (e.Status == GestureStatus.Started)
        {
            EditorSurfaceInstance.CanZoomToFit = false;
            EditorSurfaceInstance.IsZoomedToFit = false;
            PanRunning = false;
        }
        else if (e.Status == GestureStatus.Running)
        {
            // The gesture's scale is added to the current zoom as an increment. For example, 1.0 +
            // 0.1 gives 1.1. The result is then clamped between MinZoomFactor and 4.
            ZoomFactor += e.Scale;
            if (ZoomFactor < MinZoomFactor)
                ZoomFactor = MinZoomFactor;
            if (ZoomFactor > 4)
                ZoomFactor = 4;
            
            EditorSurfaceInstance.AnchorX = 0.5;
            EditorSurfaceInstance.AnchorY = 0.5;
            // The scale animation is shorter on Android (10 ms) than on other platforms (30 ms).
            // It is not awaited, and the translation is not re-clamped here.
            var pinchRate = DeviceInfo.Platform == DevicePlatform.Android ? 10 : 30;
            EditorSurfaceInstance.ScaleTo(ZoomFactor, (uint)pinchRate, Easing.SinIn);
            
            // Refreshes the pan limits for the new zoom, so that the next ZoomTo or ZoomToFit
            // clamps against them.
            CalculateZoomMargins();
        }
        else if (e.Status == GestureStatus.Completed)
        {
            // Only a completed pinch turns fit-to-screen back on. A completed pan does not.
            EditorSurfaceInstance.CanZoomToFit = true;
        }
    }

    /// <summary>
    /// Derives MinZoomFactor and the four pan limits from the current zoom and the label's size. It
    /// has to run after every zoom change and before AdjustTranslationToKeepOnScreen, which reads
    /// the limits.
    /// </summary>
    void CalculateZoomMargins()
    {
        double horizontalZoom, verticalZoom;
            
        if (EditorSurfaceInstance.Children.Count > 0)
        {
            var widthOfLabelThing = EditorSurfaceInstance.Content.Width;
            var heightOfLabelThing =EditorSurfaceInstance.Content.Height;
            // A zero-sized content gives a zoom of 1 instead of dividing by zero.
            horizontalZoom = widthOfLabelThing > 0 ? (Width - (ZoomAllMargin * 2)) / widthOfLabelThing : 1.0;
            verticalZoom = heightOfLabelThing > 0 ? (Height)/ heightOfLabelThing : 1.0 ;
        }
        else
        {
            horizontalZoom = 1.0;
            verticalZoom = 1.0;
        }



        // The minimum zoom is the smaller of the two fit zooms, capped at 0.5 so that pinching out
        // can always reach at least half size. For example, fits of 0.8 and 1.2 give 0.5, and a
        // fit of 0.3 stays 0.3.
        MinZoomFactor = horizontalZoom <= verticalZoom ? horizontalZoom : verticalZoom;

        if (MinZoomFactor > 0.5)
            MinZoomFactor = 0.5;

        var labelContent = EditorSurfaceInstance?.ActiveRegion?.LabelContents?
            .FirstOrDefault(lc => lc.LabelNumber == EditorSurfaceInstance?.CurrentSelectedLabelNumber);
        

        var labelWidth = EditorSurfaceInstance.Width;
        var labelHeight = EditorSurfaceInstance.Height;

        // Uses the same label-size choice as ZoomToFit (override length, or swapped sides for
        // rotated print content), but without checking the zoom type and without changing
        // WidthRequest.
        if (labelContent != null 
            && labelContent.OverrideLabelLength.HasValue
            && EditorSurfaceInstance.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape 
            && EditorSurfaceInstance.CurrentSelectedLabelSurface != null)
        {
            labelWidth = (labelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
            var currentSelectedLabelSurface = EditorSurfaceInstance.CurrentSelectedLabelSurface;
            labelWidth += currentSelectedLabelSurface.LabelOffsetLeft +
                          currentSelectedLabelSurface.LabelOffsetRight;
        }
        else if(EditorSurfaceInstance.Children.Count > 0 && EditorSurfaceInstance.DrawMode == DrawMode.Print && EditorSurfaceInstance.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
        {
            //Rotate 90 degrees when in canvas and output is across (this physically rotates the image not the output orientation)
            labelWidth = EditorSurfaceInstance.Content.Height;
            labelHeight = EditorSurfaceInstance.Content.Width;
        }
            
        
        // The amount by which the scaled label overflows the control. It is never negative, so a
        // label that fits gives 0.
        double extraZoomWidth = labelWidth * ZoomFactor - Width;
        if (extraZoomWidth < 0)
            extraZoomWidth = 0;

        double extraZoomHeight = labelHeight * ZoomFactor - Height;
        if (extraZoomHeight < 0)
            extraZoomHeight = 0;

        // For example, labelWidth 300, zoom 2 and Width 400 give PanLimitLeft 150 and an overflow
        // of 200, so PanLimitRight is −50 and TranslationX may range from −50 to 150. When the
        // label fits, both limits are equal, which pins the translation to one value.
        PanLimitLeft = ((labelWidth * ZoomFactor) - labelWidth) / 2;
        PanLimitTop = ((labelHeight * ZoomFactor) - labelHeight) / 2;

        PanLimitRight = PanLimitLeft - extraZoomWidth;
        PanLimitBottom = PanLimitTop - extraZoomHeight;

    }

    /// <summary>
    /// Attempts to readjust the new translation to keep the image on the screen.
    /// </summary>
    /// <returns>The new translation position.</returns>
    /// <param name="transX">Translation x.</param>
    /// <param name="transY">Translation y.</param>
    Point AdjustTranslationToKeepOnScreen(double transX, double transY)
    {

        var newTranslationX = transX;
        var newTranslationY = transY;

        // The maximum check runs before the minimum check. Because CalculateZoomMargins always
        // makes Right ≤ Left and Bottom ≤ Top, each axis ends up within its range.
        if (newTranslationX > PanLimitLeft)
        {
            newTranslationX = PanLimitLeft;
        }

        if (newTranslationX < PanLimitRight)
        {
            newTranslationX = PanLimitRight; 
        }

        if (newTranslationY > PanLimitTop)
        {
            newTranslationY = PanLimitTop; 
        }

        if (newTranslationY < PanLimitBottom)
        {
            newTranslationY = PanLimitBottom;
        }

        return new Point(newTranslationX, newTranslationY);
    }

    private static void OnHandleColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The cast assumes this callback is only registered for EditorControl properties. The new
        // color is copied to the inner surface, which draws the handles.
        var control = (EditorControl)bindable;
        control.TheEditorSurface.HandleColor = (Color)newValue;
    }

    private static void OnSecondaryHandleColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Same forwarding as OnHandleColorChanged, but for the secondary handle color.
        var control = (EditorControl)bindable;
        control.TheEditorSurface.SecondaryHandleColor = (Color)newValue;
    }
    #endregion
}
