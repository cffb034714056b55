/*
 * Hosts the label setup screen, where the user picks a supply, frame, orientation, layout mode,
 * fit-to-content and colours, and sees a live preview of the resulting label. The constructor
 * clones the incoming settings model, so every change made here acts on that copy. It also
 * registers for failed-display messages and creates one part selection view model that the supply
 * commands reuse. ShowLabelPreview must run after construction to build the label, draw the
 * preview and set PartInfo; Cleanup undoes the messenger registration when the view is finished.
 * Many availability flags look up the current part in the parts database by YNumber on every read,
 * so their values follow the model's current YNumber.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Messages;
using CymeNia.UDF;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
namespace BelneNor.PartialViews.LabelSetupViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LabelSetupView : LabelSetupViewBase
{
    /// <summary>
    /// Both part fields are set to the same freshly built label in ShowLabelPreview.
    /// </summary>
    private LabelPartInfo _oldPart;
    private LabelPartInfo _newPart;

    /// <summary>
    /// Snapshot of Model.FitToContent taken in ShowLabelPreview, alongside the part snapshots.
    /// </summary>
    private bool _oldFitToContent;

    /// <summary>
    /// Set only after LoadPartsDatabase completes, so the parts list loads once. If loading throws,
    /// the flag stays false and the next supply tap tries again.
    /// </summary>
    private bool _builtPartsList;

    private readonly PartSelectionViewModel _partSelectionViewModel;

    /// <summary>
    /// Both start at double.MinValue, a value no real measured size takes.
    /// </summary>
    private double _prevWidth = double.MinValue;
    private double _prevHeight = double.MinValue;

    /// <summary>
    /// True when LabelSize shows the "recently used" or "use default" text, and false when it shows
    /// the installed-supply text; the constructor decides which.
    /// </summary>
    private bool _isLabelSizeSpecialString;

    private string _labelSize = string.Empty;

    private CustomIntegerEntryViewModel _customIntegerEntryView;

    /// <summary>
    /// Entries take the form "&lt;number&gt; &lt;localized pt suffix&gt;". The constructor finds
    /// the picker index by formatting FrameWidth the same way, so a width outside 1, 2, 3, 4, 6, 8
    /// and 10 matches no entry.
    /// </summary>
    public List<string> FrameWidthsCollection { get; } = new()
    {
        $"1 {"FrameView_pt".Localize()}",
        $"2 {"FrameView_pt".Localize()}",
        $"3 {"FrameView_pt".Localize()}",
        $"4 {"FrameView_pt".Localize()}",
        $"6 {"FrameView_pt".Localize()}",
        $"8 {"FrameView_pt".Localize()}",
        $"10 {"FrameView_pt".Localize()}"
    };

    const int _minNumberOfRows = 1;

    private ICommand _supplyCommand;

    private ICommand _frameTypeTappedCommand;

    private ICommand _preprintTappedCommand;

    private ICommand _sizeUpTapped;

    private ICommand _sizeDownTapped;

    private ICommand _sizeTapped;

    private ICommand _rowsUpTapped;

    private ICommand _rowsDownTapped;

    private ICommand _rowsTappedCommand;

    private ICommand _supplyColorTappedCommand;

    private ICommand _ribbonColorTappedCommand;

    private ICommand _doneCommand;

    private LabelPartInfo _partInfo;

    private bool _isFrameCut;

    private bool _isFramePrint;

    private DefaultSettingsSupportsNumberOfRowsBaseModel _model;

    private Color _supplyColorTop;

    private Color _supplyColorBottom;

    /// <summary>
    /// Command to execute when the supply is choosen to tap the supply.
    /// </summary>
    public ICommand SupplyTapped => _supplyCommand ??= new AsyncCommand(
            execute: OnChooseSupply,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to choose a supply.", "SupplyTapped", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 52));

    /// <summary>
    /// Command to execute when tapped a frame type (rect or rounded).
    /// </summary>
    public ICommand FrameTypeTappedCommand => _frameTypeTappedCommand ??= new Command<FrameTypes?>(OnFrameTypeTapped);

    /// <summary>
    /// Each command is created on first read through ??= and then reused, so bindings always get
    /// the same instance. The AsyncCommand commands send exceptions to the logger instead of
    /// letting them propagate.
    /// </summary>
    public ICommand PreprintTappedCommand => _preprintTappedCommand ??= new AsyncCommand(
            execute: OnPreprintTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change preprint image.", "PreprintTappedCommand", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 64));

    /// <summary>
    /// Command to execute when tapping up arrow on embossing size picker.
    /// </summary>
    public ICommand SizeUpTapped => _sizeUpTapped ??= new Command(OnSizeUpTapped);

    /// <summary>
    /// Command to execute when tapping down arrow on embossing size picker.
    /// </summary>
    public ICommand SizeDownTapped => _sizeDownTapped ??= new Command(OnSizeDownTapped);

    /// <summary>
    /// Opens the size change flow; a failure is logged with the command name.
    /// </summary>
    public ICommand SizeTapped => _sizeTapped ??= new AsyncCommand(
            execute: OnChangeSize,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the size.", "SizeTapped", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 82));

    /// <summary>
    /// Command to execute when tapping up arrow on number of rows picker.
    /// </summary>
    public ICommand RowsUpTapped => _rowsUpTapped ??= new Command(() => ChangeTextRowCount(true));

    /// <summary>
    /// Command to execute when tapping down arrow on number of rows picker.
    /// </summary>
    public ICommand RowsDownTapped => _rowsDownTapped ??= new Command(() => ChangeTextRowCount(false));

    /// <summary>
    /// Opens the row count flow; the arrow commands above step the count through ChangeTextRowCount
    /// instead.
    /// </summary>
    public ICommand RowsTappedCommand => _rowsTappedCommand ??= new AsyncCommand(
            execute: OnRowsTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change the number of rows.", "RowsTappedCommand", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 100));

    /// <summary>
    /// Opens the supply colour choice; a failure is only logged.
    /// </summary>
    public ICommand SupplyColorTappedCommand => _supplyColorTappedCommand ??= new AsyncCommand(
            execute: OnChooseSupplyColor,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to choose supply color.", "SupplyColorTappedCommand", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 106));

    /// <summary>
    /// Command to execute when tapping to change the color of the ribbon
    /// </summary>
    public ICommand RibbonColorTappedCommand => _ribbonColorTappedCommand ??= new AsyncCommand(
            execute: OnChooseRibbonColor,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to choose ribbon color.", "RibbonColorTappedCommand", "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs", 112));

    /// <summary>
    /// Gives the base class the BottomView element declared in XAML.
    /// </summary>
    protected override ContentView BottomContentView => BottomView;

    /// <summary>
    /// Assigned by the host; PropertyChanged is raised only when a different command is set.
    /// </summary>
    public ICommand DoneCommand
    {
        get => _doneCommand;
        set
        {
            if (_doneCommand == value)
            {
                return;
            }

            _doneCommand = value;
            OnPropertyChanged(nameof(DoneCommand));
        }
    }

    /// <summary>
    /// HasXYCutter depends on PartInfo, so it is re-announced with it. When there is no XY cutter,
    /// which includes a null part or no selected printer, the frame is forced to print and not cut.
    /// </summary>
    public LabelPartInfo PartInfo
    {
        get => _partInfo;
        set
        {
            if (_partInfo == value)
            {
                return;
            }

            _partInfo = value;
            OnPropertyChanged(nameof(PartInfo));
            OnPropertyChanged(nameof(HasXYCutter));
            if (!HasXYCutter)
            {
                IsFrameCut = false;
                IsFramePrint = true;
            }
        }
    }

    /// <summary>
    /// The getter appends a trailing space, but the setter compares against the raw field, so
    /// setting the same text again raises nothing.
    /// </summary>
    public string LabelSize
    {
        get => $"{_labelSize} ";
        set
        {
            if (_labelSize == value)
            {
                return;
            }

            _labelSize = value;
            OnPropertyChanged(nameof(LabelSize));
        }
    }

    /// <summary>
    /// True only when the model's YNumber resolves to a part that is continuous; false when there
    /// is no YNumber or no matching part.
    /// </summary>
    public bool IsSizeSettingVisible
    {
        get
        {
            if (Model?.YNumber == null)
            {
                return false;
            }

            LabelPartInfo part = Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber, true);

            return part != null && part.IsContinuous;
        }
    }

    /// <summary>
    /// Fit-to-content can be toggled only for continuous parts, and never in portrait.
    /// </summary>
    public bool CanChangeFitToContentOption => IsSizeSettingVisible && !IsOrientationPortrait;

    /// <summary>
    /// The setter does nothing when the requested mode matches Model.IsGraphicMode. Otherwise it
    /// runs OnLayoutPicked with the new mode and then announces the change.
    /// </summary>
    public bool IsLayoutGraphicMode
    {
        get => Model.IsGraphicMode;
        set
        {
            if (value)
            {
                if (Model.IsGraphicMode)
                {
                    return;
                }

                OnLayoutPicked(true);
                OnPropertyChanged(nameof(IsLayoutGraphicMode));
            }
            else
            {
                if (!Model.IsGraphicMode)
                {
                    return;
                }

                OnLayoutPicked(false);
                OnPropertyChanged(nameof(IsLayoutGraphicMode));
            }
        }
    }

    public FrameTypes? FrameType { get; private set; }

    public double FrameWidth { get; private set; }

    public bool IsFrameCut
    {
        get => _isFrameCut;
        set
        {
            if (_isFrameCut != value)
            {
                _isFrameCut = value;
                OnPropertyChanged(nameof(IsFrameCut));
            }
        }
    }

    public bool IsFramePrint
    {
        get => _isFramePrint;
        set
        {
            if (_isFramePrint != value)
            {
                _isFramePrint = value;
                OnPropertyChanged(nameof(IsFramePrint));    
            }
        }
    }

    /// <summary>
    /// Gets or sets the frame option with 0 being none, 2 being rectangle, and 3 being rounded rectangle.
    /// </summary>
    public int FrameOption
    {
        // Maps the nullable enum to a picker value: null gives 0, and a frame type gives its enum
        // value plus 2. For example, setting 3 goes through (FrameTypes)(3 - 2), and setting 0
        // goes through null.
        get => FrameType.HasValue ? (int)FrameType + 2 : 0;
        set
        {
            if (value == FrameOption)
            {
                return;
            }

            // The change goes through OnFrameTypeTapped, the same path as the frame type command,
            // so both inputs behave alike.
            OnFrameTypeTapped(value == 0 ? null : (FrameTypes)(value - 2));
            OnPropertyChanged(nameof(FrameOption));
        }
    }

    public bool IsFrameNone => !FrameType.HasValue;

    public bool IsFrameRect => FrameType == FrameTypes.RectangleFrame;

    public bool IsFrameRoundedRect => FrameType == FrameTypes.RoundedRectangleFrame;

    /// <summary>
    /// Moves the PropertyChanged subscription from the old model to the new one, so a replaced
    /// model no longer drives this view. The private setter is used only in the constructor here.
    /// </summary>
    public DefaultSettingsSupportsNumberOfRowsBaseModel Model
    {
        get => _model;
        private set
        {
            if (_model == value)
            {
                return;
            }

            if (_model is not null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
            }

            _model = value;
            if (_model is not null)
            {
                _model.PropertyChanged += OnModelPropertyChanged;
            }

            OnPropertyChanged(nameof(Model));
        }
    }

    /// <summary>
    /// Gets or sets the frame width with its following string value (pt).
    /// </summary>
    public string FrameWidthString
    {
        get
        {
            // No width text is shown when no frame is selected.
            if (FrameType.HasValue)
            {
                return $"{FrameWidth} {"FrameView_pt".Localize()}";
            }

            return string.Empty;
        }
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // Cuts the localized suffix's length off the end and parses the rest with the current
            // culture. For example, "4 pt" becomes "4 ", and the trailing space is accepted by the
            // default parse, giving 4. Only a width that differs from the current one rebuilds the
            // label and redraws the preview with the new frame width.
            if (double.TryParse(value[..^"FrameView_pt".Localize().Length], out double width) && width != FrameWidth)
            {
                FrameWidth = width;
                OnPropertyChanged(nameof(FrameWidthString));
                (LabelPartInfo part, Design labelDesign) = Model.BuildLabel();
                LabelPreview.ShowLabelPreview(part, labelDesign, Model, FrameType, FrameWidth);
            }
        }
    }

    /// <summary>
    /// When no part matches, ?. yields null and null &lt;= 0 is false, so a frame can be added only
    /// to a known part with no zones, and only in graphic mode.
    /// </summary>
    public bool CanAddFrame => Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber, true)?.Zones.Count <= 0 && Model.IsGraphicMode;

    /// <summary>
    /// Needs a selected printer whose driver has an XY cutter and a part that is XY cuttable;
    /// either one missing gives false.
    /// </summary>
    public bool HasXYCutter
    {
        get
        {
            if (AppSettings.SelectedPrinterInformation == null || PartInfo == null)
            {
                return false;
            }
            return Common.GetPrinterSpecificDb().HasXYCutter(AppSettings.SelectedPrinterInformation.DriverName) && PartInfo.IsXYCuttable;
        }
    }

    /// <summary>
    /// Turning fit-to-content on in portrait is refused, but PropertyChanged is still raised so a
    /// bound switch snaps back to the model value. An accepted change also refreshes the size text
    /// through UpdateSizeString.
    /// </summary>
    public bool IsFitToContent
    {
        get => Model.FitToContent;
        set
        {
            if (value == Model.FitToContent)
            {
                return;
            }

            if (value && Model.Orientation == LabelOutputOrientation.Portrait)
            {
                OnPropertyChanged(nameof(IsFitToContent));
                return;
            }

            Model.FitToContent = value;
            OnPropertyChanged(nameof(IsFitToContent));
            UpdateSizeString();
        }
    }

    /// <summary>
    /// Shows the fit-to-content text instead of a length when enabled; otherwise formats
    /// Model.LabelLength, which is in inches, in the current unit of measurement.
    /// </summary>
    public string SizeString => IsFitToContent ? "LabelSetupPage_FitToContent".Localize() : Model.LabelLength.InchesToUnitOfMeasurementString();

    public Color SupplyColorTop
    {
        get => _supplyColorTop;
        set
        {
            if (_supplyColorTop != value)
            {
                _supplyColorTop = value;
                OnPropertyChanged(nameof(SupplyColorTop));
            }
        }
    }

    public Color SupplyColorBottom
    {
        get => _supplyColorBottom;
        set
        {
            if (_supplyColorBottom != value)
            {
                _supplyColorBottom = value;
                OnPropertyChanged(nameof(SupplyColorBottom));
            }
        }
    }

    /// <summary>
    /// Zone colours come from the first related part only. An empty RelatedParts list makes
    /// FirstOrDefault null, and the == true comparison turns that null into false.
    /// </summary>
    public bool CanChooseColor
    {
        get
        {
            // color can only be chosen if the selected application is tube or vial and a part has been chosen.
            if (Model.ApplicationType is AppType.Tube or AppType.Vial)
            {
                // Zone colours are looked up only when there is a YNumber. A missing part or an
                // empty list of related parts means there are no zone colours.
                bool hasZoneColors =
                    Model?.YNumber != null &&
                    Common
                    .GetPartsDb()
                    .GetLabelPartByYNumber(Model.YNumber, true)?
                    .RelatedParts
                    .FirstOrDefault()?
                    .ZoneColors
                    .Any() == true;
                return Model?.YNumber != null && hasZoneColors;
            }

            return false;
        }
    }

    public Color RibbonColor
    {
        // Ribbon colour is converted between MAUI and cymenia colour types. The model is
        // written only when the converted colour differs.
        get => Model.RibbonColor.ToMauiColor();
        set
        {
            // The comparison runs on the converted System.Drawing colour, so only a change that
            // survives conversion is written to the model and announced.
            System.Drawing.Color newColor = value.ToCymeNiaColor();
            if (Model.RibbonColor != newColor)
            {
                Model.RibbonColor = newColor;
                OnPropertyChanged(nameof(RibbonColor));
            }
        }
    }

    public bool CanChangePreprint 
    {
        get
        {
            // Without a YNumber or a matching part, the preprint cannot be changed.
            LabelPartInfo partInfo = Model?.YNumber == null ? null : Common.GetPartsDb().GetLabelPartByYNumber(Model.YNumber, true);
            return partInfo?.IsPrePrinted == true;
        }
    }

    /// <summary>
    /// Localized display text for the model's current orientation.
    /// </summary>
    public string LabelOrientation
    {
        get
        {
            return Model.Orientation == LabelOutputOrientation.Portrait
                ? "LabelSetupPage_Portrait".Localize()
                : "LabelSetupPage_Landscape".Localize();
        }
    }

    /// <summary>
    /// Like IsLayoutGraphicMode, the setter ignores a request that matches the current orientation
    /// and otherwise runs OnOrientationPicked before announcing the change.
    /// </summary>
    public bool IsOrientationPortrait
    {
        get { return Model.Orientation == LabelOutputOrientation.Portrait; }
        set
        {
            if (value)
            {
                if (Model.Orientation == LabelOutputOrientation.Portrait)
                {
                    return;
                }

                OnOrientationPicked(true);
                OnPropertyChanged(nameof(IsOrientationPortrait));
            }
            else
            {
                if (Model.Orientation == LabelOutputOrientation.Landscape)
                {
                    return;
                }

                OnOrientationPicked(false);
                OnPropertyChanged(nameof(IsOrientationPortrait));
            }
        }
    }

    /// <summary>
    /// Orientation is locked for pre-printed, self-laminating wrap and multi-column parts, and when
    /// no part matches the YNumber.
    /// </summary>
    public bool CanChangeOrientation
    {
        get
        {
            if (Model?.YNumber == null)
            {
                return false;
            }

            LabelPartInfo part = Common.GetPartsDb()
                                       .GetLabelPartByYNumber(Model.YNumber, true);

            return part != null &&
                !part.IsPrePrinted &&
                !part.IsSelfLamWrapPart() &&
                !part.IsMultiColumn;
        }
    }


    /// <summary>
    /// Cable wrap sleeve models are the only model type that cannot switch layout type.
    /// </summary>
    public bool CanChangeLayoutType => Model is not DefaultSettingsCableWrapSleeveModel;

    public string LayoutString => Model.IsGraphicMode ? "LabelSetupPage_Freeform".Localize() : "LabelSetupPage_TextRows".Localize();

    private bool _showBottomViewHorizontallyStacked;

    /// <summary>
    /// Half the view height, capped at 300, or 1 before the view has a positive height. For
    /// example, a height of 800 gives 300 and a height of 400 gives 200.
    /// </summary>
    public double BottomViewHeight => Math.Min(Height > 0 ? Height / 2 : 1, 300);

    public bool ShowBottomViewHorizontallyStacked
    {
        get => _showBottomViewHorizontallyStacked;
        set
        {
            if (_showBottomViewHorizontallyStacked == value)
            {
                return;
            }

            _showBottomViewHorizontallyStacked = value;

            // Stacked beside the preview, BottomView sits in row 0, column 1, spanning two rows,
            // and takes the full view height while its own grid row collapses to 0. Otherwise it
            // returns to row 2, column 0, below the preview, at BottomViewHeight. The edit button
            // is then repositioned, and the layout is measured again.
            Grid.SetRow(BottomView, value ? 0 : 2);
            Grid.SetColumn(BottomView, value ? 1 : 0);
            Grid.SetRowSpan(BottomView, value ? 2 : 1);

            BottomView.HeightRequest = value ? Height : BottomViewHeight;
            BottomViewGridRow.Height = value ? 0 : BottomViewHeight;

            LayoutEditButton();
            OnPropertyChanged(nameof(ShowBottomViewHorizontallyStacked));
            InvalidateMeasure();
        }
    }

    public double LabelPreviewHeight
    {
        get
        {
            // Uses the top page of the custom navigation stack. Phones get 200, and tablets get
            // 300 when that page is taller than wide and 250 otherwise.
            Page currentPage = Common.CustomNavigation.NavigationStack.Last();

            // If the device is phone.
            return DeviceInfo.Idiom == DeviceIdiom.Phone ? 200 :
                // If the device is tablet
                (currentPage.Height > currentPage.Width ? 300 : 250);
        }
    }

    public LabelSetupView(DefaultSettingsBaseModel model, FrameTypes? frameType, double frameWidth, bool partIsLoaded, bool isFramePrint, bool isFrameCut)
    {
        // The clone must be a DefaultSettingsSupportsNumberOfRowsBaseModel or the cast throws; the
        // model passed in is left untouched by edits made here.
        Model = (DefaultSettingsSupportsNumberOfRowsBaseModel)model.Clone();

        // These are set before BindingContext is assigned, so the first binding pass already sees
        // the given frame settings.
        FrameType = frameType;
        FrameWidth = frameWidth;
        IsFramePrint = isFramePrint;
        IsFrameCut = isFrameCut;

        InitializeComponent();
        BindingContext = this;
        // A failed label display shows a snackbar without waiting; a failure to show it is logged.
        // The registration lasts until Cleanup.
        WeakReferenceMessenger.Default.Register<FailedToDisplayLabelMessage>(this, async (recipient, message) =>
        {
            Common.CustomNavigation.ShowSnackbarMessage("DisplayLabelFailedErrorMessage".Localize()).SafeFireAndForget(ex => ProxyLogger.Instance.Error(
                GetType(),
                ex,
                "Failed to show snackbar.",
                ".ctor",
                "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs",
                629));
        });

        // The callback pops the current page, and the view model works on the cloned model rather
        // than the one passed in.
        _partSelectionViewModel = new PartSelectionViewModel(() =>
        {
            Common.CustomNavigation.PopAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(
                GetType(),
                ex,
                "Error when popping page.",
                ".ctor",
                "/Users/runner/work/1/s/BelneNor/BelneNor/PartialViews/LabelSetupViews/LabelSetupView.xaml.cs",
                631));
        }, Model);
        _partSelectionViewModel.PartSelectedEvent += OnPartSelectedEvent;
        // The incompatible-supply text is read from the model passed in.
        _partSelectionViewModel.IncompatibleSupplyMessageText = model.IncompatibleSupplyMessage;

        PartsDatabase partsDb = Common.GetPartsDb();

        // With a supply already loaded, the label size reads "use installed" and the part takes
        // its default YNumber from the passed model. Otherwise the text depends on whether a part
        // setting was saved for this application type and YNumber, and a clone of the part is used
        // when one exists.
        if (partIsLoaded)
        {
            LabelSize = "PrinterSupply_UseInstalled".Localize();
            _isLabelSizeSpecialString = false;
            LabelPartInfo part = partsDb.GetLabelPartByYNumber(Model.YNumber, true);

            part.DefaultYNumber = model.YNumber;

            SetSupplyColorIndicatorFromPart(part);
        }
        else
        {
            LabelSize = AppSettings.HasSavedPartSetting(Model.ApplicationType, Model.YNumber)
                ? "PrinterSupply_RecentlyUsed".Localize()
                : "PrinterSupply_UseDefault".Localize();
            _isLabelSizeSpecialString = true;
            LabelPartInfo? part = partsDb.GetLabelPartByYNumber(Model.YNumber, true)?.Clone();

            if (part is not null)
            {
                part.DefaultYNumber = Model.YNumber;
                SetSupplyColorIndicatorFromPart(part);
            }
        }

        // IndexOf returns -1 when the formatted width is not one of the listed entries.
        FrameWidthPicker.PickerSelectedIndex = FrameWidthsCollection.IndexOf($"{FrameWidth} {"FrameView_pt".Localize()}");
    }

    /// <summary>
    /// On tablets the view takes half the width of the enclosing BaseContentPage.
    /// </summary>
    public override double GetTabletViewWidth()
    {
        return this.ParentOfType<BaseContentPage>().Width / 2;
    }

    /// <summary>
    /// Builds the label from the current model and records it as both the old and new part, along
    /// with the fit-to-content state. The pre-print header loads before the editor settings and
    /// preview are updated. PartInfo is set last, which re-evaluates the XY cutter state and may
    /// reset the frame cut and print flags.
    /// </summary>
    public async Task ShowLabelPreview()
    {
        (LabelPartInfo? label, Design? labelDesign) = Model.BuildLabel();
        _newPart = label;
        _oldPart = label;
        _oldFitToContent = Model.FitToContent;

        await LoadPrePrintPartHeader();
        LabelPreview?.UpdateEditorSettingsBasedOnDesign(Model);
        LabelPreview?.ShowLabelPreview(label, labelDesign, Model, FrameType, FrameWidth);
        PartInfo = label;
    }

    /// <summary>
    /// Lets callers open supply selection directly, with the same lazy parts loading as the supply
    /// tap.
    /// </summary>
    public Task ShowPartSelectionPage() => OnChooseSupply();

    /// <summary>
    /// Call this when the view is finished. After it runs, failed-display messages no longer reach
    /// this view.
    /// </summary>
    public void Cleanup()
    {
        LabelPreview.CleanupEditorControl();

        WeakReferenceMessenger.Default.Unregister<FailedToDisplayLabelMessage>(this);
    }

    /// <summary>
    /// A new selection page is pushed on each call, but every page shares the one view model, so
    /// loaded parts and the part-selected handler carry over between calls.
    /// </summary>
    public async Task OnChooseSupply()
    {
        if (!_builtPartsList)
        {
            await _partSelectionViewModel.LoadPartsDatabase();
            _builtPartsList = true;
        }

        PartSelectionPage supplySel = new(_partSelectionViewModel);
        await Common.CustomNavigation.PushAsync(supplySel);
    }
}
