/*
 * Hosts the safety label editor page. It builds a SafetyViewModel around the XAML EditorControl
 * and exposes commands created on first use, which the XAML binds to because the page is its own
 * BindingContext. Undo, redo, printing, sharing and safety setup all go through those commands.
 * The constructor changes static flags on TemplateTextShape and TemplateImageShape, keeps their
 * previous values, and adds a hidden printer status view. When the save setting is Always, a
 * five-second dispatcher timer autosaves while the model reports unsaved changes. That timer reads
 * _saveFileHelper, so CreateNewSafetyLabel or OpenLabel must run first to create it. Safety setup
 * opens as a pushed page on phones and as an overlay on tablets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;
using CymeNia.Renderers;
using CymeNia.UDF;
using SharedCommonUtilities;
using AppDefaults = BelneNor.Models.AppDefaults;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = System.Drawing.Color;
using Label = Microsoft.Maui.Controls.Label;
using RenderOverride = PE.Renderers.RenderOverride;
using LabelPartsDB = CymeNia.LabelPartsDB;
using BelneNor.Enumeration;

namespace BelneNor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SafetyEditorPage : BaseContentPage
{
    /// <summary>
    /// Created in the constructor from EditorControl and kept for the page's lifetime; it holds the
    /// layout, ribbon colour and FileSaveNeeded state that the commands and the autosave timer
    /// read.
    /// </summary>
    private readonly SafetyViewModel _safetyViewModel;

    private readonly EditorPageShapeTappedMessageHelper _editorPageShapeTappedMessageHelper;
    /// <summary>
    /// Owned by the page; only its token is passed to the shape-tapped message helper.
    /// </summary>
    private readonly CancellationTokenSource _editorPageShapeTappedMessageHelperCancellationTokenSource = new();
    private double _sizeAllocatedWidth = 1;
    private double _sizeAllocatedHeight = 1;

    private const string _previewAreaStyleId = "PreviewArea";
    private const string _bottomSlideViewStyleId = "BottomSlideView";

    private ContentView _previewAreaContentPresenter;
    private ContentView _bottomSlideViewContentPresenter;

    private EntityBase _currentlySelectedEntity;
    /// <summary>
    /// Stays true until the first layout selection closes, so the edits made by that initial setup
    /// pass are not counted as unsaved changes.
    /// </summary>
    private bool _setFileSaveToNotNeededAfterInitialSetup = true;
    /// <summary>
    /// PerformFileSaveOnTimer returns this value, so setting it to false ends the dispatcher timer
    /// at its next tick.
    /// </summary>
    private bool _continueFileSaveTimer = true;
    /// <summary>
    /// Set when a tick returns false, so ResumeFileSaveTimer can tell whether a new timer must be
    /// started.
    /// </summary>
    private bool _fileSaveTimerStopped;

    /// <summary>
    /// The constructor overwrites static shape flags that affect every shape; these fields keep the
    /// values that were there before.
    /// </summary>
    private readonly bool _oldUseRichTextEntityColorForHintText;
    private readonly bool _oldCopyImageEntityColor;
    /// <summary>
    /// While true, undo and redo cannot execute and autosave ticks do nothing.
    /// </summary>
    private bool _isEditingText;

    private string _newDefaultFilename;
    private bool _launchTemplateSelectionSetupOnCreateNew;
    /// <summary>
    /// Created by CreateNewSafetyLabel or OpenLabel; autosave reads it without a null check once a
    /// save is needed.
    /// </summary>
    private SaveFileHelper _saveFileHelper;
    private bool _promptToChooseAnotherPart;

    private readonly PrinterStatusView _printerStatusView;
    private const double WidthOfPrinterStatusView = 312;
    internal const double DistanceOfExpandedControlFromRightEdge = 48;

    private RichTextDocument _firstLineText;
    private RichTextDocument _secondLineText;
    private RichTextDocument _thirdLineText;

    /// <summary>
    /// Close command for the View
    /// </summary>
    public ICommand CloseCommand =>
        _closeCommand ??= new AsyncCommand(OnClose,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the safety editor."));
    /// <summary>
    /// Every command field is filled on first read through ??=, so each binding gets the same
    /// instance.
    /// </summary>
    private ICommand _closeCommand;

    /// <summary>
    /// Popup menu command for the View
    /// </summary>
    public ICommand PopupMenuCommand =>
        _popupMenuCommand ??= new AsyncCommand(ShowPopupMenu,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show the popup menu."));
    private ICommand _popupMenuCommand;

    /// <summary>
    /// Safety setup command for the View
    /// </summary>
    public ICommand SafetySetupCommand =>
        _safetySetupCommand ??= new AsyncCommand(OnSafetySetupTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error tapping safety setup."));
    private ICommand _safetySetupCommand;

    /// <summary>
    /// Tap command for the background
    /// </summary>
    public ICommand DismissBackgroundCommand =>
        _dismissFullPageDarkScrim ??= new Command(OnDismissFullPageDarkScrim);
    private ICommand _dismissFullPageDarkScrim;

    /// <summary>
    /// Command to dismiss the Darkscrim and associated page state
    /// </summary>
    public ICommand DismissPreviewAreaDarkScrimCommand =>
        _dismissPreviewAreaDarkScrimCommand ??= new AsyncCommand(OnDismissPreviewAreaDarkScrim,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error dismissing scrim."));
    private ICommand _dismissPreviewAreaDarkScrimCommand;

    /// <summary>
    /// Tapping the editor background first closes any open popups, then clears the shape selection
    /// on the main thread.
    /// </summary>
    public ICommand EditorControlGridTappedCommand =>
        _editorControlGridTappedCommand ??= new AsyncCommand(async () =>
            {
                await ClosePopups();
                await DeviceHelper.RunOnMainThreadAsync(() => EditorControl.EditorSurfaceInstance.CurrentSelectedLabel.DeselectAllShapes());
            },
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping the safety editor control grid."));
    private ICommand _editorControlGridTappedCommand;

    /// <summary>
    /// Command to run when the user taps Delete Selected
    /// </summary>
    public ICommand DeleteSelectedCommand =>
        _deleteSelectedCommand ??= new AsyncCommand(async () => await OnDeleteSelected(),
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error deleting selected object."));
    private ICommand _deleteSelectedCommand;

    /// <summary>
    /// Set the view to the actual dimensions of the label. This is default.
    /// </summary>
    public ICommand ZoomActualSizeCommand =>
        _zoomActualSizeCommand ??= new Command(OnZoomActualSize);
    private ICommand _zoomActualSizeCommand;

    /// <summary>
    /// Set the view to fit the label to the screen based on orientation
    /// </summary>
    public ICommand ZoomToFitCommand =>
        _zoomToFitCommand ??= new Command(() =>
        {
            // Analytics runs through TryLogAnalytics, and the ?. skips the call when no analytics
            // service is set.
            OnZoomToFit();
            AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Zoom Controls Used", "Zoom: Fit to Screen"));
        });
    private ICommand _zoomToFitCommand;

    /// <summary>
    /// Command to save a label
    /// </summary>
    public ICommand SaveFileCommand =>
        _saveFileCommand ??= new AsyncCommand(OnSaveLabelTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to save the label file."));
    private ICommand _saveFileCommand;

    /// <summary>
    /// Command to save as a label
    /// </summary>
    public ICommand SaveFileAsCommand =>
        _saveFileAsCommand ??= new AsyncCommand(OnSaveAsLabelTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to save-as the label file."));
    private ICommand _saveFileAsCommand;

    /// <summary>
    /// Command to rename the label file
    /// </summary>
    public ICommand RenameCommand =>
        _renameCommand ??= new AsyncCommand(OnRenameLabelTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rename the label file."));
    private ICommand _renameCommand;

    /// <summary>
    /// Command to print the label
    /// </summary>
    public ICommand PrintCommand =>
        _printCommand ??= new AsyncCommand(OnPrintButtonTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error on print."));
    private ICommand _printCommand;

    /// <summary>
    /// Command to share the label
    /// </summary>
    public ICommand ShareLabelCommand =>
        _shareLabelCommand ??= new AsyncCommand<Label>(OnShareLabelTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error sharing safety label from editor."));
    private ICommand _shareLabelCommand;

    /// <summary>
    /// The CanExecute lambda returns false while text is being edited, and also when EditorControl
    /// or its surface is null.
    /// </summary>
    public ICommand UndoCommand =>
        _undoCommand ??= new Command(() =>
        {
            try
            {
                var editorCtrl = EditorControl.EditorSurfaceInstance;
                // CanUndo is checked again here because Execute can be called without first
                // checking CanExecute.
                if (editorCtrl.CanUndo())
                {
                    ClosePopups();

                    editorCtrl.Undo();
                    // Undo can restore a design whose elements do not match the current
                    // visibility, so visibility is reapplied for the layout named in LayoutName.
                    // First throws when no layout has that name, and the catch below logs the
                    // error.
                    _safetyViewModel.UpdateLayoutElementsVisibility(_safetyViewModel.AllSafetyLayouts.First(l => l.Name == _safetyViewModel.LayoutName));
                    // Copies the restored design back into the view model so that its fields match
                    // the surface.
                    _safetyViewModel.UpdateModelFromExistingDesign(false);
                    AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Undo tapped", $"Undo tapped in {AppDefaults.AppType.Safety}"));
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting safety app undo.");
            }
        }, () => !_isEditingText && (EditorControl?.EditorSurfaceInstance?.CanUndo() ?? false));
    private ICommand _undoCommand;

    public ICommand RedoCommand =>
        _redoCommand ??= new Command(() =>
        {
            try
            {
                var editorCtrl = EditorControl.EditorSurfaceInstance;
                // Follows the same order as undo: close popups, redo, reapply layout visibility,
                // resync the model, then log analytics.
                if (editorCtrl.CanRedo())
                {
                    ClosePopups();

                    editorCtrl.Redo();
                    _safetyViewModel.UpdateLayoutElementsVisibility(_safetyViewModel.AllSafetyLayouts.First(l => l.Name == _safetyViewModel.LayoutName));
                    _safetyViewModel.UpdateModelFromExistingDesign(false);
                    AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Editing", "Redo tapped", $"Redo tapped in {AppDefaults.AppType.Safety}"));

                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting safety app redo.");
            }
        }, () => !_isEditingText && (EditorControl?.EditorSurfaceInstance?.CanRedo() ?? false));
    private ICommand _redoCommand;

    /// <summary>
    /// Command to show the input types view
    /// </summary>
    public ICommand ShowInputTypesCommand =>
        _showInputTypesCommand ??= new AsyncCommand(async () =>
        {
            // Only acts when the preview area exists, is visible and currently holds a text input
            // view; in every other case the command does nothing.
            if (_previewAreaContentPresenter is not null && _previewAreaContentPresenter.IsVisible)
            {
                if (_previewAreaContentPresenter.Content is TextInputPreviewAreaView textInputPreviewArea)
                {
                    textInputPreviewArea.SetFocusToInput();
                }
            }
        },
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error showing the input types view."));
    private ICommand _showInputTypesCommand;

    /// <summary>
    /// Removes the directory from the path of the shared design file, leaving only the name.
    /// </summary>
    public string FileName => Path.GetFileName(LabelDesignFile.Instance.FileName);

    private bool IsAnimatingDrawer { get; set; }

    /// <summary>
    /// True for Connected and Warning. The printer connection event in the constructor raises
    /// PropertyChanged for this property.
    /// </summary>
    public bool CanPrint => PrinterStatusIconInstance.CurrentPrinterStatus is PrinterStatusDetailsModel.PrinterStatus.Connected or PrinterStatusDetailsModel.PrinterStatus.Warning;

    public LabelPartsDB.LabelPartInfo PartInfo => LabelDesignFile.Instance.PartInfo;

    /// <summary>
    /// Static, so it is shared by every page instance; the constructor sets it from the device
    /// orientation.
    /// </summary>
    public static bool DeviceIsLandscape { get; set; }

    public SafetyEditorPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // Makes the page its own binding source, which is how the XAML reaches the commands
        // declared above.
        BindingContext = this;

        // Sets the shared preview print offsets back to zero each time an editor page is built.
        RenderOverride.PreviewPrintOffsetX = 0;
        RenderOverride.PreviewPrintOffsetY = 0;

        DeviceIsLandscape = !Common.GetInstance<IDevice>().IsPortraitOrientation;

        // Saves the previous static value before forcing it to true; the change applies to every
        // TemplateTextShape.
        _oldUseRichTextEntityColorForHintText = TemplateTextShape.UseRichTextEntityColorForHintText;
        TemplateTextShape.UseRichTextEntityColorForHintText = true;

        // Same save-then-force pattern for the image shape colour flag.
        _oldCopyImageEntityColor = TemplateImageShape.CopyImageEntityColor;
        TemplateImageShape.CopyImageEntityColor = true;

        // EditorControl only exists after InitializeComponent, so the view model has to be created
        // after it.
        _safetyViewModel = new SafetyViewModel(EditorControl);

        EditorControl.EditorSurfaceInstance.IsRunningTemplate = true;
        // Editing on the surface is limited to these four shape types.
        EditorControl.EditorSurfaceInstance.SupportedEditableShapeTypes = new List<Type>() { typeof(TemplateTextShape), typeof(TemplateImageShape), typeof(RichTextShape), typeof(BarcodeShape) };

        _editorPageShapeTappedMessageHelper = new EditorPageShapeTappedMessageHelper(_editorPageShapeTappedMessageHelperCancellationTokenSource.Token);
        // The helper can raise its event away from the UI thread, so OnShapeTapped is moved onto
        // the main thread.
        _editorPageShapeTappedMessageHelper.ShapeTappedMessage += (s, e) => DeviceHelper.RunOnMainThreadAsync(() => OnShapeTapped(e.Item1, e.Item2));

        var printerStatusModel = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
        // Created hidden, showing cut, copies and print position options; its print and store
        // callbacks call back into this page.
        _printerStatusView = new PrinterStatusView(
            PrinterStatusView.PrintOptionsVisibility.CutOptions |
            PrinterStatusView.PrintOptionsVisibility.Copies |
            PrinterStatusView.PrintOptionsVisibility.PrintPosition,
            printerStatusModel,
            printButtonTapped: async () => await OnPrintButtonTapped(),
            storeTapped: async () => await OnStoreOnPrinter())
        {
            IsVisible = false,
        };

        // Keeps the toolbar icon and the CanPrint binding in line with the connection status
        // reported by the print view.
        _printerStatusView.ViewModel.PrinterConnectionStatusChangedEvent += (sender, status) =>
        {
            PrinterStatusIconInstance.CurrentPrinterStatus = status;
            OnPropertyChanged(nameof(CanPrint));
        };

        MainLayout.Children.Add(_printerStatusView);

        // Falls back to Disconnected when the view model has no status details yet.
        PrinterStatusIconInstance.CurrentPrinterStatus = _printerStatusView.ViewModel.PrinterStatusDetails?.CurrentStatus ?? PrinterStatusDetailsModel.PrinterStatus.Disconnected;
        PrinterStatusIconInstance.IconTapped = new AsyncCommand(ExpandPrinterStatusView,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error occurred while attempting to show the printer status view."));

        if (AppSettings.LabelSaveSetting == SaveSettingEnum.SaveSetting_Always)
        {
            // The timer keeps running for as long as PerformFileSaveOnTimer returns true.
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }

        HandleMessageSubscriptions(true);
    }

    /// <summary>
    /// Create a new safety label
    /// </summary>
    /// <param name="superTemplateFileName">the template to use to create this safety label</param>
    /// <param name="ribbonColor">the color of the back of the ribbon</param>
    /// <param name="yNumber">Part number of the label to create</param>
    /// <param name="promptToChooseAnotherPart">Prompt the choose another part dialog</param>
    public async Task CreateNewSafetyLabel(string superTemplateFileName, Color? ribbonColor, string yNumber, bool promptToChooseAnotherPart)
    {
        // A null ribbon colour becomes black, converted to the CymeNia colour type.
        _safetyViewModel.RibbonColor = ribbonColor ?? Colors.Black.ToCymeNiaColor();

        _promptToChooseAnotherPart = promptToChooseAnotherPart;

        // Do not call UpdateModelFromExistingDesign in here.  This model is empty.
        await _safetyViewModel.CreateNewSafetyLabel(superTemplateFileName, yNumber);
        // Read after _safetyViewModel.CreateNewSafetyLabel, which gives the new label its file name.
        _newDefaultFilename = FileName;
        _launchTemplateSelectionSetupOnCreateNew = true;

        // New labels pass their generated default filename to the save helper; OpenLabel builds
        // its helper without one.
        _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel, _newDefaultFilename);

        // PartInfo and FileName read the shared design file, which the view model has just
        // replaced, so bindings are told to refresh.
        OnPropertyChanged(nameof(PartInfo));
        OnPropertyChanged(nameof(FileName));
    }

    /// <summary>
    /// Open an existing safety label
    /// </summary>
    /// <param name="labelDesignFile">label design file from the serivce or local storage</param>
    /// <param name="localFilePath">full path name of the design file</param>
    public void OpenLabel(LabelDesignFile labelDesignFile, string localFilePath)
    {
        // The helper is created before the label loads so that autosave never finds it null.
        _saveFileHelper = new SaveFileHelper(_safetyViewModel.SaveLabel);
        _safetyViewModel.OpenLabel(labelDesignFile, localFilePath);
        _safetyViewModel.FileSaveNeeded = false; // Designs should open without any changes recorded
    }

    public string GetTemplateBasedOnPrinterAndPart(string printerName, string yNumber)
    {
        // Forwards to the view model without extra logic.
        return _safetyViewModel.GetTemplateBasedOnPrinterAndPart(printerName, yNumber);
    }

    /// <summary>
    /// Autosave tick. For example, if _continueFileSaveTimer is false at a tick,
    /// _fileSaveTimerStopped becomes true, the method returns false and the timer ends.
    /// </summary>
    private bool PerformFileSaveOnTimer()
    {
        // Returning false ends the dispatcher timer; ResumeFileSaveTimer starts it again.
        _fileSaveTimerStopped = !_continueFileSaveTimer;

        // No need to interrupt shape processing to proceed with file save
        if (_isEditingText || !_safetyViewModel.FileSaveNeeded)
        {
            // Skipped ticks still return the continue flag, so the timer keeps running.
            return _continueFileSaveTimer;
        }

        // Nothing is saved until the user has been asked for a filename for a new default-named
        // label; until then each tick just keeps the timer alive.
        if (_saveFileHelper.UserHasBeenPromptedForNewDefaultFilename)
        {
            // Save on background thread or we'll hang UI
            Task.Factory.StartNew(async () => await SaveLabel(false));
        }

        return _continueFileSaveTimer;
    }

    private void ResumeFileSaveTimer()
    {
        _continueFileSaveTimer = true;

        // A new timer starts only when the previous one has already ended. If the old timer is
        // still running, setting the flag is enough, and starting another would leave two timers
        // saving.
        if (_fileSaveTimerStopped)
        {
            _fileSaveTimerStopped = false;
            Dispatcher.StartTimer(TimeSpan.FromSeconds(5), PerformFileSaveOnTimer);
        }
    }

    private async Task OnSafetySetupTapped()
    {
        // The popup menu, scrim and slide views are cleared before setup opens, so no overlay
        // stays above the setup view.
        RemovePopupMenu();
        FullPageDarkScrim.IsVisible = false;

        await HideAllSlideViews();

        // UpdateModelFromExistingDesign prep for LayoutAwaitAnimations
        _safetyViewModel.UpdateModelFromExistingDesign(false);

        var setupView = new SafetySetupView(_safetyViewModel, EditorControl.EditorSurfaceInstance);
        // Both handlers are removed again in OnClosingLayoutSelectionAfterChoosingLayoutEvent once
        // a layout has been chosen.
        setupView.PartPickedEvent += OnPartPicked;
        setupView.ClosingLayoutSelectionAfterChoosingLayoutEvent += OnClosingLayoutSelectionAfterChoosingLayoutEvent;

        // Phones get setup as a full pushed page; tablets get it as a child of MainLayout over a
        // full-page scrim.
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            // Closing the phone setup page goes through OnGoHomeFromSetupPage, which also closes
            // the editor.
            var page = new SafetyLayoutPage(setupView)
            {
                CloseCommand = new AsyncCommand(OnGoHomeFromSetupPage, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when returning from safety setup to navigate home.")),
            };

            await Common.CustomNavigation.PushAsync(page);
        }
        else
        {
            // The scrim is turned back on after being hidden above, so it sits under the tablet
            // setup overlay.
            FullPageDarkScrim.IsVisible = true;
            MainLayout.Children.Add(setupView);

            PositionTabletLabelSetupView();
        }
    }

    private void OnClosingLayoutSelectionAfterChoosingLayoutEvent(object sender, EventArgs e)
    {
        // Removes the handlers only when the sender is a SafetySetupView, so that a reused or
        // later view does not fire them twice.
        if (sender is SafetySetupView setupView)
        {
            setupView.PartPickedEvent -= OnPartPicked;
            setupView.ClosingLayoutSelectionAfterChoosingLayoutEvent -= OnClosingLayoutSelectionAfterChoosingLayoutEvent;
        }


        // Runs only once per page, so just the first setup pass clears the unsaved-changes flag.
        if (_setFileSaveToNotNeededAfterInitialSetup)
        {
            _setFileSaveToNotNeededAfterInitialSetup = false;
            _safetyViewModel.FileSaveNeeded = false;
        }

        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            // The pop is not awaited; SafeFireAndForget logs any error it raises.
            Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when popping the safety setup page."));
        }
        else
        {
            // On tablets the setup view is an overlay on this page, so it is dismissed here rather
            // than popped.
            OnDismissTabletLabelSetupView();
        }
    }

    private async Task OnGoHomeFromSetupPage()
    {
        // The setup page is popped first, then OnClose runs for the editor itself.
        await Common.CustomNavigation.PopAsync();
        await OnClose();
    }
}
