using AsyncAwaitBestPractices.MVVM;
using static BelneNor.Common;
using BelneNor.Controls;
using BelneNor.ExtensionMethods;
using BelneNor.Models.AppDefaults;
using BelneNor.ViewModels;
using CymeNia.LabelPartsDB;
using System.Windows.Input;
using CymeNia.Logging;


namespace BelneNor.Pages;

public partial class CustomPartsDetailsPage
{
    #region fields and properties

    private ICommand? _backCommand;
    private ICommand? _deleteCommand;
    private ICommand? _compatiblePrintersCommand;
    private ICommand? _descriptionCommand;

    /// <summary>
    /// Get the back command
    /// </summary>
    public ICommand BackCommand => _backCommand ??= (_backCommand = new AsyncCommand(OnBack, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping back the custom parts details page.")));

    /// <summary>
    /// Get the delete command
    /// </summary>
    public ICommand DeleteCommand => this._deleteCommand ??= (ICommand) new AsyncCommand(new Func<Task>(OnDelete), onException: (ex) => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to delete on the custom presets page."));

    /// <summary>
    /// Get the part info
    /// </summary>
    public LabelPartInfo PartInfo { get; }

    public ICommand CompatiblePrintersCommand => _compatiblePrintersCommand ??= new Command(OnCompatiblePrintersTapped);
    public ICommand DescriptionCommand => _descriptionCommand ??= new Command(OnDescriptionTapped);

    public string PrinterTypesList
    {
        get
        {
            var separator = ",";
            // A null PrinterTypes gives an empty string, which hides the compatible printers row.
            var names = PartInfo.PrinterTypes?.Select(p => p.Name);

            return string.Join(separator, names ?? Enumerable.Empty<string>());
        }
    }

    /// <summary>
    /// Determines if the label preview should be shown based on device rotation
    /// </summary>
    public bool ShowLabel
    {
        get => _showLabel;
        set
        {
            // Skips PropertyChanged when the value is unchanged, so the row heights bound to
            // ShowLabel are not re-evaluated on every size allocation.
            if (value == _showLabel)
            {
                return;
            }

            _showLabel = value;
            OnPropertyChanged();
        }
    }

    public bool IsCompatiblePrintersVisible => !string.IsNullOrEmpty(PrinterTypesList);
    public bool IsDescriptionVisible => !string.IsNullOrEmpty(PartInfo.Description);
    private bool _showLabel = true;
    private readonly DefaultSettingsBaseModel _defaultSettingsModel;
    private readonly CustomPartViewModel _customPartViewModel;

    #endregion

    /// <summary>Initializes a new instance of the <see cref="CustomPartsDetailsPage" /> class.</summary>
    public CustomPartsDetailsPage(DefaultSettingsBaseModel model, LabelPartInfo partInfo, CustomPartViewModel customPartViewModel)
    {
        _defaultSettingsModel = model;
        _customPartViewModel = customPartViewModel;
        PartInfo = partInfo;
        // The binding context is set before InitializeComponent so the XAML bindings resolve
        // against this page.
        BindingContext = this;
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    /// <summary>
    /// Show the label preview of the part info on this page
    /// </summary>
    public void ShowLabelPreview()
    {
        // Item1 is the part and Item2 the design, both built from the default settings model.
        var data = _defaultSettingsModel.BuildLabel();
        var part = data.Item1;
        var design = data.Item2;

        LabelPreview.UpdateEditorSettingsBasedOnDesign(_defaultSettingsModel);
        if (ShowLabel)
        {
            // UpdateEditorSettingsBasedOnDesign runs even when the preview is hidden; only the
            // drawing of the label waits for ShowLabel.
            LabelPreview.ShowLabelPreview(part, design, _defaultSettingsModel);
        }
    }

    /// <summary>
    /// Deletes the custom part and navigates back.
    /// </summary>
    private async Task OnDelete()
    {
        // The part is removed before navigating back, so the size change during the pop finds it
        // missing from Parts and keeps the preview hidden.
        _customPartViewModel.DeleteCustomPart(PartInfo);

        await OnBack();
    }

    private async Task OnBack()
    {
        // The editor control is cleaned up before the pop, for both the back and delete paths.
        LabelPreview.CleanupEditorControl();

        await CustomNavigation.PopAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning false lets the hardware back button keep its normal navigation; only the
        // editor cleanup is added.
        LabelPreview.CleanupEditorControl();

        return false;
    }

    private void OnCompatiblePrintersTapped()
    {
        var names = PartInfo.PrinterTypes?.Select(p => p.Name);
        var overflowPage = new CustomPartsOverflowPage("CustomSupplies_CompatiblePrinters".Localize(), names, true);

        CustomNavigation.PushAsync(overflowPage);
    }

    private void OnDescriptionTapped()
    {
        // The description goes to the overflow page as a single-line list.
        var lines = new List<string>(1) { PartInfo.Description };
        var overflowPage = new CustomPartsOverflowPage("CustomSupplies_Description".Localize(), lines, false);
        CustomNavigation.PushAsync(overflowPage);
    }

    /// <summary>
    /// Fires when the app changes orientation from portrait to landscape on a phone
    /// </summary>
    /// <param name="width">The new width of the app</param>
    /// <param name="height">The new height of the app</param>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Phones should handle an orientation change gracefully by
        // hiding the label preview and maximizing the space taken by the settings list
        if (width > height && DeviceInfo.Idiom == DeviceIdiom.Phone
                           || !_customPartViewModel.Parts.Contains(PartInfo))
        {
            // Hides the preview in phone landscape, and also whenever PartInfo is no longer in the
            // view model's Parts, so a deleted part is never rebuilt on a later size change.
            LabelPreview.HideLabelPreview();
            ShowLabel = false;
        }
        else
        {
            ShowLabel = true;
            // Rebuilds the preview on every size allocation that shows it, so each resize or
            // rotation pays for a fresh BuildLabel.
            ShowLabelPreview();
        }
    }
}
