/*
 * Sets up the label editor page and exposes the state its own bindings read, since the page is its
 * own binding context. The constructor chooses the delete action, hooks editor surface events, and
 * builds a hidden printer status view whose status changes re-raise every print-related property.
 * It also starts the optional auto-save timer, starts a background printer connection and
 * registers messages. Most properties are computed on each read from the LabelDesignFile.Instance
 * singleton, CurrentSettingsModel and the ELM Lite flag, so they refresh only when
 * OnPropertyChanged is raised for them. NavigateToEditorPageOrPromptAtPrint loads a file, then
 * shows either a prompt-at-print page or this page.
 */
using System.Globalization;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using BelneNor.Controls;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Services;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using SharedCommonUtilities;

namespace BelneNor.Pages;

public partial class EditorPage : BaseClasses.BaseContentPage
{
    /// <summary>
    /// Its token is handed to the shape-tapped message helper created at the end of the
    /// constructor, so cancelling it reaches that helper.
    /// </summary>
    readonly CancellationTokenSource _editorPageShapeTappedMessageHelperCancellationTokenSource = new();
    readonly object _checkStateDueToBlePrinterDiscoveryChangeLock = new();
    readonly List<BoxView> _firstTimeBubbleScrims = [];
    /// <summary>
    /// Evaluated once when the page is constructed; it does not follow later idiom changes.
    /// </summary>
    readonly bool _isTablet = DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet);

    bool _continueFileSaveTimer = true;
    bool _fileSaveTimerStopped;
    double _width = 1.0;
    double _height = 1.0;
    /// <summary>
    /// The setup-launch flags all start true; the constructor clears only _launchWrapSetup, when
    /// the page is opened while voice set-up mode is active.
    /// </summary>
    bool _needToDisplayAddObjectsDrawerOnNewLabelCreation = true;
    bool _isFirstTimeLaunch = true;
    bool _doFirstTimeRibbonFooterSetup = true;
    bool _launchBreakerBoxSetup = true;
    bool _launchTerminalBlockSetup = true;
    bool _launchWrapSetup = true;
    bool _launchFlagSetup = true;
    bool _launchPatchPanelSetup = true;
    readonly object _singleUiActionLockObject = new();
    readonly object _bottomDrawerAnimationLock = new();

    /// <summary>
    /// useLightWeightConnection is used only for the background printer connection started when a
    /// printer is already selected.
    /// </summary>
    public EditorPage(IFileService fileService, bool useLightWeightConnection = false)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        FileService = fileService;
        // Binding to the page itself is why the constructor and handlers raise OnPropertyChanged
        // by hand for the computed print properties.
        BindingContext = this;

        // IsTemplate reads the singleton design file at construction time. Templates get a visible
        // delete button bound to ClearContentsCommand; other files get a hidden button bound to
        // DeleteSelectedCommand.
        if (IsTemplate)
        {
            ShowDeleteButton = true;
            DeleteButtonTappedCommand = ClearContentsCommand;
        }
        else
        {
            ShowDeleteButton = false;
            DeleteButtonTappedCommand = DeleteSelectedCommand;
        }

        // reset it to new/0,0 each time a file is opened
        RenderOverride.PreviewPrintOffsetX = 0.0;
        RenderOverride.PreviewPrintOffsetY = 0.0;

        // get device orientation
        DeviceIsLandscape = !Common.GetInstance<IDevice>().IsPortraitOrientation;

        // The navigation hook and the voice set-up check are skipped entirely in ELM Lite.
        if (!Common.IsELMLite)
        {
            Common.CustomNavigation.BeforeNavigation += CustomNavigation_BeforeNavigation;
            
            // If we are creating the file by navigating from Syranex Voice
            if (AppSettings.SelectedLanguage.Name.Equals("English") && CultureInfo.CurrentCulture.Name.StartsWith("en"))
            {
                // If we are in the set up phase where we have to create a dynamic file
                _syranexVoiceService = Common.GetInstance<ISyranexVoiceService>();
                // _syranexVoiceService is assigned only when the selected language is English and
                // the current culture name starts with "en"; otherwise this block never runs.
                if (_syranexVoiceService.IsInSetUpMode)
                {
                    IsCreatedWithSyranexVoice = true;
                    _launchWrapSetup = false;
                }
            }
        }

        // Undoing a label insert or delete rebuilds the ribbon, then selects the label at the
        // zero-based CurrentSelectedLabelNumber plus one. Index 0 selects label 1, the same
        // one-based numbering LabelNumbersString shows.
        EditorControl.EditorSurfaceInstance.CurrentLabelNumberChangedEvent += EditorSurface_CurrentLabelNumberChangedEvent;
        EditorControl.EditorSurfaceInstance.PanEntityUnderPreviewArea += EditorSurface_PanEntityUnderPreviewAreaEvent;
        EditorControl.EditorSurfaceInstance.InsertDeleteLabelUndoOccurredEvent += (s, _) =>
        {
            RibbonFooter.Refresh();
            RibbonFooter.SelectLabel(((PE.LabelEditor.Mobile.EditorSurface)s).CurrentSelectedLabelNumber + 1);
        };

        // These async lambdas are void event handlers, so the editor surface does not wait for the
        // related-entity updates to finish.
        EditorControl.EditorSurfaceInstance.UpdateRelatedEntitiesEvent += async (o, args) => await OnEditorSurfaceUpdateRelatedEntities(o, args);
        EditorControl.EditorSurfaceInstance.DoneUpdatingRelatedEntitiesEvent += async (o, args) => await OnDoneUpdatingRelatedEntities(o, args);

        var viewModel = new ViewModels.PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);

        // Created hidden, with the preview, print and store-on-printer callbacks. It becomes part
        // of the page only when it is added to MainLayout below.
        _printerStatusView = new(PartialViews.PrinterStatusView.PrintOptionsVisibility.All, viewModel, OnPrintPreview, OnPrint, OnStoreOnPrinter) { IsVisible = false };
        // Every print-related binding is derived from CanPrint, so each one is raised again here,
        // and the ribbon's pages control is told the new CanPrint value.
        _printerStatusView.ViewModel.PrinterConnectionStatusChangedEvent += (sender, status) =>
        {
            PrinterStatusIconInstance.CurrentPrinterStatus = status;
            OnPropertyChanged(nameof(CanPrint));
            OnPropertyChanged(nameof(ShowPrintEnabled));
            OnPropertyChanged(nameof(ShowPrintDisabled));
            OnPropertyChanged(nameof(EnablePrintButton));
            OnPropertyChanged(nameof(YellowPrintButtonImageSource));
            RibbonFooter?.PagesControl.CanPrintStatusChanged(CanPrint);
        };
        _printerStatusView.ViewModel.LoadedSupplyChanged += async (sender, yNumber) => await OnLoadedSupplyChanged( yNumber);
        MainLayout.Children.Add(_printerStatusView);

        HorizontalThumbnailPresenter.PropertyChanged += HorizontalThumbnailPresenterPropertyChangedHandler;

        // Falls back to Disconnected when the view model has no status details yet.
        PrinterStatusIconInstance.CurrentPrinterStatus = _printerStatusView.ViewModel.PrinterStatusDetails?.CurrentStatus ?? PrinterStatusDetailsModel.PrinterStatus.Disconnected;
        // Exceptions from expanding the printer status view are logged rather than propagated to
        // the caller.
        PrinterStatusIconInstance.IconTapped = new AsyncCommand(ExpandPrinterStatusView, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while attempting to show the printer status view."));

        PrinterStatusIconInstance.IsVisible = !IsELMLite;

        // Dispatcher.StartTimer keeps firing every 5 seconds for as long as PerformFileSaveOnTimer
        // returns true.
        if (AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Always)
        {
            // start timer only if user wants to auto-save label
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }

        // Check to see if the printer connection needs some attention when the editor loads.
        // This must call into the Helpers.PrinterConnectionHelper.ConnectToPrinterBackground method instead
        // of to the View Model because the call is asynchronous and it could cause a crash if the Editor Page
        // has navigated away while the loading is taking place.
        if (AppSettings.SelectedPrinterInformation is not null)
        {
            Helpers.PrinterConnectionHelper.ConnectToPrinterBackground(null, lightweightConnection: useLightWeightConnection);
        }

        // The helper's message may arrive off the UI thread, so OnShapeTapped is marshalled onto
        // the main thread.
        _editorPageShapeTappedMessageHelper = new Helpers.EditorPageShapeTappedMessageHelper(_editorPageShapeTappedMessageHelperCancellationTokenSource.Token);
        _editorPageShapeTappedMessageHelper.ShapeTappedMessage += (object? s, Tuple<ShapeBase?, PE.LabelEditor.Mobile.Label?> e) =>
            Helpers.DeviceHelper.RunOnMainThreadAsync(() => OnShapeTapped(e.Item1, e.Item2));

        // Raised again now that _printerStatusView exists; any earlier read of CanPrint saw a null
        // view and returned false.
        OnPropertyChanged(nameof(ShowPrintEnabled));
        OnPropertyChanged(nameof(ShowPrintDisabled));
        OnPropertyChanged(nameof(EnablePrintButton));

        RegisterMessages();
    }

    #region Properties
    public ImageSource PrinterDisabledImage => IsELMLite ? "ic_printer_disabled.png" : "fab_print_disabled.png";
    public ImageSource YellowPrintButtonImageSource => CanPrint ? PrinterImage : PrinterDisabledImage;

    public ImageSource PartInfoImage => IsELMLite ? "edit.png" : "baseline_tune_white_24.png";

    public IFileService FileService { get; set; }

    public BelneNor.Models.AppDefaults.DefaultSettingsBaseModel? CurrentSettingsModel { get; private set; }
    /// <summary>
    /// For example, selected label 0 of 3 contents gives "1/3". If the editor control or surface is
    /// null, both parts format as empty and the text is "/".
    /// </summary>
    public string LabelNumbersString => $"{EditorControl?.EditorSurfaceInstance?.CurrentSelectedLabelNumber + 1}/{EditorControl?.EditorSurfaceInstance?.ActiveRegion?.LabelContents.Count:0}";

    private bool DoFinishSetup { get; set; }

    private bool JustAddedShape { get; set; }

    /// <summary>
    /// Every condition must hold; any template, line-mode, read-only or ELM Lite file hides adding
    /// objects.
    /// </summary>
    public bool CanAddObjects =>
        !IsReadOnly
        && !Common.IsELMLite
        && IsGraphicMode
        && !LabelDesignFile.Instance.IsTemplate
        && ShowAddButtonForObjectBoundedApps();

    // Line Mode does not support graphic objects or wiring diagrams. By extension, it also doesn't support cable wraps.
    public bool IsGraphicMode => !LabelDesignFile.Instance.IsLineMode;

    /// <summary>
    /// ELM Lite always disables setup. Otherwise setup also needs an editable, non-template file
    /// with a single label set, not a BWS data comm port ID app, whose part was found in the parts
    /// database.
    /// </summary>
    public bool CanSetupLabel =>
        !IsELMLite
        && (!IsReadOnly
        && !LabelDesignFile.Instance.IsTemplate
        && !LabelDesignFile.Instance.IsBwsDataCommPortIdApp
        && !LabelDesignFile.Instance.HasMultipleLabelSets
        && !_partNotFoundInPartsDb);

    public bool AlwaysShowInsertPanel =>
        DeviceInfo.Idiom == DeviceIdiom.Tablet
        && AppSettings.InsertPanelDisplaySetting == InsertPanelDisplaySettingEnum.InsertPanelDisplay_Always;

    /// <summary>
    /// These flags all derive from CurrentAppType, so they change whenever CurrentSettingsModel or
    /// the loaded design changes.
    /// </summary>
    public bool IsBreakerBox => CurrentAppType == AppType.BreakerBox;
    public bool IsTerminalBlock => CurrentAppType == AppType.TerminalBlock;
    public bool IsWrap => CurrentAppType == AppType.CableWrap;
    public bool IsPatchPanel => CurrentAppType == AppType.PatchPanel;
    public bool IsFlag => CurrentAppType == AppType.CableFlag;
    /// <summary>
    /// Only patch panels, breaker boxes and terminal blocks count as bounded.
    /// </summary>
    public bool IsObjectAdditionBounded => IsPatchPanel || IsBreakerBox || IsTerminalBlock;

    public Color AppBackgroundColor
    {
        get
        {
            return IsELMLite ? (Color)Application.Current!.Resources["ELMLiteAppBarColor"] : (Color)Application.Current!.Resources["AppBarColor"];
        }
    }

    public Color EditorBackgroundColor
    {
        get
        {
            return IsELMLite ? (Color)Application.Current!.Resources["ELMLiteEditorBackgroundColor"] : (Color)Application.Current!.Resources["EditorBackgroundColor"];
        }
    }

    /// <summary>
    /// The setter raises a change notification only when the value actually differs; the same
    /// pattern is used by IsSupportedPrinterPart, ShowDeleteButton and DeleteButtonTappedCommand.
    /// </summary>
    public bool IsReadOnly
    {
        get => _isReadOnly;
        private set
        {
            if (_isReadOnly != value)
            {
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }
    }

    public PE.LabelEditor.Mobile.EditorControl EditorControlInstance => EditorControl;

    public bool IsSupportedPrinterPart
    {
        get => _isSupportedPrinterPart;

        set
        {
            if (_isSupportedPrinterPart != value)
            {
                _isSupportedPrinterPart = value;
                OnPropertyChanged();
            }
        }
    }

    public bool LoadPrinterInfoOnAppearing { get; set; } = true;

    private LabelRibbonViewBase RibbonFooter { get; set; }
    public static bool DeviceIsLandscape { get; set; }

    /// <summary>
    /// Precedence: the settings model's application type first, then the design file's type if a
    /// UDF design is loaded, otherwise Custom.
    /// </summary>
    public AppType CurrentAppType
    {
        get
        {
            if (CurrentSettingsModel is not null)
            {
                return CurrentSettingsModel.ApplicationType;
            }

            return LabelDesignFile.Instance.UdfDesign is not null ? LabelDesignFile.Instance.ApplicationType : AppType.Custom;
        }
    }

    /// <summary>
    /// Reports which of the two patch panel label sets is shown: "2/2" while the wiremark labels
    /// are displayed.
    /// </summary>
    public string LabelSetText => _isShowingPatchPanelWiremarkLabels ? "2/2" : "1/2";

    public bool AllowPopupMenu => (CanSetupLabel || CanHideThumbnailsOption || CanShowThumbnailsOption) && !IsELMLite;

    /// <summary>
    /// ELM Lite shows the name without its extension; the full app shows the file name with it.
    /// </summary>
    public string FileName
    {
        get
        {
            return IsELMLite
                ? Path.GetFileNameWithoutExtension(LabelDesignFile.Instance.FileName)
                : Path.GetFileName(LabelDesignFile.Instance.FileName);
        }
    }

    public bool IsTemplate => LabelDesignFile.Instance.IsTemplate;
    public bool HasMultipleLabelSets => LabelDesignFile.Instance.HasMultipleLabelSets;

    /// <summary>
    /// A null PartInfo fails the property pattern, so the option is hidden when no part is loaded.
    /// </summary>
    public bool CanShowThumbnailsOption => (!IsELMLite && !HorizontalThumbnailPresenter.IsVisible && !VerticalThumbnailPresenter.IsVisible)
        && (CurrentAppType != AppType.PatchPanel)
        && !LabelDesignFile.Instance.HasDataValidationObjects
        && (LabelDesignFile.Instance.PartInfo is { IsMultiColumn: false })
        && !LabelDesignFile.Instance.IsBwsDataCommPortIdApp;

    /// <summary>
    /// A breaker box can hide thumbnails only when its part is continuous; a null PartInfo hides
    /// the option.
    /// </summary>
    public bool CanHideThumbnailsOption => (!IsELMLite && (HorizontalThumbnailPresenter.IsVisible || VerticalThumbnailPresenter.IsVisible))
        && !HasMultipleLabelSets
        && (LabelDesignFile.Instance.PartInfo is { IsMultiColumn: false })
        && (CurrentAppType != AppType.BreakerBox || (LabelDesignFile.Instance.PartInfo is { IsContinuous: true }));


    /// <summary>
    /// False until the printer status view has been created.
    /// </summary>
    public bool CanPrint => _printerStatusView?.CanPrint ?? false;

    public bool ShowPrintEnabled => Common.IsELMLite || CanPrint;

    /// <summary>
    /// In ELM Lite the button is disabled only on an Error status; missing status details compare
    /// as not Error, so the button stays enabled.
    /// </summary>
    public bool EnablePrintButton => Common.IsELMLite
        ? _printerStatusView?.ViewModel.PrinterStatusDetails?.CurrentStatus != PrinterStatusDetailsModel.PrinterStatus.Error
        : true;

    public bool ShowPrintDisabled => !Common.IsELMLite && !CanPrint;

    public bool ShowDeleteButton
    {
        get => _showDeleteButton;
        set
        {
            if (_showDeleteButton != value)
            {
                _showDeleteButton = value;
                OnPropertyChanged();
            }
        }
    }

    public ICommand DeleteButtonTappedCommand
    {
        get => _deleteButtonTappedCommand;
        set
        {
            if (_deleteButtonTappedCommand != value)
            {
                _deleteButtonTappedCommand = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Length x width for current label.
    /// </summary>
    /// <value>
    /// String formatting: Length x Width
    /// </value>
    public string LabelDimensions
    {
        get
        {
            // Returns an empty string when no part is loaded, before any editor surface access.
            LabelPartInfo partInfo = LabelDesignFile.Instance?.PartInfo;
            string result = string.Empty;

            if (partInfo is null)
            {
                return result;
            }

            //for custom labels, the user may override label length through Custom Label Wizard in LabelCustomizationPopup,
            //which is stored in LabelContent.OverrideLabelLength, when it's not null, show it instead of label part's print length
            double? length = EditorControl?.EditorSurfaceInstance?.ActiveRegion?.LabelContents.FirstOrDefault(x => x.LabelNumber == EditorControl.EditorSurfaceInstance.CurrentSelectedLabelNumber)?.OverrideLabelLength /
                10000.0 ?? partInfo.LabelPagePrintableLength;
            // The override is divided by 10000.0 before being added to inch values, so an override
            // of 20000 gives 2.0 inches. The ?? falls back to the part's printable length when
            // there is no override. The unprintable top is scaled by the surface's
            // GetLeaderTrailerAreas value.
            double unPrintableTop = partInfo.UnPrintableTop.PartDimensionInInches() * EditorControl.EditorSurfaceInstance.GetLeaderTrailerAreas();

            if (length is not null)
            {
                // Width comes first, then the length including the unprintable top, each converted
                // to the user's unit of measurement.
                result = $"{partInfo.LabelPageWidth.InchesToUnitOfMeasurementString()} x {(length.Value + unPrintableTop).InchesToUnitOfMeasurementString()}";
            }

            // Each read of this property also runs the cutting-size check on the printer status
            // view.
            _printerStatusView?.CheckIfTooSmallForEndOfLabelOrEndOfJobCutting();

            return result;
        }
    }

    public bool CanSaveLabelAs => !IsReadOnly && !IsTemplate;

    public Color FileNameBackgroundColor => CanSaveLabelAs ? EditorBackgroundColor : AppBackgroundColor;
    /// <summary>
    /// Editable files show black text on the editor background; read-only files and templates show
    /// white text on the app bar color.
    /// </summary>
    public Color FileNameTextColor => CanSaveLabelAs ? (Color)Application.Current!.Resources["BlackTextColor"] : (Color)Application.Current!.Resources["WhiteTextColor"];

    public bool CanShareLabel => !IsELMLite;

    /// <summary>
    /// If the current app type has more than one label as part of the label set.
    /// </summary>
    /// <value>True if more than one</value>
    public bool IsLabelHasMultiLabel => IsELMLite && _isLabelHasMultiLabel;

    /// <summary>
    /// The list of printers that this app is able to print to.
    /// </summary>
    /// <value>PrinterTypeInfo supported by this app</value>
    List<PrinterTypeInfo>? PrinterTypes
    {
        // When no list was set, each read builds a new list from the part's printer types, or
        // returns null if no part is loaded.
        get => _printerTypes ?? LabelDesignFile.Instance?.PartInfo?.PrinterTypes.ToList();
        set => _printerTypes = value;
    }

    #endregion

    /// <summary>
    /// Returns Failed if any step throws. A non-successful load result is passed back unchanged
    /// after the spinner is hidden.
    /// </summary>
    public async Task<LoadedFileSuccess> NavigateToEditorPageOrPromptAtPrint(LabelDesignFile labelDesignFile, string filePath, OpenFromLocation openFromLocation = OpenFromLocation.DoNotTrack)
    {
        LoadedFileSuccess result = LoadedFileSuccess.Failed;

        try
        {
            await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");

            LoadedFileSuccess loadedFileSuccess = await LoadFile(labelDesignFile, filePath, openFromLocation, hideLoadingSpinner: false, isReloadingFile: false);
            if (loadedFileSuccess != LoadedFileSuccess.Successful)
            {
                await Common.CustomNavigation.HideLoadingSpinner();
                return loadedFileSuccess;
            }

            // Prompt-at-print files are displayed on the main thread and pushed on a separate
            // page. This page's handler for design property changes is detached before the push,
            // while the page itself is not shown.
            if (LabelDesignFile.Instance.IsPromptAtPrint())
            {
                await Helpers.DeviceHelper.RunOnMainThreadAsync(() =>
                    EditorControlInstance.DisplayLabel(LabelDesignFile.Instance.UdfDesign, LabelDesignFile.Instance.PartInfo));

                // FinishSetup runs from a dispatcher timer rather than inline, after the label has
                // been displayed.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), FinishSetup);

                // CurrentSettingsModel is dereferenced here, so this path requires it to have been
                // set by the load.
                var printOptionsViewModel = new ViewModels.PrintOptionsViewModel(
                    EditorControlInstance.EditorSurfaceInstance.ActiveRegion,
                    _printerStatusView.ViewModel,
                    CurrentSettingsModel.ApplicationType.ToString(),
                    CurrentSettingsModel.AnalyticsString)
                {
                    CutOption = LabelDesignFile.Instance.PersistedCutOption,
                    PrintOptions = _printerStatusView.PrintOptions
                };

                LabelDesignFile.Instance.PropertyChanged -= OnLabelDesignPropertyChanged;

                var promptAtPrintPage = new PromptAtPrintPage(printOptionsViewModel, EditorControlInstance.EditorSurfaceInstance);
                await Common.CustomNavigation.PushAsync(promptAtPrintPage, null, true);
                await Common.CustomNavigation.HideLoadingSpinner();
            }
            else
            {
                // ELM Lite replaces the main page after popping to root, instead of pushing this
                // page onto the stack.
                if (Common.IsELMLite)
                {
                    await Common.CustomNavigation.PopToRootAsync(null, true);
                    Common.CustomNavigation.SetAppMainPage(this);
                }
                else
                {
                    await Common.CustomNavigation.PushAsync(this, null, true);
                    await Common.CustomNavigation.HideLoadingSpinner();
                }

                // Navigation analytics are logged from a timer scheduled after navigation.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), LogOnNavigateAnalytics);
            }

            result = LoadedFileSuccess.Successful;
        }
        catch (Exception ex)
        {
            // The log entry records the file path and the file service's storage provider to
            // identify which load failed.
            ProxyLogger.Instance.Error(typeof(EditorPage), ex, $"Path: {filePath}. Storage Provider: {FileService.StorageProvider}");
            await Common.CustomNavigation.HideLoadingSpinner();
        }

        return result;
    }
}
