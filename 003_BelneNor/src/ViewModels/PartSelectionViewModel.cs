/*
 * Builds the list of label parts a user can pick from, builds the family filters shown with it,
 * and records the pick in the app settings. LoadPartsDatabase drives loading. It first collects
 * the driver names of configured printers into _selectedPrinters. LoadAllParts then calls
 * RefreshFullPartInfos, which filters the application's parts by those names into FullPartInfos,
 * and wraps cloned copies of them into _allParts. LoadPartsDatabase then marks the part for the
 * model's Y number, appends Recent, Custom and Loaded families to matching items, and puts an
 * all-parts entry first. Setting SelectedPart clears every selection flag, fills in missing part
 * details from FullPartInfos, stores the supply and notifies through PartSelectedEvent and the
 * constructor's callback.
 */
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using PE.Ble;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using System.Windows.Input;
using static BelneNor.ExtensionMethods.StringExtensions;

namespace BelneNor.ViewModels;

public class PartSelectionViewModel : ViewModel
{
    /// <summary>
    /// Callback passed to the constructor. The SelectedPart setter runs it after raising
    /// PartSelectedEvent.
    /// </summary>
    private System.Action PartSelectedAction { get; }
    private ICommand _closeCommand;

    public PartSelectionViewModel(System.Action partSelectedAction, DefaultSettingsBaseModel appSettingsModel)
    {
        this.PartSelectedAction = partSelectedAction;
        this.AppSettingsModel = appSettingsModel;
    }

