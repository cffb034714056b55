/*
 * Drives a label setup screen for cable wrap labels, letting the user choose a wrap type, a supply
 * part, orientation and label length before editing starts. The constructor works on a clone of
 * the passed settings and hands a second clone to a PartSelectionViewModel, which serves both the
 * supply picker page and the wrap-type checks that reload its parts database. Button commands
 * change the working model, recompute the LabelSize text and raise change notifications for the
 * bound properties. OnBeginEditing saves the model as the app default and passes it out through
 * BeginEditingTappedEvent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.Converters;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile;
using CymeNia.Common.ExtensionMethods;
using DoubleExtensions = BelneNor.ExtensionMethods.DoubleExtensions;
using CymeNia.LabelPartsDB;
using StringExtensions = BelneNor.ExtensionMethods.StringExtensions;
using Layout = Microsoft.Maui.Controls.Compatibility.Layout;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Raygun4Maui;
using CymeNia.Logging;

namespace BelneNor.PartialViews.LabelSetupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WrapSetupView : LabelSetupViewBase
    {
        /// <summary>
        /// Raised by OnBeginEditing with the working model, after that model has been saved as the
        /// app default.
        /// </summary>
        public event EventHandler<DefaultSettingsCableWrapModel> BeginEditingTappedEvent;

        /// <summary>
        /// The working settings, replaced by a new instance when the wrap type changes, so Model
        /// may return different objects over time.
        /// </summary>
        private DefaultSettingsCableWrapModel _wrapModel;
        /// <summary>
        /// The view model of the open custom length popup; both popup handlers detach from it when
        /// they run.
        /// </summary>
        private CustomLengthViewModel _customLengthView;
        private string _labelSize;
        private readonly PartSelectionViewModel _partSelectionViewModel;
        /// <summary>
        /// Backing fields for the commands are filled on first read, so each command property
        /// returns the same instance afterwards.
        /// </summary>
        private ICommand _lengthTappedCommand;
        
        protected override ContentView BottomContentView => BottomView;

        public DefaultSettingsCableWrapModel Model => _wrapModel;

        /// <summary>
        /// Only plain Continuous wraps offer rotation.
        /// </summary>
        public bool ShowRotate => _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.Continuous;

        /// <summary>
        /// Self-laminating wraps always allow fit to content, while Continuous wraps allow it only
        /// in portrait.
        /// </summary>
        public bool ShowFitToContent => _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam || (_wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.Continuous && Rotate);

        public bool ShowLength => _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam || _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.Continuous;

        public string Length => _wrapModel.LabelLength.InchesToUnitOfMeasurementString();

        public string LabelSize
        {
            // The getter adds a trailing space to the stored text, and the setter compares against
            // the stored text without that space.
            get => _labelSize + " ";
            set
            {
                if (_labelSize == value)
                {
                    return;
                }

                _labelSize = value;
                OnPropertyChanged();
            }
        }

        public bool IsFitToContent => _wrapModel.FitToContent;

        public bool Rotate => _wrapModel.Orientation == LabelOutputOrientation.Portrait;

        public string YNumber => _wrapModel.YNumber;

        /// <summary>
        /// Phones use full scale and every other idiom uses 0.8.
        /// </summary>
        public double LayoutButtonScale => DeviceInfo.Idiom == DeviceIdiom.Phone
            ? 1
            : 0.8;

        /// <summary>
        /// Failures inside the async handler are logged instead of reaching the caller.
        /// </summary>
        public ICommand LengthTappedCommand => _lengthTappedCommand ?? (_lengthTappedCommand = new AsyncCommand(OnLengthTapped, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change length.");
        }));

        public ICommand BeginEditingCommand => _beginEditingCommand ?? (_beginEditingCommand = new Command(OnBeginEditing));

        public ICommand RotateSwitchTapped => _RotateSwitchTapped ?? (_RotateSwitchTapped = new Command(OnRotateSwitch));

        public ICommand FitToContentTapped => _fitToContentTapped ?? (_fitToContentTapped = new Command(OnFitToContent));

        /// <summary>
        /// Turning fit to content off brings the size text back to width by length.
        /// </summary>
        public ICommand SetSizeTapped => _setSizeTapped ?? (_setSizeTapped = new Command(() =>
        {
            _wrapModel.FitToContent = false;
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateLabelSizeStringBasedOnPart();
        }));

        public ICommand SizeUpTapped => _sizeUpTapped ?? (_sizeUpTapped = new Command(IncrementLength));

        public ICommand SizeDownTapped => _sizeDownTapped ?? (_sizeDownTapped = new Command(DecrementLength));

        public ICommand SupplyTapped => _supplyTapped ?? (_supplyTapped = new AsyncCommand(OnChooseSupply, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change supply.");
        }));
        
        private ICommand _beginEditingCommand;
        private ICommand _RotateSwitchTapped;
        private ICommand _fitToContentTapped;
        private ICommand _setSizeTapped;
        private ICommand _sizeUpTapped;
        private ICommand _sizeDownTapped;
        private ICommand _supplyTapped;
        private ICommand _wrapLayoutTypeTapped;
    
        public ICommand WrapLayoutTypeTapped => _wrapLayoutTypeTapped ?? (_wrapLayoutTypeTapped = new AsyncCommand<SetupPageItemControl>(OnWrapLayoutTapped, onException: (ex) =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on a wrap type.");
        }));

        /// <summary>
        /// Throws on a null model before any UI is built.
        /// </summary>
        public WrapSetupView(DefaultSettingsCableWrapModel defaultSettingsModel, bool partIsLoaded)
        {
            if (defaultSettingsModel == null)
            {
                throw new ArgumentNullException(nameof(defaultSettingsModel));
            }

            InitializeComponent();
            // Edits are made on the result of Clone, not on the instance the caller passed in.
            _wrapModel = (DefaultSettingsCableWrapModel)defaultSettingsModel.Clone();

            // With this driver name a Continuous default becomes ContinuousSelfLam before the
            // matching tile is selected.
            if (AppSettings.SelectedPrinterInformation?.DriverName == "i7500" && _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.Continuous)
            {
                _wrapModel.WrapType = DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam;
            }

            // Casts the wrap type enum to an index into the layout's item controls, so their XAML
            // order must match the enum order; a value beyond the last control throws.
            WrapTemplateFlexLayout.Children.OfType<SetupPageItemControl>().ToArray()[(int)_wrapModel.WrapType].IsSelected = true;
            EnsureAtLeastMinLengthIfContinuous();

            // The callback pops the part selection page once a part has been chosen; popping runs
            // fire-and-forget and only errors are logged.
            _partSelectionViewModel = new PartSelectionViewModel(() =>
            {
                Common.CustomNavigation.PopAsync()
                    .SafeFireAndForget((ex) => { ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page."); });
            }, _wrapModel.Clone());

            _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
            _partSelectionViewModel.IncompatibleSupplyMessageText = _wrapModel.IncompatibleSupplyMessage;

            // The first supply text is "installed" when the caller says a part is loaded,
            // otherwise "recently used" when a saved part setting exists for this application type
            // and Y number, and "default" when none does.
            if (partIsLoaded)
            {
                LabelSize = "PrinterSupply_UseInstalled".Localize();
            }
            else
            {
                LabelSize = AppSettings.HasSavedPartSetting(_wrapModel.ApplicationType, _wrapModel.YNumber) ? "PrinterSupply_RecentlyUsed".Localize() : "PrinterSupply_UseDefault".Localize();
            }

            BottomView.LayoutChanged += BottomDrawer_LayoutChanged;

            // The view binds to itself, so the properties above are what the XAML reads.
            BindingContext = this;
        }

        /// <summary>
        /// Must run after construction, since it sets which wrap type tiles are visible.
        /// </summary>
        public async Task Initialize()
        {
            // The three probes share this settings object, and every load is awaited before its
            // FullPartInfos is read, because each load replaces the results of the one before it.
            var settings = (DefaultSettingsCableWrapModel) _partSelectionViewModel.AppSettingsModel;

            settings.WrapType = DefaultSettingsCableWrapModel.WrapTypes.Continuous;
            await _partSelectionViewModel.LoadPartsDatabase();
            WrapContinuous.IsVisible = DefaultSettingsCableWrapModel.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableWrapModel.WrapTypes.Continuous).Any();
            
            settings.WrapType = DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam;
            await _partSelectionViewModel.LoadPartsDatabase();
            WrapSelfLam.IsVisible = DefaultSettingsCableWrapModel.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam).Any();

            settings.WrapType = DefaultSettingsCableWrapModel.WrapTypes.PreSized;
            await _partSelectionViewModel.LoadPartsDatabase();
            // A tile stays visible only when filtering the loaded parts leaves at least one family
            // for its wrap type.
            WrapPreSized.IsVisible = DefaultSettingsCableWrapModel.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, DefaultSettingsCableWrapModel.WrapTypes.PreSized).Any();

            ((DefaultSettingsCableWrapModel)_partSelectionViewModel.AppSettingsModel).WrapType = _wrapModel.WrapType;
            // Restores the working wrap type and reloads, so later supply choices and wrap type
            // taps start from the parts for that type.
            await _partSelectionViewModel.LoadPartsDatabase();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // On tablets with a real size the wrap type list scrolls halfway down; the scroll is
            // started without being awaited.
            if (width > 0 && height > 0 && DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                WrapTypeScrollView.ScrollToAsync(0, WrapTypeScrollView.Height / 2, true);
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
            // The edit button is placed again after every layout pass and also whenever the bottom
            // drawer changes layout.
            LayoutEditButton();
        }

        private void BottomDrawer_LayoutChanged(object sender, EventArgs e)
        {
            LayoutEditButton();
        }

        private void LayoutEditButton()
        {
            // The placement runs on the main thread after a 10 ms delay, so it uses the sizes the
            // view and drawer have by then.
            Task.Delay(10).ContinueWith(t => MainThread.BeginInvokeOnMainThread(() =>
            {
                AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
                // Puts the button 20 units in from the right edge, centred on the top edge of the
                // bottom view; with absolute flags cleared the bounds are device units, not
                // proportions.
                AbsoluteLayout.SetLayoutBounds(EditButton, new Rect(Width - EditButton.Width - 20, BottomView.Y - EditButton.Height / 2d, EditButton.Width, EditButton.Height));
            }));
        }

        private void OnBeginEditing()
        {
            // A pre-sized part has a fixed length, taken from the part's stored height divided by
            // 10000; continuous wraps are only raised to the minimum length.
            if (_wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.PreSized)
            {
                var labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(_wrapModel.YNumber, true);
                _wrapModel.LabelLength = labelPartInfo.Height / 10000d;
            }
            else
            {
                EnsureAtLeastMinLengthIfContinuous();
            }

            AppSettings.SaveAppDefaultSettings(_wrapModel);
            BeginEditingTappedEvent?.Invoke(this, _wrapModel);
        }

        private void OnFitToContent()
        {
            _wrapModel.FitToContent = true;
            // Fit to content resets the length to the minimum the editor surface allows for this
            // part and printer.
            _wrapModel.LabelLength = EditorSurface.GetMinLabelLength(_wrapModel.YNumber, AppSettings.SelectedPrinterInformation);

            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateLabelSizeStringBasedOnPart();
        }

        private void OnRotateSwitch()
        {
            // Swaps between portrait and landscape; fit to content ends up on only when the new
            // orientation is portrait, and the row count resets to its maximum.
            _wrapModel.Orientation = Rotate ? LabelOutputOrientation.Landscape : LabelOutputOrientation.Portrait;
            _wrapModel.FitToContent = _wrapModel.Orientation == LabelOutputOrientation.Portrait;
            _wrapModel.NumberOfRows = _wrapModel.MaxNumberOfRows;

            OnPropertyChanged(nameof(Rotate));
            OnPropertyChanged(nameof(ShowFitToContent));
            OnPropertyChanged(nameof(ShowLength));
            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(IsFitToContent));
        }

        private void IncrementLength()
        {
            _wrapModel.FitToContent = false;

            // In inches, lengths of 1 or more grow by 1 but only while length plus one stays
            // within the largest MaxLength across printer lengths, so 0.5 → 0.75 → 1.0 → 2.0 and
            // so on. In metric each step adds the fixed value from GetDelta.
            if (_wrapModel.LabelLength >= 1)
            {
                var max = Common.GetLabelLengthsDb().PrinterLengths.Max(p => p.MaxLength);
                if (_wrapModel.LabelLength + 1 <= max)
                {
                    _wrapModel.LabelLength = _wrapModel.LabelLength + GetDelta(1);
                }
            }
            else if (_wrapModel.LabelLength >= 0.5 && _wrapModel.LabelLength < 1)
            {
                _wrapModel.LabelLength = _wrapModel.LabelLength + GetDelta(0.25);
            }
            else
            {
                // Below 0.5, inches jump straight to 0.5, while metric adds the same fixed step
                // used elsewhere.
                _wrapModel.LabelLength = AppSettings.IsUnitOfMeasureInInches ? 0.5 : _wrapModel.LabelLength + 0.1968504;
            }

            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateLabelSizeStringBasedOnPart();
        }

        private void DecrementLength()
        {
            _wrapModel.FitToContent = false;

            var minLength = EditorSurface.GetMinLabelLength(_wrapModel.YNumber, AppSettings.SelectedPrinterInformation);
            // In metric the minimum is rounded up to a whole millimetre and converted back, so the
            // clamped length shows as a whole number.
            var minLengthDisplay = AppSettings.IsUnitOfMeasureInInches ? minLength : Math.Ceiling(minLength.InchesToMM()).MMToInches();

            // Starting from the minimum means lengths of 0.5 or less fall straight to it.
            var newLength = minLengthDisplay;
            // Worked in inches: 3 → 2, 2 → 1, 1.5 → 1.25, 0.75 → 0.5, then 0.5 → the minimum; the
            // clamp below keeps the result from going under the minimum.
            if (_wrapModel.LabelLength >= 2)
            {
                newLength = _wrapModel.LabelLength - GetDelta(1);
            }
            else if (_wrapModel.LabelLength > 0.5 && _wrapModel.LabelLength < 2)
            {
                newLength = _wrapModel.LabelLength - GetDelta(0.25);
            }

            if (newLength < minLengthDisplay)
            {
                newLength = minLengthDisplay;
            }

            _wrapModel.LabelLength = newLength;

            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateLabelSizeStringBasedOnPart();
        }

        /// <summary>
        /// In inches this returns the increment it is given; in metric it returns the same fixed
        /// step whatever the argument is.
        /// </summary>
        private double GetDelta(double defaultIncrement = 0)
        {
            if (AppSettings.IsUnitOfMeasureInInches)
            {
                return defaultIncrement;
            }

            return 0.1968504;
        }

        private async Task OnLengthTapped()
        {
            var labelLengthsDb = Common.GetLabelLengthsDb();
            // The popup's range runs from the part's minimum length up to the largest MaxLength
            // across printer lengths, and it opens with the current length.
            var min = EditorSurface.GetMinLabelLength(_wrapModel.YNumber, AppSettings.SelectedPrinterInformation);
            var max = labelLengthsDb.PrinterLengths.Max(p => p.MaxLength);

            _customLengthView = new CustomLengthViewModel(min, max, _wrapModel.LabelLength, "LabelSetupPage_Length".Localize());
            _customLengthView.SavedLengthEvent += SetCustomLengthEventHandler;
            _customLengthView.CancelEvent += CancelCustomLength;

            var popup = new CustomLengthPopup(_customLengthView);

            await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 100, 25, 50));
            // Focus is set only after the popup open call has completed.
            await MainThread.InvokeOnMainThreadAsync(_customLengthView.SetFocus);
        }

        private void CancelCustomLength(object sender, EventArgs e)
        {
            // Both handlers detach here and in the save handler, so the current popup's view model
            // loses them whichever way the popup closes.
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget((ex) => { ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling setting of custom length."); });
            _customLengthView.SavedLengthEvent -= SetCustomLengthEventHandler;
            _customLengthView.CancelEvent -= CancelCustomLength;
        }

        private void SetCustomLengthEventHandler(object sender, double length)
        {
            _customLengthView.SavedLengthEvent -= SetCustomLengthEventHandler;
            _customLengthView.CancelEvent -= CancelCustomLength;
            SetCustomLength(length).SafeFireAndForget((ex) => { ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom length."); });
        }

        private async Task SetCustomLength(double length)
        {
            await Common.CustomNavigation.ClosePopupAsync();
            // Executing SetSizeTapped turns fit to content off before the new length is stored.
            SetSizeTapped.Execute(null);
            _wrapModel.LabelLength = length;
            // The chosen length is also saved as the app-wide continuous length.
            AppSettings.SavedContinuousLabelLength = length;
            OnPropertyChanged(nameof(Length));
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateLabelSizeStringBasedOnPart();
        }

        private async Task OnWrapLayoutTapped(SetupPageItemControl setupPageItemControl)
        {
            // Tapping the tile that is already selected does nothing.
            if (setupPageItemControl.IsSelected)
            {
                return;
            }

            setupPageItemControl.IsSelected = true;

            var selectedWrapType = (DefaultSettingsCableWrapModel.WrapTypes)setupPageItemControl.Data;
            // Returns when the tapped type matches the model's type, after marking the tile
            // selected.
            if (_wrapModel.WrapType == selectedWrapType)
            {
                return;
            }

            ((DefaultSettingsCableWrapModel)_partSelectionViewModel.AppSettingsModel).WrapType = selectedWrapType;
            // The parts database is reloaded for the new type before reading FullPartInfos.
            await _partSelectionViewModel.LoadPartsDatabase();
            
            // First throws when no family or related part matches the type; the working model is
            // then rebuilt from the first related part's Y number, so earlier length and
            // orientation edits are dropped.
            var info = DefaultSettingsCableWrapModel.ExtraFamilyFiltering(_partSelectionViewModel.FullPartInfos, selectedWrapType).First();
            _wrapModel = new DefaultSettingsCableWrapModel(info.RelatedParts.First().YNumber);

            if (selectedWrapType == DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam)
            {
                // A self-laminating wrap starts out fitting its content.
                _wrapModel.FitToContent = true;
            }

            UpdateLabelSizeStringBasedOnPart();
            EnsureAtLeastMinLengthIfContinuous();
            OnPropertyChanged(nameof(ShowFitToContent));
            OnPropertyChanged(nameof(ShowLength));
            OnPropertyChanged(nameof(YNumber));
            OnPropertyChanged(nameof(IsFitToContent));
            OnPropertyChanged(nameof(ShowRotate));
        }

        private void EnsureAtLeastMinLengthIfContinuous()
        {
            if (_wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.Continuous
                || _wrapModel.WrapType == DefaultSettingsCableWrapModel.WrapTypes.ContinuousSelfLam)
            {
                // Only raises the length, never lowers it: a stored 0.2 with a minimum of 0.5
                // becomes 0.5, and 2.0 is kept.
                _wrapModel.LabelLength = Math.Max(EditorSurface.GetMinLabelLength(_wrapModel.YNumber, AppSettings.SelectedPrinterInformation), _wrapModel.LabelLength);
                OnPropertyChanged(nameof(Length));
            }
        }

        public async Task OnChooseSupply()
        {
            // The page shares the view model built in the constructor, so a selection there
            // reaches OnPartSelectedEvent.
            var partSelectionPage = new PartSelectionPage(_partSelectionViewModel);
            await Common.CustomNavigation.PushAsync(partSelectionPage);
        }

        private void OnPartSelectedEvent(object sender, Models.PartListItemModel e)
        {
            // The Y number changes only when the part gives a non-blank default Y number that
            // differs from the current one.
            if (!string.IsNullOrWhiteSpace(e.LabelPartInfo?.DefaultYNumber) && _wrapModel.YNumber != e.LabelPartInfo.DefaultYNumber)
            {
                _wrapModel.YNumber = e.LabelPartInfo.DefaultYNumber;
            }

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
                // Only a part that is neither loaded nor recent shows its dimensions, with the
                // two-line supply view made visible.
                SupplyTwoLines.IsVisible = true;
                UpdateLabelSizeStringBasedOnPart();
            }

            // Pre-printed and self-laminating wrap parts set the orientation themselves.
            if (e.LabelPartInfo != null && (e.LabelPartInfo.IsPrePrinted || e.LabelPartInfo.IsSelfLamWrapPart()))
            {
                _wrapModel.Orientation = e.LabelPartInfo.OutputOrientation;
            }

            // Fit to content turns on only for a continuous part in portrait; a missing part info
            // turns it off.
            _wrapModel.FitToContent = e.LabelPartInfo != null && e.LabelPartInfo.IsContinuous && _wrapModel.Orientation == LabelOutputOrientation.Portrait;

            OnPropertyChanged(nameof(YNumber));
        }

        private void UpdateLabelSizeStringBasedOnPart()
        {
            // With no Y number the size text becomes empty.
            if (_wrapModel.YNumber == null)
            {
                LabelSize = string.Empty;
                return;
            }

            // The height override below is applied to the result of Clone rather than to the
            // object the parts database returned.
            var currentInfo = Common.GetPartsDb().GetLabelPartByYNumber(_wrapModel.YNumber, true).Clone();

            if (currentInfo.IsContinuous && _wrapModel.LabelLength != 0)
            {
                // A continuous part takes the working length, times 10000 and truncated, as its
                // height; for example 2.5 gives 25000. A length of zero keeps the part's own
                // height.
                currentInfo.Height = (int)(_wrapModel.LabelLength * 10000d);
            }

            if (currentInfo.IsContinuous)
            {
                // Continuous parts show the printable width by the word for continuous when
                // fitting content, otherwise printable width by printable length.
                LabelSize = _wrapModel.FitToContent ? $"{DoubleExtensions.InchesToUnitOfMeasurementString(currentInfo.LabelPagePrintableWidth, 3, 2, false, true)} x {"PartFamily_Continuous".Localize()}" : $"{DoubleExtensions.InchesToUnitOfMeasurementString(currentInfo.LabelPagePrintableWidth, 3, 2, false, true)} x {DoubleExtensions.InchesToUnitOfMeasurementString(currentInfo.LabelPagePrintableLength, 3, 2, false, true)}";
            }
            else
            {
                // Parts that are not continuous use their own dimension text.
                LabelSize = currentInfo.ToPartDimensionsString();
            }
        }
    }
}
