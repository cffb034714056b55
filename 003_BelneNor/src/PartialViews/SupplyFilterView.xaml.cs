using BelneNor.Controls;
using BelneNor.Data;
using System.Collections.Generic;
using System.Linq;
using CymeNia.LabelPartsDB;
using BelneNor.Models;
using BelneNor.ViewModels;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;

namespace BelneNor.PartialViews;
// All the code in this file is included in all platforms.
public partial class SupplyFilterView : ContentView
{
    /// <summary>
    /// Gets the part selection view model.
    /// </summary>
    /// <value>
    /// The part selection view model.
    /// </value>
    public PartSelectionViewModel PartSelectionViewModel { get; }

    /// <summary>
    /// Gets or sets the loaded family.
    /// </summary>
    /// <value>
    /// The loaded family.
    /// </value>
    public LabelFamilyInfo LoadedFamily { get; set; }
    /// <summary>
    /// Gets a value indicating whether [show use installed supply].
    /// </summary>
    /// <value>
    /// <c>true</c> if [show use installed supply]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowUseInstalledSupply => LoadedFamily != null && PartSelectionViewModel.LoadedPart != null;

    /// <summary>
    /// Gets the get selected printers.
    /// </summary>
    /// <value>
    /// The get selected printers.
    /// </value>
    public IEnumerable<View> GetSelectedPrinters => PrinterLayout.Children.OfType<Chip>().Where(c => c.IsSelected);

    /// <summary>
    /// Gets the get selected supply types.
    /// </summary>
    /// <value>
    /// The get selected supply types.
    /// </value>
    public IEnumerable<View> GetSelectedSupplyTypes => SupplyTypeLayout.Children.OfType<Chip>().Where(c => c.IsSelected);

    private string _filterLength;
    /// <summary>
    /// Gets or sets the filter length.
    /// </summary>
    /// <value>
    /// The filter length.
    /// </value>
    public string FilterLength
    {
        get => _filterLength;
        set
        {
            // Raises PropertyChanged only on a real change, so re-assigning the same text from the
            // binding does not loop.
            if(_filterLength != value)
            {
                _filterLength = value;
                OnPropertyChanged(nameof(FilterLength));
            }
        }
    }

    private string _filterWidth;
    /// <summary>
    /// Gets or sets the filter width.
    /// </summary>
    /// <value>
    /// The filter width.
    /// </value>
    public string FilterWidth
    {
        get => _filterWidth;
        set
        {
            // Same change check as FilterLength.
            if (_filterWidth != value)
            {
                _filterWidth = value;
                OnPropertyChanged(nameof(FilterWidth));
            }
        }
    }
    /// <summary>
    /// Gets the unit of measure specifier.
    /// </summary>
    /// <value>
    /// The unit of measure specifier.
    /// </value>
    public string UnitOfMeasureSpecifier => AppSettings.IsUnitOfMeasureInInches ? "Shared_Inch_Symbol".Localize() : "Shared_Millimeter_Symbol".Localize();