    #region Properties
    /// <summary>
    /// Command to close this Page.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncAwaitBestPractices.MVVM.AsyncCommand(async () =>
    {
        // The command is created on first read and reused. A failure while popping the page is
        // logged rather than thrown.
        await Common.CustomNavigation.PopAsync();
    }, onException: ex => ProxyLogger.Instance.Error(this.GetType(), ex, $"Error when closing parts page."));

    private IEnumerable<PartListItemModel> _allParts;
    /// <summary>
    /// Plain backing-field property with no change notification. LoadAllParts and LoadPartsDatabase
    /// write _allParts directly.
    /// </summary>
    public IEnumerable<PartListItemModel> AllParts
    {
        get => _allParts;
        set => _allParts = value;
    }

    private readonly List<string> _printerList = new List<string>();

    public List<string> PrinterList
    {
        get
        {
            // Sorting descending on the boolean match puts the selected printer's name first, then
            // the rest alphabetically. Names already in the list keep their place and are not
            // added again, so this order only governs names seen for the first time. The same list
            // instance is returned on every read.
            foreach (var info in AppSettings.PrinterInformationList.OrderByDescending(p => p.Name.Equals(AppSettings.SelectedPrinterInformation?.Name)).ThenBy(p => p.Name).ToList())
            {
                if (!_printerList.Contains(info.Name))
                {
                    _printerList.Add(info.Name);
                }
            }

            return _printerList;
        }
    }

    private string _search;
    public string Search
    {
        get => _search;
        set => _search = value;
    }

    private bool _hasCustomParts;
    public bool HasCustomParts
    {
        get => _hasCustomParts;
        set => _hasCustomParts = value;
    }

    private IEnumerable<PartListItemModel> _parts;
    public IEnumerable<PartListItemModel> Parts
    {
        get => _parts;

        // Unlike AllParts, Search and HasCustomParts, this property raises change notification
        // through SetProperty.
        set => SetProperty(ref _parts, value);
    }

    public PartListItemModel SelectedPart
    {
        // Reads the flag from Parts, not from _allParts. Parts must have been set before this is
        // read.
        get => Parts.FirstOrDefault(p => p.IsSelectedPart);
        set
        {
            // Both lists are cleared because they can hold different item objects. The setter
            // needs both _allParts and _parts to be non-null.
            foreach (var part in _allParts) { part.IsSelectedPart = false; }
            foreach (var part in _parts) { part.IsSelectedPart = false; }
            if (value != null)
            {
                // Matching is by name, ignores case and looks only within Parts. A value not found
                // there leaves nothing selected, and no event or callback runs.
                var partToSelect = Parts.FirstOrDefault(p => p.PartName.Equals(value.PartName, StringComparison.OrdinalIgnoreCase));
                if (partToSelect != null)
                {
                    // Details are loaded on demand. An item without part info, or without a
                    // default Y number, gets a clone of the full info with the same Id, so
                    // FullPartInfos itself is not changed.
                    if (partToSelect.LabelPartInfo == null || string.IsNullOrEmpty(partToSelect.LabelPartInfo.DefaultYNumber))
                    {
                        var partFullInfo = FullPartInfos.FirstOrDefault(p => p.Id == partToSelect.Id)?.Clone();
                        if (partFullInfo != null)
                        {
                            // The default Y number comes from the first related part after
                            // ordering colours with SpecificColorFirstComparer set to opaque white
                            // (255,255,255,255). First throws if the part has no related parts.
                            partFullInfo.DefaultYNumber = !string.IsNullOrEmpty(partToSelect?.LabelPartInfo?.DefaultYNumber) ? partToSelect.LabelPartInfo.DefaultYNumber : partFullInfo.RelatedParts.OrderBy(rp => rp.Color.Color, new BelneNor.Helpers.SpecificColorFirstComparer(System.Drawing.Color.FromArgb(255, 255, 255, 255))).First().YNumber;
                            partToSelect.LabelPartInfo = partFullInfo;
                        }
                    }
                    partToSelect.IsSelectedPart = true;
                    if (partToSelect?.LabelPartInfo != null)
                    {
                        // The supply is stored only when details exist. An item left without part
                        // info is still marked selected but does not change the selected supply.
                        AppSettings.SelectedSupplyInformation = partToSelect.LabelPartInfo;
                    }
                    // Event subscribers run before the constructor's callback.
                    PartSelectedEvent?.Invoke(this, partToSelect);
                    PartSelectedAction?.Invoke();
                }
            }
        }
    }

    private IList<LabelFamilyInfo> _labelFamilies;
    public IList<LabelFamilyInfo> LabelFamilies
    {
        get => _labelFamilies;
        set => SetProperty(ref _labelFamilies, value);
    }

    /// <summary>
    /// Filtered part catalogue rebuilt by RefreshFullPartInfos. The SelectedPart setter looks up
    /// full details here by Id.
    /// </summary>
    public List<LabelPartInfo> FullPartInfos { get; set; }

    /// <summary>
    /// Falls back to a localized disconnected text when no printer is selected.
    /// </summary>
    public string PrinterName => AppSettings.SelectedPrinterInformation?.Name ?? "PrinterStatus_Disconnected".Localize();

    /// <summary>
    /// The message to show when a Part is selected, but the Supply is incompatible with the selected Supply.
    /// </summary>
    public string IncompatibleSupplyMessageText { get; set; }

    public LabelPartInfo LoadedPart { get; set; }
    #endregion

    #region Events
    public event EventHandler<PartListItemModel> PartSelectedEvent;
    #endregion

    #region Methods

    /// <summary>
    /// Treats two families as equal when both DisplayName and Id match. Distinct in
    /// LoadPartsDatabase uses it so each family appears once. GetHashCode reads DisplayName, so a
    /// family with a null DisplayName throws there.
    /// </summary>
    private class LabelFamilyInfoEqualityComparer : IEqualityComparer<LabelFamilyInfo>
    {
        public bool Equals(LabelFamilyInfo lfi1, LabelFamilyInfo lfi2)
        {
            if (lfi2 == null && lfi1 == null) { return true; }
            if (lfi1 == null || lfi2 == null) { return false; }
            return (lfi1.DisplayName == lfi2.DisplayName && lfi1.Id == lfi2.Id) ? true : false;
        }

        public int GetHashCode(LabelFamilyInfo lfi)
        {
            return lfi.DisplayName.GetHashCode() ^ lfi.Id.GetHashCode();
        }
    }

    /// <summary>
    /// Driver names filled by LoadPartsDatabase and read by RefreshFullPartInfos as the printer
    /// filter. An empty list means no filtering.
    /// </summary>
    private List<string> _selectedPrinters = new();
    private List<string> _selectedSupplyTypes = new();
    public List<string> SelectedPrinters => _selectedPrinters;
    public List<string> SelectedSupplyTypes => _selectedSupplyTypes;
    public DefaultSettingsBaseModel AppSettingsModel { get; }

    public void RefreshFullPartInfos()
    {
        // Starts from the parts for the app type, then narrows them with the settings model's own
        // family filter.
        var fullPartInfos = AppDefaultsPartsFilter.GetAppDefaultsParts(AppSettingsModel.ApplicationType);
        fullPartInfos = AppSettingsModel.ExtraFamilyFiltering(fullPartInfos);

        if (_selectedPrinters.Count == 0)
        {
            // No need to filter using selected printers
            FullPartInfos = fullPartInfos.ToList();
            return;
        }

        List<LabelPartInfo> filteredPartInfos = new List<LabelPartInfo>();
        foreach (LabelPartInfo labelPartInfo in fullPartInfos)
        {
            bool added = false;
            foreach (PrinterTypeInfo printerT in labelPartInfo.PrinterTypes)
            {
                foreach (string setting in _selectedPrinters)
                {
                    // A part is kept when one of its printer type names is a prefix of a selected
                    // driver name, ignoring case. For example, type ABC matches driver ABC-200,
                    // but type ABC-200 does not match driver ABC.
                    if (!added && setting.StartsWith(printerT.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        filteredPartInfos.Add(labelPartInfo);
                        added = true;
                        // The break only leaves the loop over selected printers. The flag keeps a
                        // part that matches through more than one printer type from being added
                        // again.
                        break;
                    }
                }
            }
        }

        FullPartInfos = filteredPartInfos;
    }

    public void LoadAllParts()
    {
        RefreshFullPartInfos();

        List<PartListItemModel> parts = new List<PartListItemModel>();
        foreach (LabelPartInfo labelPartInfo in this.FullPartInfos)
        {
            // Each item gets a clone of the part info and a family list holding its own family.
            // LoadPartsDatabase later appends Recent, Custom and Loaded families to these lists.
            parts.Add(new PartListItemModel
            {
                LabelPartInfo = labelPartInfo.Clone(),
                LabelFamily = new List<LabelFamilyInfo>
                {
                    labelPartInfo.FamilyInfo
                }
            });
        }
        _allParts = parts;
    }

    public async Task LoadPartsDatabase()
    {
        // The printer filter must be rebuilt before LoadAllParts, which reads it through
        // RefreshFullPartInfos. A driver name is added when at least one configured printer uses
        // it.
        _selectedPrinters.Clear();
        foreach (var printer in ExpressLabelsPrinterData.ExpressLabelsPrinterDataList)
        {
            if (AppSettings.PrinterInformationList.Where(c => c.DriverName == printer.PrinterData.DriverName).Count() > 0)
            {
                _selectedPrinters.Add(printer.PrinterData.DriverName);
            }
        }

        // Get all the supportable Parts in the database
        LoadAllParts();

        LabelPartInfo modelPart = Common.GetPartsDb().GetLabelPartByYNumber(AppSettingsModel.YNumber);
        if (modelPart != null)
        {
            // Marks the item whose name matches the model part's name, ignoring case.
            // OnPropertyChanged is raised only when such an item is found.
            PartListItemModel modelPartItem = _allParts.FirstOrDefault(p => string.Equals(p.PartName, modelPart.Name, StringComparison.OrdinalIgnoreCase));
            if (modelPartItem != null)
            {
                modelPartItem.IsSelectedPart = true;
                OnPropertyChanged(nameof(Parts)); // Required to have selected part checkmark appear.
            }
        }
        else
            ProxyLogger.Instance.Warn(GetType(), $"modelPart is null, YNumber is: {AppSettingsModel.YNumber ?? "null"}.");

        // Distinct keeps the first instance of each family by DisplayName and Id. The localized
        // name is then written onto those same instances.
        var labelFamilies = FullPartInfos.Select(p => p.FamilyInfo).Distinct(new LabelFamilyInfoEqualityComparer()).ToList();
        foreach (var lfi in labelFamilies)
        {
            lfi.Name = Common.PartFamilyDisplayNameLocalized(lfi.Id);
        }
        var yNumbers = RecentPartsPerAppManager.GetRecentPartsForApp(AppSettingsModel.ApplicationType).ToList();
        if (yNumbers.Count > 0)
        {
            var partsDb = Common.GetPartsDb();
            // Y numbers unknown to the database map to null names, which match no part.
            List<string> recentPartNames = yNumbers.Select(yNumber => partsDb.GetLabelPartByYNumber(yNumber)?.Name).ToList();
            // The Recent family is added only when at least one recent name matches a part name
            // exactly. Items are then tagged ignoring case, once for each recent entry that names
            // them.
            if (_allParts.Any(p => recentPartNames.Contains(p.PartName)))
            {
                var recentPartFamily = new LabelFamilyInfo
                {
                    Name = "PartFamily_Recent".Localize()
                };
                labelFamilies.Add(recentPartFamily);
                foreach (string name in recentPartNames)
                {
                    foreach (var part in _allParts)
                    {
                        if (string.Compare(name, part.PartName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            part.LabelFamily.Add(recentPartFamily);
                        }
                    }
                }
            }
        }

        // Custom parts are detected in FullPartInfos, but the tags go onto the matching _allParts
        // items.
        if (FullPartInfos.Any(p => p.IsCustom))
        {
            var customPartFamily = new LabelFamilyInfo
            {
                Name = "PartFamily_Custom".Localize()
            };
            labelFamilies.Add(customPartFamily);
            foreach (var part in _allParts.Where(p => p.IsCustom))
            {
                part.LabelFamily.Add(customPartFamily);
            }
            HasCustomParts = true;
        }
        else
        {
            HasCustomParts = false;
        }

        LabelFamilyInfo loadedFamily = new LabelFamilyInfo()
        {
            Name = "Loaded".Localize()
        };

        LoadedPart = await PrinterConnectionHelper.GetPartLoadedInPrinter(false, false);
        // The Loaded family is shown when a part is reported loaded. It is also shown when the
        // selected printer has PICL disabled, even if no part was reported.
        if (LoadedPart != null || (AppSettings.SelectedPrinterInformation != null && !AppSettings.SelectedPrinterInformation.IsPiclEnabled))
        {
            labelFamilies.Add(loadedFamily);

            if (BleGenericPrinterInformationHelper.IsBlePrinter(AppSettings.SelectedPrinterInformation))
            {
                // For BLE printers, a state flag marking the media invalid clears LoadedPart. The
                // Loaded family stays listed, but no item is tagged with it.
                BlePiclState piclState = BleMonitoringEngine.GetBlePiclState();

                if (piclState != null)
                {
                    if (piclState.IsPropertyTrue(BlePiclState.PropertyKey.MediaIsInvalid))
                    {
                        LoadedPart = null;
                    }
                }
            }

            foreach (PartListItemModel partListItem in _allParts)
            {
                // The name match is exact and case-sensitive, and only the first matching item is
                // tagged.
                if (partListItem.PartName == LoadedPart?.Name)
                {
                    partListItem.LabelFamily.Add(loadedFamily);
                    break;
                }
            }
        }

        LabelFamilyInfo allPartsFamilyName = new LabelFamilyInfo()
        {
            Name = "PartSelectionPage_AllParts".Localize()
        };
        // Inserted last at index 0, so the all-parts entry heads the list ahead of the appended
        // Recent, Custom and Loaded entries.
        labelFamilies.Insert(0, allPartsFamilyName);

        // Assigning through the property raises change notification once the list is complete.
        LabelFamilies = labelFamilies;
    }
    #endregion
}
