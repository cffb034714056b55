/*
 * Lets a user fill in the prompted fields of a label design and print it, all on one page. The
 * constructor builds a prompt list (content tab), a print preview tab and a hidden printer status
 * panel, and places them in MainLayout. On phones the two tabs go into a tab view; on other
 * devices they sit side by side in PaPGrid. Choosing a prompt raises content-tab events: text-like
 * prompts put an input view in the preview area, while image and pick-list prompts slide a picker
 * up from the bottom. ClosePopups tears this down, recomputes the combined template fields,
 * refreshes the preview and can advance to the next line-mode prompt. Printing first runs the
 * validation check and then the out-of-zone check, chained through finalAction callbacks. Message
 * handlers are registered in OnAppearing and removed in OnDisappearing or on exit.
 */
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.PlatformDependencies;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.DataValidation;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Color = Microsoft.Maui.Graphics.Color;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using SizeF = System.Drawing.SizeF;

namespace BelneNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptAtPrintPage
    {
        /// <summary>
        /// Height of the bottom slide view when it holds an ObjectPropertyView and
        /// lineOrShapeObject is false: 190 on Android and 230 elsewhere. It is read by
        /// CreateBottomSlideViewAndShow.
        /// </summary>
        private static readonly double _objectPropertiesExtendedHeightGraphicMode = DeviceInfo.Platform == DevicePlatform.Android ? 190 : 230;

        /// <summary>
        /// Same as above, but used when CreateBottomSlideViewAndShow is called with
        /// lineOrShapeObject set to true.
        /// </summary>
        private static readonly double _shapePropertiesExtendedHeightGraphicMode = DeviceInfo.Platform == DevicePlatform.Android ? 290 : 330;

        /// <summary>
        /// Created once in the constructor and added to MainLayout hidden. ExpandPrinterStatusView
        /// slides it in and CollapsePrinterStatusView hides it again.
        /// </summary>
        private readonly PrinterStatusView _printerStatusView;
        /// <summary>
        /// Preferred width of the status panel. OnSizeAllocated shrinks it on narrow layouts.
        /// </summary>
        private const double WidthOfPrinterStatusView = 312;
        /// <summary>
        /// Minimum gap left of the status panel. OnSizeAllocated keeps at least this much when the
        /// layout is too narrow for the full panel width.
        /// </summary>
        private const double DistanceOfExpandedControlFromRightEdge = 48;
        private PrintPreviewView _previewTab;
        private Design _design;
        private LabelPartInfo _part;
        private EditorSurface _editorSurface;
        private PromptAtPrintContentView _contentTab;
        /// <summary>
        /// Tag set on the bottom slide view so BottomSlideView can find it among MainLayout's
        /// children.
        /// </summary>
        private const string _bottomSlideViewStyleId = "BottomSlideView";
        /// <summary>
        /// Set to the picker view before CreateBottomSlideViewAndShow runs. HideAllSlideViews also
        /// stores the content it removes here and checks its type on the next hide.
        /// </summary>
        private View _bottomSlideViewContent;
        private NewSvgView _svgView;
        private View _originalFrameContent;
        private PickListView _pickListView;
        private TopBarInputTypeView _topBarInputTypeView;
        /// <summary>
        /// Holder for the input-type bar. A new one is created each time the bar is shown, and it
        /// is removed from MainLayout to hide the bar.
        /// </summary>
        private ContentView _floatingBarContentPresenter;
        private bool _previewAreaVisible;
        /// <summary>
        /// True only while a template image choice is being applied. It is passed to
        /// UpdateViewModel and then cleared straight away.
        /// </summary>
        private bool _imageSelected;
        private ICommand _printCommand;
        private ICommand _closeCommand;
        private ICommand _popupMenuBackgroundTappedCommand;
        private ICommand _showBottomSlideViewCommand;
        private ICommand _showInputTypesCommand;
        /// <summary>
        /// Last page size seen by OnSizeAllocated. Starting at 1 x 1 makes the first allocation of
        /// any other size run the layout code.
        /// </summary>
        private double _width = 1;
        private double _height = 1;

        public ICommand PrintCommand
        {
            // Created on first read and cached, so every binding gets the same command instance.
            get { return _printCommand ??= new Command(() => OnPrint()); }
        }

        public ICommand CloseCommand
        {
            get
            {
                // AsyncCommand sends exceptions to onException, which logs them instead of
                // throwing. With continueOnCapturedContext false, code after an await in OnClose
                // may resume off the UI thread.
                return _closeCommand ??= (new AsyncCommand(OnClose, onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when closing prompt at print page.");
                }, continueOnCapturedContext: false));
            }
        }

        public ICommand PopupMenuBackgroundTappedCommand
        {
            get
            {
                return _popupMenuBackgroundTappedCommand ??= (new AsyncCommand(ClosePopups, onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when closing popups.");
                }, continueOnCapturedContext: false));
            }
        }

        public IAsyncCommand<KeyValuePair<InputDataType, double>> ShowBottomSlideViewCommand
        {
            get
            {
                // Only a Scanner key opens anything (the scanner page). Every other input type is
                // ignored, and the double in the pair is not read.
                return (IAsyncCommand<KeyValuePair<InputDataType, double>>)(_showBottomSlideViewCommand ??= new AsyncCommand<KeyValuePair<InputDataType, double>>(async result =>
                {
                    if (result.Key == InputDataType.Scanner)
                    {
                        await ShowScannerPage();
                    }
                }, onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to show bottom slide view.");
                }, continueOnCapturedContext: false));
            }
        }

        public ICommand ShowInputTypesCommand
        {
            get
            {
                // Toggles the input-type bar: it is removed if already shown, otherwise created.
                // Whenever the preview area is visible and holds a text input, focus then goes
                // back to that input.
                return _showInputTypesCommand ??= new Command(() =>
                {
                    if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
                    {
                        MainLayout.Children.Remove(_floatingBarContentPresenter);
                    }
                    else
                    {
                        DisplayFloatingBarContent();
                    }

                    if (_contentTab.PreviewAreaView.IsVisible)
                    {
                        if (_contentTab.PreviewAreaView is TextInputPreviewAreaView textInputArea)
                        {
                            textInputArea.SetFocusToInput();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Printing is allowed straight away only in the Connected or Warning state. In any other
        /// state OnPrintButtonTapped first tries to connect.
        /// </summary>
        public bool CanPrint => PrinterStatusIconInstance.CurrentPrinterStatus == PrinterStatusDetailsModel.PrinterStatus.Connected || PrinterStatusIconInstance.CurrentPrinterStatus == PrinterStatusDetailsModel.PrinterStatus.Warning;

        public bool PreviewAreaVisible
        {
            get => _previewAreaVisible;
            // Also shows or hides every child of PreviewArea, so this flag and the children's
            // visibility never drift apart.
            private set 
            {
                _previewAreaVisible = value;
                OnPropertyChanged(nameof(PreviewAreaVisible));
                foreach (View child in PreviewArea.Children)
                {
                    child.IsVisible = value;
                }
            }
        }

        public bool IsAnimatingDrawer { get; private set; }
        public bool IsPhone { get; private set; }

        /// <summary>
        /// Looked up on each read instead of kept in a field. It returns null once
        /// HideAllSlideViews has removed the view from MainLayout.
        /// </summary>
        public ContentView BottomSlideView => MainLayout.Children.FirstOrDefault(x => ((View)x).StyleId == _bottomSlideViewStyleId) as ContentView;

        /// <summary>
        /// Prompt at page constructor
        /// </summary>
        public PromptAtPrintPage(PrintOptionsViewModel printOptionsViewModel, EditorSurface editorSurface)
        {
            IsPhone = DeviceInfo.Idiom == DeviceIdiom.Phone;
            InitializeComponent();
            _editorSurface = editorSurface;
            // Turns off selection visuals on the shared editor surface while this page uses it.
            // Shapes are still selected here to apply images and pick lists.
            editorSurface.ShowSelectionVisuals = false;
            NavigationPage.SetHasNavigationBar(this, false);
            var viewModel = new PrinterStatusViewModel(AppSettings.SelectedPrinterInformation);
            // The panel offers cut, copies, print position, collated and mirror options. Its print
            // button routes to OnPrintButtonTapped and its store-on-printer action to
            // HandleStoreOnPrinter.
            _printerStatusView = new PrinterStatusView(PrinterStatusView.PrintOptionsVisibility.CutOptions | PrinterStatusView.PrintOptionsVisibility.Copies | PrinterStatusView.PrintOptionsVisibility.PrintPosition | PrinterStatusView.PrintOptionsVisibility.Collated | PrinterStatusView.PrintOptionsVisibility.Mirror, viewModel, printPositionTapped: null, printButtonTapped: OnPrintButtonTapped, HandleStoreOnPrinter)
            {
                IsVisible = false,
            };
            // Each connection change updates the status icon and raises a change for CanPrint, so
            // bound controls are re-evaluated.
            _printerStatusView.ViewModel.PrinterConnectionStatusChangedEvent += (sender, status) =>
            {
                PrinterStatusIconInstance.CurrentPrinterStatus = status;
                OnPropertyChanged(nameof(CanPrint));
            };
            MainLayout.Children.Add(_printerStatusView);
            // Falls back to Disconnected when the view model has no status details yet.
            PrinterStatusIconInstance.CurrentPrinterStatus = _printerStatusView.ViewModel.PrinterStatusDetails?.CurrentStatus ?? PrinterStatusDetailsModel.PrinterStatus.Disconnected;
            PrinterStatusIconInstance.IconTapped = new AsyncCommand(ExpandPrinterStatusView, onException: ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error occurred while attempting to show the printer status view.");
            }, continueOnCapturedContext: false);
            // The page is its own binding context, so the XAML binds directly to the commands and
            // properties declared here.
            BindingContext = this;
            _topBarInputTypeView = new TopBarInputTypeView(ShowBottomSlideViewCommand, _editorSurface)
            {
                IsPromptAtPrint = true
            };
            // Combined template fields are recomputed before the content and preview tabs are
            // built from this surface.
            editorSurface.UpdateCombinedFieldsForTemplates();

            // These three events decide what opens next: a preview-area input, the image picker or
            // the pick list.
            _contentTab = new PromptAtPrintContentView(editorSurface, ShowInputTypesCommand);
            _contentTab.EntitySelectedEvent += ShowPreviewView;
            _contentTab.ImageSelectedEvent += ShowImageView;
            _contentTab.PicklistEntitySelectedEvent += ShowPickListPrompt;

            // ClearFieldsEvent points at ClearContentFields. That method only clears anything when
            // the status panel's clear-after-print option is on.
            _previewTab = new PrintPreviewView(printOptionsViewModel, viewModel, IsPhone, false, _printerStatusView, this)
            {
                IsPromptAtPrint = true,
                ClearFieldsEvent = ClearContentFields
            };
            _design = editorSurface.LabelDesign;
            _part = editorSurface.PartInfo;
            if (IsPhone)
            {
                // On phones the tab strip, content area, separator and selected tab all use the
                // app bar color. Only the text color (white or accent) marks the selected tab.
                TabViewInstance.TabsBackgroundColor = (Color)Application.Current.Resources["AppBarColor"];
                TabViewInstance.ContentViewColor = (Color)Application.Current.Resources["AppBarColor"];
                TabViewInstance.TabSeparatorColor = (Color)Application.Current.Resources["AppBarColor"];
                var tabSelectedTabColor = (Color)Application.Current.Resources["AppBarColor"];
                var inactiveTabTextColor = (Color)Application.Current.Resources["WhiteTextColor"];
                var selectedtabTextColor = (Color)Application.Current.Resources["AccentColor"];
                TabViewInstance.AddTabItem(Guid.NewGuid(), _contentTab, "PromptAtPrintContentTab", "PromptAtPrint_ContentTab".Localize(), inactiveTabTextColor, selectedtabTextColor,tabSelectedTabColor);
                TabViewInstance.AddTabItem(Guid.NewGuid(), _previewTab, "PromptAtPrintPreviewTab", "PromptAtPrint_PreviewTab".Localize(), inactiveTabTextColor, selectedtabTextColor,tabSelectedTabColor);
                // On phones the tabs live in TabViewInstance, so PaPGrid is made input-transparent
                // and does not take touches.
                PaPGrid.InputTransparent = true;
            }
            else
            {
                // Content goes in column 0 and the preview in column 1 of row 0.
                PaPGrid.Add(_contentTab, 0, 0);
                PaPGrid.Add(_previewTab, 1, 0);
            }

            _previewTab.ShowPrintPreview(_design, _part, true);
            // The scanner result handler is not removed in OnDisappearing. Pushing ScannerPage
            // makes this page disappear, and the result must still arrive when the scanner
            // returns.
            ScannerRegistration();
        }

        private void ScannerRegistration()
        {
            // WeakReferenceMessenger holds the recipient weakly, so this registration alone does
            // not keep the page alive.
            WeakReferenceMessenger.Default.Register<ResultScannedMessage>(this, (recipient, message) =>
            {
                OnReturnFromScanner(message.Value);
            });
        }

        private void DisplayFloatingBarContent()
        {
            // Removes any earlier bar so only one holder is ever in MainLayout.
            if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
            {
                MainLayout.Children.Remove(_floatingBarContentPresenter);
            }

            _floatingBarContentPresenter = new ContentView 
            { BackgroundColor = (Color)Application.Current.Resources["BottomSheetHeaderColor"], IsVisible = false } ;
            MainLayout.Children.Add(_floatingBarContentPresenter);
            AbsoluteLayout.SetLayoutFlags(_floatingBarContentPresenter, AbsoluteLayoutFlags.None);
            // Absolute, auto-sized placement 24 units from the left and 10 below the header plus
            // preview area. For example, a 60 high header and a 120 high preview area put the bar
            // at y = 190.
            AbsoluteLayout.SetLayoutBounds(_floatingBarContentPresenter, new Rect(24, BlueHeader.Height+_contentTab.PreviewAreaView.Height+10, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            _floatingBarContentPresenter.Content = _topBarInputTypeView;
            _floatingBarContentPresenter.IsVisible = true;
        }

        private void HideFloatingBar()
        {
            if (_floatingBarContentPresenter != null && MainLayout.Children.Contains(_floatingBarContentPresenter))
            {
                MainLayout.Children.Remove(_floatingBarContentPresenter);
            }
        }

        private void ShowPreviewView(object sender, EventArgs e)
        {
            if (sender is PromptAtPrintContentView promptAtPrintContentView)
            {
                // Sets the bar's input type from the selected entity before its preview view is
                // shown.
                _topBarInputTypeView.SetTextInputType(SerializedDataUtilities.GetInputDataType(_contentTab.ViewModel.Entity as IDataBoundEntity));
                ShowPreviewArea(promptAtPrintContentView.PreviewAreaView);
            }
        }

        private void RefreshPrintPreview(object sender, EventArgs e)
        {
            _previewTab.ShowPrintPreview(_design, _part, true);
        }

        private void RefreshPrintPreviewFromClearedEntity(PromptItemViewModel viewModel)
        {
            // A cleared group entity is a template image. Its shape is re-selected so the image
            // can be rebuilt from the now-cleared group data before the preview refresh.
            if (viewModel.Entity is GroupEntity groupEntity)
            {
                IShape selectedShape = _editorSurface.GetShapeOnCurrentLabelByEntityId(viewModel.ShapeId);
                _editorSurface.CurrentSelectedLabel.SelectShape((ShapeBase)selectedShape);
                if (_editorSurface.GetCurrentlySelectedShape() is TemplateImageShape templateImageShape)
                {
                    templateImageShape?.UpdateImage(_editorSurface.ActiveRegion, templateImageShape.BoundsInInches, groupEntity);
                }
            }

            _editorSurface.UpdateCombinedFieldsForTemplates();
            _previewTab.ShowPrintPreview(_design, _part, true);
            _contentTab.CheckListForErrors();
        }

        /// <summary>
        /// Runs on the main thread because it changes views. It closes any navigation popup, the
        /// status panel, scrims, keyboard focus, slide views and the preview area, and then resyncs
        /// the fields and preview with what was entered.
        /// </summary>
        private async Task ClosePopups()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Common.CustomNavigation.ClosePopupAsync();
                CollapsePrinterStatusView();
                PreviewAreaDarkScrim.IsVisible = false;
                PopupMenuBackground.IsVisible = false;
                PopupMenuBackground.Style = Application.Current.Resources["BoxViewTransparentBackgroundViewStyle"] as Style;
                if (_contentTab.PreviewAreaView is TextInputPreviewAreaView textInputView)
                {
                    textInputView.UnFocusToInput();
                }
                await HideAllSlideViews();
                PreviewAreaVisible = false;

                // Try to cleanup when area changes
                _editorSurface.UpdateCombinedFieldsForTemplates();
                RefreshPrintPreview(this, null);

                // Worked out before the shapes are deselected below. Line mode advances when the
                // surface is in line mode and the first region has selected entities, none of
                // which is the current prompt's entity.
                var currentEntity = _contentTab.ViewModel?.Entity;
                var isLineModeAdvancing = false;
                if (currentEntity != null)
                {
                    var otherEntities = _editorSurface.SelectionManager.GetSelectedEntities(_editorSurface.Regions.First());
                    isLineModeAdvancing = _editorSurface.IsLineMode && otherEntities.Any() && otherEntities.All(e => e != currentEntity);
                }

                // Unselect shape so that selection visuals do not persist for other prompts
                _editorSurface.CurrentSelectedLabel.DeselectAllShapes();
                // Passing null with the image flag updates the current prompt item after the area
                // closes. The flag is then cleared for the next prompt.
                _contentTab?.ViewModel?.UpdateViewModel(null, _imageSelected);
                _imageSelected = false;
                _contentTab.CheckListForErrors();
                if (isLineModeAdvancing)
                {
                    _contentTab.SelectNextLinemodePromptItem();
                }
                // The preview scroll is started but not awaited.
                _previewTab.ScrollAsync();
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs the layout only when the page size actually changes, because OnSizeAllocated
            // can be called repeatedly with the same size.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                // Example: MainLayout 1024 wide gives 1024 - 312 = 712, which is at least 48, so
                // the panel is 312 wide at x = 712. At 340 wide the gap would be 28, so the panel
                // becomes 292 wide at x = 48.
                var expandedStatusViewWidth = MainLayout.Width - WidthOfPrinterStatusView < DistanceOfExpandedControlFromRightEdge ? MainLayout.Width - DistanceOfExpandedControlFromRightEdge : WidthOfPrinterStatusView;
                AbsoluteLayout.SetLayoutFlags(_printerStatusView, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
                // X and width are absolute. Y and height are proportional, so the panel spans the
                // full height from the top.
                AbsoluteLayout.SetLayoutBounds(_printerStatusView, new Rect(MainLayout.Width - expandedStatusViewWidth, 0, expandedStatusViewWidth, 1));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered on every appearance and unregistered in OnDisappearing.
            // WeakReferenceMessenger throws if the same recipient registers the same message type
            // twice, so the two must stay paired.
            WeakReferenceMessenger.Default.Register<PromptAtPrintLinemodeNewlineEnteredMessage>(this, (recipient, message) =>
            {
                // A newline in line-mode input drops the keyboard and closes the area. ClosePopups
                // may then move on to the next line-mode prompt.
                HideKeyboard();
                _ = ClosePopups();
            });

            WeakReferenceMessenger.Default.Register<InputTextChangedMessage>(this, (recipient, message) =>
            {
                // On Android, the show text input keyboard button visibility can stay visible after the softkeyboard closes.
                HideFloatingBar();
            });

            WeakReferenceMessenger.Default.Register<EntityClearedMessage>(this, (recipient, message) =>
            {
                RefreshPrintPreviewFromClearedEntity(message.Value);
            });

            // Printer details are reloaded on a background task that is not awaited, so the page
            // shows without waiting for the printer.
            Task.Run(async () =>
            {
                // Reloading the printer info at this step due to possible state changes in the printer if a prompt sequence lasts for a while.
                await _printerStatusView.ViewModel.LoadPrinterInformation(AppSettings.SelectedPrinterInformation, true);
            });
        }

        private void HideKeyboard()
        {
            // Only a text input view in the preview area holds keyboard focus, so any other
            // content is left alone.
            if (PreviewArea.Children.FirstOrDefault() is TextInputPreviewAreaView textView)
            {
                textView.UnFocusToInput();
            }
        }

        private void OnReturnFromScanner(string resultText)
        {
            // Builds a new scanner-type input view for the current entity instead of reusing the
            // shown one. A null result still shows the view, just without filling in text.
            if (PropertyViewFactory.CreatePreviewAreaView(_contentTab?.ViewModel?.Entity, _editorSurface, ShowInputTypesCommand, changeInputDataType: InputDataType.Scanner) is TextInputPreviewAreaView textInputView)
            {
                if (resultText != null)
                {
                    textInputView.TextValue = resultText;
                }
                ShowPreviewArea(textInputView);
            }

            // Analytics are logged only for a real scan result. The details describe barcode
            // settings (density to 3 decimals) or text font settings (size rounded to 2 places).
            if (resultText != null)
            {
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    var eventDetails = string.Empty;
                    if (_contentTab?.ViewModel?.Entity is BarcodeEntity barcodeEntity)
                    {
                        eventDetails = $"ToB-S:{barcodeEntity.BarcodeType},D:{barcodeEntity.Density:F3},R:{barcodeEntity.Ratio},HR:{barcodeEntity.HumanReadableLocation},CD:{barcodeEntity.CheckDigitAlgorithm}";
                    }
                    else if (_contentTab?.ViewModel?.Entity is RichTextEntity richTextEntity)
                    {
                        eventDetails = $"ToT-F:{richTextEntity.Value.Font.FontFamily},S:{richTextEntity.Value.Font.Size.Round(2)},A:{richTextEntity.AutoFit}";
                    }
                    Common.Analytics?.LogEvent("Editing", "Barcode_Scanned", eventDetails);
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Mirrors the three registrations made in OnAppearing. The scanner result registration
            // stays in place.
            WeakReferenceMessenger.Default.Unregister<InputTextChangedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<PromptAtPrintLinemodeNewlineEnteredMessage>(this);
            WeakReferenceMessenger.Default.Unregister<EntityClearedMessage>(this);
            // Any snackbar message still showing is dismissed when the page disappears.
            Common.CustomNavigation.DismissSnackbarMessage();
        }

        private async Task OnPrintButtonTapped()
        {
            // When printing is not yet allowed, it tries to connect first. It prints only if the
            // connect call succeeds and the new status allows printing.
            if (CanPrint)
            {
                OnPrint();
            }
            else if (await PrinterConnectionHelper.ConnectToPrinter(null) && CanPrint)
            {
                OnPrint();
            }
        }

        private async Task HandleStoreOnPrinter()
        {
            // Closes the status panel first so the filename prompt is not covered by it.
            if (_printerStatusView.IsVisible)
            {
                CollapsePrinterStatusView();
            }
            await ShowStoreOnPrinterView();
        }

        public void OnPrint(string fileName = null, Action afterPrint = null)
        {
            // Zone problems get a dialog only when pre-print checking is on and the design is not
            // a template. Otherwise zone errors are still marked, but printing goes on at once.
            // Validation errors always get a dialog.
            var showLabelErrors = AppSettings.CheckForErrorsPrePrinting && !LabelDesignFile.Instance.IsTemplate;
            // The callbacks are nested so the zone check runs only after validation has passed,
            // and DoPrint (then afterPrint) runs only after the zone check has passed.
            CheckLabelsForValidationErrors(showErrorDialog: true, finalAction: () =>
            {
                CheckLabelsForOutOfZoneErrors(showErrorDialog: showLabelErrors, finalAction: () =>
                {
                    _previewTab.DoPrint(fileName);
                    afterPrint?.Invoke();
                });
            });
        }

        private async Task ProcessBarcodeReading()
        {
            // Picks the last text or barcode entity in the active region, in the order
            // GetAllEntities returns them, so auto-print starts only when that final field is
            // filled.
            var lastEntityInLabel = _editorSurface.ActiveRegion.LabelEntities.GetAllEntities()
                                                                            .Where(e => e is RichTextEntity || e is BarcodeEntity)
                                                                            .LastOrDefault();

            // An entity of any other type, or none at all, leaves hasValue false, so the preview
            // is just refreshed.
            var hasValue = false;
            if (lastEntityInLabel is RichTextEntity rte)
            {
                hasValue = !string.IsNullOrEmpty(rte.Value.Text);
            }

            if (lastEntityInLabel is BarcodeEntity be)
            {
                hasValue = !string.IsNullOrEmpty(be.Value);
            }

            // Auto-print needs all three: the last field has a value, it is the prompt being
            // edited, and the AutoPrint option is on.
            if (hasValue && lastEntityInLabel == _contentTab.ViewModel.Entity && _printerStatusView.PrintOptions.AutoPrint)
            {
                // The TaskCompletionSource is completed by afterPrint, so the lines after the
                // await run only once DoPrint has been called.
                var printed = new TaskCompletionSource();
                OnPrint(afterPrint: printed.SetResult);
                // After printing (once an error panel lets it go on), the fields are cleared (if
                // clear-after-print is on) and line-mode input starts again at the first prompt.
                await printed.Task;
                ClearContentFields(null, null);
                HideKeyboard();
                await ClosePopups();
                _contentTab.SelectFirstLinemodePromptItem();
            }
            else
            {
                // Without auto-print, the combined template fields and preview are simply
                // refreshed with the new value.
                _editorSurface.UpdateCombinedFieldsForTemplates();
                RefreshPrintPreview(this, null);
            }
        }

        private async Task ExpandPrinterStatusView()
        {
            try
            {
                // Other overlays are closed first so only the status panel and its dark background
                // remain.
                await HideAllSlideViews();
                this.HidePreviewArea();
                CollapsePrinterStatusView();
                // Raised to the top of MainLayout's z-order so it draws over the slide views and
                // the preview area.
                MainLayout.RaiseChild(_printerStatusView);
                // Starts one layout width off to the right, so TranslateTo(0, 0) slides it in over
                // 250 ms.
                _printerStatusView.TranslationX = MainLayout.Width;
                PopupMenuBackground.Style = Application.Current.Resources["BoxViewDarkBackgroundViewStyle"] as Style;
                PopupMenuBackground.IsVisible = true;
                _printerStatusView.IsVisible = true;
                await _printerStatusView.TranslateTo(0, 0, 250);
                
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    // Analytics are logged only when the status carries a severity, as "Printer
                    // <severity>" with its message title.
                    if (string.IsNullOrEmpty(_printerStatusView.ViewModel?.PrinterStatusDetails.RawSeverity))
                    {
                        return;
                    }
                    var eventCategory = $"Printer {_printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity}";
                    var eventDetails = $"{_printerStatusView.ViewModel.PrinterStatusDetails.RawSeverity}: {_printerStatusView.ViewModel.PrinterStatusDetails.MessageTitle}";
                    Common.Analytics?.LogEvent("Printer_Error", eventCategory, eventDetails);
                });

                // If not connected, try reconnecting
                if (_printerStatusView?.ViewModel?.PrinterStatusDetails?.CurrentStatus == PrinterStatusDetailsModel.PrinterStatus.Disconnected)
                {
                    _printerStatusView.ReconnectPrinterTappedCommand.Execute(null);
                }
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error occurred while attempting to layout printer status view.");
            }
        }

        private void CollapsePrinterStatusView()
        {
            // Hides the panel without any animation. The next expand resets its position before
            // sliding it in.
            _printerStatusView.IsVisible = false;
            PopupMenuBackground.IsVisible = false;
        }

        private async Task OnClose()
        {
            if (AppSettings.ShowTemplateWarning)
            {
                // With the template warning on, the primary button saves the inverse of "do not
                // show again", closes the popup and leaves. The secondary button only closes
                // popups and stays on the page.
                BasicPopupViewModel popupData = new BasicPopupViewModel();
                popupData.PrimaryButtonCommand = new AsyncCommand(async () =>
                {
                    AppSettings.ShowTemplateWarning = !popupData.DoNotShowWarningAgain;
                    await Common.CustomNavigation.ClosePopupAsync();
                    await ExitPapPage();
                },
                onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the template.");
                }, continueOnCapturedContext: false);

                popupData.SecondaryButtonCommand = new AsyncCommand(ClosePopups,
                onException: ex =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to close the template popup.");
                }, continueOnCapturedContext: false);

                var popupView = new CloseTemplateView(popupData);
                // Margins are 25 left, 100 top, 25 right and 50 bottom.
                await Common.CustomNavigation.OpenPopup(popupView, new Thickness(25, 100, 25, 50));
            }
            else
            {
                await ExitPapPage();
            }
        }

        private async Task ExitPapPage()
        {
            // Removes the message handler and content-tab event handlers before leaving, so this
            // page no longer reacts to them.
            WeakReferenceMessenger.Default.Unregister<InputTextChangedMessage>(this);
            _previewTab.UnhookMessages();
            _contentTab.EntitySelectedEvent -= ShowPreviewView;
            _contentTab.ImageSelectedEvent -= ShowImageView;
            _contentTab.PicklistEntitySelectedEvent -= ShowPickListPrompt;
            // The shared design file is reset before navigating back.
            LabelDesignFile.Instance.Reset();
            await Common.CustomNavigation.PopAsync(null, true);
        }

        private void ShowPreviewArea(View contentOfPreviewArea)
        {
            var previewAreaBase = PreviewArea.Children.FirstOrDefault() as InputPreviewAreaBase;
            // Compares the old and new content types. Replacing a text input with a
            // MultiActionView passes true, while replacing one text input with another passes
            // false.
            var isTypeChanging = PreviewArea?.Children.FirstOrDefault()?.GetType() != contentOfPreviewArea?.GetType();
            previewAreaBase?.Cleanup(isTypeChanging);
            PreviewArea.Children.Clear();
            PreviewArea.Children.Add(contentOfPreviewArea);
            PreviewAreaVisible = true;
            PreviewAreaDarkScrim.IsVisible = true;

            if (PreviewArea.Children.FirstOrDefault() is TextInputPreviewAreaView textView)
            {
                textView?.SetFocusToInput();

                // A TextChangedEventArgs completion goes to the barcode and auto-print path. Any
                // other completion closes the area like a tap outside it.
                textView.EntryCompletedEvent += async (s, e) =>
                {
                    if (e is TextChangedEventArgs)
                    {
                        _ = ProcessBarcodeReading();
                    }
                    else
                    {
                        this.HidePreviewArea();
                        await ClosePopups();
                    }
                };
            }
        }

        /// <summary>
        /// labelNum of -1 checks every label in the first region. Any other value checks only the
        /// label with that number, and nothing if none matches. It returns whether any validator
        /// failed.
        /// </summary>
        private async Task<bool> CheckLabelsForValidationErrors(int labelNum = -1, bool showErrorDialog = false, Action finalAction = null)
        {
            bool hasValidationErrors = false;
            var labelContents = new LabelContentCollection();

            var region = LabelDesignFile.Instance.UdfDesign.Regions.First();
            if (labelNum == -1)
            {
                labelContents = region.LabelContents;
            }
            else
            {
                var labelContent = region.LabelContents.FirstOrDefault(t => t.LabelNumber == labelNum);
                if (labelContent != null)
                {
                    labelContents.Add(labelContent);
                }
            }

            var viewModel = new LabelErrorHandlerViewModel();
            var validationMessages = new List<ValidationErrorType>();

            // Without data validation objects no entity is checked, so no label is listed and
            // finalAction runs at once.
            if (LabelDesignFile.Instance.HasDataValidationObjects)
            {
                foreach (var labelContent in labelContents)
                {
                    foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities())
                    {
                        // Each entity's error flag is reset and then set again by any failing
                        // validator. Earlier results therefore never linger.
                        entity.HasError = false;
                        var validators = entity.GetValidationsForEntity();
                        foreach (var validator in validators)
                        {
                            try
                            {
                                if (!validator.IsValid(out IList<ValidationErrorType> validationErrors))
                                {
                                    entity.HasError = true;
                                    hasValidationErrors = true;
                                    // Without a dialog no messages are needed. The first failing
                                    // validator is enough to mark the entity, so its remaining
                                    // validators are skipped.
                                    if (!showErrorDialog)
                                    {
                                        break;
                                    }
                                    // Union keeps each error type once across all entities and
                                    // labels.
                                    validationMessages = validationMessages.Union(validationErrors).ToList();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A validator that throws is logged and counted as passing, so one
                                // broken rule does not block printing.
                                ProxyLogger.Instance.Error(GetType(), ex, "An error was caught while attempting to perform data validation and will be ignored.");
                            }
                        }
                    }

                    // Only a label with an entity that failed a rule is listed in the dialog.
                    if (labelContent.LabelEntities.GetNonContainerEntities().Any(t => t.HasError))
                    {
                        // The key is the one-based label number (LabelNumber 0 shows as "1"). The
                        // action hides the panel, closes popups and, on phones, returns to the
                        // content tab. It returns false.
                        viewModel.ObjectCollection.Add(new KeyValuePair<string, Func<bool>>((labelContent.LabelNumber + 1).ToString(), () =>
                        {
                            HidePreviewArea();
                            _ = ClosePopups();
                            if (IsPhone)
                            {
                                TabViewInstance.ChangeTab(_contentTab);
                            }
                            return false;
                        }));
                    }
                }
            }

            viewModel.FinalAction = finalAction;
            viewModel.CanHandleError = true;
            viewModel.ShowValidationErrorMessages = true;

            // When no dialog is wanted, or no label is listed, the chain goes on to finalAction
            // immediately.
            if (!showErrorDialog)
            {
                finalAction?.Invoke();
                return hasValidationErrors;
            }

            if (viewModel.ObjectCollection.Count == 0)
            {
                finalAction?.Invoke();
                return hasValidationErrors;
            }

            async void fixError()
            {
                // Shows the next label that still has an error and lets the panel handle errors
                // again.
                await this.SelectNextLabelWithError();
                viewModel.CanHandleError = true;
            }

            viewModel.FixAndMoveNext = fixError;
            viewModel.DismissAction = this.HidePreviewArea;
            viewModel.FinalAction = finalAction;
            viewModel.CanHandleError = true;
            viewModel.ShowValidationErrorMessages = true;

            // Example: MinimumCharError and NumericError produce the localized invalid-entry text,
            // then "too short, not numeric" joined by ", " and a final period. Error types without
            // a case add no text.
            if (hasValidationErrors && showErrorDialog)
            {
                var message = new List<string>(validationMessages.Count);
                var distinctMessages = validationMessages.Distinct();
                foreach (var distinctMessage in distinctMessages)
                {
                    switch (distinctMessage)
                    {
                        case ValidationErrorType.MinimumCharError:
                            message.Add("DataValidation_TooShort".Localize());
                            break;
                        case ValidationErrorType.MaximumCharError:
                            message.Add("DataValidation_TooLong".Localize());
                            break;
                        case ValidationErrorType.AlphaNumericError:
                            message.Add("DataValidation_NotAlphaNumeric".Localize());
                            break;
                        case ValidationErrorType.NumericError:
                            message.Add("DataValidation_NotNumeric".Localize());
                            break;
                        case ValidationErrorType.AlphabeticError:
                            message.Add("DataValidation_NotAlphabetic".Localize());
                            break;
                        case ValidationErrorType.DoesNotMatchMaskError:
                        case ValidationErrorType.DoesNotMeetMaskLengthError:
                            message.Add("DataValidation_NotMatchPattern".Localize());
                            break;
                    }
                } 
                viewModel.ValidationMessageText = "DataValidation_InvalidEntry".Localize() + " " + string.Join(", ", message) + ".";
                // Popups and selection are cleared before the error panel takes the preview area.
                await ClosePopups();
            }
            // Only the fourth action, labeled OK, is shown. The first three actions are hidden.
            viewModel.FourthActionText = "OK".Localize();
            viewModel.IsFirstActionVisible = false;
            viewModel.IsSecondActionVisible = false;
            viewModel.IsThirdActionVisible = false;
            var multis = new MultiActionView(viewModel);
            ShowPreviewArea(multis);

            return hasValidationErrors;
        }
        /// <summary>
        /// Marks entities that fall outside the label's printable zones. Labels with such entities
        /// are listed with a fix function. The panel is shown only when showErrorDialog is set and
        /// at least one label is listed.
        /// </summary>
        private async Task CheckLabelsForOutOfZoneErrors(int labelNum = -1, bool showErrorDialog = false, Action finalAction = null)
        {
            var labelContents = new LabelContentCollection();

            var region = LabelDesignFile.Instance.UdfDesign.Regions.First();
            if (labelNum == -1)
            {
                labelContents = region.LabelContents;
            }
            else
            {
                var labelContent = region.LabelContents.FirstOrDefault(t => t.LabelNumber == labelNum);
                if (labelContent != null)
                {
                    labelContents.Add(labelContent);
                }
            }

            var viewModel = new LabelErrorHandlerViewModel();
            Func<bool> fixErrors;
            foreach (var labelContent in labelContents)
            {
                // Printable zones are computed per label, with preprinted graphics taken into
                // account. Preprinted graphic entities themselves are skipped below.
                var printableZoneBoundsInInches = LabelDesignFile.Instance.PartInfo.GetPrintableZoneBoundsInInchesForLabelContentRectangleF(considerPreprintedGraphics: true, labelContent: labelContent);

                var entities = labelContent.LabelEntities.GetNonContainerEntities().Where(e => !e.IsPreprintedGraphic());
                foreach (EntityBase entity in entities)
                {
                    // Sorts the ZoneBounds by the ones closest to the center of the entity. 
                    var sortedZoneBounds = entity.SortZonesByClosestCenterToEntityCenter(printableZoneBoundsInInches);
                    foreach (var zone in sortedZoneBounds)
                    {
                        // Each zone re-runs the bounds check. The loop stops at the first zone
                        // that holds the entity, so HasError ends up true only when no zone fits
                        // it.
                        entity.CheckIfEntityHasBoundsError(_editorSurface, zone);
                        if (!entity.HasError)
                        {
                            break;
                        }
                    }
                }

                var hasError = labelContent.LabelEntities.GetNonContainerEntities().Where(t => t.HasError).ToList();

                if (hasError.Count > 0)
                {
                    // Fixes the erroring entities on this one label, redraws its shapes if it is
                    // the label on screen, and returns true once no entity on it has an error.
                    fixErrors = () =>
                    {
                        var hasErrors = FixErrorsForEntitiesOnLabel(labelContent, printableZoneBoundsInInches);

                        if (_editorSurface.CurrentSelectedLabelNumber == labelContent.LabelNumber)
                        {
                            _editorSurface.CurrentSelectedLabel?.RefreshLabelShapes();
                        }

                        return hasErrors;
                    };
                    // Keyed by the one-based label number, like the validation list.
                    viewModel.ObjectCollection.Add(new KeyValuePair<string, Func<bool>>((labelContent.LabelNumber + 1).ToString(), fixErrors));
                    if (_editorSurface.CurrentSelectedLabelNumber == labelContent.LabelNumber)
                    {
                        // The label on screen is redrawn so the shapes with errors show right
                        // away.
                        _editorSurface.CurrentSelectedLabel?.Draw(true);
                    }
                }
            }
           
            if (!showErrorDialog)
            {
                finalAction?.Invoke();
                return;
            }

            if (viewModel.ObjectCollection.Count == 0)
            {
                finalAction?.Invoke();
                return;
            }
            await ClosePopups();

            async void fixError()
            {
                await this.SelectNextLabelWithError();
                // Re-enables error handling and the third action after moving to the next label
                // with errors.
                viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;
            }
            async void ignoreSingle()
            {
                // Clears the flags on every entity of the first label that still has an error,
                // then moves on. The next label with errors is shown.
                var contentWithError = LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents.FirstOrDefault(t => t.LabelEntities.GetNonContainerEntities().Any(y => y.HasError));
                if (contentWithError != null)
                {
                    foreach (EntityBase entity in contentWithError.LabelEntities)
                    {
                        entity.HasError = false;
                    }
                }
                await this.SelectNextLabelWithError();
                viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;
            }

            viewModel.FixAndMoveNext = fixError;
            viewModel.DismissAction = this.HidePreviewArea;
            viewModel.IgnoreSingleAction = ignoreSingle;
            viewModel.IgnoreAllAction = () =>
            {
                // Clears the error flag on every non-container entity of the first region.
                EntityBase[] entities = LabelDesignFile.Instance.UdfDesign.Regions.First().LabelEntities.GetNonContainerEntities().Where(e => true).ToArray();
                foreach (EntityBase entity in entities)
                {
                    entity.HasError = false;
                }
            };
            void fixAll()
            {
                // Re-runs this whole check with the same arguments, so the panel is rebuilt from
                // the current error flags.
                _ = CheckLabelsForOutOfZoneErrors(labelNum, showErrorDialog, finalAction);
            }
            viewModel.FixAllAction = fixAll;
            viewModel.FinalAction = finalAction;
            viewModel.CanHandleError = viewModel.IsThirdActionVisible = true;
            // With only one label listed, the first and third actions are hidden.
            if (viewModel.ObjectCollection.Count == 1)
            {
                viewModel.IsFirstActionVisible = false;
                viewModel.IsThirdActionVisible = false;
            }

            var multis = new MultiActionView(viewModel);
            ShowPreviewArea(multis);
            // Refreshes the prompt list so it shows which prompts now have errors.
            _contentTab.CheckListForErrors();
        }

        private bool FixErrorsForEntitiesOnLabel(LabelContent labelContent, IList<RectangleF> printableZoneBoundsInInches)
        {
            // Only entities already marked by the zone check are adjusted. The return value is
            // true when none remain marked.
            var entities = labelContent.LabelEntities.GetNonContainerEntities().Where(e => e.HasError);
            foreach (EntityBase entity in entities)
            {
                // An entity in a zone container may only be fixed within its parent's zone. The
                // caller's list is left as it is for the other entities and later fixes.
                var entityZoneBoundsInInches = printableZoneBoundsInInches;
                if (entity.Parent is ZoneContainerEntity parent)
                {
                    // Replaces the list with a single-element list holding the parent's zone.
                    entityZoneBoundsInInches = [parent.ZoneBounds];
                }

                // Sorts the ZoneBounds by the ones closest to the center of the entity.
                var sortedZoneBounds = entity.SortZonesByClosestCenterToEntityCenter(entityZoneBoundsInInches);
                foreach (var zone in sortedZoneBounds)
                {
                    // Parent entities with children won't be rotated, so only fix the position for these after fixing the bounds
                    if (!(entity.Parent is ZoneContainerEntity))
                    {
                        FixEntityPositionAndRunErrorCheck(entity, zone);
                    }

                    FixEntityBoundsAndRunErrorCheck(entity, zone);

                    // Parent entities with children may need to have their position fixed after the bounds fix 
                    if (entity.HasError && !(entity.Parent is ZoneContainerEntity))
                    {
                        FixEntityPositionAndRunErrorCheck(entity, zone);
                    }

                    // Stop looking at other ZoneBounds if there isn't an error with the current ZoneBound
                    if (!entity.HasError)
                    {
                        break;
                    }
                }
            }
            // Recomputed over all non-container entities of the label, not just the ones adjusted
            // above.
            var resultOfFix = !labelContent.LabelEntities.GetNonContainerEntities().Any(t => t.HasError);

            RefreshPrintPreview(this, null);
            return resultOfFix;
        }
        
        private async Task SelectNextLabelWithError()
        {
            await DeviceHelper.RunOnMainThreadAsync(() =>
            {
                // Takes the first label, in LabelContents order, that has an entity with an error.
                var nextContent = LabelDesignFile.Instance.UdfDesign.Regions.First().LabelContents.FirstOrDefault(t => t.LabelEntities.GetNonContainerEntities().Any(y => y.HasError));
                if (nextContent != null)
                {
                    var nextLabel = nextContent.LabelNumber + 1;
                    // Adding 1 and subtracting 1 cancel out, so the label shown is the one whose
                    // LabelNumber is nextContent.LabelNumber.
                    _editorSurface.ShowLabelInSingleView(nextLabel - 1);
                    _editorSurface.CurrentSelectedLabel?.RefreshLabelShapes();
                }
            });
        }

        // This will fix one entity's bounds so that they are inside of the ZoneBounds
        private void FixEntityBoundsAndRunErrorCheck(EntityBase entity, RectangleF printableZoneBoundsInInches)
        {
            // Entities with no renderer are left unchanged.
            var renderer = RendererFactory.GetRenderer(entity.TypeId);
            if (renderer == null)
            {
                return;
            }
            if (entity.Parent is ZoneContainerEntity parent)
            {
                // Children of a zone container are compared by their measured minimum size
                // converted to inches. Other entities are compared by their own width and height.
                var parentMinimumBounds = renderer.Measure(entity).DotsToInches();
                if (parentMinimumBounds.Width <= printableZoneBoundsInInches.Width && parentMinimumBounds.Height <= printableZoneBoundsInInches.Height)
                {
                    return;
                }
            }
            else if (entity.Width <= printableZoneBoundsInInches.Width && entity.Height <= printableZoneBoundsInInches.Height)
            {
                return;
            }

            if (entity is RichTextEntity richTextEntity)
            {
                var isWrapText = richTextEntity.IsWrapText;
                var autofit = richTextEntity.AutoFit;
                // Wrap and autofit are forced on so the engine can fit the text into the new box.
                // The original settings are restored right after.
                richTextEntity.IsWrapText = true;
                richTextEntity.AutoFit = true;

                // Temporarily resize the box to fit the size of the ZoneBounds
                // This allows the autofit to handle resizing the box and the text to the correct size
                richTextEntity.SetBounds(new RectangleF(richTextEntity.Position, new SizeF((float)printableZoneBoundsInInches.Width, (float)Math.Min(printableZoneBoundsInInches.Height, richTextEntity.Height))));
                var targetBounds = richTextEntity.GetRotatedBoundsInInches().InchesToDots();
                AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(richTextEntity, richTextEntity.Value, new SizeF(targetBounds.Width, targetBounds.Height), false);
                richTextEntity.IsWrapText = isWrapText;
                richTextEntity.AutoFit = autofit;
                entity.CheckIfEntityHasBoundsError(_editorSurface, printableZoneBoundsInInches);
            }
            else if (entity is BarcodeEntity barcodeEntity)
            {
                var originalDensity = barcodeEntity.Density;
                var targetBounds = new RectangleF(0, 0, printableZoneBoundsInInches.Width, printableZoneBoundsInInches.Height).InchesToDots();
                // Lowers density in 0.001 steps from the current value and stops at the first one
                // whose measured size fits the zone in dots. If none fits, the last density tried
                // stays.
                for (double density = originalDensity; density >= 0.001; density -= 0.001)
                {
                    barcodeEntity.Density = density;
                    BarcodeShape.UpdateLabelEntitySize(barcodeEntity, (BarcodeRenderer)renderer);
                    var newBounds = renderer.Measure(barcodeEntity);
                    var size = new RectangleF(0, 0, newBounds.Width, newBounds.Height);
                    if (targetBounds.Contains(size))
                    {
                        return;
                    }
                }
            }
            else
            {
                //Calculate a ratio for resizing that will fit the width and the height bounds with the same ratio
                double resizeRatio;
                // The ratio is taken against the zone's shorter side. For a 2 x 1 inch zone and a
                // 4 x 1.5 inch entity, the ratio is 1 / 1.5 ≈ 0.667, which gives 2.667 x 1.
                if (printableZoneBoundsInInches.Width <= printableZoneBoundsInInches.Height)
                {
                    resizeRatio = printableZoneBoundsInInches.Width / entity.Width;
                }
                else
                {
                    resizeRatio = printableZoneBoundsInInches.Height / entity.Height;
                }
                if (resizeRatio != 1)
                {
                    entity.Resize(resizeRatio, resizeRatio);
                }

                // Extra check if one of the width or height is still out of bounds
                resizeRatio = 1;
                if (entity.Width > printableZoneBoundsInInches.Width)
                {
                    resizeRatio = printableZoneBoundsInInches.Width / entity.Width;
                }
                else if (entity.Height > printableZoneBoundsInInches.Height)
                {
                    resizeRatio = printableZoneBoundsInInches.Height / entity.Height;
                }

                if (resizeRatio != 1)
                {
                    entity.Resize(resizeRatio, resizeRatio);
                }
            }
        }

        private void FixEntityPositionAndRunErrorCheck(EntityBase entity, RectangleF printableZoneBoundsInInches)
        {
            // Works on the rotated bounds, because that is the area that must fit inside the zone.
            var entityBounds = entity.GetRotatedBoundsInInches();
            // A box at or past the left edge is pinned to it. Otherwise a box past the right edge
            // is pulled in. For example, zone right 2.1 with X 1.5 and width 1 gives X = 1.1.
            if (entityBounds.Left <= printableZoneBoundsInInches.Left)
            {
                entityBounds.X = printableZoneBoundsInInches.Left;
            }
            else if (entityBounds.Right > printableZoneBoundsInInches.Right)
            {
                entityBounds.X = printableZoneBoundsInInches.Right - entityBounds.Width;
            }

            if (entityBounds.Top <= printableZoneBoundsInInches.Top)
            {
                entityBounds.Y = printableZoneBoundsInInches.Top;
            }
            else if (entityBounds.Bottom > printableZoneBoundsInInches.Bottom)
            {
                entityBounds.Y = printableZoneBoundsInInches.Bottom - entityBounds.Height;
            }
            // Rotates the moved box back around its center by -Rotation to get the unrotated
            // position that Position stores.
            entityBounds = entityBounds.Rotate(entityBounds.GetCenter(), -entity.Rotation);
            entity.Position = entityBounds.Location;
            entity.CheckIfEntityHasBoundsError(_editorSurface, printableZoneBoundsInInches);
        }

        private void HidePreviewArea()
        {
            // Only a text input view is removed. Other content, such as an error panel, stays in
            // PreviewArea but is hidden through PreviewAreaVisible.
            var textView = PreviewArea.Children.FirstOrDefault() as TextInputPreviewAreaView;
            textView?.UnFocusToInput();
            
            if (textView != null)
            {
                PreviewArea.Children.Remove(textView);
            }
            PreviewAreaVisible = false;
            PopupMenuBackground.IsVisible = false;
            PopupMenuBackground.Style = Application.Current.Resources["BoxViewTransparentBackgroundViewStyle"] as Style;
        }

        internal async Task HideAllSlideViews()
        {
            // Returns at once while a drawer animation is running, so two hide or show animations
            // never run together.
            if (IsAnimatingDrawer)
            {
                return;
            }

            IsAnimatingDrawer = true;
            HideFloatingBar();
            if (BottomSlideView != null)
            {
                // Slides the view down by the layout's height plus its Y offset. On tablets a
                // NewObjectView gets 0, so it is removed without moving.
                var height = MainLayout.Height + MainLayout.Y;
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet
                    && _bottomSlideViewContent != null
                    && _bottomSlideViewContent.GetType().Equals(typeof(NewObjectView)))
                {
                    height = 0;
                }
                await BottomSlideView?.TranslateTo(0, height, 100, Easing.CubicOut);
                // Stores the removed content so the next hide can check whether it was a
                // NewObjectView.
                _bottomSlideViewContent = BottomSlideView?.Content;
                if (BottomSlideView != null)
                {
                    MainLayout.Children.Remove(BottomSlideView);
                }
            }
            PopupMenuBackground.IsVisible = false;
            IsAnimatingDrawer = false;
        }

        private async void TemplateSVG_Selected(object sender, Tuple<Stream, Stream, string, bool> args)
        {
            // Set first so UpdateViewModel below sees that an image was chosen.
            _imageSelected = true;

            IShape selectedShape = _editorSurface.GetShapeOnCurrentLabelByEntityId(_contentTab.ViewModel.Entity.ID);
            _editorSurface.CurrentSelectedLabel.SelectShape((ShapeBase)selectedShape);

            TemplateImageShape imageShape = _editorSurface.GetCurrentlySelectedShape() as TemplateImageShape;
            // Item1 is the image stream and Item3 is stored as the entity's SymbolFilename.
            imageShape.UpdateImage(_editorSurface.ActiveRegion, imageShape.BoundsInInches, args.Item1, true);
            ((EntityWithDynamicProperties)imageShape.LabelEntity).SetProperty("SymbolFilename", args.Item3);

            await HideAllSlideViews();
            _contentTab.ViewModel.ShapeId = imageShape.LabelEntity.ID;
            // The content tab is updated with the chosen icon's name, and then the flag is cleared
            // for the next selection.
            _contentTab.ViewModel.UpdateViewModel(_svgView.SelectedIconName, _imageSelected);
            _imageSelected = false;
            RefreshPrintPreview(this, null);
        }

        private async Task ShowImagePrompt()
        {
            // The picker's selection event goes to TemplateSVG_Selected, and the drawer is 250
            // high.
            _svgView = new NewSvgView(null, false, AppConstants.SVGMetadataFileResourceName);
            _svgView.SvgSelectedEvent += TemplateSVG_Selected;
            _bottomSlideViewContent = _svgView;

            await CreateBottomSlideViewAndShow(250);
        }

        /// <summary>
        /// Static, so a single permit covers every instance of this page.
        /// </summary>
        private static readonly SemaphoreSlim _onlyAllowOneScannerPageAtATimeSemaphore = new SemaphoreSlim(1, 1);

        private async Task ShowPickList()
        {
            _pickListView = new PickListView(_contentTab.ViewModel.Entity as RichTextEntity, _editorSurface.SelectionPropertiesInstance);
            _pickListView.PickListItemSelectedEvent += PickListItemSelected;
            // The prompt's shape is selected so the pick list applies to it.
            IShape selectedShape = _editorSurface.GetShapeOnCurrentLabelByEntityId(_contentTab.ViewModel.Entity.ID);
            _editorSurface.CurrentSelectedLabel.SelectShape((ShapeBase)selectedShape);

            _bottomSlideViewContent = _pickListView;

            await CreateBottomSlideViewAndShow(250);
        }

        private void PickListItemSelected(object sender, EventArgs e)
        {
            // Writes the chosen pick-list text into the current prompt, then refreshes the
            // preview.
            _contentTab.ViewModel.UpdateViewModel(_pickListView.SelectedItemText);
            RefreshPrintPreview(this, null);
        }

        private void ClearContentFields(object sender, EventArgs e)
        {
            // Does nothing unless clear-after-print is on. On phones it also switches back to the
            // content tab for the next entry.
            if (_printerStatusView.ViewModel.ClearAfterPrint)
            {
                _contentTab.ClearFields();
                _editorSurface.UpdateCombinedFieldsForTemplates();
                RefreshPrintPreview(this, null);
                if (IsPhone)
                {
                    TabViewInstance.ChangeTab(_contentTab);
                }
            }
        }

        /// <summary>
        /// Build the BottomSlideView AR and show it to the user.
        /// </summary>
        private async Task CreateBottomSlideViewAndShow(double height, bool awaitTransition = true, bool lineOrShapeObject = false)
        {
            // Marked as animating for the whole build and slide, which makes HideAllSlideViews
            // return at once meanwhile.
            IsAnimatingDrawer = true;
            // Being created
            ContentView bottomSlideView = new ContentView()
            {
                BackgroundColor = Colors.White,
                StyleId = _bottomSlideViewStyleId,
                HeightRequest = height,
                WidthRequest = MainLayout.Width
            };

            // Proportional position (0, 0) is the top-left corner and proportional width 1 is the
            // full width. The height stays absolute.
            AbsoluteLayout.SetLayoutFlags(bottomSlideView, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(bottomSlideView, new Rect(0, 0, 1, height));
            bottomSlideView.Content = _bottomSlideViewContent;
            bottomSlideView.IsVisible = false;
            MainLayout.Children.Add(bottomSlideView);

            // First do the animation
            double screenHeight = MainLayout.Height;
            // Starts one layout height down, off screen, and slides up to MainLayout.Height -
            // height. For example, 800 - 250 = 550.
            bottomSlideView.TranslationY = screenHeight;
            bottomSlideView.IsVisible = true;

            double positionY = MainLayout.Height - height;
            uint expandedHeight = lineOrShapeObject ? (uint)_shapePropertiesExtendedHeightGraphicMode : (uint)_objectPropertiesExtendedHeightGraphicMode;
            // BottomSlideView finds the view just added through its StyleId. Property views get
            // the taller extended height.
            if (BottomSlideView.Content is ObjectPropertyView)
            {
                positionY = MainLayout.Height - expandedHeight;
                AbsoluteLayout.SetLayoutBounds(BottomSlideView, new Rect(0, 0, 1, expandedHeight));
                await BottomSlideView.TranslateTo(0, positionY, 100, Easing.CubicOut);
            }
            else
            {
                // We only need to await mapping of pageBreak View when we show image view, so that the shape can map to it
                if (awaitTransition)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () => await bottomSlideView.TranslateTo(0, positionY, 100, Easing.CubicOut));
                }
                else
                {
                    await bottomSlideView.TranslateTo(0, positionY, expandedHeight, Easing.CubicOut);
                }
            }
            PopupMenuBackground.IsVisible = true;
            IsAnimatingDrawer = false;
        }

        private async void ShowImageView(object sender, EventArgs e)
        {
            // Other drawers are closed first, and the background is shown before the image picker
            // slides up.
            await HideAllSlideViews();
            PopupMenuBackground.IsVisible = true;
            await ShowImagePrompt();
        }

        private async void ShowPickListPrompt(object sender, EventArgs e)
        {
            // Same pattern as ShowImageView, but for the pick list.
            await HideAllSlideViews();
            PopupMenuBackground.IsVisible = true;
            await ShowPickList();
        }

        private async Task ShowScannerPage()
        {
            // Prevent tapping scanner button opening multiple scanner pages
            await _onlyAllowOneScannerPageAtATimeSemaphore.WaitAsync();
            if (await PermissionHelper.RequestPermission(new AndroidPermissions.Camera(), "ScannerPage_CameraPermissionRationale".Localize()))
            {
                // When a scanner page is already on top of the stack, no second one is pushed.
                if (Common.CustomNavigation.NavigationStack.Last() is ScannerPage)
                {
                    _onlyAllowOneScannerPageAtATimeSemaphore.Release();
                    return;
                }

                await HideAllSlideViews();
                var popupView = new ScannerPage(_contentTab.ViewModel.Entity);
                await Common.CustomNavigation.PushAsync(popupView);
                _onlyAllowOneScannerPageAtATimeSemaphore.Release();
            }
            else
            {
                // When camera permission is refused, a message offers a Settings button that opens
                // the device settings.
                await Common.CustomNavigation.OpenPopupMessage(
                    "ScannerPage_CameraAccessDisabled".Localize(),
                    "ScannerPage_UseTheSettings".Localize(),
                    "Settings".Localize().ToUpper(),
                    "Cancel".Localize(),
                    true,
                    () => Common.GetInstance<IExternalApplicationUtil>().LaunchSettings());
                _onlyAllowOneScannerPageAtATimeSemaphore.Release();
            }
        }

        private async Task ScrollOnAppearing()
        {
            // Refreshes the preview and scrolls it on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                RefreshPrintPreview(this, null);
                await _previewTab.ScrollAsync();
            });
        }

        private async Task ShowStoreOnPrinterView()
        {
            // Offers the design's file name as a starting point and allows an existing name. A
            // blank result cancels the store.
            var fileName = await SaveFileHelper.PromptForUniqueFilename("SaveLabelView_StoreOnPrinter".Localize(), LabelDesignFile.Instance.FileName, ViewModels.SaveLabelViewModel.FilenameRestriction.FileMayExist, true);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            // Storing goes through the same validation and zone checks as printing, with the file
            // name passed on to DoPrint.
            OnPrint(fileName);
            Common.Analytics?.LogEvent("Files", "Store On Printer", "Store_On_Printer");
        }
    }
}
