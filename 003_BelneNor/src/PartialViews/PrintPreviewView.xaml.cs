/*
 * Shows a print preview of a label design and starts printing it, combining a cloned design, the
 * print options model and live printer status. ShowPrintPreview stores clones of the design and
 * part info, and later redisplays, color updates and DoPrint all work from those clones, leaving
 * the caller's objects unchanged. Any change to the options model rebuilds the preview by
 * restoring the first region and expanding it for print ranges, copies and collation, one rebuild
 * at a time. Printer status events recolor the preview, refresh CanPrint and constrain the cut
 * option. UnhookMessages drops the subscriptions made in the constructor.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.Converters;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using PE.Renderers;
using PE.Printing;
using PE.UDF;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.PartialViews
{
    public partial class PrintPreviewView : ContentView, IRefreshableView
    {
        #region Consts
        /// <summary>
        /// Lower bound of the copy count; the up and down commands and the popup result all clamp
        /// to the range 1 to 500.
        /// </summary>
        private const int _minNumberOfCopies = 1;
        private const int _maxNumberOfCopies = 500;
        #endregion Consts

        #region Private Member Variables
        private readonly PrinterStatusViewModel _printerStatusViewModel;
        private readonly PrinterStatusView _printerStatusView;
        /// <summary>
        /// Clone of the design given to ShowPrintPreview; each redisplay clones it again, so it
        /// keeps the unexpanded labels that copies and ranges are rebuilt from.
        /// </summary>
        private Design _savedDesign;
        /// <summary>
        /// When this is set, DoPrint displays it in Print draw mode with _printOffsetPartInfo
        /// instead of redisplaying the saved design.
        /// </summary>
        private Design _printOffsetDesign;
        private LabelPartInfo _labelPartInfo;
        private LabelPartInfo _printOffsetPartInfo;
        /// <summary>
        /// Inset of the corner marks from the label edge, 0.5 / 24, about 0.021.
        /// </summary>
        private const double _cornerMarginInches = 0.5 / 24;
        /// <summary>
        /// Length of each corner mark arm measured from the edge, 5 / 48, about 0.104, so each arm
        /// is about 0.083 long after the inset.
        /// </summary>
        private const double _cornerLengthInches = (double)5 / 48;
        private readonly PromptAtPrintPage _promptPrintPage;
        /// <summary>
        /// Holds one slot, so overlapping option changes rebuild the preview one after another
        /// instead of mutating the editor design at the same time.
        /// </summary>
        private readonly SemaphoreSlim _updatePreviewSemaphore = new SemaphoreSlim(initialCount: 1);

        /// <summary>
        /// Set by RefreshView on iOS only and consumed by the next OnSizeAllocated, which then
        /// redraws once.
        /// </summary>
        private bool _needsRefresh = false;
        /// <summary>
        /// Becomes true in ShowPrintPreview; until then printer color changes do not recolor the
        /// preview.
        /// </summary>
        private bool _showingPreview = false;
        private bool _showScrimWithOptions = false;
        private bool _wasShowingScrimBeforeAdjustingPrintOffsets = false;
        /// <summary>
        /// Guards the FinishDisplay polling timer so a second display request does not start a
        /// second timer while one is still waiting.
        /// </summary>
        private bool _isFinishDisplayRunning = false;
        #endregion Private Member Variables

        #region Events
        public event EventHandler ScrimTappedEvent;
        public EventHandler ClearFieldsEvent;
        #endregion Events

        #region Public Commands
        ICommand _copiesUpTapped;
        /// <summary>
        /// Adds one copy and clamps at 500, then rechecks the cut option because the copy count
        /// decides between end-of-job and never cutting on small labels.
        /// </summary>
        public ICommand CopiesUpTapped => _copiesUpTapped ??= new Command(() =>
        {
            Model.LabelCopies++;
            if (Model.LabelCopies > _maxNumberOfCopies)
            {
                Model.LabelCopies = _maxNumberOfCopies;
            }
            UpdateAvailableCutOptions();
        });

        ICommand _copiesDownTapped;
        /// <summary>
        /// Removes one copy and clamps at 1, then rechecks the cut option for the same reason as
        /// the up command.
        /// </summary>
        public ICommand CopiesDownTapped => _copiesDownTapped ??= new Command(() =>
        {
            Model.LabelCopies--;
            if (Model.LabelCopies < _minNumberOfCopies)
            {
                Model.LabelCopies = _minNumberOfCopies;
            }
            UpdateAvailableCutOptions();
        });

        ICommand _copiesTappedCommand;
        public ICommand CopiesTappedCommand => _copiesTappedCommand ??= new Command(OnCopiesTapped);

        ICommand _scrimTappedCommand;
        public ICommand ScrimTappedCommand => _scrimTappedCommand ??= new Command(() =>
        {
            ScrimTappedEvent?.Invoke(this, EventArgs.Empty);
        });

        ICommand _printCommand;
        /// <summary>
        /// Print failures thrown by the async handler are logged here rather than surfacing to the
        /// caller.
        /// </summary>
        public ICommand PrintCommand => _printCommand ??= new AsyncCommand(OnPrintButtonTapped, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error on print.");
        });

        #endregion

        string _cutOptionsText;
        public string CutOptionText
        {
            // Maps the view model's cut option to localized text; an option not listed leaves the
            // text computed on the previous read.
            get
            {
                switch (this.ViewModel.CutOption)
                {
                    case EndOfJobCutOption.Default:
                        _cutOptionsText = "PrintOptions_CuttingOptions_EndOfLabel".Localize();
                        break;
                    case EndOfJobCutOption.EndOfJob:
                        _cutOptionsText = "PrintCutOptions_EndOfJob".Localize();
                        break;
                    case EndOfJobCutOption.Never:
                        _cutOptionsText = "PrintCutOptions_Never".Localize();
                        break;
                    default:
                        break;
                }

                return _cutOptionsText;
            }
        }

        public string PrintPositionText
        {
            get
            {
                // Millimetres are shown as whole numbers and inches with three decimals, both as
                // an X, Y pair followed by the unit symbol.
                var adjustedPositionText = string.Empty;
                if (!AppSettings.IsUnitOfMeasureInInches)
                {
                    adjustedPositionText = $"{RenderOverride.PreviewPrintOffsetX.InchesToMM().Round(0)}, {RenderOverride.PreviewPrintOffsetY.InchesToMM().Round(0)} {"Shared_Millimeter_Symbol".Localize()}";
                }
                else
                {
                    adjustedPositionText = $"{RenderOverride.PreviewPrintOffsetX.Round(3)}, {RenderOverride.PreviewPrintOffsetY.Round(3)} {"Shared_Inch_Symbol".Localize()}";
                }
                return adjustedPositionText;
            }
        }

        public PrintOptionsViewModel ViewModel { get; set; }
        public PE.Printing.PrintOptions Model { get; set; }

        string _printRange;
        public string PrintRange
        {
            // Reads straight from the model's range string; the setter only records the value and
            // raises the change notice.
            get => Model.PrintRangeString;
            set
            {
                if (_printRange != value)
                {
                    _printRange = value;
                    OnPropertyChanged(nameof(PrintRange));
                }
            }
        }

        bool _isLabelTooSmallForEndOfLabelCutting = false;
        public bool IsLabelTooSmallForEndOfLabelCutting
        {
            get => _isLabelTooSmallForEndOfLabelCutting;
            set
            {
                if (_isLabelTooSmallForEndOfLabelCutting == value) return;
                _isLabelTooSmallForEndOfLabelCutting = value;
                OnPropertyChanged(nameof(IsLabelTooSmallForEndOfLabelCutting));
            }
        }

        /// <summary>
        /// Shortcut to the model's labels-to-print setting.
        /// </summary>
        private LabelsToPrint _labelsToPrint => Model.LabelsToPrint;

        bool _showOptions;
        public bool ShowOptions
        {
            get => _showOptions;
            // ShowScrim depends on this value, so both change notices are raised.
            set
            {
                if (_showOptions == value) return;
                _showOptions = value;
                OnPropertyChanged(nameof(ShowOptions));
                OnPropertyChanged(nameof(ShowScrim));
            }
        }

        /// <summary>
        /// The scrim shows only when the constructor allowed it and the options are currently
        /// shown.
        /// </summary>
        public bool ShowScrim => _showScrimWithOptions && ShowOptions;

        bool _isPromptAtPrint = false;
        public bool IsPromptAtPrint
        {
            get => _isPromptAtPrint;
            set
            {
                // Unlike the other setters, this one raises the change notice even when the value
                // is the same.
                _isPromptAtPrint = value;
                OnPropertyChanged(nameof(IsPromptAtPrint));
            }
        }

        /// <summary>
        /// True only for Connected or Warning; when the status details are null the pattern fails
        /// and printing is not allowed.
        /// </summary>
        public bool CanPrint => _printerStatusViewModel.PrinterStatusDetails?.CurrentStatus is
            PrinterStatusDetailsModel.PrinterStatus.Connected or
            PrinterStatusDetailsModel.PrinterStatus.Warning;

        public PrintPreviewView(PrintOptionsViewModel viewModel, PrinterStatusViewModel printerStatusViewModel, bool showOptions, bool showScrimWithOptions, PrinterStatusView printerStatusView = null, PromptAtPrintPage papPage = null)
        {
            // Set before InitializeComponent; BindingContext is assigned later, so this initial
            // notice reaches no bindings.
            ShowOptions = showOptions;

            _printerStatusViewModel = printerStatusViewModel;
            _showScrimWithOptions = showScrimWithOptions;

            // The status view is optional; DoPrint copies mirror, collation, cut option and a
            // changed copy count from it only when one was given.
            if (printerStatusView is not null)
            {
                _printerStatusView = printerStatusView;
            }

            InitializeComponent();
            // The preview is drawn without zoom margin or selection handles because nothing in it
            // is editable.
            EditorControlInstance.ZoomAllMargin = 0;
            EditorControlInstance.EditorSurfaceInstance.ShowSelectionVisuals = false;

            NavigationPage.SetHasNavigationBar(this, false);
            Model = viewModel.PrintOptions;
            ViewModel = viewModel;
            viewModel.PrintStatusChanged += ViewModel_PrintStatusChanged;
            _printerStatusViewModel.PropertyChanged += PrinterStatusViewModel_PropertyChanged;
            // The renderer's preview offsets are brought in line with the model's print
            // adjustments, so PrintPositionText and the preview reflect the saved offsets.
            if (RenderOverride.PreviewPrintOffsetX != Model.PrintAdjustmentHorizontal)
            {
                RenderOverride.PreviewPrintOffsetX = Model.PrintAdjustmentHorizontal;
            }

            if (RenderOverride.PreviewPrintOffsetY != Model.PrintAdjustmentVertical)
            {
                RenderOverride.PreviewPrintOffsetY = Model.PrintAdjustmentVertical;
            }

            // The XAML binds to this view's own properties and commands, not to the view model
            // directly.
            BindingContext = this;
            _promptPrintPage = papPage;
            // For a prompt-at-print design, the copy count stored in the design file replaces the
            // model's value.
            if (LabelDesignFile.Instance.IsPromptAtPrint())
            {
                Model.LabelCopies = LabelDesignFile.Instance.NumberLabelCopies;
            }

            // Runs before the model subscription so setting the initial cut option here does not
            // trigger a preview rebuild.
            SetCutOptionTextToAppSetting();
            Model.PropertyChanged += Model_PropertyChanged;
            // The snackbar for a failed display is shown on the main thread because the message
            // may arrive from any thread; UnhookMessages removes this registration.
            WeakReferenceMessenger.Default.Register<FailedToDisplayLabelMessage>(this, (recipient, message) =>
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Common.CustomNavigation.ShowSnackbarMessage("DisplayLabelFailedErrorMessage".Localize());
                });
            });
        }

        public async Task ScrollAsync()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Scrolls the preview back to its origin without animation.
                await scrlEditor.ScrollToAsync(0, 0, false);
            });
        }

        public void ShowPrintPreview(Design design, LabelPartInfo partInfo, bool matchZoneHeightForContinuousParts)
        {
            _showingPreview = true;
            // Clones are kept so trailer settings, color changes and copy expansion never touch
            // the caller's part info or design.
            _labelPartInfo = partInfo.Clone();
            _savedDesign = (Design)design.Clone();
            // The surface is switched to preview mode with no gap between labels before any
            // display happens.
            EditorControlInstance.EditorSurfaceInstance.LabelSurfaceVerticalSpacing = 0;
            EditorControlInstance.EditorSurfaceInstance.IsPrintPreview = true;
            EditorControlInstance.EditorSurfaceInstance.IsMatchZoneHeightForContinuousParts = matchZoneHeightForContinuousParts;
            foreach (var region in _savedDesign.Regions)
            {
                EditorControlInstance.EditorSurfaceInstance.ToggleBorderForEditableTemplateObjects(region, false);
                // In portrait output the trailer is suppressed when the app setting asks for it or
                // the region has a wiremarked zone; the value for the last region is the one kept.
                if (_labelPartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    var wiremarkZone = region.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.IsWiremarked);
                    _labelPartInfo.DontPrintTrailer = AppSettings.DontPrintTrailerKey || wiremarkZone != null;
                }
            }

            // Order matters: entities are locked first, the color update then redisplays the
            // locked clone and starts FinishDisplay, and the cut option is checked last with the
            // new part info.
            MarkEntitiesDoNotMove();
            UpdateLabelRibbonPreviewColors();
            UpdateAvailableCutOptions();
        }

        public void OnPrint()
        {
            // With a prompt-at-print page the page drives printing and is expected to call DoPrint
            // itself.
            if (_promptPrintPage != null)
            {
                _promptPrintPage.OnPrint();
            }
            else
            {
                DoPrint();
            }
        }

        public void DoPrint(string fileName = null)
        {
            // The editor's design was expanded for copies and ranges by UpdateDesignForPreview, so
            // it is reset to a fresh clone of the saved design before the print command runs.
            EditorControlInstance.EditorSurfaceInstance.LabelDesign = (Design)_savedDesign.Clone();
            EditorControlInstance.EditorSurfaceInstance.ActiveRegion = EditorControlInstance.EditorSurfaceInstance.LabelDesign.FirstSide;
            // A tear-off supply on a printer that cannot cut it forces never cutting, whatever the
            // user chose.
            if ((_printerStatusViewModel.SupplyIsTearoff && !_printerStatusViewModel.PrinterSupportsCuttingTearOffSupplies))
            {
                ViewModel.CutOption = EndOfJobCutOption.Never;
            }

            // A file name turns the job into storing the label on the printer under that name.
            if (fileName != null)
            {
                ViewModel.PrintOptions.StoreToPrinter = true;
                ViewModel.StoreOnPrinterFileName = fileName;
            }

            // The status view's copy count wins only when it differs and that view reports the
            // count was changed there.
            if (_printerStatusView is not null && _printerStatusView.PrintOptions.LabelCopies != ViewModel.PrintOptions.LabelCopies)
            {
                if (_printerStatusView.NumberOfCopiesChanged == true)
                {
                    ViewModel.PrintOptions.LabelCopies = _printerStatusView.PrintOptions.LabelCopies;
                }
            }

            // Mirror, collation and cut option come from the status view's PrintOptions when that
            // view is present.
            if (_printerStatusView is not null)
            {
                ViewModel.PrintOptions.MirrorPrint = _printerStatusView.PrintOptions.MirrorPrint;
                ViewModel.PrintOptions.Collate = _printerStatusView.PrintOptions.Collate;
                ViewModel.PrintOptions.EndOfJobCutOption = _printerStatusView.PrintOptions.EndOfJobCutOption;
            }

            // The print runs before the preview is rebuilt, so the job uses the design that was
            // just reset.
            ViewModel.PrintCommand.Execute(false);

            if (_printOffsetDesign is null)
            {
                // Date and time entities in the saved design are refreshed so the redisplayed
                // preview shows current values.
                _savedDesign.UpdateDateTimeEntities(_savedDesign.FirstSide);
                EditorControlInstance.EditorSurfaceInstance.DrawMode = DrawMode.Preview;
                // Display is posted to the main thread and its errors are only logged;
                // FinishDisplay then waits for the editor to have a size.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EditorControlInstance.EditorSurfaceInstance.Display((Design)_savedDesign.Clone(), _labelPartInfo);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to display the label.");
                    }
                });

                if (!_isFinishDisplayRunning)
                {
                    _isFinishDisplayRunning = true;
                    Dispatcher.StartTimer(TimeSpan.FromMilliseconds(70), FinishDisplay);
                }
            }
            else
            {
                // The print offset design is displayed in Print draw mode.
                EditorControlInstance.EditorSurfaceInstance.DrawMode = DrawMode.Print;
                EditorControlInstance.EditorSurfaceInstance.Display(_printOffsetDesign, _printOffsetPartInfo);
            }

            EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                // Analytics are logged only when the printer reports a severity; the event
                // combines severity and message title.
                if (string.IsNullOrEmpty(_printerStatusViewModel?.PrinterStatusDetails.RawSeverity))
                {
                    return;
                }

                var eventCategory = $"Printer {_printerStatusViewModel.PrinterStatusDetails.RawSeverity}";
                var eventAction = $"{_printerStatusViewModel.PrinterStatusDetails.RawSeverity}: {_printerStatusViewModel.PrinterStatusDetails.MessageTitle}";
                Common.Analytics?.LogEvent("Printer_Error", eventCategory, eventAction);
            });
        }

        public void UnhookMessages()
        {
            // Undoes every subscription made in the constructor; call it when the view is
            // discarded so the messenger and models no longer reach it.
            WeakReferenceMessenger.Default.Unregister<FailedToDisplayLabelMessage>(this);
            EditorControlInstance.HandleMessageSubscriptions(false);
            ViewModel.PrintStatusChanged -= ViewModel_PrintStatusChanged;
            _printerStatusViewModel.PropertyChanged -= PrinterStatusViewModel_PropertyChanged;
            Model.PropertyChanged -= Model_PropertyChanged;
        }

        public void RefreshView()
        {
            // Other platforms ignore this; on iOS the redraw is deferred to OnSizeAllocated, where
            // the size is correct.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                _needsRefresh = true;
            }
        }

        private async Task OnPrintButtonTapped()
        {
            // When the printer is not ready, a connection attempt is made and CanPrint is read
            // again, because a connection can succeed while the status still blocks printing.
            var canPrint = CanPrint;
            if (!canPrint)
            {
                canPrint = await PrinterConnectionHelper.ConnectToPrinter(null) && CanPrint;
            }

            if (canPrint)
            {
                OnPrint();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Call the refresh method in OnSizeAllocated on iOS only because that is when we get the correct measurement for pdf conversion.
            // On Android OnSizeAllocated gets called multiple times and the first time the size is incorrect.
            // It is called correctly on iOS using this method.
            if (_needsRefresh)
            {
                // The flag is cleared first so one RefreshView causes one redraw, not one per size
                // pass.
                _needsRefresh = false;
                EditorControlInstance?.EditorSurfaceInstance?.Draw(true);
            }
        }

        protected override Size ArrangeOverride(Rect bounds)
        {
            // Each PrintPreviewLayout inside the editor surface is arranged with this view's
            // bounds before the base arrange runs.
            foreach (var child in EditorControlInstance.EditorSurfaceInstance.Children)
            {
                if (child is PrintPreviewLayout layout)
                {
                    layout.ArrangeChildren(Bounds);
                }
            }

            return base.ArrangeOverride(bounds);
        }

        public override SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            // PrintPreviewLayout children are measured with the same constraints before the base
            // measurement.
            foreach (var child in EditorControlInstance.EditorSurfaceInstance.Children)
            {
                if (child is PrintPreviewLayout layout)
                {
                    layout.Measure(widthConstraint, heightConstraint, flags);
                }
            }

            return base.Measure(widthConstraint, heightConstraint, flags);
        }

        private void OnCopiesTapped()
        {
            // The popup is seeded with the current copy count, uses a numeric keyboard and hands
            // its result to CopiesDone.
            EntryInputViewModel vm = new("PrintOptions_CopiesText".Localize(), Model.LabelCopies.ToString(), CopiesDone,
                    Keyboard.Numeric, true, false, 3, false, true, null);
            vm.RequireInput = true;
            EntryInputPopup popupContent = new(vm);
            ShowUIOnMainThread(() =>
            {
                // In landscape the popup gets 25 units of horizontal padding; in both cases focus
                // is requested after the popup is opened.
                if (this.Width > this.Height)
                {
                    Common.CustomNavigation.OpenPopup(popupContent, new Thickness(25, 0));
                    MainThread.BeginInvokeOnMainThread(vm.SetFocus);
                }
                else
                {
                    Common.CustomNavigation.OpenPopup(popupContent);
                    MainThread.BeginInvokeOnMainThread(vm.SetFocus);
                }
            });
        }
        private void CopiesDone(string obj)
        {
            // Out-of-range input is clamped, so 0 becomes 1 and 750 becomes 500; the cut option is
            // then rechecked for the new count.
            Model.LabelCopies = Convert.ToInt32(obj);
            if (Model.LabelCopies < _minNumberOfCopies)
            {
                Model.LabelCopies = _minNumberOfCopies;
            }
            else if (Model.LabelCopies > _maxNumberOfCopies)
            {
                Model.LabelCopies = _maxNumberOfCopies;
            }

            UpdateAvailableCutOptions();
        }

        private void ViewModel_PrintStatusChanged(object sender, PrintJobStatusEventArgs e)
        {
            // Status events are handled on the main thread; exceptions inside are logged and not
            // rethrown to the view model.
            _ = DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                try
                {
                    switch (e.PrintJobStatus)
                    {
                        case PrintJobStatus.Printing:
                            await Common.CustomNavigation.ShowLoadingSpinner("PrintQueueStatus_Printing");
                            break;
                        // On success the snackbar is shown before the spinner is hidden, then
                        // listeners clear their fields, with null event args.
                        case PrintJobStatus.PrintingSucceeded:
                            await Common.CustomNavigation.ShowSnackbarMessage("PrintOptionsPage_SentToPrinter".Localize());
                            await Common.CustomNavigation.HideLoadingSpinner();
                            ClearFieldsEvent?.Invoke(this, null);
                            break;
                        // Failure handling is left to the printer status view model; statuses not
                        // listed here do nothing.
                        case PrintJobStatus.PrintingFailed:
                            await _printerStatusViewModel.HandlePrintFailureAsync(e);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Error occurred during printer status change.");
                }
            });
        }

        private void ShowUIOnMainThread(System.Action action)
        {
            _ = DeviceHelper.RunOnMainThreadAsync(() =>
            {
                action();
            });
        }

        bool FinishDisplay()
        {
            // Timer callback: returns true to keep polling until the editor has a real width,
            // which it reports as -1 before layout.
            if (this.EditorControlInstance.Width != -1)
            {
                _isFinishDisplayRunning = false;
                // Once sized, the design is expanded for copies and ranges, labels are shown, and
                // zoom is fitted on a second timer.
                UpdateDesignForPreview();
                this.EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();

                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(10), FinishZoomAll);
                return false;
            }

            return true;
        }

        bool FinishZoomAll()
        {
            // Polls until the surface content has a width; returning false stops the timer.
            if (this.EditorControlInstance.EditorSurfaceInstance.Content.Width != 0)
            {
                var width = this.EditorControlInstance.EditorSurfaceInstance.Content.Width;

                // For multi-column parts one label's width is multiplied by the columns per sheet
                // to get the full sheet width.
                if (this.EditorControlInstance.EditorSurfaceInstance.PartInfo.IsMultiColumn)
                {
                    width *= this.EditorControlInstance.EditorSurfaceInstance.PartInfo.ColumnsPerSheet;
                }

                var hasWidth = this.EditorControlInstance.Width;
                // Zooms out only when the content exceeds 80 percent of the editor width; for an
                // editor 1000 wide and content 1500 wide, 800 is less than 1500 and the factor is
                // 1000 / 1500 * 0.8, about 0.533.
                if (hasWidth * .8 < width)
                {
                    var factor = (hasWidth / width) * .8;
                    this.EditorControlInstance.ZoomTo(factor);
                }

                this.InvalidateLayout();
                return false;
            }

            return true;
        }

        private async Task UpdateViewForOptionsChange()
        {
            // The spinner is shown before waiting for the semaphore, so it covers any queued
            // rebuild as well.
            await Common.CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
            await _updatePreviewSemaphore.WaitAsync();
            // The design expansion runs on a worker thread; the labels are then shown and the
            // semaphore released before scrolling to the top.
            await Task.Run(() => UpdateDesignForPreview());
            EditorControlInstance.EditorSurfaceInstance.ShowLabelsInPrintPreview();
            _updatePreviewSemaphore.Release();
            await SetScrollToTop();
            await Common.CustomNavigation.HideLoadingSpinner();
        }

        private void UpdateDesignForPreview()
        {
            try
            {
                // Without a saved design, the editor's current design is cloned and kept;
                // otherwise the first region is restored from the saved copy so ranges and copies
                // are applied to a fresh region and never stack up over repeated rebuilds.
                if (_savedDesign == null)
                {
                    _savedDesign = (Design)EditorControlInstance.EditorSurfaceInstance.LabelDesign.Clone();
                }
                else
                {
                    EditorControlInstance.EditorSurfaceInstance.LabelDesign.Regions[0] = _savedDesign.Regions[0].Clone(true);
                    EditorControlInstance.EditorSurfaceInstance.ActiveRegion = EditorControlInstance.EditorSurfaceInstance.LabelDesign.Regions[0];
                }

                var activeRegion = EditorControlInstance.EditorSurfaceInstance.ActiveRegion;
                var labelCount = activeRegion.LabelContents.Count;

                // Print ranges are 1-based and inclusive; a range with StartLabel 2 and EndLabel 3
                // keeps indices 1 and 2, and overlapping ranges add each index once.
                if (Model.PrintRanges.Count > 0)
                {
                    List<int> labelNumbersToKeep = new List<int>();

                    foreach (var printRange in Model.PrintRanges)
                    {
                        for (int labelIndex = printRange.StartLabel - 1;
                            labelIndex < printRange.EndLabel;
                            labelIndex++)
                        {
                            if (!labelNumbersToKeep.Contains(labelIndex))
                            {
                                labelNumbersToKeep.Add(labelIndex);
                            }
                        }
                    }

                    // Labels are deleted from the highest index down so removing one does not
                    // shift the indices still to be checked.
                    for (int labelIndex = labelCount - 1; labelIndex >= 0; labelIndex--)
                    {
                        if (!labelNumbersToKeep.Contains(labelIndex))
                        {
                            activeRegion.DeleteLabel(labelIndex, false);
                        }
                    }
                }

                labelCount = activeRegion.LabelContents.Count;

                // Collated copies append whole passes after the originals: two labels A and B with
                // three copies become A B A B A B, each new label copying the entities and any
                // length override of its source.
                if (Model.Collate)
                {
                    int labelIndex = labelCount;
                    // With one copy neither loop body runs and the region is left as filtered.
                    for (int labelCopyIndex = 1; labelCopyIndex < Model.LabelCopies; labelCopyIndex++)
                    {
                        for (var i = 0; i < labelCount; i++)
                        {
                            activeRegion.CreateLabelContent(labelIndex);
                            foreach (var entity in activeRegion.LabelContents.Find(i).LabelEntities)
                            {
                                activeRegion.AddLabelEntity(entity, labelIndex);
                            }

                            if (activeRegion.LabelContents.Find(i).OverrideLabelLength is not null)
                            {
                                activeRegion.LabelContents.Find(labelIndex).OverrideLabelLength = activeRegion.LabelContents.Find(i).OverrideLabelLength;
                            }

                            labelIndex++;
                        }
                    }
                }
                else
                {
                    // Uncollated copies are inserted right after each label: A and B with three
                    // copies become A A A B B B. Each insert copies the label just before it, and
                    // the extra increment after the inner loop steps past the next original label.
                    int labelIndex = 1;
                    for (int i = 0; i < labelCount; i++)
                    {
                        for (var copyIndex = 1; copyIndex < Model.LabelCopies; copyIndex++)
                        {
                            activeRegion.InsertLabel(labelIndex);
                            foreach (var entity in activeRegion.LabelContents.Find(labelIndex - 1).LabelEntities)
                            {
                                activeRegion.AddLabelEntity(entity, labelIndex);
                            }

                            if (activeRegion.LabelContents.Find(labelIndex - 1).OverrideLabelLength is not null)
                            {
                                activeRegion.LabelContents.Find(labelIndex).OverrideLabelLength = activeRegion.LabelContents.Find(labelIndex - 1).OverrideLabelLength;
                            }

                            labelIndex++;
                        }

                        labelIndex++;
                    }
                }

                // After expansion, line mode text and label heights are recomputed for the new
                // label list; any failure is logged and the preview keeps whatever state it
                // reached.
                ViewModel.UpdateLinemodeTextForPrint(activeRegion);
                EditorControlInstance.EditorSurfaceInstance.LoadLabelHeights();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error attempting to update the design for print preview.");
            }
        }

        public async Task SetScrollToTop()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await scrlEditor.ScrollToAsync(0, 0, false);
            });
        }
        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            var scrollView = sender as ScrollView;
            // Passes the scroll offset and viewport size to the editor surface on every scroll.
            EditorControlInstance.EditorSurfaceInstance
                .UpdateOnScrollChanged(scrollView.ScrollX, scrollView.ScrollY, scrollView.Width, scrollView.Height);
        }

        private void PrinterStatusViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(PrinterStatusViewModel.RibbonColor):
                case nameof(PrinterStatusViewModel.ValidRibbon):
                case nameof(PrinterStatusViewModel.SupplyColorTop):
                case nameof(PrinterStatusViewModel.SupplyColorBottom):
                case nameof(PrinterStatusViewModel.PrinterStatusDetails):
                    // Colors are updated only once a preview exists; for a printer with Picl
                    // enabled a status details change does not recolor, and a ribbon validity
                    // change recolors without redisplaying.
                    if (_showingPreview == true)
                    {
                        if (AppSettings.SelectedPrinterInformation == null
                            || !AppSettings.SelectedPrinterInformation.IsPiclEnabled
                            || e.PropertyName != nameof(PrinterStatusViewModel.PrinterStatusDetails))
                        {
                            UpdateLabelRibbonPreviewColors(e.PropertyName != nameof(PrinterStatusViewModel.ValidRibbon));
                        }
                    }
                    // Every listed property can change whether printing is allowed, so CanPrint is
                    // re-announced even when no preview is shown.
                    OnPropertyChanged(nameof(CanPrint));
                    break;
                // Tear-off supply and cutting support decide whether never cutting is forced.
                case nameof(PrinterStatusViewModel.SupplyIsTearoff):
                case nameof(PrinterStatusViewModel.PrinterSupportsCuttingTearOffSupplies):
                    UpdateAvailableCutOptions();
                    break;
                default:
                    break;
            }
        }

        private async void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any model property change rebuilds the whole preview; the handler is async void, so
            // callers do not wait for it.
            await UpdateViewForOptionsChange();
        }

        private Design CreatePreviewDesign(LabelPartInfo partInfo)
        {
            var design = new Design();
            var region = new Region()
            {
                OwnerDesign = design,
                GenerateEmptyLabelContents = false
            };
            design.Regions.Add(region);

            // Part dimensions are divided by 10000 to get the units used by the bounding rectangle
            // and corner marks, so a height of 15000 becomes 1.5.
            var w = partInfo.Width / 10000d;
            var h = partInfo.Height / 10000d;
            double upperLeftY = 0;
            double upperLeftX = 0;
            // For continuous parts the first label's length override sets the height; without it,
            // parts with fewer than two zones get at least 2, so 1.5 becomes 2.
            if (partInfo.IsContinuous)
            {
                if (_savedDesign.Regions[0].LabelContents.Find(0).OverrideLabelLength is not null)
                {
                    h = _savedDesign.Regions[0].LabelContents.Find(0).OverrideLabelLength.Value / 10000d;
                }
                else if (partInfo.Zones.Count < 2)
                {
                    if (h < 2)
                        h = 2;
                }
            }

            // Landscape output swaps width and height so the marks and text follow the printed
            // orientation.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                var t = w;
                w = h;
                h = t;
            }

            // The text fills the whole label rectangle, centered, and both it and the corner marks
            // are colored blue and cannot be selected.
            var boundingRectangle = new System.Drawing.RectangleF((float)upperLeftX, (float)upperLeftY, (float)w, (float)h);
            UdfFont udfFont;
            udfFont = new CymeNia.UDF.UdfFont
            {
                Size = 14,
                Color = Color.FromRgb(0, 0, 0).ToCymeNiaColor(),
                FontFamily = AppSettings.SavedFontName,
            };

            var textEntity = MakeCoreEntities.CreateWrapRichText(region, boundingRectangle, udfFont, "ABC");
            textEntity.ForeColor = Microsoft.Maui.Graphics.Color.FromArgb("#FF1565C0").ToCymeNiaColor();
            textEntity.Value.TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;
            textEntity.Value.Paragraphs[0].TextAlignment = PE.UDF.Enumerations.TextAlignment.Center;
            textEntity.CanSelect = false;

            var poly = CreateCornerLines(w, h, region);
            poly.ForeColor = Microsoft.Maui.Graphics.Color.FromArgb("#FF1565C0").ToCymeNiaColor();

            region.AddLabelEntity(poly, 0);
            region.AddLabelEntity(textEntity, 0);

            // The preview label reuses the saved length override; failing that, a landscape
            // continuous part with fewer than two zones and a width of 2 or less gets a fixed
            // override of 20000.
            if (partInfo.IsContinuous)
            {
                if (_savedDesign.Regions[0].LabelContents.Find(0).OverrideLabelLength is not null)
                {
                    region.LabelContents.Find(0).OverrideLabelLength = _savedDesign.Regions[0].LabelContents.Find(0).OverrideLabelLength;
                }
                else if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape && partInfo.Zones.Count < 2)
                {
                    if (w <= 2)
                        region.LabelContents.Find(0).OverrideLabelLength = 20000;
                }
            }

            return design;
        }

        /// <summary>
        /// Builds four open L-shaped polylines, one per corner, each bending at the inset point;
        /// for a width of 2 the top right mark runs from about (1.896, 0.021) to (1.979, 0.021) and
        /// then to (1.979, 0.104).
        /// </summary>
        private PolyPolyLineEntity CreateCornerLines(double width, double height, Region region)
        {
            PolyLine polyline;
            var polylines = new System.Collections.Generic.List<PolyLine>();
            polyline = MakeCoreEntities.CreatePolyLine(new List<System.Drawing.PointF>()
            {
                new System.Drawing.PointF((float)_cornerMarginInches,  (float)_cornerLengthInches),
                new System.Drawing.PointF((float)_cornerMarginInches, (float)_cornerMarginInches),
                new System.Drawing.PointF((float)_cornerLengthInches, (float)_cornerMarginInches),
            });

            polyline.Closed = false;
            polylines.Add(polyline);

            polyline = MakeCoreEntities.CreatePolyLine(new List<System.Drawing.PointF>()
            {
                new System.Drawing.PointF((float)(width - _cornerLengthInches), (float)_cornerMarginInches),
                new System.Drawing.PointF((float)(width - _cornerMarginInches), (float)_cornerMarginInches),
                new System.Drawing.PointF((float)(width - _cornerMarginInches), (float)_cornerLengthInches),
            });

            polyline.Closed = false;
            polylines.Add(polyline);

            polyline = MakeCoreEntities.CreatePolyLine(new List<System.Drawing.PointF>()
            {
                new System.Drawing.PointF((float)(width - _cornerMarginInches), (float)(height - _cornerLengthInches)),
                new System.Drawing.PointF((float)(width - _cornerMarginInches), (float)(height - _cornerMarginInches)),
                new System.Drawing.PointF((float)(width - _cornerLengthInches), (float)(height - _cornerMarginInches)),
            });

            polyline.Closed = false;
            polylines.Add(polyline);

            polyline = MakeCoreEntities.CreatePolyLine(new List<System.Drawing.PointF>()
            {
                new System.Drawing.PointF((float)_cornerMarginInches, (float)(height - _cornerLengthInches)),
                new System.Drawing.PointF((float)_cornerMarginInches, (float)(height - _cornerMarginInches)),
                new System.Drawing.PointF((float)_cornerLengthInches, (float)(height - _cornerMarginInches)),
            });

            polyline.Closed = false;
            polylines.Add(polyline);

            // The four polylines are joined into one unselectable entity on the given region.
            var line = MakeCoreEntities.CreatePolyPoly(region, polylines);
            line.CanSelect = false;
            return line;
        }

        private void UpdateLabelRibbonPreviewColors(bool doRedisplay = true)
        {
            // Nothing happens until ShowPrintPreview has stored a design and part info.
            if (_savedDesign == null || _labelPartInfo == null || _printerStatusViewModel == null) return;
            if (_printerStatusViewModel.ValidSupply)
            {
                // The supply color becomes the label background only when the loaded supply
                // matches the design's part; a related part whose name equals the supply name
                // supplies the Y number.
                if (_labelPartInfo.MatchesPrinterPartName(_printerStatusViewModel.LabelPartInfo?.Name, out _))
                {
                    _savedDesign.FirstSide.BackColor = _printerStatusViewModel.SupplyColorTop.ToCymeNiaColor();
                    var yNumber = _printerStatusViewModel.LabelPartInfo?.RelatedParts
                        .FirstOrDefault(rp => rp.PartName.Equals(_printerStatusViewModel.SupplyName))?
                        .YNumber;
                    if (yNumber is not null)
                        _labelPartInfo.DefaultYNumber = yNumber;
                }
            }

            if (_printerStatusViewModel.ValidRibbon && _savedDesign is not null)
            {
                var newForeColor = _printerStatusViewModel.RibbonColor.ToCymeNiaColor();

                // Ribbon color is applied only on monochrome printers, to the defaults for new
                // objects and to every object in the saved design.
                if (AppSettings.SelectedPrinterInformation.PrinterData.ColorType == CymeNia.Common.ColorType.Monochrome)
                {
                    EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.ForeColor = newForeColor;
                    EditorControlInstance.EditorSurfaceInstance.GetDefaultProperties().LabelEntityProperties.BackColor = newForeColor;
                    EditorSurface.ChangeAllObjectsToColor(_savedDesign, newForeColor);
                }
            }

            if (doRedisplay)
            {
                // The redisplay uses a clone so the recolored saved design stays the source for
                // later rebuilds; FinishDisplay then completes layout and zoom.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EditorControlInstance.EditorSurfaceInstance.Display((Design)_savedDesign.Clone(), _labelPartInfo);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to display the label.");
                    }
                });
                if (!_isFinishDisplayRunning)
                {
                    _isFinishDisplayRunning = true;
                    Dispatcher.StartTimer(TimeSpan.FromMilliseconds(70), FinishDisplay);
                }
            }
        }

        private void UpdateAvailableCutOptions()
        {
            // A tear-off supply the printer cannot cut forces never cutting; otherwise the current
            // choice is checked against what the printer supports.
            if ((_printerStatusViewModel.SupplyIsTearoff && !_printerStatusViewModel.PrinterSupportsCuttingTearOffSupplies))
            {
                ViewModel.CutOption = EndOfJobCutOption.Never;
                OnPropertyChanged(nameof(CutOptionText));
            }
            else
            {
                SetCutOptionTextToAppSetting();
            }
        }

        private void SetCutOptionTextToAppSetting()
        {
            // Never cutting falls back to the default cut when the selected printer cannot skip
            // cutting; with no selected printer the choice is left alone.
            if (AppSettings.SelectedPrinterInformation is not null
                && ViewModel.CutOption == EndOfJobCutOption.Never
                && !AppSettings.SelectedPrinterInformation.PrinterData.SupportsNeverCutting)
            {
                ViewModel.CutOption = EndOfJobCutOption.Default;
                OnPropertyChanged(nameof(CutOptionText));
            }

            CheckIfTooSmallForEndOfLabelOrEndOfJobCutting();
        }

        private void CheckIfTooSmallForEndOfLabelOrEndOfJobCutting()
        {
            // When the label is too small to cut after each label, cutting at the end of the job
            // is chosen if the persisted option was default or end of job and the job has more
            // than one label or copy; one label printed once gets never cutting.
            if (Common.IsLabelTooSmallForEndOfLabelCutting(AppSettings.SelectedPrinterInformation, _labelPartInfo))
            {
                IsLabelTooSmallForEndOfLabelCutting = true;

                var persistedCutOption = LabelDesignFile.Instance.PersistedCutOption;
                if ((persistedCutOption == EndOfJobCutOption.Default || persistedCutOption == EndOfJobCutOption.EndOfJob)
                    && (LabelDesignFile.Instance.UdfDesign.Regions.FirstOrDefault()?.LabelContents.Count > 1
                        || ViewModel.PrintOptions.LabelCopies > 1))
                { ViewModel.CutOption = EndOfJobCutOption.EndOfJob; }
                else { ViewModel.CutOption = EndOfJobCutOption.Never; }

                OnPropertyChanged(nameof(CutOptionText));
            }
            else
            {
                IsLabelTooSmallForEndOfLabelCutting = false;
            }
        }

        private void MarkEntitiesDoNotMove()
        {
            // Every entity in every region is locked against moving and selection so the preview
            // cannot be edited; the union visits each region once.
            foreach (var region in _savedDesign.Regions.Union(_savedDesign.Regions))
            {
                foreach (var entity in region.LabelEntities.GetAllEntities())
                {
                    entity.CanMove = false;
                    entity.CanSelect = false;
                }
            }
        }
    }
}
