/*
 * Drives a setup screen for patch panel labels, where the user sets separator style, orientation,
 * port count, port spacing and supply before editing. The panel model stores distances in inches,
 * and metric values are used only while editing here: the constructor converts model values into
 * the preview control, and OnBeginEditing converts them back before raising
 * BeginEditingTappedEvent. Port count and spacing are changed either by stepper commands or by
 * popups, and each popup's view model is kept in a field until it is saved or cancelled. Supply
 * selection pushes a page backed by one shared PartSelectionViewModel, whose PartSelectedEvent
 * updates YNumber and the supply text.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Controls;
using BelneNor.Converters;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.PatchPanel;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile.ExtensionMethods;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using static BelneNor.PartialViews.LabelSetupViews.LabelSetupViewBase;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace BelneNor.PartialViews.LabelSetupViews;

public partial class PatchPanelSetupView : LabelSetupViewBase
{
    /// <summary>
    /// Static, so one semaphore with a count of one is shared by every instance of this view.
    /// </summary>
    private static readonly SemaphoreSlim _onlyAllowOnePortRecognitionAtATimeSemaphore = new(1, 1);

    private readonly PatchPanelModel _patchPanelModel;
    private readonly bool _isImperialUnitsOfMeasure;

    /// <summary>
    /// Upper bound for the stepper and the port-count popup; the lower bound is 1.
    /// </summary>
    private const int _maxNumberOfPorts = 48;

    private const double _minPortDistanceInInches = 0;
    /// <summary>
    /// Limits for port spacing, in inches; metric code converts the maximum (2 in becomes 50.8 mm)
    /// where it is needed.
    /// </summary>
    private const double _maxPortDistanceInInches = 2;
    /// <summary>
    /// One step is 0.1 inch, or 2.54 mm, which is the same physical length in metric units.
    /// </summary>
    private double _portDistanceIncrement = AppSettings.IsUnitOfMeasureInInches ? 0.1 : 2.54;
    private string _labelSize = string.Empty;
    private bool _builtPartsList;
    private readonly PartSelectionViewModel _partSelectionViewModel;

    /// <summary>
    /// Non-null only while the matching popup is open, so a second tap does not open another popup.
    /// </summary>
    private CustomIntegerEntryViewModel? _customIntegerEntryView;
    private CustomLengthViewModel? _customPortDistanceView;

    private const float _measureThreshold = 0.9f;

    private ICommand? _separatorTapped;
    private ICommand? _portsUpTapped;
    private ICommand? _portsDownTapped;
    private ICommand? _portsTappedCommand;
    private ICommand? _portDistanceTappedCommand;
    private ICommand? _portDistanceUpTapped;
    private ICommand? _portDistanceDownTapped;
    private ICommand? _beginEditingCommand;
    private ICommand? _supplyCommand;
    private ICommand? _measureWithCameraTapped;


    public event EventHandler<Tuple<PatchPanelModel, string>>? BeginEditingTappedEvent;

    /// <summary>
    /// Each command is created on first access and then cached, so bindings always get the same
    /// instance. The async commands log exceptions instead of rethrowing them.
    /// </summary>
    public ICommand SeparatorTapped => _separatorTapped ??= new AsyncCommand(OnSeparatorTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the patch panel separator."));

    public ICommand PortsUpTapped => _portsUpTapped ??= new Command(() =>
    {
        // Clamped, so tapping up at 48 ports leaves the count at 48.
        PreviewControl.NumberOfPorts = Math.Min(_maxNumberOfPorts, PreviewControl.NumberOfPorts + 1);
    });

    public ICommand PortsDownTapped => _portsDownTapped ??= new Command(() =>
    {
        // Never goes below one port.
        PreviewControl.NumberOfPorts = Math.Max(1, PreviewControl.NumberOfPorts - 1);
    });

    public ICommand PortsTappedCommand => _portsTappedCommand ??= new AsyncCommand(OnPortsTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the number of ports."));

    public ICommand PortDistanceTappedCommand => _portDistanceTappedCommand ??= new AsyncCommand(OnPortDistanceTapped,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change port distance."));

    public ICommand PortDistanceUpTapped => _portDistanceUpTapped ??= new Command(OnPortDistanceUp);

    public ICommand PortDistanceDownTapped => _portDistanceDownTapped ??= new Command(OnPortDistanceDown);

    public ICommand BeginEditingCommand => _beginEditingCommand ??= new Command(OnBeginEditing);

    public ICommand SupplyTapped => _supplyCommand ??= new AsyncCommand(OnChooseSupply,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the supply."));

    public ICommand MeasureWithCameraTapped => _measureWithCameraTapped ??= new AsyncCommand(OnMeasureWithCamera,
        onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to measure port with camera."));

    public PatchPanelSetupView(DefaultSettingsPatchPanelModel patchPanelSettingsModel, PatchPanelModel patchPanelModel, bool partIsLoadedInPrinter)
    {
        InitializeComponent();

        if (patchPanelModel == null) throw new ArgumentNullException(nameof(patchPanelModel));
        if (patchPanelSettingsModel == null) throw new ArgumentNullException(nameof(patchPanelSettingsModel));

        // The unit setting is read once, so later setting changes do not affect an open view.
        _isImperialUnitsOfMeasure = AppSettings.IsUnitOfMeasureInInches;
        _patchPanelModel = patchPanelModel;

        // Initialize preview
        PreviewControl.IsVertical = _patchPanelModel.IsVertical;
        PreviewControl.Separator = _patchPanelModel.Separator;
        // In metric mode, values are converted to millimetres and rounded to two decimals. For
        // example, 0.5 in becomes 12.7 mm. Each port configuration entry is converted the same
        // way.
        PreviewControl.DistanceBetweenPorts = _isImperialUnitsOfMeasure ? _patchPanelModel.Distance : CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(_patchPanelModel.Distance.InchesToMM(), 2);
        PreviewControl.NumberOfPorts = _patchPanelModel.PortConfiguration.Count();
        PreviewControl.PortConfiguration = _isImperialUnitsOfMeasure ? _patchPanelModel.PortConfiguration : _patchPanelModel.PortConfiguration.Select(p => CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(p.InchesToMM(), 2)).ToList();

        // Get default settings
        YNumber = patchPanelSettingsModel.YNumber;

        // The supply text says whether the part is installed, recently used for this YNumber, or
        // the default.
        if (partIsLoadedInPrinter)
        {
            LabelSize = BelneNor.ExtensionMethods.StringExtensions.Localize("PrinterSupply_UseInstalled");
        }
        else
        {
            LabelSize = AppSettings.HasSavedPartSetting(AppType.PatchPanel, YNumber)
                ? BelneNor.ExtensionMethods.StringExtensions.Localize("PrinterSupply_RecentlyUsed")
                : BelneNor.ExtensionMethods.StringExtensions.Localize("PrinterSupply_UseDefault");
        }

        // The callback pops the part selection page once a part is chosen. The view model is built
        // once and reused by OnChooseSupply, so the event below is subscribed only once.
        _partSelectionViewModel = new PartSelectionViewModel(
            () => Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when popping page.")),
            patchPanelSettingsModel);
        _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
        _partSelectionViewModel.IncompatibleSupplyMessageText = patchPanelSettingsModel.IncompatibleSupplyMessage;

        // The view binds to itself, which is why its commands and properties are public.
        BindingContext = this;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Repositioned on every size change so that the edit button follows the bottom view.
        LayoutEditButton();
    }

    private void LayoutEditButton()
    {
        // After a 10 ms delay, positions are read and the button is moved on the main thread,
        // because the continuation runs on a pool thread.
        Task.Delay(10).ContinueWith(t =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Point pointRelativeToRoot = BottomView.GetPositionRelativeToAncestor(this);

                // The button is right-aligned with a 20-unit margin. Its vertical center sits on
                // the top edge of the bottom view, since Y is the bottom view's top minus half the
                // button height.
                var frame = new Rect(
                    this.Width - EditButton.Width - 20,
                    pointRelativeToRoot.Y - EditButton.Height / 2,
                    EditButton.Width,
                    EditButton.Height);

                AbsoluteLayout.SetLayoutFlags(EditButton, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(EditButton, frame);
                // The button becomes visible only once it has been placed.
                EditButton.IsVisible = true;
            });
        });
    }

    private void OnBeginEditing()
    {
        _patchPanelModel.Separator = PreviewControl.Separator;
        _patchPanelModel.IsVertical = PreviewControl.IsVertical;
        // Converts back to the model's inches. For example, 12.7 mm becomes 0.5 in. The distance
        // is rounded to two decimals, while port configuration entries are converted without
        // rounding.
        _patchPanelModel.Distance = _isImperialUnitsOfMeasure ? PreviewControl.DistanceBetweenPorts : CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(PreviewControl.DistanceBetweenPorts.MMToInches(), 2);
        _patchPanelModel.PortConfiguration = _isImperialUnitsOfMeasure ? PreviewControl.PortConfiguration : PreviewControl.PortConfiguration.Select(p => p.MMToInches()).ToList();

        // YNumber is passed with the null-forgiving operator, so subscribers may receive null if
        // no YNumber was set.
        BeginEditingTappedEvent?.Invoke(this, new Tuple<PatchPanelModel, string>(_patchPanelModel, YNumber!));
    }

    private async Task OnSeparatorTapped()
    {
        var allItems = new List<TitledContentItemSelectionView<PatchPanelSeparatorType>.Item>
        {
            new()
            {
                Name = BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_SolidLines"),
                Value = PatchPanelSeparatorType.SolidLines,
                AutomationId = "SolidLinesSeparator",
            },
            new()
            {
                Name = BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_DashedLines"),
                Value = PatchPanelSeparatorType.DashedLines,
                AutomationId = "DashedLinesSeparator",
            },
            new()
            {
                Name = BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_Tics"),
                Value = PatchPanelSeparatorType.Tics,
                AutomationId = "TicksSeparator",
            },
            new()
            {
                Name = BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_None"),
                Value = PatchPanelSeparatorType.None,
                AutomationId = "NoneSeparator",
            },
        };

        // First throws unless the preview's current separator matches one of the four items, so
        // adding a separator type needs an item here.
        await ShowSubView(new TitledContentItemSelectionView<PatchPanelSeparatorType>(
            allItems, allItems.IndexOf(allItems.First(i => i.Value == PreviewControl.Separator)), (separator) => OnSeparatorPicked(separator))
        {
            Title = BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_Separator"),
            IsTitleImageVisible = true,
            TitleImage = ImageSource.FromFile("ic_arrow_back_black_24dp.png"),
            TitleImageTappedCommand = new AsyncCommand(async () => await OnSeparatorPicked(PreviewControl.Separator), onException: (ex) => ProxyLogger.Instance.Error(GetType(), ex, $"Error when tapping back from changing separator.", nameof(OnSeparatorTapped)))
        });
    }

    private async Task OnSeparatorPicked(PatchPanelSeparatorType separator)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The preview is updated before SeparatorString is raised, because the getter reads
            // the preview.
            PreviewControl.Separator = separator;
            OnPropertyChanged(nameof(SeparatorString));
            await ReturnFromSubView();
        });
    }

    private async Task OnPortsTapped()
    {
        // A popup is already open, so the tap is ignored.
        if (_customIntegerEntryView != null) return;

        // Range is 1 to 48, starting from the current configuration length.
        _customIntegerEntryView = new CustomIntegerEntryViewModel(1, _maxNumberOfPorts, PreviewControl.PortConfiguration.Count, BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_Ports"));
        _customIntegerEntryView.SavedLengthEvent += OnUserSetCustomNumberOfPortsEventHandler;
        _customIntegerEntryView.CancelEvent += CustomIntegerValueCancelled;

        var popup = new CustomIntegerEntryPopup(_customIntegerEntryView);
        // Focus is set only after the popup has been opened.
        await Common.CustomNavigation.OpenPopup(popup, new Microsoft.Maui.Thickness(25, 50, 25, 50));
        await MainThread.InvokeOnMainThreadAsync(_customIntegerEntryView.SetFocus);
    }

    private void OnUserSetCustomNumberOfPortsEventHandler(object? sender, int numberOfPorts)
    {
        // Unsubscribes both handlers and clears the field, which releases the view model and
        // allows the popup to open again.
        if (_customIntegerEntryView != null)
        {
            _customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
            _customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfPortsEventHandler;
            _customIntegerEntryView = null;
        }

        // Errors while applying the value and closing the popup are logged rather than thrown to
        // the view model raising the event.
        OnUserSetCustomNumberOfPorts(numberOfPorts).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when setting custom number of ports.", nameof(OnUserSetCustomNumberOfPortsEventHandler)));
    }

    private async Task OnUserSetCustomNumberOfPorts(int numberOfPorts)
    {
        PreviewControl.NumberOfPorts = numberOfPorts;
        await Common.CustomNavigation.ClosePopupAsync();
    }

    private void CustomIntegerValueCancelled(object? sender, EventArgs e)
    {
        // Cancel closes the popup and clears state the same way as save, but leaves the preview
        // unchanged.
        Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when cancelling setting of integer value.", nameof(CustomIntegerValueCancelled)));
        if (_customIntegerEntryView != null)
        {
            _customIntegerEntryView.SavedLengthEvent -= OnUserSetCustomNumberOfPortsEventHandler;
            _customIntegerEntryView.CancelEvent -= CustomIntegerValueCancelled;
            _customIntegerEntryView = null;
        }
    }

    private async Task OnPortDistanceTapped()
    {
        if (_customPortDistanceView != null) return;

        // The popup works in inches, like its min/max bounds, so metric preview values are
        // converted back first.
        double portDistance = _isImperialUnitsOfMeasure ? PreviewControl.DistanceBetweenPorts : CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(PreviewControl.DistanceBetweenPorts.MMToInches(), 2);

        _customPortDistanceView = new CustomLengthViewModel(
            _minPortDistanceInInches, _maxPortDistanceInInches, portDistance, BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_Distance"), false, false, true);
        _customPortDistanceView.SavedLengthEvent += OnUserSetCustomPortDistanceEventHandler;
        _customPortDistanceView.CancelEvent += CustomValueCancelled;

        var popup = new CustomLengthPopup(_customPortDistanceView);
        await Common.CustomNavigation.OpenPopup(popup, new Microsoft.Maui.Thickness(25, 50, 25, 50));
        await MainThread.InvokeOnMainThreadAsync(_customPortDistanceView.SetFocus);
    }

    private void OnUserSetCustomPortDistanceEventHandler(object? sender, double portDistance)
    {
        if (_customPortDistanceView != null)
        {
            _customPortDistanceView.SavedLengthEvent -= OnUserSetCustomPortDistanceEventHandler;
            _customPortDistanceView.CancelEvent -= CustomValueCancelled;
            _customPortDistanceView = null;
        }

        // The popup returns inches, so in metric mode the value is converted for the preview. For
        // example, a saved 0.5 becomes 12.7 mm.
        if (!_isImperialUnitsOfMeasure)
        {
            portDistance = CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(portDistance.InchesToMM(), 2);
        }

        OnUserSetCustomPortDistance(portDistance).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when setting custom port distance.", nameof(OnUserSetCustomPortDistanceEventHandler)));
    }

    private async Task OnUserSetCustomPortDistance(double portDistance)
    {
        PreviewControl.DistanceBetweenPorts = portDistance;
        await Common.CustomNavigation.ClosePopupAsync();
    }

    private void CustomValueCancelled(object? sender, EventArgs e)
    {
        // Cancelling closes the popup and drops the handlers, and the preview keeps its old
        // distance.
        Common.CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, $"Error when cancelling setting of custom value.", nameof(CustomValueCancelled)));
        if (_customPortDistanceView != null)
        {
            _customPortDistanceView.SavedLengthEvent -= OnUserSetCustomPortDistanceEventHandler;
            _customPortDistanceView.CancelEvent -= CustomValueCancelled;
            _customPortDistanceView = null;
        }
    }

    private void OnPortDistanceUp()
    {
        double maxPortDistance = _isImperialUnitsOfMeasure ? _maxPortDistanceInInches : CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(_maxPortDistanceInInches.InchesToMM(), 2);
        // Clamped to the unit-specific maximum. For example, in metric 50 mm + 2.54 = 52.54, which
        // becomes 50.8 mm.
        PreviewControl.DistanceBetweenPorts = Math.Min(maxPortDistance, PreviewControl.DistanceBetweenPorts + _portDistanceIncrement);
    }

    private void OnPortDistanceDown()
    {
        // The minimum is zero, so the floor is the same in either unit.
        PreviewControl.DistanceBetweenPorts = Math.Max(_minPortDistanceInInches, PreviewControl.DistanceBetweenPorts - _portDistanceIncrement);
    }

    private async Task OnChooseSupply()
    {
        // The parts database is loaded on the first supply tap only, and later taps reuse the
        // loaded view model.
        if (!_builtPartsList)
        {
            await _partSelectionViewModel.LoadPartsDatabase();
            _builtPartsList = true;
        }

        var partSelectionPage = new PartSelectionPage(_partSelectionViewModel);
        await Common.CustomNavigation.PushAsync(partSelectionPage);
    }

    private void OnPartSelectedEvent(object? sender, Models.PartListItemModel? e)
    {
        // A null selection leaves the current supply unchanged.
        if (e == null) return;

        YNumber = e.LabelPartInfo.DefaultYNumber;

        // An installed or recent part gets a fixed phrase. Any other part shows its dimensions and
        // turns on the two-line supply display.
        if (e.IsLoaded)
        {
            LabelSize = BelneNor.ExtensionMethods.StringExtensions.Localize("PrinterSupply_UseInstalled");
        }
        else if (e.IsRecent)
        {
            LabelSize = BelneNor.ExtensionMethods.StringExtensions.Localize("PrinterSupply_RecentlyUsed");
        }
        else
        {
            SupplyTwoLines.IsVisible=true;
            LabelSize = UpdateLabelSizeStringBasedOnPart();
        }
    }

    private string UpdateLabelSizeStringBasedOnPart()
    {
        // Without a YNumber there is no part to look up, so the text is empty.
        if (YNumber == null) return string.Empty;

        LabelPartInfo partInfo = Common.GetPartsDb().GetLabelPartByYNumber(YNumber);
        // Die-cut parts show their full dimensions. Continuous parts show the printable width
        // followed by the localized word for continuous, because they have no fixed length.
        if (!partInfo.IsContinuous)
        {
            return partInfo.ToPartDimensionsString();
        }
        else
        {
            return $"{partInfo.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(includeUnitOfMeasureSpecifier: false)} x {BelneNor.ExtensionMethods.StringExtensions.Localize("PartFamily_Continuous")}";
        }
    }

    private async Task OnMeasureWithCamera()
    {
        await _onlyAllowOnePortRecognitionAtATimeSemaphore.WaitAsync(0);
    }

    /// <summary>
    /// Gives the base class the bottom view from this page's layout.
    /// </summary>
    protected override ContentView BottomContentView => BottomView;

    public string OrientationString
    {
        get
        {
            // Read from the preview, and raised again whenever IsOrientationPortrait changes the
            // preview.
            return PreviewControl.IsVertical
                ? BelneNor.ExtensionMethods.StringExtensions.Localize("BreakerBoxSetupPage_OrientationVertical")
                : BelneNor.ExtensionMethods.StringExtensions.Localize("BreakerBoxSetupPage_OrientationHorizontal");
        }
    }

    public string SeparatorString
    {
        get
        {
            // An unlisted separator value produces an empty string.
            return PreviewControl.Separator switch
            {
                PatchPanelSeparatorType.SolidLines => BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_SolidLines"),
                PatchPanelSeparatorType.DashedLines => BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_DashedLines"),
                PatchPanelSeparatorType.Tics => BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_Tics"),
                PatchPanelSeparatorType.None => BelneNor.ExtensionMethods.StringExtensions.Localize("LabelSetupPage_None"),
                _ => string.Empty,
            };
        }
    }

    public bool IsOrientationPortrait
    {
        get => _patchPanelModel.IsVertical;
        set
        {
            // Nothing happens when the value already matches the model, which stops needless
            // change notifications and preview updates.
            if ((value && _patchPanelModel.IsVertical) || (!value && !_patchPanelModel.IsVertical))
            {
                return;
            }

            _patchPanelModel.IsVertical = value;
            OnPropertyChanged(nameof(IsOrientationPortrait));

            // The model changes at once, while the preview and its text follow on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PreviewControl.IsVertical = _patchPanelModel.IsVertical;
                OnPropertyChanged(nameof(OrientationString));
            });
        }
    }

    public string LabelSize
    {
        // The getter appends a space to the stored text, and the setter compares against the
        // stored text without it.
        get { return _labelSize + " "; }
        set
        {
            if (_labelSize == value) return;
            _labelSize = value;
            OnPropertyChanged(nameof(LabelSize));
        }
    }

    public string? YNumber
    {
        get => _yNumber;
        private set
        {
            // A change notification is raised only when the value changes, including changes to or
            // from null.
            if (value == _yNumber) return;
            _yNumber = value;
            OnPropertyChanged(nameof(YNumber));
        }
    }
    string? _yNumber;
}
