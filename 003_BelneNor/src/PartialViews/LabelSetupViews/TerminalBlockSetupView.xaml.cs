/*
 * Drives a setup screen for terminal-block labels. It copies a TerminalBlockModel into a preview
 * control and lets the user change orientation, separator, default pitch, per-block pitch, block
 * count and supply, then writes the values back and raises BeginEditingTappedEvent. The preview
 * holds lengths in the user's display unit (inches, or millimetres rounded to one decimal), while
 * the model and the entry popups use inches, so values are converted at each boundary. The
 * printer's maximum label length limits both the block count and the pitch, and each bound is
 * recomputed from the other's current value whenever a popup opens. Popup view models are kept in
 * fields so their event handlers can be detached when they close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.TerminalBlock;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;

namespace BelneNor.PartialViews.LabelSetupViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TerminalBlockSetupView : LabelSetupViewBase
	{
		#region Private and Protected Fields
		/// <summary>
		/// Source and destination of the settings; it is read into the preview in the constructor
		/// and only written back in OnBeginEditing, apart from orientation, which
		/// IsOrientationPortrait writes straight away.
		/// </summary>
		private readonly TerminalBlockModel _terminalBlockModel;

		/// <summary>
		/// Captured once in the constructor, so a unit change made while this view is open is not
		/// picked up.
		/// </summary>
		private readonly bool _isImperialUnitsOfMeasure;

        /// <summary>
        /// Lower bound passed to the pitch popups, which work in inches whatever the display unit.
        /// </summary>
        private const double _minPitchInInches = 0.1;

        /// <summary>
        /// Set after the parts database has loaded successfully, so OnChooseSupply loads it at most
        /// once per view.
        /// </summary>
        private bool _builtPartsList;
        private readonly PartSelectionViewModel _partSelectionViewModel;
        /// <summary>
        /// Maximum label length for the selected printer, used as inches by GetMaxNumberOfBlocks
        /// and GetMaxPitchInInches.
        /// </summary>
        private readonly double _maxLabelLengthForPrinter;

        private CustomIntegerEntryViewModel _customIntegerEntryView;
        /// <summary>
        /// Shared by the per-block pitch popup and the default pitch popup; only one is open at a
        /// time, and CleanupCustomPitchView detaches both possible save handlers.
        /// </summary>
        private CustomLengthViewModel _customPitchView;

        /// <summary>
        /// Remembers which block opened the pitch popup, so OnUserSetCustomPitch knows which list
        /// entry to replace.
        /// </summary>
        private int _indexOfBlockTapped;

        private string _yNumber;

        private string _labelSize = string.Empty;
        #endregion

        #region Public Events
        /// <summary>
        /// Raised with the updated model and the current YNumber once the preview's values have
        /// been written back.
        /// </summary>
        public event EventHandler<Tuple<TerminalBlockModel, string>> BeginEditingTappedEvent;
        #endregion

        #region Public Properties
        /// <summary>
        /// Each command is created on first access and cached. The async ones log exceptions
        /// instead of throwing and do not resume on the captured context, which is why their
        /// handlers marshal UI work onto the main thread.
        /// </summary>
        public ICommand PitchTappedCommand => _pitchTappedCommand ??
                                              (_pitchTappedCommand =
                                                  new AsyncCommand<int>(OnPitchTapped,
                                                      onException: ex => ProxyLogger.Instance.Error(
                                                          GetType(), ex, "Error when tapping to change terminal block pitch.", nameof(PitchTappedCommand)),
                                                      continueOnCapturedContext: false));

        public ICommand SeparatorTapped => _separatorTapped ??
                                           (_separatorTapped =
                                               new AsyncCommand(OnSeparatorTapped,
                                                   onException: ex => ProxyLogger.Instance.Error(
                                                       GetType(), ex, "Error when tapping to change the terminal block separator.", nameof(SeparatorTapped)),
                                                   continueOnCapturedContext: false));

        public ICommand DefaultPitchTappedCommand => _defaultPitchTappedCommand ??
                                                     (_defaultPitchTappedCommand =
                                                         new AsyncCommand(OnDefaultPitchTapped,
                                                             onException: ex => ProxyLogger.Instance.Error(
                                                                 GetType(), ex, "Error when tapping to change default pitch.", nameof(DefaultPitchTappedCommand)),
                                                             continueOnCapturedContext: false));

        public ICommand BlocksUpTapped => _blocksUpTapped ??
                                          (_blocksUpTapped = new Command(() =>
                                          {
                                              // Steps up by one but never above the count that
                                              // fits the printer length at the current default
                                              // pitch.
                                              PreviewControl.NumberOfBlocks =
                                                  Math.Min(GetMaxNumberOfBlocks(), PreviewControl.NumberOfBlocks + 1);
                                          }));

        public ICommand BlocksDownTapped => _blocksDownTapped ?? (_blocksDownTapped = new Command(() =>
                                            {
                                                // Steps down by one but never below one block.
                                                PreviewControl.NumberOfBlocks =
                                                    Math.Max(1, PreviewControl.NumberOfBlocks - 1);
                                            }));

        public ICommand BlocksTappedCommand => _blocksTappedCommand ??
                                               (_blocksTappedCommand =
                                                   new AsyncCommand(OnBlocksTapped,
                                                       onException: ex => ProxyLogger.Instance.Error(
                                                           GetType(), ex, "Error when tapping to change the number of blocks.", nameof(BlocksTappedCommand)),
                                                       continueOnCapturedContext: false));

        public ICommand BeginEditingCommand => _beginEditingCommand ?? (_beginEditingCommand = new Command(OnBeginEditing));

        public ICommand SupplyTapped => _supplyCommand ??
                                        (_supplyCommand = new AsyncCommand(OnChooseSupply,
                                            onException: ex => ProxyLogger.Instance.Error(
                                                GetType(), ex, "Error when tapping to change the supply.", nameof(SupplyTapped)),
                                            continueOnCapturedContext: false));

        protected override ContentView BottomContentView => BottomView;

		/// <summary>
		/// Returns an empty string while PreviewControl does not yet exist, before
		/// InitializeComponent has run.
		/// </summary>
		public string OrientationString =>
			PreviewControl != null
				? PreviewControl.IsVertical
					? "BreakerBoxSetupPage_OrientationVertical".Localize()
					: "BreakerBoxSetupPage_OrientationHorizontal".Localize()
				: string.Empty;

		public string SeparatorString
        {
            get
            {
                // Any separator value outside the three known cases yields an empty string.
                switch (PreviewControl.Separator)
                {
                    case TerminalBlockSeparatorType.None:
                        return "TerminalBlockSeparator_None".Localize();
                    case TerminalBlockSeparatorType.Solid:
                        return "TerminalBlockSeparator_Line".Localize();
                    case TerminalBlockSeparatorType.Ticks:
                        return "TerminalBlockSeparator_Tick".Localize();
                    default:
                        return string.Empty;
                }
            }
        }

        public bool IsOrientationPortrait
        {
            get => _terminalBlockModel.IsVertical;
            set
            {
                // Ignores assignments that match the current state, so no change notification is
                // raised.
                if ((value && _terminalBlockModel.IsVertical) || (!value && !_terminalBlockModel.IsVertical)) { return; }

                _terminalBlockModel.IsVertical = value;
                OnPropertyChanged();
                // The model and the bound property change at once, while the preview update and
                // the OrientationString notification are posted to the main thread and happen
                // afterwards.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PreviewControl.IsVertical = _terminalBlockModel.IsVertical;
                    OnPropertyChanged(nameof(OrientationString));
                });
            }
        }

		public string LabelSize
		{
		    // The getter appends a space, while the setter compares against the stored value
		    // without it, so assigning the value read back is not treated as unchanged.
		    get => _labelSize + " ";
		    set
		    {
		        if (_labelSize == value) { return; }
		        _labelSize = value;
		        OnPropertyChanged();
		    }
		}

		public string YNumber
		{
			get => _yNumber;
			private set
			{
				// Raises PropertyChanged only when the value actually differs.
				if (value == _yNumber) { return; }

				_yNumber = value;
				OnPropertyChanged();
			}
		}
        #endregion

        #region Commands
        private ICommand _pitchTappedCommand;
        private ICommand _separatorTapped;

        private ICommand _defaultPitchTappedCommand;

        private ICommand _blocksUpTapped;
        private ICommand _blocksDownTapped;
        private ICommand _blocksTappedCommand;

        private ICommand _beginEditingCommand;

        private ICommand _supplyCommand;
        #endregion

        #region Constructors
        public TerminalBlockSetupView(TerminalBlockModel terminalBlockModel,
            DefaultSettingsTerminalBlockModel terminalBlockSettingsModel, bool partIsLoadedInPrinter)
        {
            if (terminalBlockModel == null)
            {
                throw new ArgumentNullException(nameof(terminalBlockModel));
            }

            if (terminalBlockSettingsModel == null)
            {
                throw new ArgumentNullException(nameof(terminalBlockSettingsModel));
            }

            // Must run before any PreviewControl access below, because the named XAML elements are
            // created here.
            InitializeComponent();

            _isImperialUnitsOfMeasure = AppSettings.IsUnitOfMeasureInInches;

            _terminalBlockModel = terminalBlockModel;

            // The multiplier is fixed in inches, or taken as millimetres and converted, depending
            // on the display unit.
            PreviewControl.TerminalBlockControlMultiplierSizeInScreenDots = _isImperialUnitsOfMeasure ? 48d : 48d.MMToInches();
            PreviewControl.IsVertical = _terminalBlockModel.IsVertical;
            PreviewControl.Separator = _terminalBlockModel.Separator;
            // In metric mode the inch values are converted and rounded to one decimal; for
            // example, 0.2 inches becomes 5.08 mm and is shown as 5.1.
            PreviewControl.DefaultPitch = _isImperialUnitsOfMeasure ? terminalBlockModel.DefaultPitch : terminalBlockModel.DefaultPitch.InchesToMM().Round(1);
            PreviewControl.TerminalPitchConfiguration = _isImperialUnitsOfMeasure ? _terminalBlockModel.PitchConfiguration : _terminalBlockModel.PitchConfiguration.Select(p => p.InchesToMM().Round(1)).ToList();
            YNumber = terminalBlockSettingsModel.YNumber;
            // Finds the printer length entry whose name matches the selected printer's length
            // name, ignoring case; no selected printer or no match gives null.
            var currentLengthInfo = Common.GetLabelLengthsDb().PrinterLengths.FirstOrDefault(pl => pl.Name.Equals(AppSettings.SelectedPrinterInformation?.PrinterLengthInfoName, StringComparison.OrdinalIgnoreCase));
            // Falls back to 40 when no printer length entry matched.
            _maxLabelLengthForPrinter = currentLengthInfo?.MaxLength ?? 40d;

            // Supply text: installed part first; otherwise "recently used" if a part setting was
            // saved for this YNumber, else "use default".
            if (partIsLoadedInPrinter)
            {
                LabelSize = "PrinterSupply_UseInstalled".Localize();
            }
            else
            {
                LabelSize = AppSettings.HasSavedPartSetting(AppType.TerminalBlock, YNumber)
                    ? "PrinterSupply_RecentlyUsed".Localize()
                    : "PrinterSupply_UseDefault".Localize();
            }

            // The callback passed in pops the navigation stack without awaiting it and logs any
            // failure.
            _partSelectionViewModel = new PartSelectionViewModel(() =>
                Common.CustomNavigation.PopAsync().SafeFireAndForget(ex =>
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page.")), terminalBlockSettingsModel);
            _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
            _partSelectionViewModel.IncompatibleSupplyMessageText =
                terminalBlockSettingsModel.IncompatibleSupplyMessage;

            // The view binds to itself, so the XAML reads the commands and properties declared
            // here.
            BindingContext = this;
        }
        #endregion

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on every size change, so the edit button follows rotations and resizes.
            LayoutEditButton();
        }

        private void LayoutEditButton()
        {
            // The short delay and the main-thread hop let layout settle before positions are read.
            // The button is placed 20 units from the right edge and centred vertically on the top
            // of BottomView. For example, Width 400 and a 60-wide button give x = 320.
            Task.Delay(10).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var relativePosition = BottomView.GetPositionRelativeToAncestor(this);
                    var buttonRectangle = new Rect(Width - EditButton.Width - 20,
                        relativePosition.Y - EditButton.Height / 2,
                        EditButton.Width, EditButton.Height);

                    AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
                    AbsoluteLayout.SetLayoutBounds(EditButton, buttonRectangle);
                });
            });
        }

        #region Command Implementations
        private void OnBeginEditing()
        {
            // Copies the preview back into the model, turning metric values into inches so the
            // model stays in inches. The per-block list is converted without rounding.
            _terminalBlockModel.Separator = PreviewControl.Separator;
            _terminalBlockModel.DefaultPitch =
                _isImperialUnitsOfMeasure ? PreviewControl.DefaultPitch : PreviewControl.DefaultPitch.MMToInches();
            _terminalBlockModel.IsVertical = PreviewControl.IsVertical;
            _terminalBlockModel.PitchConfiguration = _isImperialUnitsOfMeasure ? PreviewControl.TerminalPitchConfiguration : PreviewControl.TerminalPitchConfiguration.Select(p => p.MMToInches()).ToList();
            BeginEditingTappedEvent?.Invoke(this,
                new Tuple<TerminalBlockModel, string>(_terminalBlockModel, YNumber));
        }

        /// <summary>
        /// Converts the tapped block's pitch to inches for the popup. The upper bound is the
        /// printer length divided by the current block count.
        /// </summary>
        private async Task OnPitchTapped(int indexOfBlockTapped)
        {
            _indexOfBlockTapped = indexOfBlockTapped;
            var selectedValue = PreviewControl.TerminalPitchConfiguration[indexOfBlockTapped];
            if (!_isImperialUnitsOfMeasure)
            {
                selectedValue = selectedValue.MMToInches();
            }

            _customPitchView = new CustomLengthViewModel(_minPitchInInches, GetMaxPitchInInches(), selectedValue,
                "TerminalBlockSetupPage_Pitch".Localize(), false, false, true);
            _customPitchView.SavedLengthEvent += OnUserSetCustomPitch;
            _customPitchView.CancelEvent += CustomValueCancelled;

            var popup = new CustomLengthPopup(_customPitchView);

            await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 50));

            // Focus is requested only after the popup has opened.
            await MainThread.InvokeOnMainThreadAsync(_customPitchView.SetFocus);
        }

        private void OnUserSetCustomPitch(object sender, double pitch)
        {
            // Closing is fire-and-forget. The handlers are detached at once so a second save or
            // cancel from the same popup does nothing here.
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom pitch.", nameof(OnUserSetCustomPitch)));
            CleanupCustomPitchView();

            // The popup returns inches, so the value is converted back into the preview's unit.
            if (!_isImperialUnitsOfMeasure)
            {
                pitch = pitch.InchesToMM();
            }

            // Builds a copy and assigns it through the TerminalPitchConfiguration setter instead
            // of changing the list the preview already holds.
            var pitchConfiguration = new List<double>(PreviewControl.TerminalPitchConfiguration);
            pitchConfiguration[_indexOfBlockTapped] = pitch;
            PreviewControl.TerminalPitchConfiguration = pitchConfiguration;
        }

        private async Task OnSeparatorTapped()
        {
            var allSeparatorItems = new List<TitledContentItemSelectionView<TerminalBlockSeparatorType>.Item>
            {
                new TitledContentItemSelectionView<TerminalBlockSeparatorType>.Item
                {
                    Name = "TerminalBlockSeparator_Line".Localize(), Value = TerminalBlockSeparatorType.Solid,
                    AutomationId = "SolidLinesSeparator"
                },
                new TitledContentItemSelectionView<TerminalBlockSeparatorType>.Item
                {
                    Name = "TerminalBlockSeparator_Tick".Localize(), Value = TerminalBlockSeparatorType.Ticks,
                    AutomationId = "TicksSeparator"
                },
                new TitledContentItemSelectionView<TerminalBlockSeparatorType>.Item
                {
                    Name = "TerminalBlockSeparator_None".Localize(), Value = TerminalBlockSeparatorType.None, 
                    AutomationId = "NoneSeparator"
                }
            };

            // First throws if the preview's separator is not one of the three listed values, so
            // any new separator type needs an item here.
            var selectedIndex = allSeparatorItems.IndexOf(allSeparatorItems.First(i => i.Value == PreviewControl.Separator));

            await ShowSubView(
                new TitledContentItemSelectionView<TerminalBlockSeparatorType>(allSeparatorItems, selectedIndex,
                    OnSeparatorPicked)
            {
                Title = "TerminalBlockSetupPage_Separator".Localize(),
                IsTitleImageVisible = true,
                TitleImage = ImageSource.FromFile("ic_arrow_back_black_24dp.png"),
                TitleImageTappedCommand = new AsyncCommand(async () => { await OnSeparatorPicked(PreviewControl.Separator); },
                    onException: ex => ProxyLogger.Instance.Error(
                            GetType(), ex, "Error when tapping back from changing separator.", nameof(OnSeparatorTapped)), continueOnCapturedContext: false)
            });
        }

        private async Task OnSeparatorPicked(TerminalBlockSeparatorType separator)
        {
            // Command continuations may run off the UI thread, so the preview update and the
            // sub-view return are marshalled onto it.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                PreviewControl.Separator = separator;
                OnPropertyChanged(nameof(SeparatorString));
                await ReturnFromSubView();
            });
        }

        /// <summary>
        /// Same flow as OnPitchTapped, but edits the default pitch and saves through
        /// OnUserSetCustomDefaultPitch.
        /// </summary>
        private async Task OnDefaultPitchTapped()
        {
            var selectedValue = PreviewControl.DefaultPitch;
            if (!_isImperialUnitsOfMeasure)
            {
                selectedValue = selectedValue.MMToInches();
            }

            _customPitchView = new CustomLengthViewModel(_minPitchInInches, GetMaxPitchInInches(), selectedValue,
                "TerminalBlockSetupPage_Pitch".Localize(), false, false, true);
            _customPitchView.SavedLengthEvent += OnUserSetCustomDefaultPitch;
            _customPitchView.CancelEvent += CustomValueCancelled;

            var popup = new CustomLengthPopup(_customPitchView);

            await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 50));

            await MainThread.InvokeOnMainThreadAsync(_customPitchView.SetFocus);
        }

        private void OnUserSetCustomDefaultPitch(object sender, double defaultPitch)
        {
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom default pitch.", nameof(OnUserSetCustomDefaultPitch)));
            CleanupCustomPitchView();

            // The popup result is in inches and is converted to the preview's unit. A new default
            // pitch changes GetMaxNumberOfBlocks, but the current block count is not clamped here.
            if (!_isImperialUnitsOfMeasure)
            {
                defaultPitch = defaultPitch.InchesToMM();
            }

            PreviewControl.DefaultPitch = defaultPitch;
        }

        /// <summary>
        /// Shared cancel handler for both pitch popups.
        /// </summary>
        private void CustomValueCancelled(object sender, EventArgs e)
        {
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling setting of custom value", nameof(CustomValueCancelled)));
            CleanupCustomPitchView();
        }

        private void CleanupCustomPitchView()
        {
            try
            {
                if (_customPitchView == null)
                {
                    return;
                }

                // Removing a handler that was never added has no effect, so detaching both save
                // handlers covers either popup.
                _customPitchView.SavedLengthEvent -= OnUserSetCustomDefaultPitch;
                _customPitchView.SavedLengthEvent -= OnUserSetCustomPitch;
                _customPitchView.CancelEvent -= CustomValueCancelled;
                _customPitchView = null;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cleaning up custom pitch view.", nameof(CleanupCustomPitchView));
            }
        }

        /// <summary>
        /// The upper bound is the number of blocks that fit at the current default pitch.
        /// Individual block pitches are not considered.
        /// </summary>
        private async Task OnBlocksTapped()
        {
            _customIntegerEntryView = new CustomIntegerEntryViewModel(1, GetMaxNumberOfBlocks(), PreviewControl.NumberOfBlocks,
                "TerminalBlockSetupPage_Blocks".Localize());
            _customIntegerEntryView.SavedLengthEvent += OnUserSetCustomNumberOfBlocks;
            _customIntegerEntryView.CancelEvent += CustomIntegerValueCancelled;

            var popup = new CustomIntegerEntryPopup(_customIntegerEntryView);

            await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 50));

            await MainThread.InvokeOnMainThreadAsync(_customIntegerEntryView.SetFocus);
        }

        private void OnUserSetCustomNumberOfBlocks(object sender, int numberOfBlocks)
        {
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom number of blocks.", nameof(OnUserSetCustomNumberOfBlocks)));
            CleanupIntegerEntryView();

            // Assigned as returned by the popup, which was given 1 and GetMaxNumberOfBlocks as its
            // range.
            PreviewControl.NumberOfBlocks = numberOfBlocks;
        }

        private void CustomIntegerValueCancelled(object sender, EventArgs e)
        {
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling setting of custom integer value.", nameof(CustomIntegerValueCancelled)));
            CleanupIntegerEntryView();
        }

        private void CleanupIntegerEntryView()
        {
            try
            {
                if (_customIntegerEntryView != null)
                {
                    _customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfBlocks;
                    _customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
                    _customIntegerEntryView = null;
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cleaning up integer entry view.", nameof(CleanupIntegerEntryView));
            }
        }

        private async Task OnChooseSupply()
        {
            if (!_builtPartsList)
            {
                // If loading throws, the flag stays false and the next tap tries again.
                await _partSelectionViewModel.LoadPartsDatabase();
                _builtPartsList = true;
            }

            // The same PartSelectionViewModel is reused for every page pushed, so its state and
            // the PartSelectedEvent subscription persist between visits.
            var textbookPage = new PartSelectionPage(_partSelectionViewModel);
            await Common.CustomNavigation.PushAsync(textbookPage);
        }

        private void OnPartSelectedEvent(object sender, PartListItemModel e)
        {
            // A null selection leaves YNumber and the supply text unchanged.
            if (e == null)
            {
                return;
            }

            // YNumber changes before the size text is computed, because
            // UpdateLabelSizeStringBasedOnPart looks the part up by it.
            YNumber = e.LabelPartInfo.DefaultYNumber;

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
                // The two-line supply area is shown only for parts that are neither loaded nor
                // recent, and nothing here hides it again.
                SupplyTwoLines.IsVisible = true;
                LabelSize = UpdateLabelSizeStringBasedOnPart();
            }
        }

        private string UpdateLabelSizeStringBasedOnPart()
        {
            if (YNumber == null)
            {
                return string.Empty;
            }

            // Looks up the part for the current YNumber and builds the supply size text from it.
            var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);

            // Die-cut parts show their dimensions; continuous parts show the printable width in
            // the current unit, followed by " x " and the localized continuous label.
            return !partInfo.IsContinuous
                ? partInfo.ToPartDimensionsString()
                : partInfo.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3, 2, false, true) + " x " +
                  "PartFamily_Continuous".Localize();
        }
        #endregion

        private int GetMaxNumberOfBlocks()
        {
            var defaultPitch = _isImperialUnitsOfMeasure ? PreviewControl.DefaultPitch : PreviewControl.DefaultPitch.MMToInches();
            // The default pitch is put into inches and the quotient is floored. For example, with
            // length 40 and pitch 0.3 inches, 133.3 becomes 133 blocks.
            return (int)Math.Floor(_maxLabelLengthForPrinter / defaultPitch);
        }

        private double GetMaxPitchInInches()
        {
            // The printer length is spread over the current block count. For example, 40 over 10
            // blocks allows at most 4 inches per block.
            return _maxLabelLengthForPrinter / PreviewControl.NumberOfBlocks;
        }
    }
}
