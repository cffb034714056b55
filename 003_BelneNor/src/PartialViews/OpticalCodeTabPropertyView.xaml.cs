/*
 * Edits the barcode settings of the shape selected in an editor surface, reading from and writing
 * to `SelectionPropertiesInstance.BarcodeProperties`. The constructor picks the symbology list,
 * marks the saved type as default and builds the ratio strings. It then uses the `BarcodeTypeInfo`
 * of the selected type to set the Show flags and preselect each picker. Changing `Barcode` resets
 * density, ratio, check digit, human-readable location, Data Matrix shape and bearer text to the
 * new type's defaults, and it reselects the shape when the type moves between 1D and 2D. Writes
 * happen only if `Monitor.TryEnter` on `EditorPage.SingleUiPropertyLockObject` succeeds, and each
 * is followed by `ApplyChanges(false)`. A messenger registration keeps `Density` current until
 * `Cleanup` unregisters it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PE.BarcodeLibrary;
using PE.LabelEditor.Mobile;
using BelneNor.BaseClasses;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using PE.LabelProperties;
using PE.LabelProperties.PropertyHolders;
using PE.LabelEditor.Mobile.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using BelneNor.Navigation;
using CommunityToolkit.Mvvm.Messaging;
using AsyncAwaitBestPractices.MVVM;
using PE.LabelEditor.Mobile.Messages;
using PE.LabelEditor.Mobile.Shapes;
using CymeNia.Logging;
using CymeNia.UDF;
using ZXing.Net.Maui;
using Keyboard = Microsoft.Maui.Keyboard;

namespace BelneNor.PartialViews;

public partial class OpticalCodeTabPropertyView : ContentView
{
    /// <summary>
    /// Ratio choices for the picker. The constructor turns each value into a "value:1" string, for
    /// example 2.25 becomes "2.25:1", and the `Ratio` setter strips ":1" to parse it back.
    /// </summary>
    private static readonly List<double> _ratio = new List<double> { 2.0, 2.25, 2.33, 2.50, 2.67, 2.75, 3.00 };
    /// <summary>
    /// Density reported by the `Density` getter when the selection has none. It is also what the
    /// design-changed message handler assigns when the stored density is null.
    /// </summary>
    private const double _defaultDensity = 0.015;
    /// <summary>
    /// Shared by every instance. `DataMatrixShape` and the constructor look entries up with
    /// `Single`, so each `DmxShape` value has to appear exactly once.
    /// </summary>
    private static readonly ObservableCollection<DataMatrixShapeListItem> _dmxShape = new()
    {
        new DataMatrixShapeListItem(DmxShape.Auto),
        new DataMatrixShapeListItem(DmxShape.Rectangular),
        new DataMatrixShapeListItem(DmxShape.Square)
    };

    /// <summary>
    /// Every read and write goes through this surface's `SelectionPropertiesInstance`.
    /// </summary>
    private readonly EditorSurface _editorSurface;

    public double BarcodeHeight { get; set; }

    /// <summary>
    /// Read on each access, so it always follows the surface's current selection object.
    /// </summary>
    public SelectionProperties SelectionPropertiesInstance => _editorSurface.SelectionPropertiesInstance;

    #region Bindable Properties

    #region Show Properties

    /// <summary>
    /// Each Show flag below has a private setter that raises `PropertyChanged` only when the value
    /// actually changes. The constructor and the `Barcode` setter set the flags from the
    /// `IsVisible` of the matching `BarcodeTypeInfo` property.
    /// </summary>
    private bool _showDensity;
    public bool ShowDensity
    {
        get => _showDensity;
        private set
        {
            if (_showDensity == value)
                return;
            _showDensity = value;
            OnPropertyChanged();
        }
    }

    private bool _showRatio;
    public bool ShowRatio
    {
        get => _showRatio;
        private set
        {
            if (_showRatio == value)
                return;
            _showRatio = value;
            OnPropertyChanged();
        }
    }

    private bool _showCheckDigit;
    public bool ShowCheckDigit
    {
        get => _showCheckDigit;
        private set
        {
            if (_showCheckDigit == value)
                return;
            _showCheckDigit = value;
            OnPropertyChanged();
        }
    }

    private bool _showHRText;
    public bool ShowHRText
    {
        get => _showHRText;
        private set
        {
            if (_showHRText == value)
                return;
            _showHRText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Also consulted by the `DataMatrixShape` setter, which gives a shape to a selection that has
    /// none only while this flag is true.
    /// </summary>
    private bool _showDmxShape;
    public bool ShowDmxShape
    {
        get => _showDmxShape;
        private set
        {
            if (_showDmxShape == value)
                return;
            _showDmxShape = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// When true, the bearer detail text is filled from the entity's `IsBearerBox` value.
    /// </summary>
    private bool _showBearerOptions;
    public bool ShowBearerOptions
    {
        get => _showBearerOptions;
        private set
        {
            if (_showBearerOptions == value)
                return;
            _showBearerOptions = value;
            OnPropertyChanged();
        }
    }

    #endregion

    /// <summary>
    /// An instance field, so each view has its own `IsDefault` flags. The constructor swaps in
    /// `_elmLiteSymbology` when `Common.IsELMLite` is set, before any binding reads the list.
    /// </summary>
    private ObservableCollection<BarcodeListItemViewModel> _symbology =
        new ObservableCollection<BarcodeListItemViewModel>
        {
            new BarcodeListItemViewModel(BarcodeType.Codabar),
            new BarcodeListItemViewModel(BarcodeType.Code11),
            new BarcodeListItemViewModel(BarcodeType.Code128),
            new BarcodeListItemViewModel(BarcodeType.Code128A),
            new BarcodeListItemViewModel(BarcodeType.Code128B),
            new BarcodeListItemViewModel(BarcodeType.Cumtd128),
            new BarcodeListItemViewModel(BarcodeType.Cumtd128A),
            new BarcodeListItemViewModel(BarcodeType.Cumtd128B),
            new BarcodeListItemViewModel(BarcodeType.Cumtd128C),
            new BarcodeListItemViewModel(BarcodeType.Code39),
            new BarcodeListItemViewModel(BarcodeType.Code39FullASCII),
            new BarcodeListItemViewModel(BarcodeType.Code39ISBT),
            new BarcodeListItemViewModel(BarcodeType.Code39NoAIDC),
            new BarcodeListItemViewModel(BarcodeType.Code39NoIntChar),
            new BarcodeListItemViewModel(BarcodeType.Code93),
            new BarcodeListItemViewModel(BarcodeType.DataMatrix),
            new BarcodeListItemViewModel(BarcodeType.Dutch_post),
            new BarcodeListItemViewModel(BarcodeType.EAN13),
            new BarcodeListItemViewModel(BarcodeType.EAN8),
            new BarcodeListItemViewModel(BarcodeType.GS1128),
            new BarcodeListItemViewModel(BarcodeType.GS1Databar),
            new BarcodeListItemViewModel(BarcodeType.Gs1DatabarExpanded),
            new BarcodeListItemViewModel(BarcodeType.Interleaved2of5),
            new BarcodeListItemViewModel(BarcodeType.PharmaCode),
        };

    /// <summary>
    /// A three-entry list used instead of the full list in ELM Lite mode.
    /// </summary>
    private ObservableCollection<BarcodeListItemViewModel>_elmLiteSymbology =
        new ObservableCollection<BarcodeListItemViewModel>
        {
            new BarcodeListItemViewModel(BarcodeType.Gs1DatabarExpanded),
            new BarcodeListItemViewModel(BarcodeType.Code128),
            new BarcodeListItemViewModel(BarcodeType.Cumtd128),
        };

    /// <summary>
    /// Holds one item per human-readable location option, in the same order as
    /// `HumanReadableTextLocationPicker.PickerItems`.
    /// `HumanReadableTextLocationPickerSelectedIndexChanged` indexes this list with the picker's
    /// selected index, so the two lists must stay aligned.
    /// </summary>
    public ObservableCollection<HumanReadableLocationListItem> HumanReadableTextLocationPickerList = new();

    /// <summary>
    /// Order matters here: the list is chosen before `InitializeComponent` and `BindingContext =
    /// this`, so bindings see the final list. The named controls only exist after
    /// `InitializeComponent`, so every picker and switch step comes after it.
    /// </summary>
    public OpticalCodeTabPropertyView(EditorSurface editorSurface)
    {
        _editorSurface = editorSurface;

        //need to update density when it changes to account for the binding elsewhere
        WeakReferenceMessenger.Default.Register<EditorDesignChangedMessage>(this, (r, message) =>
        {
            // With a null stored density this assigns 0.015. The setter compares that with the
            // stored null, so it writes 0.015 into the selection and applies it, provided the lock
            // is free.
            Density = SelectionPropertiesInstance.BarcodeProperties.Density ?? _defaultDensity;
        });

        // Read before the list swap, so the saved type is looked up in whichever list ends up
        // active.
        var defaultBarcodeType = AppSettings.SavedBarcodeType;
        if (Common.IsELMLite)
        {
            // Assigned to the field directly rather than through `SymbologyPickerList`, so no
            // change notification is raised. None is needed, because binding has not started yet.
            _symbology = _elmLiteSymbology;
        }

        // The entry of the saved barcode type is marked as the default; a saved type absent from
        // the active list (QR or Aztec from the add menu, a type outside the three ELM Lite
        // entries) marks none.
        _symbology.SingleOrDefault(b => b.BarcodeType == defaultBarcodeType)?.IsDefault = true;

        // For example, 3.00 produces "3:1" and 2.33 produces "2.33:1".
        List<string> ratioPickerList = new List<string>();
        foreach (double ratioValue in _ratio)
            ratioPickerList.Add(ratioValue.ToString() + ":1");
        RatioPickerList = ratioPickerList;

        // Creates `SymbologyPicker`, `CheckDigitSwitch`, `DmxShapePicker`,
        // `HumanReadableTextLocationPicker` and `BearerOptions`, all of which the steps below
        // touch.
        InitializeComponent();
        BindingContext = this;

        // Prepopulate picker boxes with the values of the currently selected label
        int barcodeListIndex = SelectionPropertiesInstance.BarcodeProperties.BarcodeType is null? -1
            : SymbologyPickerList.IndexOf(SymbologyPickerList.SingleOrDefault(c =>
                c.BarcodeType == SelectionPropertiesInstance.BarcodeProperties.BarcodeType.Value));

        // With no barcode type on the selection, or one the list does not hold, every Show flag
        // stays false and the pickers remain empty.
        if (barcodeListIndex == -1) return; //no barcode found, return

        // Places the symbology picker on the entry matching the selected shape's type.
        SymbologyPicker.PickerSelectedIndex = barcodeListIndex;

        // For a stored ratio of 2.5 the string is "2.5". The setter parses it, stores it as
        // `SavedBarcodeRatio`, and returns early because it equals the stored value.
        ShowRatio = SymbologyPickerList[barcodeListIndex].BarcodeInfo.RatioProperty.IsVisible;
        if (ShowRatio)
        {
            Ratio = _editorSurface.SelectionPropertiesInstance.BarcodeProperties.Ratio.ToString();
        }

        // The switch is only turned on here, when a non-None algorithm is stored. Otherwise it
        // keeps its initial state.
        ShowCheckDigit = SymbologyPickerList[barcodeListIndex].BarcodeInfo.CheckDigitAlgorithmProperty.IsVisible;
        if (ShowCheckDigit)
        {
            if (_editorSurface.SelectionPropertiesInstance.BarcodeProperties.CheckDigitAlgorithm != CheckDigitAlgorithm.None)
            {
                CheckDigitSwitch.IsToggled = true;
            }
        }

        // Assigning the stored non-null value is a no-op write, because the setter finds it equal.
        // It still shows the value unchanged.
        ShowDensity = SymbologyPickerList[barcodeListIndex].BarcodeInfo.DensityProperty.IsVisible;
        if (ShowDensity)
        {
            if (_editorSurface.SelectionPropertiesInstance.BarcodeProperties.Density is not null)
            {
                Density = _editorSurface.SelectionPropertiesInstance.BarcodeProperties.Density.Value;
            }
        }

        // Only the flag is set here; the picker index is chosen near the end of the constructor.
        ShowDmxShape = SymbologyPickerList[barcodeListIndex].BarcodeInfo.DataMatrixShapeProperty.IsVisible;

        ShowHRText = SymbologyPickerList[barcodeListIndex].BarcodeInfo.HRLocationProperty.IsVisible;
        // A type without human-readable text gets location 0 written to the selection. If another
        // UI update holds the lock, `TryEnter` fails and the write is skipped without waiting.
        if (!ShowHRText && Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation = 0;
                SelectionPropertiesInstance.ApplyChanges(false);
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }

        if (ShowHRText)
        {
            // The list is created if missing, otherwise emptied. It is then filled in step with
            // `HumanReadableTextLocationPickerList` so that indexes match.
            if (HumanReadableTextLocationPicker.PickerItems == null)
                HumanReadableTextLocationPicker.PickerItems = new List<string>();
            else
                HumanReadableTextLocationPicker.PickerItems.Clear();

            // Each option becomes one item in the view-model list and one display string in the
            // picker, at the same index.
            foreach (PositionPoint option in SymbologyPickerList[barcodeListIndex].BarcodeInfo.HRLocationProperty.Options)
            {
                HumanReadableLocationListItem hrItem = new HumanReadableLocationListItem(option);
                HumanReadableTextLocationPickerList.Add(hrItem);
                HumanReadableTextLocationPicker.PickerItems.Add(hrItem.DisplayName);
            }
        }

        // Uses the currently selected shape's entity. Any other shape type leaves the detail text
        // unset.
        ShowBearerOptions = SymbologyPickerList[barcodeListIndex].BarcodeInfo.BearerBarsProperty.IsVisible;
        if (ShowBearerOptions)
        {
            if (editorSurface.GetCurrentlySelectedShape() is BarcodeShape barcodeShape)
            {
                SetBearerValueTextFromBarcodeEntity((BarcodeEntity)barcodeShape.LabelEntity);
            }
        }

        // Order of precedence: the selection's own location first, then the saved app setting,
        // otherwise `PositionPoint.None`.
        PositionPoint currentSelectionHumanReadableLocation = PositionPoint.None;
        if (SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation is not null)
            currentSelectionHumanReadableLocation = SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation.Value;
        else if (AppSettings.SavedBarcodeHRTextLocation is not null)
            currentSelectionHumanReadableLocation = AppSettings.SavedBarcodeHRTextLocation.Value;

        // The picker is selected by comparing display strings. When no item matches, for example
        // because the list is empty since `ShowHRText` is false, the picker is left alone.
        var hrdItem = HumanReadableTextLocationPickerList.FirstOrDefault(i => i.Position == currentSelectionHumanReadableLocation);
        if (hrdItem != null)
        {
            foreach (var pickerItem in HumanReadableTextLocationPicker.PickerItems.Cast<string>())
            {
                if (hrdItem.DisplayName == pickerItem)
                    HumanReadableTextLocationPicker.PickerSelectedItem = pickerItem;
            }
        }
        
        // The picker index comes from the single entry whose `Shape` equals the selection's
        // `DmxShape`.
        if (ShowDmxShape)
        {
            DmxShapePicker.PickerSelectedIndex = DmxShapePickerList.IndexOf(DmxShapePickerList
                .Single(s => SelectionPropertiesInstance.BarcodeProperties.DmxShape is not null && s.Shape == SelectionPropertiesInstance.BarcodeProperties.DmxShape.Value));
        }
    }

    /// <summary>
    /// Each command is created on first access and cached in the matching nullable field declared
    /// below.
    /// </summary>
    public ICommand SymbologyPickerClickedCommand => _symbologyPickerClickedCommand ??=
        new Command(SymbologyPickerClicked);

    public ICommand DensitySizeDownCommand => _densitySizeDownCommand ??= new Command(DensitySizeDown);

    public ICommand DensitySizeUpCommand => _densitySizeUpCommand ??= new Command(DensitySizeUp);

    /// <summary>
    /// Exceptions from the popup flow are logged through `ProxyLogger` instead of propagating.
    /// </summary>
    public ICommand DensityTappedCommand => _densityTappedCommand ??=
        new AsyncCommand(OnDensityTapped, onException: ex =>
        {
            ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change density.");
        });

    /// <summary>
    /// `Equals` here is reference equality on the collection, so only assigning a different
    /// collection raises the notification.
    /// </summary>
    public ObservableCollection<BarcodeListItemViewModel> SymbologyPickerList
    {
        get => _symbology;
        set
        {
            if (Equals(value, _symbology))
                return;
            _symbology = value;
            OnPropertyChanged();
        }
    }

    private ICommand? _symbologyPickerClickedCommand;
    private ICommand? _densitySizeDownCommand;
    private ICommand? _densitySizeUpCommand;
    private ICommand? _densityTappedCommand;
    private ICommand? _barcodeRatioPickerClickedCommand;
    private ICommand? _onIncludeCheckDigitClickCommand;
    private ICommand? _humanReadableTextLocationPickerSelectedIndexChangedCommand;
    private ICommand? _humanReadableTextLocationPickerClickedCommand;
    /// <summary>
    /// Makes the `Barcode` setter ignore its first non-null, non-duplicate assignment.
    /// </summary>
    private bool _firstTimeRun = true;
    private ICommand? _bearerOptionsTappedCommand;
    /// <summary>
    /// Stays null until `Barcode` is first assigned. `DensitySizeUp`, `DensitySizeDown` and
    /// `DensityEntered` dereference it to choose the step or rounding.
    /// </summary>
    private BarcodeListItemViewModel? _barcode;

    /// <summary>
    /// The type currently picked in the symbology picker. After the first assignment, each new
    /// value rewrites the selection for that type, persists it as the saved type, and refreshes
    /// every dependent picker and flag.
    /// </summary>
    public BarcodeListItemViewModel Barcode
    {
        get => _barcode!;
        set
        {
            // Null values and the same item are ignored, so re-picking the current entry does
            // nothing.
            if (value == Barcode || value is null)
                return;

            // Stored even on the skipped first call, so later density steps already know the type.
            _barcode = value;

            //This is to skip the initial call when opening the modal. We only want to run this code when the user actually changes the symbology.
            if (_firstTimeRun)
            {
                _firstTimeRun = false;
                return;
            }
            
            // Only the first entity is considered. If it is not a barcode, the setter stops after
            // storing `_barcode`.
            var barcodeEntity = _editorSurface.SelectionPropertiesInstance.LabelEntityProperties.Entities.FirstOrDefault() as BarcodeEntity;
            if (barcodeEntity is null) return;

            // The `using` declaration keeps this block open until the setter returns, so every
            // change below happens inside it.
            using var ignoreChangeHolder = _editorSurface.DeclareChangeBlock();
            // Line breaks survive only for Gs1DatabarExpanded, GS1128, DataMatrix, GS1Databar and
            // Codabar. For example, "12" + `NewLine` + "34" becomes "1234" when switching to
            // Code39, and the stripped value is copied into the selection.
            if (barcodeEntity.Value.Contains(Environment.NewLine) && value.BarcodeType != BarcodeType.Gs1DatabarExpanded && value.BarcodeType != BarcodeType.GS1128 && value.BarcodeType != BarcodeType.DataMatrix && value.BarcodeType != BarcodeType.GS1128 && value.BarcodeType != BarcodeType.GS1Databar && value.BarcodeType != BarcodeType.Codabar)
            {
                barcodeEntity.Value = barcodeEntity.Value.Replace(Environment.NewLine, string.Empty);
                SelectionPropertiesInstance.BarcodeProperties.Value = barcodeEntity.Value;

            }
            // Density and XYRatio defaults are written before the type itself changes, and only
            // where the new type defines them.
            var barcodeInfo = BarcodeTypeInfo.GetInfo(value.BarcodeType);

            if (barcodeInfo.DensityProperty.DefaultValue is not null)
            {
                SelectionPropertiesInstance.BarcodeProperties.Density = (double)barcodeInfo.DensityProperty.DefaultValue;
            }

            if (barcodeInfo.XYRatioProperty.DefaultValue is not null)
            {
                SelectionPropertiesInstance.BarcodeProperties.XYRatio = (int)barcodeInfo.XYRatioProperty.DefaultValue;
            }

            // Check digit is reset to None, and the switch turned off, when the new type hides the
            // setting or its options lack the current algorithm.
            if (!BarcodeTypeInfo.GetInfo(value.BarcodeType).CheckDigitAlgorithmProperty.IsVisible || !BarcodeTypeInfo.GetInfo(value.BarcodeType).CheckDigitAlgorithmProperty.Options.Contains(SelectionPropertiesInstance.BarcodeProperties.CheckDigitAlgorithm))
            {
                if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                {
                    try
                    {
                        SelectionPropertiesInstance.BarcodeProperties.CheckDigitAlgorithm = CheckDigitAlgorithm.None;
                        SelectionPropertiesInstance.ApplyChanges(false);
                        CheckDigitSwitch.IsToggled = false;
                    }
                    finally
                    {
                        Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                    }
                }
            }

            // If the old and new barcodes are different wrt 2D or not (as opposed to not equal)
            bool is2DFlip = SelectionPropertiesInstance.BarcodeProperties.BarcodeType.HasValue
                && BarcodeTypesInfo.Barcodes2D.Contains(SelectionPropertiesInstance.BarcodeProperties.BarcodeType!.Value)
                != BarcodeTypesInfo.Barcodes2D.Contains(value.BarcodeType);

            if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    // The type and density are written together and applied once.
                    SelectionPropertiesInstance.BarcodeProperties.BarcodeType = value.BarcodeType;
                    // When the new type has no density default, the current density is kept.
                    SelectionPropertiesInstance.BarcodeProperties.Density = SymbologyPickerList
                        .First(s => s.BarcodeType == value.BarcodeType)
                        .BarcodeInfo.DensityProperty.DefaultValue as double? ?? SelectionPropertiesInstance.BarcodeProperties.Density;

                    SelectionPropertiesInstance.ApplyChanges(false);
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
            // The constructor reads this on the next opening to mark the default entry.
            AppSettings.SavedBarcodeType = value.BarcodeType;

            // Iterates over a copy. Afterwards exactly the entries with the new type are flagged
            // as default.
            foreach (var item in _symbology.ToList())
            {
                item.IsDefault = item.BarcodeType == value.BarcodeType;
            }
            // The lookup uses the type stored on the selection, not `value`, so the index refers
            // to whatever was actually written above.
            int index = SymbologyPickerList.IndexOf(
                SymbologyPickerList.FirstOrDefault(c =>
                    c.BarcodeType == SelectionPropertiesInstance.BarcodeProperties.BarcodeType!.Value));

            // The picker jumps to the type's default shape, which assumes `DefaultValue` is a
            // `DmxShape`. The explicit notification refreshes the `DataMatrixShape` binding.
            ShowDmxShape = SymbologyPickerList[index].BarcodeInfo.DataMatrixShapeProperty.IsVisible;
            if (ShowDmxShape)
            {
                DmxShapePicker.PickerSelectedIndex = DmxShapePickerList.IndexOf(DmxShapePickerList.Single(s => s.Shape == (DmxShape)SymbologyPickerList[index].BarcodeInfo.DataMatrixShapeProperty.DefaultValue));
                OnPropertyChanged(nameof(DataMatrixShape));
            }

            ShowCheckDigit = SymbologyPickerList[index].BarcodeInfo.CheckDigitAlgorithmProperty.IsVisible;
            ShowDensity = SymbologyPickerList[index].BarcodeInfo.DensityProperty.IsVisible;
            // Goes through the `Density` setter, which writes and applies only if the default
            // differs from the stored density.
            if (ShowDensity)
            {
                Density = (double)SymbologyPickerList[index].BarcodeInfo.DensityProperty.DefaultValue;
            }

            ShowRatio = SymbologyPickerList[index].BarcodeInfo.RatioProperty.IsVisible;
            if (ShowRatio)
            {
                // A default of 2.5 gives "2.5:1". The setter strips ":1", saves 2.5 as
                // `SavedBarcodeRatio`, and writes it when it differs.
                Ratio = $"{SymbologyPickerList[index].BarcodeInfo.RatioProperty.DefaultValue?.ToString()}:1";
            }

            ShowHRText = SymbologyPickerList[index].BarcodeInfo.HRLocationProperty.IsVisible;
            // Same clearing as in the constructor: types without human-readable text get location
            // 0.
            if (!ShowHRText && Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation = 0;
                    SelectionPropertiesInstance.ApplyChanges(false);
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }

            if (ShowHRText)
            {
                if (HumanReadableTextLocationPicker.PickerItems == null)
                    HumanReadableTextLocationPicker.PickerItems = new List<string>();

                // Both lists are cleared here, since the view may already hold the previous type's
                // options. Clearing keeps their indexes aligned.
                HumanReadableTextLocationPicker.PickerItems.Clear();
                HumanReadableTextLocationPickerList.Clear();

                foreach (PositionPoint option in SymbologyPickerList[index].BarcodeInfo.HRLocationProperty.Options)
                {
                    HumanReadableLocationListItem hrItem = new HumanReadableLocationListItem(option);
                    HumanReadableTextLocationPickerList.Add(hrItem);
                    HumanReadableTextLocationPicker.PickerItems.Add(hrItem.DisplayName);

                    // Only the type's default option is preselected and written to the selection,
                    // each time under its own lock attempt.
                    if (option == (PositionPoint)SymbologyPickerList[index].BarcodeInfo.HRLocationProperty.DefaultValue)
                    {
                        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
                        {
                            try
                            {
                                HumanReadableTextLocationPicker.PickerSelectedItem = hrItem.DisplayName;
                                SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation = option;
                                SelectionPropertiesInstance.ApplyChanges(false);
                            }
                            finally
                            {
                                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                            }
                        }
                    }
                }
            }

            // The detail text is refreshed from the same entity the setter has been editing.
            ShowBearerOptions = SymbologyPickerList[index].BarcodeInfo.BearerBarsProperty.IsVisible;
            if (ShowBearerOptions)
            {
                SetBearerValueTextFromBarcodeEntity(barcodeEntity);
            }

            // The location may have changed above, so the text tab's visibility is recomputed.
            UpdateTextTabVisibility();

            if (is2DFlip)
            {
                // Force a deselect and reselect to cause a rebuild of any handles that are different between 1D and 2D
                ShapeBase? shape = _editorSurface.CurrentSelectedLabel.GetShapeFromEntity(barcodeEntity);

                if (shape is not null)
                {
                    _editorSurface.CurrentSelectedLabel.DeselectAllShapes();
                    _editorSurface.CurrentSelectedLabel.SelectShape(shape);
                }
            }


            // Raised as a change of `Barcode` after all dependent state has been updated.
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The getter rounds the stored value to 4 decimals for Gs1DatabarExpanded and 3 otherwise:
    /// 0.01549 reads as 0.0155 or 0.015. The setter compares the incoming value with the raw stored
    /// value, and writes and applies it only under the lock.
    /// </summary>
    public double Density
    {
        get
        {
            if (SelectionPropertiesInstance.BarcodeProperties.Density != null)
            {
                return Math.Round((double)SelectionPropertiesInstance.BarcodeProperties.Density!,
                    SelectionPropertiesInstance.BarcodeProperties.BarcodeType == BarcodeType.Gs1DatabarExpanded ? 4 : 3);
            }

            return _defaultDensity;
        }
        set
        {
            // No value setting required
            if (SelectionPropertiesInstance.BarcodeProperties.Density == value)
                return;

            if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    SelectionPropertiesInstance.BarcodeProperties.Density = value;
                    SelectionPropertiesInstance.ApplyChanges(false);
                    OnPropertyChanged();
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }

                //Need to updates barcode
                _editorSurface?.CurrentSelectedLabel?.RefreshLabelShapes();
            }
        }
    }

    /// <summary>
    /// Exposes the shared static shape list.
    /// </summary>
    public ObservableCollection<DataMatrixShapeListItem> DmxShapePickerList => _dmxShape;

    /// <summary>
    /// The getter falls back to the Auto entry when the selection has no shape. The setter writes a
    /// new shape under the lock and ignores null or unchanged values.
    /// </summary>
    public DataMatrixShapeListItem DataMatrixShape
    {
        get
        {
            if (SelectionPropertiesInstance.BarcodeProperties.DmxShape.HasValue)
            {
                return DmxShapePickerList.Single(s => s.Shape == SelectionPropertiesInstance.BarcodeProperties.DmxShape.Value);
            }

            return DmxShapePickerList.Single(s => s.Shape == DmxShape.Auto);
        }
        set
        {
            if (value == null)
                return;

            // A selection with no shape set is given one only while the shape picker is shown.
            if (SelectionPropertiesInstance.BarcodeProperties.DmxShape is null && !ShowDmxShape)
                return;

            if (SelectionPropertiesInstance.BarcodeProperties.DmxShape.HasValue && 
                SelectionPropertiesInstance.BarcodeProperties.DmxShape.Value == value.Shape)
                return;

            if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    SelectionPropertiesInstance.BarcodeProperties.DmxShape = value.Shape;
                    SelectionPropertiesInstance.ApplyChanges(false);
                    OnPropertyChanged();
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
        }
    }

    /// <summary>
    /// Plain list with no change notification. It is filled once, before `InitializeComponent`.
    /// </summary>
    public List<string> RatioPickerList
    {
        get => _ratioPickerList;
        set
        {
            if (value != _ratioPickerList)
                _ratioPickerList = value;
        }
    }
    private List<string> _ratioPickerList;

    /// <summary>
    /// The getter formats the stored ratio, so 2.75 reads as "2.75:1", and returns "2:1" when none
    /// is stored. The setter accepts strings with or without the ":1" suffix.
    /// </summary>
    public string Ratio
    {
        get
        {
            if (SelectionPropertiesInstance.BarcodeProperties.Ratio.HasValue)
                return SelectionPropertiesInstance.BarcodeProperties.Ratio.Value.ToString() + ":1";
            return "2:1";
        }
        set
        {
            if (value is null)
                return;

            double stringValue = double.Parse(value.Replace(":1", string.Empty));

            // Saved before the equality check, so re-picking the stored ratio still updates the
            // app setting.
            AppSettings.SavedBarcodeRatio = stringValue;

            if (SelectionPropertiesInstance.BarcodeProperties.Ratio.HasValue &&
                SelectionPropertiesInstance.BarcodeProperties.Ratio.Value == stringValue)
                return;

            if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
            {
                try
                {
                    SelectionPropertiesInstance.BarcodeProperties.Ratio = stringValue;
                    SelectionPropertiesInstance.ApplyChanges(false);


                    OnPropertyChanged();
                }
                finally
                {
                    Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
                }
            }
        }
    }

    /// <summary>
    /// The unit label shown beside the density, localized from the short measurement symbol.
    /// </summary>
    public string DensityUnit => AppSettings.MeasurementSymbolShort.Localize();

    #endregion Bindable properties

    #region Parent Override
    /// <summary>
    /// Caches the nearest `PropertyViewBase` ancestor each time the parent changes. The bearer
    /// drawer navigation uses it.
    /// </summary>
    protected override void OnParentSet()
    {
        _ancestorPropertyViewBase = this.ParentOfType<PropertyViewBase>();
        base.OnParentSet();
    }

    /// <summary>
    /// Can still be null when no such ancestor exists, which is why the bearer handlers check it.
    /// </summary>
    PropertyViewBase _ancestorPropertyViewBase = null!;
    #endregion Parent Override

    public ICommand BarcodeRatioPickerClickedCommand => _barcodeRatioPickerClickedCommand ??=
    new Command(BarcodeRatioPickerClicked);

    public ICommand OnIncludeCheckDigitClickCommand => _onIncludeCheckDigitClickCommand ??=
    new Command(OnIncludeCheckDigitClick);

    public ICommand HumanReadableTextLocationPickerSelectedIndexChangedCommand => _humanReadableTextLocationPickerSelectedIndexChangedCommand ??=
        new Command(HumanReadableTextLocationPickerSelectedIndexChanged);

    public ICommand HumanReadableTextLocationPickerClickedCommand => _humanReadableTextLocationPickerClickedCommand ??=
        new Command(HumanReadableTextLocationPickerClicked);

    public ICommand BearerOptionsTappedCommand => _bearerOptionsTappedCommand ??=
        new Command(OnBearerOptionsTapped);

    /// <summary>
    /// Maps the switch onto the selection. On, it picks the type's first option other than None, or
    /// null if there is none. Off, it writes None. It does nothing while the selection is loading
    /// or when the type hides check digits.
    /// </summary>
    private void OnIncludeCheckDigitClick()
    {
        if (SelectionPropertiesInstance.Loading)
            return;

        // Needs the selection to have a barcode type.
        var barcodecInfo = BarcodeTypeInfo.GetInfo(SelectionPropertiesInstance.BarcodeProperties.BarcodeType!.Value);

        if (!barcodecInfo.CheckDigitAlgorithmProperty.IsVisible)
            return;

        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                if (CheckDigitSwitch.IsToggled)
                {
                    SelectionPropertiesInstance.BarcodeProperties.CheckDigitAlgorithm = barcodecInfo.CheckDigitAlgorithmProperty.Options.FirstOrDefault(x => ((CheckDigitAlgorithm)x) != CheckDigitAlgorithm.None) as CheckDigitAlgorithm?;
                }
                else if (!CheckDigitSwitch.IsToggled)
                {
                    SelectionPropertiesInstance.BarcodeProperties.CheckDigitAlgorithm = CheckDigitAlgorithm.None;
                }

                SelectionPropertiesInstance.ApplyChanges(false);
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }

    #region Density

    /// <summary>
    /// Steps from the rounded getter value: 0.0001 for Gs1DatabarExpanded, 0.001 otherwise. A
    /// stored 0.0154 on Code128 reads as 0.015 and becomes 0.016. The saved setting is then taken
    /// from the getter.
    /// </summary>
    private void DensitySizeUp()
    {
        if (SelectionPropertiesInstance.BarcodeProperties.Density.HasValue)
        {
            Density = Density + (_barcode.BarcodeType == BarcodeType.Gs1DatabarExpanded ? 0.0001 : 0.001);
            AppSettings.SavedBarcodeDensity = Density;
        }
    }

    /// <summary>
    /// Mirror of `DensitySizeUp`: 0.015 on Code128 becomes 0.014. It does nothing when the
    /// selection has no density.
    /// </summary>
    private void DensitySizeDown()
    {
        if (SelectionPropertiesInstance.BarcodeProperties.Density.HasValue)
        {
            Density = Density - (_barcode.BarcodeType == BarcodeType.Gs1DatabarExpanded ? 0.0001 : 0.001);
            AppSettings.SavedBarcodeDensity = Density;
        }
    }

    /// <summary>
    /// Opens a numeric entry popup prefilled with the current density, with `DensityEntered` as the
    /// callback. Focus is requested on the main thread only after the popup has opened.
    /// </summary>
    private async Task OnDensityTapped()
    {
        var vm = new EntryInputViewModel(
            "OpticalCodeTabPropertyView_Density".Localize(),
            Density.ToString(),
            DensityEntered,
            Keyboard.Numeric);

        var popup = new EntryInputPopup(vm);
        await Common.CustomNavigation.OpenPopup(popup, new Thickness(25, 50, 25, 50));

        // For this popup we need focus to happen after it opens
        await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
    }

    /// <summary>
    /// Blank or unparseable text is ignored. Parsed input is rounded away from zero: "0.0155" gives
    /// 0.016 on Code128, and "0.01555" gives 0.0156 on Gs1DatabarExpanded. The result goes through
    /// the `Density` setter and is then saved.
    /// </summary>
    private void DensityEntered(string obj)
    {
        if (string.IsNullOrWhiteSpace(obj))
            return;

        if (decimal.TryParse(obj, out decimal result))
        {
            Density = (double)Math.Round(result, _barcode.BarcodeType == BarcodeType.Gs1DatabarExpanded ? 4 : 3,
                MidpointRounding.AwayFromZero);
            AppSettings.SavedBarcodeDensity = Density;
        }
    }

    #endregion

    #region HumanReadableTextLocation

    /// <summary>
    /// Writes the picked location to both the app setting and the selection, then recomputes the
    /// text tab's visibility. It returns early when the picker is empty or the first selected
    /// barcode already has that location.
    /// </summary>
    private void HumanReadableTextLocationPickerSelectedIndexChanged()
    {
        if (HumanReadableTextLocationPicker.PickerItems.Count == 0)
            return;

        // Relies on `HumanReadableTextLocationPickerList` being index-aligned with the picker
        // items.
        PositionPoint humanReadableLocation = HumanReadableTextLocationPickerList[HumanReadableTextLocationPicker.PickerSelectedIndex].Position;
        BarcodeEntity? currentBarcode = SelectionPropertiesInstance.SelectedEntityDictionary.Values.FirstOrDefault()?.Entity as BarcodeEntity;

        // No need to change if settings are the same
        if (currentBarcode is not null && currentBarcode.HumanReadableLocation == humanReadableLocation)
            return;

        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                AppSettings.SavedBarcodeHRTextLocation = HumanReadableTextLocationPickerList[HumanReadableTextLocationPicker.PickerSelectedIndex].Position;
                SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation = HumanReadableTextLocationPickerList[HumanReadableTextLocationPicker.PickerSelectedIndex].Position;
                SelectionPropertiesInstance.ApplyChanges(false);
                UpdateTextTabVisibility();
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
    }

    /// <summary>
    /// These three handlers only focus their picker, which lets the picker show its choices.
    /// </summary>
    private void SymbologyPickerClicked()
    {
        SymbologyPicker.Focus();
    }

    private void BarcodeRatioPickerClicked()
    {
        BarcodeRatioPicker.Focus();
    }
    private void HumanReadableTextLocationPickerClicked()
    {
        HumanReadableTextLocationPicker.Focus();
    }

    /// <summary>
    /// Hides the `TextTabPropertyView` tab when the location is `PositionPoint.None`. It does
    /// nothing when no `EdisonTabControl` ancestor exists.
    /// </summary>
    public void UpdateTextTabVisibility()
    {
        bool visible = _editorSurface.SelectionPropertiesInstance.BarcodeProperties.HumanReadableLocation != PositionPoint.None;
        this.ParentOfType<EdisonTabControl>()?.ChangeTabVisibility(typeof(TextTabPropertyView), visible);
    }

    /// <summary>
    /// Removes the design-changed handler registered in the constructor.
    /// </summary>
    public void Cleanup()
    {
        WeakReferenceMessenger.Default.Unregister<EditorDesignChangedMessage>(this);
    }
    #endregion

    #region Bearer Options

    /// <summary>
    /// Shows "box" text when `IsBearerBox` is true, otherwise "bars" text.
    /// </summary>
    private void SetBearerValueTextFromBarcodeEntity(BarcodeEntity entity)
    {
        BearerOptions.DetailText = entity.IsBearerBox ? "OpticalCodeTabPropertyView_Bearer_Box".Localize() : "OpticalCodeTabPropertyView_Bearer_Bars".Localize();
    }

    /// <summary>
    /// Opens a two-item chooser in the ancestor's drawer, preselecting index 0 for a box and 1 for
    /// bars. Its back arrow returns the drawer without changing anything.
    /// </summary>
    private void OnBearerOptionsTapped()
    {
        if (_ancestorPropertyViewBase is null)
            return;
        
        var barcodeEntity = _editorSurface.SelectionPropertiesInstance.LabelEntityProperties.Entities.FirstOrDefault() as BarcodeEntity;
        if (barcodeEntity is null) return;

        List<TitledContentItemSelectionView<Bearer>.Item> notificationList = new List<TitledContentItemSelectionView<Bearer>.Item>
        {
            new()
            {
                Name = "OpticalCodeTabPropertyView_Bearer_Box".Localize(),
                Value = Bearer.BearerBox,
                AutomationId = "BearerTypeBox"
            },
            new()
            {
                Name = "OpticalCodeTabPropertyView_Bearer_Bars".Localize(),
                Value = Bearer.BearerBars,
                AutomationId = "BearerBars"
            }
        };

        var view = new TitledContentItemSelectionView<Bearer>(notificationList, barcodeEntity.IsBearerBox ? 0 : 1, OnBearerOptionSelected)
        {
            Title = "OpticalCodeTabPropertyView_Bearer".Localize(),
            IsTitleImageVisible = true,
            TitleImage = ImageSource.FromFile("ic_arrow_back_black_24dp.png"),
            TitleImageTappedCommand = new Command(() => _ancestorPropertyViewBase.ReturnDrawer(this, EventArgs.Empty))
        };

        _ancestorPropertyViewBase.AdvanceDrawerToView(this, new AdvanceDrawerEventArgs(view));
    }

    /// <summary>
    /// Returns the drawer first, then writes `IsBearerBox` under the lock. The detail text is read
    /// from the entity after `ApplyChanges`.
    /// </summary>
    private Task OnBearerOptionSelected(Bearer selectedBearerOption)
    {
        if (_ancestorPropertyViewBase is null)
            return Task.CompletedTask;

        _ancestorPropertyViewBase.ReturnDrawer(this, EventArgs.Empty);


        var barcodeEntity = _editorSurface.SelectionPropertiesInstance.LabelEntityProperties.Entities.FirstOrDefault() as BarcodeEntity;
        if (barcodeEntity is null) return Task.CompletedTask;
        if (Monitor.TryEnter(EditorPage.SingleUiPropertyLockObject))
        {
            try
            {
                SelectionPropertiesInstance.BarcodeProperties.IsBearerBox = selectedBearerOption == Bearer.BearerBox;
                SelectionPropertiesInstance.ApplyChanges(false);
                SetBearerValueTextFromBarcodeEntity(barcodeEntity);
            }
            finally
            {
                Monitor.Exit(EditorPage.SingleUiPropertyLockObject);
            }
        }
        return Task.CompletedTask;
    }

    #endregion
}