    /// <summary>
    /// Deselects the printer.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public bool DeselectPrinter(string name)
    {
        // Matched on the displayed text; only the first chip with that text is deselected, and
        // false means no chip matched.
        var selected = PrinterLayout.Children
                        .OfType<Chip>()
                        .Where(c => c.Text == name).FirstOrDefault();
        if (selected != null)
        {
            selected.IsSelected = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Deselects the type of the supply.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public bool DeselectSupplyType(string name)
    {
        // Same rule as DeselectPrinter, applied to the supply type chips.
        var selected = SupplyTypeLayout.Children
                        .OfType<Chip>()
                        .Where(c => c.Text == name)
                        .FirstOrDefault();
        if (selected != null)
        {
            selected.IsSelected = false;
            return true;
        }
        return false;
    }

    private async Task AddCustomSupplyToCustomPartsDb(LabelPartInfo partInfo)
    {
        Common.AddUnknownPartAsCustom(partInfo);

        var newPartlist = new List<PartListItemModel>() { new PartListItemModel() {
                    LabelPartInfo = partInfo,
                    LabelFamily = new List<LabelFamilyInfo>() { partInfo.FamilyInfo }
                } };

        // The part list is replaced with just the new custom supply, so it is the only part shown
        // after registration.
        PartSelectionViewModel.Parts = newPartlist;

        var appDefaultParts = AppDefaultsPartsFilter.GetAppDefaultsParts(PartSelectionViewModel.AppSettingsModel.ApplicationType);
        appDefaultParts = PartSelectionViewModel.AppSettingsModel.ExtraFamilyFiltering(appDefaultParts);
        var allPartsFiltered = new List<PartListItemModel>();
        foreach (var part in appDefaultParts)
        {
            // Only default parts whose printer types include the currently selected driver are
            // kept; with no match AllParts ends up empty.
            if (part.PrinterTypes.Any(pt => pt.Name == AppSettings.SelectedPrinterInformation.DriverName))
            {
                allPartsFiltered.Add(new PartListItemModel() { LabelPartInfo = part, LabelFamily = new List<LabelFamilyInfo>() { part.FamilyInfo } });
            }
        }
        PartSelectionViewModel.AllParts = allPartsFiltered.OrderBy(p => p.PartName);
        PartSelectionViewModel.RefreshFullPartInfos();

        // The defaults are fetched again rather than reusing the list above, which has already
        // been through ExtraFamilyFiltering.
        appDefaultParts = AppDefaultsPartsFilter.GetAppDefaultsParts(PartSelectionViewModel.AppSettingsModel.ApplicationType);

        // Compatibility means the supply's name survives the application's family filtering; a
        // name absent from that result triggers the warning popup.
        var allcompatible = PartSelectionViewModel.AppSettingsModel.ExtraFamilyFiltering(appDefaultParts).ToList().Any(p => p.Name == partInfo.Name);
        if (!allcompatible)
        {
            // The i7500 driver gets its own custom-supply wording; every other driver uses the
            // view model's message.
            var notCompatibleMessage = AppSettings.SelectedPrinterInformation.DriverName == "i7500" ? "IncompatibleSupplyMessageTextForCustom".Localize() : PartSelectionViewModel.IncompatibleSupplyMessageText;
            await Common.CustomNavigation.OpenPopupMessage("IncompatibleSupplyMessageCaption".Localize(), notCompatibleMessage, "OK".Localize());
        }
    }


    /// <summary>
    /// async void because it is an event handler; an exception thrown after an await is not
    /// returned to any caller.
    /// </summary>
    private async void UseInstalledSupplyButton_Clicked(object sender, EventArgs e)
    {
        var part = await PrinterConnectionHelper.GetPartLoadedInPrinter(true, true);

        // Check if the loaded part is a known part.
        var loadedpart = part;
        // A null result means the printer reported no recognizable supply, so nothing is selected.
        if (loadedpart == null)
        {
            await Common.CustomNavigation.OpenPopupMessage("PartSelectionPage_UnknownSupplyTitle".Localize(), "PartSelectionPage_UnknownSupplyMessage".Localize(), "OK".Localize());
            return;
        }

        // A custom supply absent from the custom parts database is registered first; any other
        // loaded supply must pass the application's family filter or the handler stops here.
        if (loadedpart.IsCustom && !Common.GetCustomPartsDb().Parts.Any(p => p.Name == loadedpart.Name))
        {
            await AddCustomSupplyToCustomPartsDb(loadedpart);
            // Show message here
            await Common.CustomNavigation.OpenPopupMessage("CustomSupplyDetectedMessageCaption".Localize(), string.Format("CustomSupplyDetectedMessageText".Localize(), loadedpart.Name), "CONTINUE".Localize(), null, false, null, null);
        }
        else
        {
            var appDefaultParts = AppDefaultsPartsFilter.GetAppDefaultsParts(PartSelectionViewModel.AppSettingsModel.ApplicationType);

            var allcompatible = PartSelectionViewModel.AppSettingsModel.ExtraFamilyFiltering(appDefaultParts).ToList().Any(p => p.Name == loadedpart.Name);
            if (!allcompatible)
            {
                var notCompatibleMessage = AppSettings.SelectedPrinterInformation.DriverName == "i7500" ? "IncompatibleSupplyMessageTextForCustom".Localize() : PartSelectionViewModel.IncompatibleSupplyMessageText;
                await Common.CustomNavigation.OpenPopupMessage("IncompatibleSupplyMessageCaption".Localize(), notCompatibleMessage, "OK".Localize(), null, false, null, null);
                return;
            }
        }

        // Matched by name against AllParts, which for a newly registered custom supply holds only
        // parts whose printer types include the selected driver; a supply left out of that list
        // falls through to the snackbar.
        var partInfo = PartSelectionViewModel.AllParts.FirstOrDefault(part => part.PartName.Equals(loadedpart.Name));
        if (partInfo != null)
        {
            partInfo.IsSelectedPart = true;
            // The Y number reported by the printer overrides the stored default, so the selection
            // matches the loaded supply rather than the database entry.
            partInfo.LabelPartInfo.DefaultYNumber = loadedpart.DefaultYNumber;
            PartSelectionViewModel.SelectedPart = partInfo;            
        }
        else
        {
            await Common.CustomNavigation.ShowSnackbarMessage("PrinterStatus_CannotConnect".Localize(), null, null, 4);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SupplyFilterView"/> class.
    /// </summary>
    /// <param name="partSelectionViewModel">The part selection view model.</param>
    public SupplyFilterView(PartSelectionViewModel partSelectionViewModel)
    {
        PartSelectionViewModel = partSelectionViewModel;
        InitializeComponent();

        // Matched against the localized name, so LoadedFamily stays null when no family carries
        // the "Loaded" text in the current language, and the installed-supply button stays hidden.
        LoadedFamily = partSelectionViewModel.LabelFamilies.FirstOrDefault(s => s.Name == "Loaded".Localize());
        // Set after InitializeComponent so the XAML bindings resolve against this view's own
        // properties.
        this.BindingContext = this;

        foreach (var printer in ExpressLabelsPrinterData.ExpressLabelsPrinterDataList)
        {
            var selectedPrinter = AppSettings.PrinterInformationList.Where(c => c.DriverName == printer.PrinterData.DriverName).Count();
            // A chip starts selected when any saved printer shares its driver name.
            var chip = new Chip() { Text = printer.FriendlyName, IsSelected = selectedPrinter > 0, AutomationId = printer.FriendlyName };
            // Printers not ready for shipping still get a chip if one is already saved, so a saved
            // printer is never missing from the filter.
            if (printer.IsReadyForShipping || chip.IsSelected)
                PrinterLayout.Children.Add(chip);
        }
    }
}
