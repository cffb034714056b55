/*
 * Drives the setup screen for a breaker-box label: it holds the separator style, breaker width,
 * breaker count, orientation and chosen supply part, and mirrors each change onto the XAML
 * PreviewControl so the preview matches what will be edited. Breaker width is kept in the user's
 * unit of measure while on screen and converted to inches when read from or written to
 * BreakerBoxModel. Width and breaker count can be stepped with up/down commands or typed into
 * popups whose view models are held in fields until they save or cancel. Supply choice goes
 * through a lazily loaded PartSelectionViewModel, whose PartSelectedEvent updates YNumber and the
 * supply text. OnBeginEditing writes the settings back into the model and raises
 * BeginEditingTappedEvent.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Pages;
using BelneNor.PartialViews.LabelSetupViews;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.ExtensionMethods;
using BelneNor.Templates;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using CymeNia.LabelPartsDB;

namespace BelneNor.PartialViews.LabelSetupViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BreakerBoxSetupView : LabelSetupViewBase
    {
        /// <summary>
        /// Model passed in by the caller; it is read once in the constructor and written back only
        /// in OnBeginEditing and the IsOrientationPortrait setter.
        /// </summary>
        private readonly BelneNor.Models.BreakerBox.BreakerBoxModel _breakerBoxModel;
        /// <summary>
        /// Width limits are stored in inches; in millimetre mode they are converted with InchesToMM
        /// before comparing.
        /// </summary>
        private const double MinBreakerWidthInInches = 0.5;
        private const double MaxBreakerWidthInInches = 2.0;
        private const int MaxNumberOfBreakers = 75;
        /// <summary>
        /// Set after the first LoadPartsDatabase call so later supply taps reuse the already loaded
        /// list.
        /// </summary>
        private bool _builtPartsList;
        private readonly PartSelectionViewModel _partSelectionViewModel;
        /// <summary>
        /// Held only while the breaker-count popup is open so its handlers can be unsubscribed; set
        /// back to null on save or cancel.
        /// </summary>
        private CustomIntegerEntryViewModel _customIntegerEntryView;
        /// <summary>
        /// Held only while the breaker-width popup is open, for the same unsubscribe-and-clear
        /// pattern as _customIntegerEntryView.
        /// </summary>
        private CustomLengthViewModel _customBreakerWidthView;
        /// <summary>
        /// Backing fields for the lazily created commands; each getter builds its command on first
        /// use and then returns the cached instance.
        /// </summary>
        private ICommand _separatorTapped, _breakerWidthTappedCommand, _breakerWidthUpTapped, _breakerWidthDownTapped, _breakersUpTapped, _breakersDownTapped, _breakersTappedCommand, _beginEditingCommand, _supplyCommand;
        private BreakerSeparatorType _separator;
        /// <summary>
        /// In inches when AppSettings.IsUnitOfMeasureInInches is true, otherwise in millimetres.
        /// </summary>
        private double _breakerWidth;
        private string _yNumber;

        /// <summary>
        /// Carries the updated model and the selected YNumber so the listener can open the editor
        /// with that part.
        /// </summary>
        public event EventHandler<Tuple<BreakerBoxModel, string>> BeginEditingTappedEvent;

        public ICommand SeparatorTapped
        {
            get
            {
                // AsyncCommand routes exceptions thrown by OnSeparatorTapped to this callback,
                // which logs them instead of letting them escape the UI.
                return _separatorTapped ?? (_separatorTapped = new AsyncCommand(OnSeparatorTapped, onException: (ex) =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the breaker box separator.");
                }));
            }
        }

        public ICommand BreakerWidthTappedCommand
        {
            get
            {
                return _breakerWidthTappedCommand ?? (_breakerWidthTappedCommand = new AsyncCommand(OnBreakerWidthTapped, onException: (ex) =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change breaker width.");
                }));
            }
        }



        public ICommand BreakerWidthUpTapped
        {
            get { return _breakerWidthUpTapped ?? (_breakerWidthUpTapped = new Command(OnBreakerWidthUpTapped)); }
        }

        public ICommand BreakerWidthDownTapped
        {
            get { return _breakerWidthDownTapped ?? (_breakerWidthDownTapped = new Command(OnBreakerWidthDownTapped)); }
        }

        public ICommand BreakersUpTapped
        {
            // Clamped at MaxNumberOfBreakers, so tapping up at 75 leaves the count at 75.
            get { return _breakersUpTapped ?? (_breakersUpTapped = new Command(() => { PreviewControl.NumberOfBreakers = Math.Min(MaxNumberOfBreakers, PreviewControl.NumberOfBreakers + 1); })); }
        }

        public ICommand BreakersDownTapped
        {
            // Clamped at 1, so the count never drops to zero or below.
            get { return _breakersDownTapped ?? (_breakersDownTapped = new Command(() => { PreviewControl.NumberOfBreakers = Math.Max(1, PreviewControl.NumberOfBreakers - 1); })); }
        }

        public ICommand BreakersTappedCommand
        {
            get
            {
                return _breakersTappedCommand ?? (_breakersTappedCommand = new AsyncCommand(OnBreakersTapped, onException: (ex) =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the number of breakers.");
                }));
            }
        }

        public ICommand BeginEditingCommand
        {
            get { return _beginEditingCommand ?? (_beginEditingCommand = new Command(OnBeginEditing)); }
        }

        public ICommand SupplyTapped
        {
            get
            {
                return _supplyCommand ?? (_supplyCommand = new AsyncCommand(OnChooseSupply, onException: (ex) =>
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the supply.");
                }));
            }
        }

        protected override ContentView BottomContentView
        {
            // Hands the XAML BottomView to the base class.
            get { return BottomView; }
        }

        public string OrientationString
        {
            get
            {
                // PreviewControl is null before InitializeComponent runs, so an empty string is
                // returned in that window.
                if (PreviewControl != null)
                {
                    return !PreviewControl.IsVertical ? "BreakerBoxSetupPage_OrientationHorizontal".Localize() : "BreakerBoxSetupPage_OrientationVertical".Localize();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsContinuous
        {
            // Treated as continuous when no YNumber is set or the parts database returns no part
            // for it; only a found, non-continuous part gives false.
            get { return YNumber == null || (Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true)?.IsContinuous ?? true); }
        }

        public string SeparatorString
        {
            get
            {
                // Values outside the five handled separator types fall through to an empty string.
                switch (Separator)
                {
                    case BreakerSeparatorType.None:
                        return "BreakerSeparator_None".Localize();
                    case BreakerSeparatorType.FullFrame:
                        return "BreakerSeparator_FullFrame".Localize();
                    case BreakerSeparatorType.Solid:
                        return "BreakerSeparator_Solid".Localize();
                    case BreakerSeparatorType.Dashed:
                        return "BreakerSeparator_Dashed".Localize();
                    case BreakerSeparatorType.Ticks:
                        return "BreakerSeparator_Ticks".Localize();
                    default:
                        return string.Empty;
                }
            }
        }

        public BreakerSeparatorType Separator
        {
            get { return _separator; }
            set
            {
                // Skips both the preview update and the change notification when the value is
                // unchanged.
                if (_separator == value) return;
                _separator = value;
                // Pushes the value to the preview before notifying, so bound UI and preview stay
                // in step.
                PreviewControl.Separator = value;
                OnPropertyChanged();
            }
        }

        public double BreakerWidth
        {
            get { return _breakerWidth; }
            set
            {
                // Compared with exact equality; any different double, however small the
                // difference, raises PropertyChanged.
                if (_breakerWidth == value) return;
                _breakerWidth = value;
                OnPropertyChanged();
            }
        }

        public string LabelSize
        {
            get
            {
                // The getter appends a trailing space to whatever was stored, so the read value is
                // never equal to the stored one.
                return _labelSize + " ";
            }
            set
            {
                if (_labelSize == value) return;
                _labelSize = value;
                OnPropertyChanged();
            }
        }

        public string YNumber
        {
            get { return _yNumber; }
            private set
            {
                // Setting the same YNumber again does nothing, so preview settings are not
                // reapplied.
                if (value == _yNumber) return;
                _yNumber = value;
                // A continuous part enables multi-pole drawing; a die-cut part disables it.
                PreviewControl.IsMultiPole = IsContinuous;
                if (!IsContinuous)
                {
                    // Writes the preview directly rather than through Separator, so _separator and
                    // SeparatorString keep their previous value.
                    PreviewControl.Separator = BreakerSeparatorType.Solid;
                }
                OnPropertyChanged();
                // IsContinuous is computed from YNumber, so it is announced by name after YNumber
                // changes.
                OnPropertyChanged(nameof(IsContinuous));
            }
        }

        public bool IsOrientationPortrait
        {
            get { return _breakerBoxModel.IsVertical; }
            set
            {
                // Returns early when the requested orientation already matches the model.
                if (value && _breakerBoxModel.IsVertical || !value && !_breakerBoxModel.IsVertical) return;
                _breakerBoxModel.IsVertical = value;
                OnPropertyChanged();

                // The preview and OrientationString are updated through a main-thread dispatch,
                // after the model and the IsOrientationPortrait notification.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PreviewControl.IsVertical = _breakerBoxModel.IsVertical;
                    OnPropertyChanged(nameof(OrientationString));
                });
            }
        }

        private string _labelSize = string.Empty;

        public BreakerBoxSetupView(BreakerBoxModel breakerBoxModel, DefaultSettingsBreakerBoxModel breakerBoxSettingsModel, bool partIsLoadedInPrinter)
        {
            // Both arguments are required; the constructor throws ArgumentNullException before
            // building any UI.
            if (breakerBoxModel == null) throw new ArgumentNullException(nameof(breakerBoxModel));
            if (breakerBoxSettingsModel == null) throw new ArgumentNullException(nameof(breakerBoxSettingsModel));

            // Must run before anything below, because the Separator and YNumber setters and the
            // preview assignments all use XAML-named controls.
            InitializeComponent();

            _breakerBoxModel = breakerBoxModel;
            PreviewControl.IsVertical = _breakerBoxModel.IsVertical;
            Separator = _breakerBoxModel.Separator;
            // Converted to millimetres and rounded to one decimal for display when the app is not
            // in inch mode.
            BreakerWidth = AppSettings.IsUnitOfMeasureInInches ? _breakerBoxModel.BreakerWidth : _breakerBoxModel.BreakerWidth.InchesToMM().Round(1);
            PreviewControl.BreakerPoleConfiguration = _breakerBoxModel.PoleConfiguration;

            //Start out with the one that was chosen in settings
            YNumber = breakerBoxSettingsModel.YNumber;

            // Supply text priority: part already in the printer, then a saved setting for this app
            // type and YNumber, then the default text.
            if (partIsLoadedInPrinter)
            {
                LabelSize = "PrinterSupply_UseInstalled".Localize();
            }
            else if (AppSettings.HasSavedPartSetting(AppType.BreakerBox, YNumber))
            {
                LabelSize = "PrinterSupply_RecentlyUsed".Localize();
            }
            else
            {
                LabelSize = "PrinterSupply_UseDefault".Localize();
            }

            // The callback given to the view model pops the part selection page; a failure while
            // popping is logged rather than thrown.
            _partSelectionViewModel = new PartSelectionViewModel(() => { Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => { ProxyLogger.Instance.Error(GetType(), ex, "Error when popping page."); }); }, breakerBoxSettingsModel);
            _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
            _partSelectionViewModel.IncompatibleSupplyMessageText = breakerBoxSettingsModel.IncompatibleSupplyMessage;

            // Set last so the first bindings read fully initialised state.
            BindingContext = this;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Repositions the edit button each time the view gets a new size.
            LayoutEditButton();
        }

        private void LayoutEditButton()
        {
            // The 10 ms delay gives layout time to place BottomView before its position is read;
            // the work then returns to the main thread to touch the controls.
            Task.Delay(10).ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var bottomContentRelativePoint = BottomView.GetPositionRelativeToAncestor(this);
                    // Places the button 20 units from the right edge and vertically centred on
                    // BottomView's top edge; for example Width 400 and a 60-wide button give X =
                    // 320.
                    var newLayoutBounds = new Rect(Width - EditButton.Width - 20, bottomContentRelativePoint.Y - EditButton.Height / 2, EditButton.Width, EditButton.Height);
                    // Flags are cleared so the bounds are taken as absolute values, not
                    // proportions.
                    AbsoluteLayout.SetLayoutFlags(EditButton, AbsoluteLayoutFlags.None);
                    AbsoluteLayout.SetLayoutBounds(EditButton, newLayoutBounds);
                });
            });
        }

        private void OnBeginEditing()
        {
            // Copies the on-screen state back into the shared model, converting width back to
            // inches when the user works in millimetres.
            _breakerBoxModel.Separator = Separator;
            _breakerBoxModel.BreakerWidth = AppSettings.IsUnitOfMeasureInInches ? BreakerWidth : BreakerWidth.MMToInches();
            _breakerBoxModel.IsVertical = PreviewControl.IsVertical;
            _breakerBoxModel.PoleConfiguration = PreviewControl.BreakerPoleConfiguration;
            // Hands the model and YNumber to whoever subscribed; nothing is raised if there is no
            // subscriber.
            BeginEditingTappedEvent?.Invoke(this, new Tuple<BreakerBoxModel, string>(_breakerBoxModel, YNumber));
        }

        private async Task OnSeparatorTapped()
        {
            // The list order sets the order shown to the user; Solid comes first.
            var viewItems = new System.Collections.Generic.List<TitledContentItemSelectionView<BreakerSeparatorType>.Item>
            {
                new TitledContentItemSelectionView<BreakerSeparatorType>.Item
                {
                    Name = "BreakerSeparator_Solid".Localize(),
                    Value = BreakerSeparatorType.Solid,
                    AutomationId = "SolidLinesSeparator"
                },
                new TitledContentItemSelectionView<BreakerSeparatorType>.Item
                {
                    Name = "BreakerSeparator_FullFrame".Localize(),
                    Value = BreakerSeparatorType.FullFrame,
                    AutomationId = "FullFrameSeparator"
                },
                new TitledContentItemSelectionView<BreakerSeparatorType>.Item
                {
                    Name = "BreakerSeparator_Dashed".Localize(),
                    Value = BreakerSeparatorType.Dashed,
                    AutomationId = "DashedLinesSeparator"
                },
                new TitledContentItemSelectionView<BreakerSeparatorType>.Item
                {
                    Name = "BreakerSeparator_Ticks".Localize(),
                    Value = BreakerSeparatorType.Ticks,
                    AutomationId = "TicksSeparator"
                },
                new TitledContentItemSelectionView<BreakerSeparatorType>.Item
                {
                    Name = "BreakerSeparator_None".Localize(),
                    Value = BreakerSeparatorType.None,
                    AutomationId = "NoneSeparator"
                }
            };
            // First throws when PreviewControl.Separator is not one of the five listed values; the
            // SeparatorTapped command's onException then logs it.
            await ShowSubView(new TitledContentItemSelectionView<BreakerSeparatorType>(viewItems, viewItems.IndexOf(viewItems.First(i => i.Value == PreviewControl.Separator)),
                (separator) => OnSeparatorPicked(separator))
            {
                Title = "BreakerBoxSetupPage_Separator".Localize(),
                IsTitleImageVisible = true,
                TitleImage = ImageSource.FromFile("ic_arrow_back_black_24dp.png"),
                TitleImageTappedCommand = new AsyncCommand(async () => await OnSeparatorPicked(PreviewControl.Separator),
                    onException: (ex) => { ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back from the breaker box separator view."); })
            });
        }

        /// <summary>
        /// Runs on the main thread because it updates bound properties and navigates the sub view.
        /// </summary>
        private async Task OnSeparatorPicked(BreakerSeparatorType separator)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                Separator = separator;
                // The Separator setter notifies only its own name, so the display string is
                // announced here.
                OnPropertyChanged(nameof(SeparatorString));
                await ReturnFromSubView();
            });
        }

        private async Task OnBreakerWidthTapped()
        {
            try
            {
                // The popup works in inches: it receives the inch limits and the current width
                // converted to inches, whatever the display unit.
                _customBreakerWidthView = new CustomLengthViewModel(MinBreakerWidthInInches, MaxBreakerWidthInInches, AppSettings.IsUnitOfMeasureInInches ? BreakerWidth : BreakerWidth.MMToInches(),
                    "BreakerBoxSetupPage_BreakerWidth".Localize(), false, false, true);
                // Handlers are attached to this instance and detached in whichever of save or
                // cancel fires first.
                _customBreakerWidthView.SavedLengthEvent += OnUserSetCustomBreakerWidthEventHandler;
                _customBreakerWidthView.CancelEvent += CustomValueCancelled;

                var p = new CustomLengthPopup(_customBreakerWidthView);
                await Common.CustomNavigation.OpenPopup(p, new Thickness(25, 50, 25, 50));
                // Focus is requested only after the popup has opened.
                await MainThread.InvokeOnMainThreadAsync(_customBreakerWidthView.SetFocus);
            }
            catch (Exception ex)
            {
                // Failures while opening the popup are logged here rather than left to the
                // command.
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping breaker width.");
            }
        }

        private void OnUserSetCustomBreakerWidthEventHandler(object sender, double breakerWidth)
        {
            if (_customBreakerWidthView != null)
            {
                // Unsubscribing and clearing before applying the value means a repeated event from
                // the same popup no longer reaches this view.
                _customBreakerWidthView.SavedLengthEvent -= OnUserSetCustomBreakerWidthEventHandler;
                _customBreakerWidthView.CancelEvent -= CustomValueCancelled;
                _customBreakerWidthView = null;
            }

            OnUserSetCustomBreakerWidth(breakerWidth).SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom breaker width.");
            });
        }

        private async Task OnUserSetCustomBreakerWidth(double breakerWidth)
        {
            // The saved value arrives in inches and is converted to millimetres for display when
            // needed; unlike the constructor, it is not rounded here.
            BreakerWidth = AppSettings.IsUnitOfMeasureInInches ? breakerWidth : breakerWidth.InchesToMM();
            await Common.CustomNavigation.ClosePopupAsync();
        }

        /// <summary>
        /// Cancel leaves BreakerWidth unchanged; it only detaches the handlers and closes the
        /// popup.
        /// </summary>
        private void CustomValueCancelled(object sender, EventArgs e)
        {
            if (_customBreakerWidthView != null)
            {
                _customBreakerWidthView.SavedLengthEvent -= OnUserSetCustomBreakerWidthEventHandler;
                _customBreakerWidthView.CancelEvent -= CustomValueCancelled;
                _customBreakerWidthView = null;
            }

            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling the setting of a custom value.");
            });
        }

        private void OnBreakerWidthUpTapped()
        {
            try
            {
                // Steps by 0.25 in inch mode and by 0.5 in millimetre mode.
                var breakerWidth = AppSettings.IsUnitOfMeasureInInches ? BreakerWidth + .25 : BreakerWidth + .5;

                // A step past the maximum snaps to the maximum; for example 1.9 in + 0.25 = 2.15,
                // which is above 2.0, so the width becomes 2.0.
                if ((AppSettings.IsUnitOfMeasureInInches && breakerWidth <= MaxBreakerWidthInInches) || (!AppSettings.IsUnitOfMeasureInInches && breakerWidth <= MaxBreakerWidthInInches.InchesToMM()))
                {
                    BreakerWidth = breakerWidth;
                }
                else
                {
                    BreakerWidth = AppSettings.IsUnitOfMeasureInInches ? MaxBreakerWidthInInches : MaxBreakerWidthInInches.InchesToMM();
                }
            } catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping breaker width up.");
            }
        }

        private void OnBreakerWidthDownTapped()
        {
            try
            {
                // Steps down by the same amounts as OnBreakerWidthUpTapped.
                var breakerWidth = AppSettings.IsUnitOfMeasureInInches ? BreakerWidth - .25 : BreakerWidth - .5;

                // A step below the minimum snaps to the minimum; for example 0.6 in - 0.25 = 0.35,
                // which is below 0.5, so the width becomes 0.5.
                if ((AppSettings.IsUnitOfMeasureInInches && breakerWidth >= MinBreakerWidthInInches) || (!AppSettings.IsUnitOfMeasureInInches && breakerWidth >= MinBreakerWidthInInches.InchesToMM()))
                {
                    BreakerWidth = breakerWidth;
                }
                else
                {
                    BreakerWidth = AppSettings.IsUnitOfMeasureInInches ? MinBreakerWidthInInches : MinBreakerWidthInInches.InchesToMM();
                }
            } catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping breaker width down.");
            }
        }

        private async Task OnBreakersTapped()
        {
            try
            {
                // Limits entry to the range 1 to MaxNumberOfBreakers and starts from the preview's
                // current count.
                _customIntegerEntryView = new CustomIntegerEntryViewModel(1, MaxNumberOfBreakers, PreviewControl.NumberOfBreakers,
                    "BreakerBoxSetupPage_Breakers".Localize());
                _customIntegerEntryView.SavedLengthEvent += OnUserSetCustomNumberOfBreakersEventHandler;
                _customIntegerEntryView.CancelEvent += CustomIntegerValueCancelled;

                var p = new CustomIntegerEntryPopup(_customIntegerEntryView);
                await Common.CustomNavigation.OpenPopup(p, new Thickness(25, 50, 25, 50));
                // Focus is requested only after the popup has opened.
                await MainThread.InvokeOnMainThreadAsync(_customIntegerEntryView.SetFocus);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping breaker.");
            }
        }


        private void OnUserSetCustomNumberOfBreakersEventHandler(object sender, int numberOfBreakers)
        {
            // Handlers are detached and the field cleared before the count is applied.
            if (_customIntegerEntryView != null)
            {
                _customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
                _customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfBreakersEventHandler;
                _customIntegerEntryView = null;
            }

            OnUserSetCustomNumberOfBreakers(numberOfBreakers).SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when setting number of breakers.");
            });
        }

        private async Task OnUserSetCustomNumberOfBreakers(int numberOfBreakers)
        {
            // Written straight to the preview, which holds the breaker count; this view keeps no
            // copy of it.
            PreviewControl.NumberOfBreakers = numberOfBreakers;
            await Common.CustomNavigation.ClosePopupAsync();
        }

        private void CustomIntegerValueCancelled(object sender, EventArgs e)
        {
            // Closes the popup before detaching the handlers; the closing task runs on without
            // being awaited.
            Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when cancelling the setting of custom integer value.");
            });
            if (_customIntegerEntryView != null)
            {
                _customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfBreakersEventHandler;
                _customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
                _customIntegerEntryView = null;
            }
        }

        private async Task OnChooseSupply()
        {
            // The parts database loads only on the first supply tap; the flag is set only after
            // the load completes, so a failed load is tried again on the next tap.
            if (!_builtPartsList)
            {
                await _partSelectionViewModel.LoadPartsDatabase();
                _builtPartsList = true;
            }
            // A new page is built each time, but every page shares the same view model and its
            // PartSelectedEvent subscription.
            var partSelectionPage = new PartSelectionPage(_partSelectionViewModel);
            await Common.CustomNavigation.PushAsync(partSelectionPage);
        }

        private void OnPartSelectedEvent(object sender, PartListItemModel e)
        {
            // A null selection is ignored and the current supply is kept.
            if (e == null) return;
            // Goes through the YNumber setter, so the preview's multi-pole flag and solid
            // separator follow the new part.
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
                // The second supply line is shown only for a part that is neither loaded nor
                // recent, and this method never hides it again.
                SupplyTwoLines.IsVisible = true;
                LabelSize = UpdateLabelSizeStringBasedOnPart();
            }
        }

        private string UpdateLabelSizeStringBasedOnPart()
        {
            // With no YNumber the size text is empty.
            if (YNumber == null) return string.Empty;

            var labelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber, true);

            // Continuous supply has no fixed length, so the text is the printable width followed
            // by the localized continuous label; die-cut parts use their full dimensions string.
            if (labelPartInfo.IsContinuous)
            {
                return labelPartInfo.LabelPagePrintableWidth.InchesToUnitOfMeasurementString() + " x " + "PartFamily_Continuous".Localize();
            }

            return labelPartInfo.ToPartDimensionsString();
        }
    }
}
