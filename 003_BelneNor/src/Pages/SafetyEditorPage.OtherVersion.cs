namespace BelneNor.Pages;

using AsyncAwaitBestPractices;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using PE.LabelEditor;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Input;

public partial class SafetyEditorPage : BaseContentPage
{
    public SafetyEditorPage()
    {
        // Logging the execution time for InitializeComponent - that's the biggest chunk of time
        var sw = new Stopwatch();
        sw.Start();

        InitializeComponent();

        sw.Stop();
        ProxyLogger.Instance?.Debug(GetType(), $"Time to InitializeComponent {sw.Elapsed}");

        _mainEditorController = new MainEditorController(_safetyViewModel, EditorControl);
        // Shape taps are marshalled to the main thread before the UI is touched.
        _mainEditorController.ShapeTapped += (s, e) => DeviceHelper.RunOnMainThreadAsync(() => OnShapeTapped(e.Item1, e.Item2));

        _editorPopoverController = new EditorPopoversController(AnnotationPopoverContainer, AnnotationPopoverContent, AnnotationPopoverEdit,
            AnnotationsPopoverNew, PlaceholderTextPopover, PlaceholderTextPopoverEdit, PlaceholderAddEditTextPopover);

        _globalSettingsPopoverController = new GlobalSettingsPopoverController(LabelGlobalSettingsPopover,
            LabelGlobalSettingsCutterOptionsPopover, LabelGlobalSettingsOverspeedPopover);

        _labelNameWatermarkPopoverController = new LabelNameWatermarkPopoverController(new Action(DestroyPopupMenu), LabelNamePopover, WatermarkPopover, WatermarkPopoverEdit);

        _shapeContextControllerAndPopovers = new ShapeContextMenuControllerAndPopovers(_safetyViewModel, EditorControl, ContextMenuPopover,
            ShapeReflectOptionsPopover, ShapeTextLabelPopover, ShapeTextPopoverWithoutAutosize, ShapeAlignmentPopover,
            ShapeLineOptionsWithoutDotsPopover, ShapeLinePositionPopover, ShapeLineLengthPopover, ShapeOutlineColorPopover,
            ShapeOutlinePositionPopover, ShapeOutlineThicknessPopover, ShapeRotatePopover, ShapeTablePopoverWithoutRatio, ShapeTableBorderColorPopover,
            ShapeTableBorderWeightPopover, ShapeResizePopover, ShapeFlipPopover, ShapeTablePopoverWithoutAutosize, StaticShapesPopover);

        _drawShapeAndBarcodeViewsController = new DrawShapeAndBarcodeViewsController(_safetyViewModel, EditorControl, ShapeRectangleView, ShapeRoundedRectangleView,
            ShapeEllipseView, ShapeLineView, ShapePolygonView, ShapeTextView, ShapeTableView, ShapeImageView,
            BarcodeTextView, Barcode1DView, Barcode2DView);

        _interactionController = new InteractionController(
            EditorControl,
            new Action(DestroyPopupMenu),
            _editorPopoverController,
            _globalSettingsPopoverController,
            _shapeContextControllerAndPopovers);

        SetWhiteTextAndCanvasColorForSafetyLabelPage();

        DesignTab.PropertyChanged += DesignTab_PropertyChanged;

        // If a custom template or data template was specified when going to the Editor page then
        // we set the flag launchTemplateSelectionSetupOnCreateNew which will cause the New Template Setup
        // behavior to automatically launch as soon as the editor page is completely created.
        // _defaultSafetyPartNumber is specified in the Printer page so indicates which Defaults we should use for "New Template" setup window.
        _safetyViewModel.MustOpenTemplateSetupNextOnCreate = true;

        // If just the part number was specified for a custom label then we will still go to the Editor page, but
        // before going there we attempt to find a custom template based on the part number.  If one is found then
        // before going to the editor page we show a popup that asks the users if they want to continue using the found
        // custom template, or if they want to choose an existing one. AFter the popup has been dismissed and we are in the
        // editor page then the New Template Setup window should appear.  promptToChooseAnotherPart means we have to first
        // prompt to see if they want to continue using the current part number or want to choose a different part number
        // before we show the New Template Setup window.
        _promptToChooseAnotherPart = SafetyEditorPageNavigationTarget.Instance.PromptToChooseAnotherPart;

        _portraitPageLayout = new PortraitPageLayout(this, EditorControl);

        _landscapePageLayout = new LandscapePageLayout(this, EditorControl);

        ShapeToolsTab.PropertyChanged += ShapeToolsTab_PropertyChanged;

        PrintView.PropertyChanged += PrintView_PropertyChanged;
        ConnectMiniBlueTooth.PropertyChanged += DeviceBluetooth_PropertyChanged;

        // The page binds to itself, so XAML bindings such as FileName and CanPrint resolve against
        // page properties.
        BindingContext = this;

        // The cutter event may be raised off the UI thread, so the warning is updated on the main
        // thread.
        _safetyViewModel.CutterChangedEventManager += (_, _) => { DeviceHelper.RunOnMainThreadAsync(async () => { await UpdateCutterWarning(); }); };

        _safetyViewModel.UpdateLabelImage();

        _safetyViewModel.LaminationDescriptionChangedEvent += _safetyViewModel_LaminationDescriptionChangedEvent;

        _insertElementsMenuController = new InsertElementsMenuController(this, _barcodeSettingsViewModel, _safetyViewModel, _mainEditorController,
            TextShapeButton, BarcodeShapeButton, GraphicShapeButton, TemplateImageShapeButton, TableShapeButton,
            CreateTextBlock, AddBarcode, CreateGraphicShadow, CreateImageShadow, CreateTableBlock, AddTemplateImage
            );

        _animationInterpolatedCalculators = _animationController.CreateInterpolateCalculators();

        // Small devices and editors without a gesture listener get no pinch handler.
        if (!DeviceInfo.IsSmallDevice && EditorControl?.GestureListener != null)
        {
            EditorControl.GestureListener.PinchUpdatedCallback = (s, e) =>
            {
                // Pinch zoom is ignored while the shape tools tab is fully visible.
                if (ShapeToolsTab.Opacity == 1)
                {
                    return;
                }

                PinchGestureUpdatedHandler(s, e);
            };
        }

        BindLabelNameAndWatermarkButtons();

        _insertElementsMenuController.SetUpForEditingLabelPart();

        InitializePrinterStatusIcon();
        // The printer status view and its printer loading exist only on larger devices. On small
        // devices _printerStatusView stays null, and the status-check calls below do nothing.
        if (!DeviceInfo.IsSmallDevice)
        {
            _printerStatusView = new PrinterStatusView();
            PrinterPopup.Content = _printerStatusView;

            // Printer information loads in the background, so the constructor does not wait for
            // it. Failures are only logged.
            LoadPrinter().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while attempting to show the printer status view."));
        }
    }

