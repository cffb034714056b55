/*
 * Lets the user pick a safety label layout and change the label supply part. The constructor sets
 * up the part-selection view model and works out whether to show only pre-print compatible
 * layouts. It then builds thumbnail controls for the current text box count, highlights the one
 * matching the current layout, and sets the label size text in the background. The selected layout
 * is not stored in a field: a control counts as selected when its frame is not white, and
 * OnBeginEditing relies on that. Picking a part rebuilds the thumbnails under the new pre-print
 * filter and refreshes the label size text.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Maui.Alerts;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using AppDefaults = BelneNor.Models.AppDefaults;
using BelneNor.Models.Safety_App_Undo_Commands;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using PE.MonitoringEngine;
using CymeNia.Logging;
using System.Net.Http.Json;
using System.Threading.Channels;
using System.Windows.Input;

namespace BelneNor.PartialViews.LabelSetupViews
{
    public partial class SafetySetupView : LabelSetupViewBase
    {

        /// <summary>
        /// Raised from OnBeginEditing after the new layout has been applied, once for each
        /// highlighted control.
        /// </summary>
        public event EventHandler ClosingLayoutSelectionAfterChoosingLayoutEvent;
        /// <summary>
        /// Public delegate field, invoked last in OnPartSelectedEvent once the supply, thumbnails
        /// and label size have been refreshed.
        /// </summary>
        public EventHandler PartPickedEvent;


        private readonly SafetyViewModel _safetyViewModel;
        /// <summary>
        /// When true, LoadFlexLayoutTemplateItems skips layouts that are not pre-print compatible.
        /// It is set in the constructor and again after each part pick.
        /// </summary>
        private bool _onlyShowPrePrintCompatibleLayouts;
        private string _labelSize = string.Empty;
        private readonly EditorSurface _editorSurface;
        /// <summary>
        /// Ensures the parts database is loaded only on the first OnChooseSupply; later taps reuse
        /// the same view model.
        /// </summary>
        private bool _builtPartsList;
        /// <summary>
        /// Created once in the constructor. Its PartSelectedEvent drives OnPartSelectedEvent, and
        /// its callback pops the part selection page.
        /// </summary>
        private readonly PartSelectionViewModel _partSelectionViewModel;

        private ICommand _beginEditingCommand;

        /// <summary>
        /// Each command is created on first access and cached in its backing field.
        /// </summary>
        public ICommand BeginEditingCommand => _beginEditingCommand ??= new Command(OnBeginEditing);

        private ICommand _textBoxesUpCommand;
        public ICommand TextBoxesUpCommand => _textBoxesUpCommand ??= new Command(TextBoxesUp);

        private ICommand _textBoxesDownCommand;
        public ICommand TextBoxesDownCommand => _textBoxesDownCommand ??= new Command(TextBoxesDown);

        private ICommand _textBoxesPickerSelectedIndexChangedCommand;
        public ICommand TextBoxesPickerSelectedIndexChangedCommand => _textBoxesPickerSelectedIndexChangedCommand ??= new Command(TextBoxesPickerIndexChanged);

        private ICommand _supplyCommand;
        /// <summary>
        /// Exceptions thrown by OnChooseSupply are logged here instead of propagating.
        /// </summary>
        public ICommand SupplyTapped => _supplyCommand ??= new AsyncCommand(OnChooseSupply, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to change supply.");
        });
        protected override ContentView BottomContentView => BottomView;
        /// <summary>
        /// Index i stands for i + 1 text boxes, so "1" is index 0 and "3" is index 2. A new list is
        /// built on every get, which is why lookups use IndexOf by string value.
        /// </summary>
        public List<string> NumberOfTextBoxesPickerList =>  new() { "1", "2", "3" };
        /// <summary>
        /// Passes straight through to the picker control and raises no change notification.
        /// </summary>
        public int TextBoxesPickIndex
        {
            get => NumberOfTextBoxesPicker.PickerSelectedIndex;
            set => NumberOfTextBoxesPicker.PickerSelectedIndex = value;
        }

        public string LabelSize
        {
            // The getter appends a trailing space, so a stored "4 x 6" is returned as "4 x 6 ".
            // The setter compares the raw value, so setting the same text again raises nothing.
            get => _labelSize + ' ';
            set
            {
                if (_labelSize == value)
                    return;

                _labelSize = value;
                OnPropertyChanged(nameof(LabelSize));
            }
        }
        

        /// <summary>
        /// Read-only pass-through; OnPartSelectedEvent raises its change after updating the view
        /// model.
        /// </summary>
        public string YNumber => _safetyViewModel.YNumber;

        public SafetySetupView(SafetyViewModel safetyViewModel, EditorSurface editorSurfaceInstance)
        {
            _safetyViewModel = safetyViewModel;
            _editorSurface = editorSurfaceInstance;

            InitializeComponent();

            _partSelectionViewModel = new PartSelectionViewModel(() => Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page.")),
                                                                 AppSettings.GetAppDefaultSettings(AppDefaults.AppType.Safety, _safetyViewModel.YNumber));
            _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;

            // Must be set before LoadFlexLayoutTemplateItems below, because the filter is applied
            // while building the thumbnails.
            _onlyShowPrePrintCompatibleLayouts = Common.GetPartsDb().GetLabelPartByYNumber(safetyViewModel.YNumber).IsPrePrinted;

            LoadFlexLayoutTemplateItems(_safetyViewModel.NumberOfTextBoxes);

            // Runs after the controls are built, since it only walks existing children.
            SelectCurrentTemplateItem();

            BindingContext = this;

            // Maps the count to a picker index: 2 text boxes gives "2", which gives index 1. A
            // count outside 1–3 gives -1.
            NumberOfTextBoxesPicker.PickerSelectedIndex = NumberOfTextBoxesPickerList.IndexOf(_safetyViewModel.NumberOfTextBoxes.ToString());

            // Runs off the calling thread. A null loaded part makes the comparison false, which
            // falls back to the part dimensions text. Errors are logged inside, and anything that
            // escapes is logged by the outer handler.
            Task.Run(async () =>
            {
                try
                {
                    var partLoaded = await PrinterConnectionHelper.GetPartLoadedInPrinter();
                    var selectInstalledSize = partLoaded?.DefaultYNumber == _safetyViewModel.YNumber;
                    LabelSize = selectInstalledSize ? "PrinterSupply_UseInstalled".Localize() : UpdateLabelSizeStringBasedOnPart();
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when checking for the part loaded in the printer.");
                }
            }).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when attempting to set the initial part size string."));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

#pragma warning disable CS4014
            // Positioning is deferred by 100 ms and then posted to the main thread, so
            // LayoutControls measures after this layout pass. This happens on every LayoutChildren
            // call.
            Task.Delay(100).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(LayoutControls);
            }).SafeFireAndForget();
#pragma warning restore CS4014
        }

        private void LayoutControls()
        {
            var bottomHeight = BottomView.Measure(double.PositiveInfinity, double.PositiveInfinity).Height;
            // The height of the top page on the navigation stack serves as the total height shared
            // by the top and bottom views.
            var heightAvailableForTopView = Common.CustomNavigation.NavigationStack.Last().Height;

            AbsoluteLayout.SetLayoutFlags(TopView, AbsoluteLayoutFlags.WidthProportional);
            // Only the width is proportional; the height passed is the absolute difference of
            // two heights.
            AbsoluteLayout.SetLayoutBounds(TopView, new Rect(0, 0, 1, (heightAvailableForTopView - bottomHeight) ));

            AbsoluteLayout.SetLayoutFlags(BottomView, AbsoluteLayoutFlags.WidthProportional);
            // The bottom view starts where the top view ends. With 800 available and a bottom of
            // 200, the top spans 0–600 and the bottom 600–800.
            AbsoluteLayout.SetLayoutBounds(BottomView, new Rect(0, heightAvailableForTopView - bottomHeight , 1, bottomHeight));

            AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
            // The button sits 20 units from the right edge and is vertically centred on the
            // top/bottom boundary. With a boundary of 600 and a button height of 50, its top is at
            // 575.
            AbsoluteLayout.SetLayoutBounds(EditButton, new Rect(
                Width - EditButton.Width - 20,

                (heightAvailableForTopView - bottomHeight) - (EditButton.Height / 2),
                EditButton.Width,
                EditButton.Height));
        }

        private string UpdateLabelSizeStringBasedOnPart()
        {
            // Without a Y number, the label size text is empty.
            if (_safetyViewModel?.YNumber == null) return string.Empty;

            var currentPart = Common.GetPartsDb().GetLabelPartByYNumber(_safetyViewModel.YNumber);

            // Continuous parts show their printable width, without a unit, followed by the
            // localized continuous word in place of a length.
            if (currentPart.IsContinuous)
            {
                var continuousWidth = currentPart.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3, 2, includeUnitOfMeasureSpecifier: false);
                return $"{continuousWidth} x {"PartFamily_Continuous".Localize()}";
            }
            else
            {
                return currentPart.ToPartDimensionsString();
            }
        }

        private void LoadFlexLayoutTemplateItems(int numberOfTextBoxes)
        {
            // Clears old thumbnails so that rebuilding for a new count or filter does not stack
            // duplicates.
            SafetyTemplateFlexLayout.Children.Clear();

            foreach (var safetyLayout in _safetyViewModel.AllSafetyLayouts)
            {
                // Only layouts with exactly the requested number of text boxes are shown.
                if (safetyLayout.NumberOfTextBoxes.Equals(numberOfTextBoxes))
                {
                    //If we picked a pre-print compatible part, only show pre-print compatible layouts
                    if (_onlyShowPrePrintCompatibleLayouts && !safetyLayout.IsPrePrintCompatible)
                    {
                        continue;
                    }

                    // The tap command captures this layout's thumbnail path, which
                    // OnThumbnailTapped uses to identify the control. Scale is 1.0 on phones and
                    // 0.6 on other idioms.
                    var control = new SafetyLayoutControl
                    {
                        SafetyLayoutData = safetyLayout,
                        ThumbnailImageFileName = safetyLayout.ThumbnailImageFilePath,
                        TappedCommand = new Command(() => OnThumbnailTapped(safetyLayout.ThumbnailImageFilePath)),
                        Scale = DeviceInfo.Idiom == DeviceIdiom.Phone ? 1.0 : 0.6
                    };
                    SafetyTemplateFlexLayout.Children.Add(control);
                }
            }
        }

        private void OnThumbnailTapped(string thumbnailImage)
        {
            // Highlights every control whose thumbnail path matches the tapped one and whitens the
            // rest. Controls sharing a path would both count as selected in OnBeginEditing.
            foreach (var safetyLayoutControl in SafetyTemplateFlexLayout.Children.OfType<SafetyLayoutControl>())
            {
                if (safetyLayoutControl.ThumbnailImageFileName.Equals(thumbnailImage))
                {
                    safetyLayoutControl.FrameColor = (Color)Application.Current.Resources["BlueHighlightColor"];
                }
                else
                {
                    safetyLayoutControl.FrameColor = Colors.White;
                }
            }
        }

        //Selected template is the default template found based on the current design being worked on
        private void SelectCurrentTemplateItem()
        {
            // Matches on the name prefix before the first underscore: "Arrow_2" and a current
            // layout "Arrow_3" both yield "Arrow", so that control is highlighted. A name with no
            // underscore, or one starting with it, yields null and stays white.
            foreach (var safetyLayoutControl in SafetyTemplateFlexLayout.Children.OfType<SafetyLayoutControl>())
            {
                string current = null;
                string template = null;

                int index = safetyLayoutControl.SafetyLayoutData.Name.IndexOf("_", StringComparison.Ordinal);

                if (index > 0)
                    current = safetyLayoutControl.SafetyLayoutData.Name.Substring(0, index);

                index = _safetyViewModel.LayoutName.IndexOf("_", StringComparison.Ordinal);

                if (index > 0)
                    template = _safetyViewModel.LayoutName.Substring(0, index);

                if (!string.IsNullOrEmpty(current) && !string.IsNullOrEmpty(template) && current.Equals(template))
                {
                    safetyLayoutControl.FrameColor = (Color)Application.Current.Resources["BlueHighlightColor"];
                }
                else
                {
                    safetyLayoutControl.FrameColor = Colors.White;
                }
            }
        }

        private void TextBoxesUp(object obj)
        {
            // Keeps the index within 0–2, the three picker entries.
            if (NumberOfTextBoxesPicker.PickerSelectedIndex < 2)
                NumberOfTextBoxesPicker.PickerSelectedIndex++;
        }

        private void TextBoxesDown(object obj)
        {
            if (NumberOfTextBoxesPicker.PickerSelectedIndex > 0)
                NumberOfTextBoxesPicker.PickerSelectedIndex--;
        }

        private void TextBoxesPickerIndexChanged(object obj)
        {
            // The argument's string form is parsed as the index, so a non-numeric value throws.
            // The count passed on is that index + 1.
            NumberOfTextBoxesPicker.PickerSelectedIndex = Convert.ToInt32(obj.ToString());

            LoadFlexLayoutTemplateItems(NumberOfTextBoxesPicker.PickerSelectedIndex + 1);

            // The highlight is reapplied because the controls were just recreated.
            SelectCurrentTemplateItem();

        }

        private void OnBeginEditing()
        {
            foreach (var safetyLayoutControl in SafetyTemplateFlexLayout.Children.OfType<SafetyLayoutControl>())
            {
                // A white frame means the control is not selected.
                if (safetyLayoutControl.FrameColor == Colors.White) continue;

                //change the number of text boxes for this layout !!
                var newLayoutName = safetyLayoutControl.SafetyLayoutData.Name;
                // Replaces the name's last character with the picker's text: "Arrow_3" with picker
                // "2" becomes "Arrow_2". This only covers a single-character suffix.
                newLayoutName = newLayoutName.Substring(0, newLayoutName.Length - 1);
                newLayoutName = newLayoutName.Insert(newLayoutName.Length, NumberOfTextBoxesPicker.PickerSelectedItem.ToString());

                AnalyticsHelper.TryLogAnalytics(() =>
                    Common.Analytics.LogEvent("Editing", "Layout Changed", "Layout Changed: " + _safetyViewModel.LayoutName + " to " + newLayoutName));

                // First throws if no layout carries the derived name.
                var newlayout = _safetyViewModel.AllSafetyLayouts.First(l => l.Name == newLayoutName);

                // The undo entry is pushed before UpdateLayoutElements and
                // CopyExistingDesignToNewLayout change the view model.
                _editorSurface.PushUndoItem(new LayoutChangedHistoryItem(_safetyViewModel, newlayout));

                _safetyViewModel.UpdateLayoutElements(newlayout);

                _safetyViewModel.CopyExistingDesignToNewLayout();

                ClosingLayoutSelectionAfterChoosingLayoutEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task OnChooseSupply()
        {
            // Only the first call awaits the database load.
            if (!_builtPartsList)
            {
                await _partSelectionViewModel.LoadPartsDatabase();
                _builtPartsList = true;
            }
            
            var partSelectionPage = new PartSelectionPage(_partSelectionViewModel);
            
            await Common.CustomNavigation.PushAsync(partSelectionPage);
        }        

        private async void OnPartSelectedEvent(object sender, PartListItemModel e)
        {            
            // Null args or missing part info leave everything unchanged.
            if (e?.LabelPartInfo == null)
                return;

            // The design takes the part's default Y number. Supply colour and the YNumber binding
            // are then refreshed.
            _safetyViewModel.YNumber = e.LabelPartInfo.DefaultYNumber;

            _safetyViewModel.UpdateSupplyColor();

            OnPropertyChanged(nameof(YNumber));                   

            // For pre-printed parts, the header is downloaded. On failure the error is logged, a
            // snackbar is shown on the main thread, and the update still continues.
            if (e.LabelPartInfo.IsPrePrinted)
            {
                try
                {
                    _ = await PrePrintImageHelper.DownloadPrePrintAsync(_safetyViewModel.YNumber);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"Failed to download pre-print header for Y-number: {_safetyViewModel.YNumber}.");

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Common.CustomNavigation.ShowSnackbarMessage("Failed to download pre-printed label header.");
                    });
                }
            }

            // The filter is recomputed from the new Y number, and thumbnails are rebuilt for the
            // unchanged text box count.
            _onlyShowPrePrintCompatibleLayouts = Common.GetPartsDb().GetLabelPartByYNumber(_safetyViewModel.YNumber).IsPrePrinted;

            LoadFlexLayoutTemplateItems(_safetyViewModel.NumberOfTextBoxes);

            // Label text priority: installed part first, then recently used, otherwise the part's
            // dimensions.
            if (e.IsLoaded)
            {
                LabelSize = "PrinterSupply_UseInstalled".Localize();
            }
            else if (e.IsRecent)
            {
                LabelSize = "PrinterSupply_RecentlyUsed".Localize();
            }
            else
            {
                LabelSize = UpdateLabelSizeStringBasedOnPart();
            }
            
            PartPickedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