    protected override void InitializePrinterStatusIcon()
    {
        // Safety printers poll at the network interval or the mini-printer interval, depending on
        // whether the printer prefers a status check before printing.
        if (ExtensionMethods.CheckIfTypeIsOfAnyInterfaceInput<ISafetyPrinter>(AppSettings.SelectedPrinterInformation.Printer))
        {
            _IpsPrinterStatusTimer.Interval = AppSettings.SelectedPrinterInformation.Printer.PreferPrinterStatusBeforePrinting ? BasePage.SecondsToCheckPrinterStatusNetworkPrinter : BasePage.SecondsToCheckPrinterStatusMiniPrinter;
        }

        PrinterStatusIconInstance = FindByName<PrinterStatusIcon>("PrinterStatusIcon");
        if (PrinterStatusIconInstance != null)
        {
            PrinterStatusIconInstance.PrintStatusChangedEventHandler += (_, status) =>
            {
                PrinterStatusIconInstance.CurrentPrinterStatus = status;

                // Notify that CanPrint property has changed
                OnPropertyChanged(nameof(CanPrint));
            };
        }
    }

    private async Task LoadPrinter()
    {
        await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true);
    }

    protected override void EnsurePrinterStatusCheckDisabled()
    {
        _printerStatusView?.ViewModel.EnsureStatusCheckDisabled();
    }

    protected override void EnsurePrinterStatusCheckEnabled()
    {
        _printerStatusView?.ViewModel.EnsureStatusCheckEnabled();
    }

    protected override async Task PrinterComplete(Task t)
    {
        // A faulted print does no navigation. Only an incompatible-supply failure shows a message,
        // and dismissing that message reruns OnAppearing.
        if (t.IsFaulted)
        {
            if (t.Exception?.InnerException is PrintSupplyIncompatibleException)
            {
                await Common.CustomNavigation.OpenPopupMessage("IncompatibleSupplyMessageCaption".Localize(),
                    "IncompatibleSupplyMessageTextForCustom".Localize(), "OK".Localize(), null, false, () => OnAppearing(), null, true);
            }

            return;
        }

        if (SafetyEditorPageNavigationTarget.Instance.PopBackToBrowseFilePageAfterPrinting)
        {
            // The flag is consumed before navigating, so the pop to root happens once per request.
            SafetyEditorPageNavigationTarget.Instance.PopBackToBrowseFilePageAfterPrinting = false;
            await Navigation.PopToRootAsync();
            return;
        }

        // In print-only mode the editor is just a pass-through, so the page is closed once
        // printing succeeds.
        if (_safetyViewModel.JustPrintingOnly)
        {
            await Navigation.PopAsync();
        }

    }

    protected override async Task PrintOptionsComplete(Task t)
    {
        // The page is closed after print options only in print-only mode. Otherwise the user stays
        // in the editor.
        if (!_safetyViewModel.JustPrintingOnly)
        {
            return;
        }

        await Navigation.PopAsync();
    }

    /// <summary>
    /// This is an async void event handler, so it has no caller that could observe an exception.
    /// Everything is caught here, and a failure leaves the label as it was.
    /// </summary>
    protected override async void DefaultSetupClosed(object sender, EventArgs e)
    {
        try
        {
            // FrontDefault and its children may be missing, so each access is null-conditional.
            // The template file name may end up null.
            var superTemplateFileName = _controller.FrontDefault?.GetChildNamed("FileName")?.Value as string;
            // If the setup gives no material Y number, the fixed default in this line is used, so
            // CreateNewSafetyLabel always receives a value.
            var yNumber = (_controller.FrontDefault?.GetChildNamed("MaterialYNumber")?.Value as string) ?? "Y111111";

            await CreateNewSafetyLabel(AppSettings.SelectedPrinterInformation.RibbonColor,
                SafetyEditorPageNavigationTarget.Instance?.PromptToChooseAnotherPart ?? false,
                superTemplateFileName, yNumber);
        }
        catch (Exception)
        {
            // Do nothing, there isn't much that can be done at this point
        }
    }

    private async Task CreateNewSafetyLabel(System.Drawing.Color? ribbonColor, bool promptToChooseAnotherPart, string superTemplateFileName, string yNumber)
    {
        // If no ribbon colour is known, black is used, so RibbonColor is never left null.
        _safetyViewModel.RibbonColor = ribbonColor ?? Microsoft.Maui.Graphics.Colors.Black.ToPrintEngineColor();
        _promptToChooseAnotherPart = promptToChooseAnotherPart;

        await _safetyViewModel.CreateNewSafetyLabel(superTemplateFileName, yNumber);
        // The file name produced by the new label is kept as the "default new" name.
        // SaveFileHelper compares against it to decide whether to prompt for a name.
        _newDefaultFilename = FileName;

        _launchTemplateSelectionSetupOnCreateNew = true;

        // A new SaveFileHelper is built for every new label, so that it is bound to this label's
        // default file name.
        _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel, _newDefaultFilename);

        OnPropertyChanged(nameof(PartInfo));

        // Notify that the filename has changed.
        OnPropertyChanged(nameof(FileName));
    }

    #region OnSizeAllocated

    /// <summary>
    /// This is async void because it overrides a framework callback. Each branch below therefore
    /// catches its own exceptions, and the busy popup is hidden on both the success path and the
    /// failure path.
    /// </summary>
    protected override async void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        bool openDefaultSetup = false;
        var showPromptToChooseDifferentPart = false;
        string promptToChooseDifferentPartTitle = null;
        string promptToChooseDifferentPartMessage = null;
        var partDescription = _safetyViewModel.LabelPartInfo?.Description ?? "";

        // This code has additional logic to improve performance:
        // It creates a new Label if needed (instead of waiting for the user to press the New Label button)
        // and waits for the link to MiniPrinters to get established.
        // Then it loads the list of parts for printing (based on the template printer selected - meaning this loads
        // parts lists from each different mini printer, for the template currently in the editor), then it
        // gets the template that matches the currently selected part and opens the default setup.
        // Additional logic to cache the copied templates "Templates.db" was also added.  Now it will use a static copy
        // of Templates.db - with the data rows copied.  If there are new templates & databases in the code repository
        // then this has to be updated!
        if (_safetyViewModel.MayNeedToCreateNewEditor && _safetyViewModel.IsEditorAlreadyLoaded)
        {
            try
            {
                // Enable or disable buttons depending on whether or not any labels are selected
                UpdateDeleteButtonEnabled();
                UpdateButtonsFromSelections();

                // The handler is removed before it is added so that repeated size allocations
                // (rotation, resize) never subscribe it twice, which would redraw the label once
                // per duplicate subscription.
                _safetyViewModel.Label.LabelContent.ReportNeedToRedraw -= SafetyViewModelLabelContentReportNeedsToRedraw;
                _safetyViewModel.Label.LabelContent.ReportNeedToRedraw += SafetyViewModelLabelContentReportNeedsToRedraw;

                if (_safetyViewModel.Label.LabelContent.WatermarkSettings != null)
                {
                    // The same unsubscribe-then-subscribe pattern keeps exactly one watermark
                    // handler attached, however many times this runs. It is skipped when the label
                    // has no watermark settings.
                    _safetyViewModel.Label.LabelContent.WatermarkSettings.ReportWatermarkChanged -= WatermarkPopover_WatermarkChangedInWatermarkSettings;
                    _safetyViewModel.Label.LabelContent.WatermarkSettings.ReportWatermarkChanged += WatermarkPopover_WatermarkChangedInWatermarkSettings;
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when showing popup menu.", "OnSizeAllocated", "/Users/runner/work/1/s/BelneNor/BelneNor/Pages/SafetyEditorPage.xaml.cs", 1759);
            }

            // Initial editor setup complete
            _safetyViewModel.MayNeedToCreateNewEditor = false;
        }
        else if (_safetyViewModel.MayNeedToCreateNewEditor)
        {
            try
            {
                var openedFromSupervisor = false;

                // Show a busy popup while we are loading up the label
                BusyPopup.Show(BusyPopup.BusyPopupMessageType.LoadingLabel);

                //// Create a new validator for the label before we can get to the point where we need to load Production Rules.  Validator needed by ProductionRulesController.
                _safetyViewModel.RecreateFieldValidator();
                // The flag is cleared before any await, because OnSizeAllocated can fire again
                // while this method is suspended. Clearing it early stops a second pass from
                // loading the label a second time.
                _safetyViewModel.MayNeedToCreateNewEditor = false;

                if (AppSettings.SelectedSafetyPartWasSelectedFromBrowseFilesPage)
                {
                    // If the label is open for editing, and the user presses the Print Label button on the Safety Library's additional Maintenance menu
                    // we do not want to go back to the template selection
                    if (_safetyViewModel.OpenForEditingInSupervisor)
                    {
                        await _safetyViewModel.JumpToPrintAfterLaunchingForSafety();
                        showNewLabelFormatPopupPageForFirebaseLogging = "OpenFromSupervisor";
                        openedFromSupervisor = true;
                    }
                    else
                    {
                        // This happens when the user taps a normal (not custom template) safety label in the SafetyFiles page.
                        // It will go to the SafetyEditorPage and then clear the flag and just open the design setup default.
                        _safetyViewModel.PrepareStandardSafetyLabelComplete += ViewModel_OnPrepareStandardSafetyLabelComplete;
                        // If no safety part is selected, the fixed default Y number in this line
                        // is used instead.
                        var yNumber = AppSettings.SelectedSafetyPart?.YNumber ?? "Y111112";

                        // Execute this command on the UI thread otherwise it will fail on iOS later.
                        await MainThread.InvokeOnMainThreadAsync(() => _safetyViewModel.PrepareStandardSafetyLabel(yNumber));
                        _promptToChooseAnotherPart = SafetyEditorPageNavigationTarget.Instance?.PromptToChooseAnotherPart ?? false;

                        // When this turns out to be an old Super Template it will change the SimpleRectangle to an Ellipse
                        // and the wrong Viewmodel for the ellipse also gets assigned - it stays mapped for Simple Rectangle.
                        // So, this code reloads the shapes to pick up any old-format Super Template changes.
                        _safetyViewModel.LoadLabelShapes();

                        // Fixup the size of the new super-template
                        _safetyViewModel.FixUpLabelSizeAndWatermarkBackgroundToNewLabelSize();
                        _launchTemplateSelectionSetupOnCreateNew = true;
                        // SaveFileHelper is created only after the label is prepared, so it picks
                        // up the current default file name.
                        _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel, _newDefaultFilename);
                        ProxyLogger.Instance.Debug(GetType(), "PageTiming - opening default setup for CreateSuperTemplate from SafetyLibrary");
                        string ppt = "StandardLabelFormatSelected";
                        if (_promptToChooseAnotherPart) ppt = "ChooseCustomTemplate";
                        showNewLabelFormatPopupPageForFirebaseLogging = ppt;
                    }
                }
                else if (!_safetyViewModel.IsReprintLabel && !_wasStartedWithDefaultPart)
                {
                    // If the part doesn't have an LTF then it's a template-only custom label
                    // If safety viewmodel LabelPartInfo has been loaded then it's not the "first launch" experience - it was launched with the Part #
                    // Go straight to the open / save / new popup
                    if (_safetyViewModel.LabelPartInfo != null)
                    {
                        await _safetyViewModel.PrepareNewSafetyLabel();

                        _launchTemplateSelectionSetupOnCreateNew = true;
                        _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel, _newDefaultFilename);
                    }
                    else
                    {
                        // This is set before the awaited preparation, so that a re-entrant size
                        // allocation skips this first-launch branch.
                        _wasStartedWithDefaultPart = true;
                        var (printingTemplate, customTemplateFilename) = await _safetyViewModel.PrepareSafetyLabel();
                    
                        if (SafetyEditorPageNavigationTarget.NoAdditionalMaterialToUse)
                        {
                            // If this is the landscape build, we don't want to show popups.
                            if (Device.Idiom == TargetIdiom.Tablet && DeviceInfo.Orientation is WindowOrientation.LandscapeLeft or WindowOrientation.LandscapeRight)
                            {
                                openDefaultSetup = true;
                                showPromptToChooseDifferentPart = false;
                            }
                            else
                            {
                                showPromptToChooseDifferentPart = true;
                                promptToChooseDifferentPartMessage = "SafetyPartXIsNoLongerInDb".Localize(AppSettings.SelectedSafetyPart.YNumber);
                                promptToChooseDifferentPartTitle = "SafetyPartXIsNoLongerInDbTitle".Localize();
                            }

                            // We have to use this next since the default setup is launched based on whether a "_" is prefix used
                            if (customTemplateFilename == printingTemplate)
                            {
                                // The default setup is chosen by whether the file name carries a
                                // "_" prefix, so when the custom template is the printing template
                                // itself, the prefix is added to make the setup treat it as a
                                // custom template rather than a standard one.
                                customTemplateFilename = "_" + customTemplateFilename;
                            }
                        }
                        else
                        {
                            // Indicate that we already have the custom template specified so no need to go find it.
                            // This relies on the Printer page to have previously declared this data label is for the safety editor page.
                            _safetyViewModel.PageHasReadyDataLabelJustLaunched = true;

                            // When the custom template differs from the printing template, the
                            // user is asked to pick a part instead of opening the setup.
                            if (customTemplateFilename != printingTemplate)
                            {
                                showPromptToChooseDifferentPart = true;
                                promptToChooseDifferentPartMessage = "SafetyLabels_ChoosePartMessage".Localize(AppSettings.SelectedSafetyPart.YNumber);
                                promptToChooseDifferentPartTitle = "SafetyLabels_AdjustedMaterial".Localize();
                            }
                            else
                            {
                                // They're the same, so launch the default setup
                                openDefaultSetup = true;
                            }
                        }

                        try
                        {
                            string labelFileName = customTemplateFilename;
                            // Template names that end in a number extension are passed on without
                            // that extension.
                            if (CustomLabelHelper.DoesTemplateFileHaveNumberExtension(customTemplateFilename))
                            {
                                labelFileName = Path.GetFileNameWithoutExtension(customTemplateFilename);
                            }

                            await _safetyViewModel.PreLoadTemplateData(labelFileName, openDefaultSetup);
                            _newDefaultFilename = FileName;
                            if (!openDefaultSetup)
                            {
                                // When the default setup will not be opened, the template
                                // selection view is launched next, and saving uses the new default
                                // name.
                                _launchTemplateSelectionSetupOnCreateNew = true;
                                _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel, _newDefaultFilename);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, "Exception Loading data label!");
                            // If the data label fails to load, no prompt or setup is shown. The
                            // busy popup is hidden here because this early return bypasses the
                            // BusyPopup.Hide call further down.
                            BusyPopup.Hide();
                            return;
                        }

                        ProxyLogger.Instance.Debug(GetType(), $"PageTiming - opening default setup for CreateNew, popupWillBePresented:{!openDefaultSetup}");
                        if (showPromptToChooseDifferentPart)
                        {
                            showNewLabelFormatPopupPageForFirebaseLogging = "ChooseCustomTemplate";
                            await Popup.Show(
                                new ConfirmationMessage(
                                    promptToChooseDifferentPartTitle,
                                    promptToChooseDifferentPartMessage,
                                    ActionLog.Safety_DifferentCustomTemplateFound),
                                PopupShowing, PopupHiding);
                        }
                    }
                }
                else if (_safetyViewModel.IsReprintLabel)
                {
                    // It's a reprint, just show the label.  It's already been pre-loaded
                    _safetyViewModel.IsReprintLabel = false;

                    // Get the .Y# and description from the LTF if this is Stock
                    _safetyViewModel.DisplayPartAndDescriptionFromLtfIfStock(AppSettings.SelectedSafetyPart.YNumber);

                    EditorControl.RecalculateCanvasAndScrollUntilShapeCoordinatesAreVisibleAndDisplay(false);

                    if (_launchTemplateSelectionSetupOnCreateNew)
                    {
                        // The flag is cleared before the popup is shown, so the template selection
                        // opens only once.
                        _launchTemplateSelectionSetupOnCreateNew = false;

                        ESDebug.WriteLine("About to show Saety Editor Template Selection 3");
                        await _custompopup.ShowPopup(new TemplateSelectionView(_safetyViewModel, _saveFileHelper));
                    }
                }
                else
                {
                    // It must be the default Part Number label loading from DefaultPagePage, just show it
                    _safetyViewModel.IsReprintLabel = false;

                    // Get the .Y# and description from the LTF if this is Stock
                    _safetyViewModel.DisplayPartAndDescriptionFromLtfIfStock(AppSettings.SelectedSafetyPart.YNumber);

                    // Resize and scroll
                    EditorControl.RecalculateCanvasAndScrollUntilShapeCoordinatesAreVisibleAndDisplay(false);
                }

                // A label opened from the supervisor jumps straight to printing, so the editor is
                // not marked as loaded. MayNeedToCreateNewEditor was already cleared above, and
                // this block does not set it again.
                if (!openedFromSupervisor)
                {
                    // Initial editor setup complete
                    _safetyViewModel.MayNeedToCreateNewEditor = false;
                    _safetyViewModel.IsEditorAlreadyLoaded = true;
                }

                try
                {
                    // Enable or disable buttons depending on whether or not any labels are selected
                    UpdateDeleteButtonEnabled();
                    UpdateButtonsFromSelections();

                    _safetyViewModel.Label.LabelContent.ReportNeedToRedraw -= SafetyViewModelLabelContentReportNeedsToRedraw;
                    _safetyViewModel.Label.LabelContent.ReportNeedToRedraw += SafetyViewModelLabelContentReportNeedsToRedraw;

                    if (_safetyViewModel.Label.LabelContent.WatermarkSettings != null)
                    {
                        _safetyViewModel.Label.LabelContent.WatermarkSettings.ReportWatermarkChanged -= WatermarkPopover_WatermarkChangedInWatermarkSettings;
                        _safetyViewModel.Label.LabelContent.WatermarkSettings.ReportWatermarkChanged += WatermarkPopover_WatermarkChangedInWatermarkSettings;
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when showing popup menu.", "OnSizeAllocated", "/Users/runner/work/1/s/BelneNor/BelneNor/Pages/SafetyEditorPage.xaml.cs", 1955);
                }

                if (openDefaultSetup)
                {
                    ESDebug.WriteLine("About to launch default setup for CreateNew Part or Super Template");
                    ShowDefaultSetup(null);
                    // The setup is opened here on purpose, so the "skipped opening default setup"
                    // state is reset to false.
                    if (_safetyViewModel != null) _safetyViewModel.DidSkipOpenDefaultSetupNextOnCreateTime = false;
                }

                // The safety cutter is connected only after the label and setup are in place. The
                // busy popup remains visible until this call finishes.
                await _safetyViewModel.BleConnectSafetyCutter();

                BusyPopup.Hide();
            }
            catch (Exception ex)
            {
                // Hide the popup, otherwise the app will be stuck
                BusyPopup.Hide();

                ProxyLogger.Instance.Error(GetType(), ex, "Error when loading label.", "OnSizeAllocated", "/Users/runner/work/1/s/BelneNor/BelneNor/Pages/SafetyEditorPage.xaml.cs", 1964);
            }
        }

        // The override is reset at the end of every size allocation, including passes where no
        // label is loaded.
        _overrideRemovingShapeOutline = false;
    }

    #endregion OnSizeAllocated

    #region ShowDefaultSetup

    private async void ShowDefaultSetup(object sender)
    {
        try
        {
            await ClosePopups();

            if (_safetyViewModel == null)
                return;

            _safetyViewModel.LoadHeaderFromDefaultSetup();
            BusyPopup.Show(BusyPopup.BusyPopupMessageType.LoadingLabelSetupDefaults);
            try
            {
                var controller = new SafetyLabelDefaultSetup(_safetyViewModel);
                _controller = controller;

                // Each setup that opens gets a fresh prompt id, so anything tied to the previous
                // prompt no longer matches this one.
                _promptId = Guid.NewGuid();

                controller.SetupCompleted += DefaultSetupClosed;
                controller.OnFinishing += SafetyEditorPage_OnFinishingDefaultSetup;
                controller.SetupOpened += SafetyEditorPage_SetupOpened;
                controller.OnTabTapped += Controller_OnTabTapped;
                controller.OnSelectionChanged += Controller_OnSelectionChanged;
                controller.OnValueChanged += Controller_OnValueChanged;

                var pageLoaded = new ManualResetEvent(initialState: false);
                controller.PageDisplayed += (_, _) => pageLoaded.Set();

                controller.Initialize(true);

                // Create the popup for the setup
                controller.Popup = new();
                _currentDefaultSetupPopup = controller.Popup;
                // The empty handler is attached on purpose, so tapping outside the setup popup has
                // no effect of its own.
                controller.Popup.BackgroundClicked += (_, _) => { };
                await controller.Popup.Show(controller);

                // This blocks the calling thread until the setup page raises PageDisplayed. The
                // busy popup is hidden only after that, in the finally block.
                pageLoaded.WaitOne();
            }
            finally
            {
                BusyPopup.Hide();
            }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error loading padtemplate default.", "ShowDefaultSetup", "/Users/runner/work/1/s/BelneNor/BelneNor/Pages/SafetyEditorPage.xaml.cs", 1870);
        }
    }

    #endregion ShowDefaultSetup

    private async Task SaveFileAs()
    {
        await ClosePopups();

        // The save state is cleared and FileName refreshed only when the save-as really completed.
        // If it was cancelled, the label stays marked as needing a save.
        if (await _saveFileHelper.SaveFileAs(Models.LabelDesignFile.Instance.FileName))
        {
            _safetyViewModel.FileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));

            if (AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "SaveFile_YourChangesHaveBeenSavedTitle".Localize(),
                    "SaveFile_YourChangesHaveBeenSavedMessage".Localize());
            }
        }
    }

    private async Task RenameFile()
    {
        await ClosePopups();

        // As with save-as, a cancelled or failed rename leaves the file state unchanged and logs
        // no analytics event.
        if (await _saveFileHelper.RenameFile(Models.LabelDesignFile.Instance.FileName))
        {
            _safetyViewModel.FileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));

            Common.Analytics?.LogEvent("Files", "File Renamed", eventCategoryValue: "Renamed_Editor");

            if (AppSettings.ShowSaveConfirmationPopup)
            {
                await SaveFileHelper.ShowSaveFileConfirmationPopup(
                    "RenameFile_YourFileHasBeenRenamedTitle".Localize(),
                    "RenameFile_YourFileHasBeenRenamedMessage".Localize());
            }
        }
    }

    #region SaveFile

    /// <summary>
    /// The helper's boolean result is returned to the caller, and the dirty flag is cleared only on
    /// success.
    /// </summary>
    private async Task<bool> SaveFile(bool promptForFilenameIfIsDefaultNewFilename)
    {
        // When the flag is true and the file still has its default new name, the helper can ask
        // the user for a name before saving.
        var result = await _saveFileHelper.SaveFile(Models.LabelDesignFile.Instance.FileName, promptForFilenameIfIsDefaultNewFilename);
        if (result)
        {
            _safetyViewModel.FileSaveNeeded = false;
            OnPropertyChanged(nameof(FileName));
        }

        return result;
    }

    #endregion
}
