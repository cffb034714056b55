/*
 * Provides app-wide static helpers and cached data for a label design app. Parts, printer and
 * label-length databases are loaded lazily from embedded or platform-supplied streams, and user
 * custom parts from a local XML file are merged into the built-in parts database. Files received
 * by email are routed by file type to an editor, the font cache or custom part import. Other
 * members cover connectivity, sharing, Bluetooth access, popups and startup of culture, data
 * binding and fonts. Services are resolved from the DI container and cached in static fields.
 * PartsDatabaseResourceStream and PrinterDataResourceStream must be assigned before the first
 * database read.
 */
using CloudFileProvider.ServiceProxy;
using BelneNor.Controls;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Navigation;
using BelneNor.PartialViews;
using BelneNor.PlatformDependencies;
using BelneNor.PlatformDependencies.Analytics;
using BelneNor.Pages;
using BelneNor.Pages.Settings;
using BelneNor.Resources.Translations;
using BelneNor.Services;
using BelneNor.ViewModels;
using PE.Fonts;
using PE.PrinterServices;
using PE.UDF.Exceptions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SyranexWebAPI.Models;
using PE.Renderers;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printing;
using CymeNia.PrinterSpecificInfo;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.DataValidation;
using AbstractColor = CymeNia.LabelPartsDB.AbstractColor;
using PE.LabelProperties;
using PE.Printing;
using CloudFileProvider.ServiceProxy.RequestObjects;
using Microsoft.Maui.Graphics;
using PE.UDF;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AsyncAwaitBestPractices;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Text;
using Font = Microsoft.Maui.Graphics.Font;
using FontFile = PE.Fonts.FontFile;

#nullable restore

namespace BelneNor
{
    /// <summary>
    /// Every member is static, so the cached databases, service references, discovered printers and
    /// the ForceGetPartsDb flag are shared by all callers and threads for the life of the process.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Dots per inch of the device-independent units that text is measured and fitted in.
        /// </summary>
        public const double DPI = 96;

        /// <summary>
        /// The post-print accessory values a printer reports.
        /// </summary>
        public static class CutterAccessoryType
        {
            public const int SmartCutV1 = 0;
        }

        /// <summary>
        /// Guards the merge of custom parts into the built-in parts list in GetPartsDb, so
        /// concurrent callers don't both run the merge and add the same parts.
        /// </summary>
        static readonly object _partsDbLoadLock = new object();
        /// <summary>
        /// Replaced by a fresh Lazy as long as its value hasn't been created. Once GetPartsDb reads
        /// Value, this instance is kept, and custom parts are merged into its Parts list in place.
        /// </summary>
        private static Lazy<PartsDatabase> _partsDb;
        /// <summary>
        /// Built once from the embedded CSV on the first GetM710PartsMap call; only the null check
        /// guards it.
        /// </summary>
        private static Lazy<Dictionary<string, string>> _m710PartsMap;
        /// <summary>
        /// Created together with a single Load call in GetPrinterSpecificDb; later calls return the
        /// same loaded instance.
        /// </summary>
        private static Lazy<PrinterSpecificInfoDataBase> _printerSpecificDb;
        private static Lazy<LabelLengthsDatabase> _labelLengthsDb;
        /// <summary>
        /// Plain cache filled from the embedded JSON on the first GetAppCategories call; it stays
        /// null until then.
        /// </summary>
        private static AppCategories _appCategories;
        
        /// <summary>
        /// Collects every Bluetooth printer that CheckForPairedPrinters has offered. Nothing in
        /// this class removes entries, so a printer is added to this list at most once per process.
        /// </summary>
        private static readonly ObservableCollection<PrinterInformation> _previouslyDiscoveredPrinters = new ObservableCollection<PrinterInformation>();

        /// <summary>
        /// One shared client serves every connectivity check instead of creating a new client per
        /// call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Manifest resource names are the assembly name followed by the folder path joined with
        /// dots, so these strings must match where the files are embedded.
        /// </summary>
        private static readonly string _m710PartsMapResourceName = $"{AppConstants.AssemblyName}.Data.M710PartsMap.csv";
        private static readonly string _customPartsDatabaseResourceName = $"{AppConstants.AssemblyName}.Data.CustomParts.xml";
        private static readonly string _dataAdaptersResourceName = $"{AppConstants.AssemblyName}.Data.DataAdapters.xml";
        private static readonly string _appsJsonDataResourceName = $"{AppConstants.AssemblyName}.Data.SupportedAppsData.json";
        private static readonly string _openSourcePartners = $"{AppConstants.AssemblyName}.Data.OpenSourcePartners.xml";
        /// <summary>
        /// Starts true so the first GetPartsDb call merges custom parts even when the parts file
        /// already reports loaded. AddUnknownPartAsCustom sets it again to force a fresh merge.
        /// </summary>
        public static bool ForceGetPartsDb = true;
        
        public static string EmailFilename;

        /// <summary>
        /// Service references below are resolved from the container on first access and then
        /// reused.
        /// </summary>
        private static IWifiPrinterServices _wifiPrinterServices;
        private static IBluetoothPrinterServices _bluetoothPrinterServices;
        private static IAnalytics _analytics;
        private static string _assemblyName;

        public static bool IgnoreBLEDiscovery;

        /// <summary>
        /// DebuggerStepThrough lets the debugger step over this one-line forward to the container.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static TService GetInstance<TService>() where TService : class => DI.Container.GetInstance<TService>();
        
        /// <summary>
        /// Constant false, so LogAppInfo always writes the plain prefix.
        /// </summary>
        public static bool IsBaidu => false;
        
        public static CustomNavigation CustomNavigation { get; set; }
        
        /// <summary>
        /// Takes the first registered IPrinterServices that also implements IWifiPrinterServices. A
        /// null result is not cached, so the container is searched again on each access until such
        /// a service exists.
        /// </summary>
        public static IWifiPrinterServices WifiPrinterServices => _wifiPrinterServices ?? (_wifiPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<IWifiPrinterServices>().FirstOrDefault());

        /// <summary>
        /// Same lookup for Bluetooth. The null-conditional chain yields null instead of throwing
        /// when the container or its result is null, and a null result is searched again on the
        /// next access.
        /// </summary>
        public static IBluetoothPrinterServices BluetoothPrinterServices => _bluetoothPrinterServices ?? (_bluetoothPrinterServices = DI.Container?.GetAllInstances<IPrinterServices>()?.OfType<IBluetoothPrinterServices>()?.FirstOrDefault());

        public static IAnalytics Analytics => _analytics ?? (_analytics = DI.Container.GetInstance<IAnalytics>());

        /// <summary>
        /// AssemblyQualifiedName has the form "Namespace.Common, AsmName, Version=…, Culture=…,
        /// PublicKeyToken=…". Splitting on commas and taking index 1 gives "AsmName" once the
        /// spaces are trimmed.
        /// </summary>
        public static string AssemblyName => _assemblyName ?? (_assemblyName = typeof(Common).AssemblyQualifiedName.Split(',')[1].Trim());
        public static bool IsSleeping { get; set; }
        public static bool IsPrinting { get; set; }
        /// <summary>
        /// For initial launch. Subsequent launches update the "IsLite" app setting.
        /// </summary>
        public static bool IsELMLite { get; set; }

        /// <summary>
        /// Delegate for getting filepath for PartsDatabase.xml data (for different platforms).
        /// </summary>
        public static Func<Stream> PartsDatabaseResourceStream { get; set; }
        /// <summary>
        /// Delegate for getting filepath for Printers.xml data (for different platforms).
        /// </summary>
        public static Func<Stream> PrinterDataResourceStream { get; set; }

        /// <summary>
        /// Determines if voice search icon should be visible. Used in testing script to bypass icon.
        /// </summary>
        public static bool ShouldVoiceIconBeVisible
        {
            // True only when the selected language is named "English" and the current culture name
            // starts with "en". For example, "English" with "en-GB" gives true, while "English"
            // with "fr-FR" gives false.
            get
            {
                // Any exception, such as a null SelectedLanguage, is logged and hides the icon
                // rather than failing the binding that reads this property.
                try
                {
                    return AppSettings.SelectedLanguage.Name.Equals("English") && CultureInfo.CurrentCulture.Name.StartsWith("en");
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(typeof(AppCommon), ex, "Error determining whether to show voice icon.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Imports a file handed to the app, either as an attachment stream or, when attachment is
        /// null, as a path already on disk. It copies the stream into the app's folders and then
        /// opens, installs or imports the file according to its type family.
        /// </summary>
        public static async Task LoadFromEmail(Stream attachment, string filename)
        {
            try
            {
                // The using declaration disposes the super event at the end of the try block, so
                // the event spans the whole load, including navigation.
                using var superEvent = AnalyticsHelper.StartSuperEvent("LoadFileActionSuperEvent");
                bool fileOpened = false;

                // A blank name throws here and lands in the catch below, which shows the same
                // email error alert as an unknown type.
                if (string.IsNullOrWhiteSpace(filename))
                {
                    throw new ArgumentNullException();
                }

                // Lower-casing the extension makes mixed-case names map to the same type family.
                string ext = Path.GetExtension(filename).ToLower();
                var type = FileTypeHelper.FileExtensionToFileTypeFamily(ext);
                // Unknown types stop here: the user is alerted, the stream is closed and the error
                // is logged, and nothing is copied or opened.
                if (type == FileTypeFamilies.Unknown)
                {
                    ProxyLogger.Instance.Error(ext + ":an error occurred while opening file from email");
                    await CustomNavigation?.NavigationStack?.LastOrDefault()?.DisplayAlert(StringExtensions.Localize("EmailFileErrorTitle"), StringExtensions.Localize("EmailFileErrorMessage"), StringExtensions.Localize("OK"));
                    if (attachment != null)
                    {
                        attachment.Close();
                    }

                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        if (!string.IsNullOrEmpty(filename))
                        {
                            Analytics?.LogEvent("Error", "Error Loading from Email",
                                Path.GetExtension(filename));
                        }
                    });
                    return;
                }

                var localFileService = GetInstance<ILocalFileService>();

                string fullFilePath;

                if (attachment != null)
                {
                    // Fonts are stored in the font directory, which InitializeAppWithPermissions
                    // scans at startup. Path.GetFileName drops any directory part of the incoming
                    // name so the file lands directly in the chosen folder.
                    string directory = type == FileTypeFamilies.Font ? AppSettings.ApplicationFontDirectoryPath : AppSettings.ApplicationUserFilesDirectoryPath;
                    fullFilePath = Path.Combine(directory, Path.GetFileName(filename));

                    var exists = await localFileService.FileExists(new PathRequest { Path = fullFilePath });

                    // Only existing label or template files get a new name. Other existing files
                    // at this path, such as fonts, are overwritten because File.Create truncates
                    // an existing file.
                    if (exists)
                    {
                        var existingType = FileTypeHelper.FileExtensionToFileTypeFamily(Path.GetExtension(fullFilePath));
                        if (existingType == FileTypeFamilies.LabelOrTemplate || existingType == FileTypeFamilies.Template)
                        {
                            // If the file exists, add a number to the filename until we get a unique one.
                            string uniqueName = await GetUniqueNewFilename(Path.GetFileNameWithoutExtension(fullFilePath), Path.GetExtension(fullFilePath));
                            // The renamed file goes into the user files directory, which is the
                            // same directory GetUniqueNewFilename probes. For example, an existing
                            // "Panel.x" becomes "Panel 1.x", or the next free number.
                            fullFilePath = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, uniqueName);
                        }
                    }

                    // Copies from the stream's current position to its end into the new file.
                    using (var destStream = File.Create(fullFilePath))
                        attachment.CopyTo(destStream);

                    // The stream is closed here after a successful copy; the catch block closes it
                    // if anything fails earlier.
                    attachment.Close();
                    attachment.Dispose();
                }
                else
                {
                    // Without a stream, filename is treated as the full path of an existing file
                    // and is opened where it is.
                    fullFilePath = filename;  // Inside downloads folder or other folder
                }

                // Templates open as labels only in the full app. In lite mode a template file
                // fails this test, fails the font test, and reaches the import-message branch
                // because IsELMLite is true.
                if (type == FileTypeFamilies.LabelOrTemplate || (!IsELMLite && type == FileTypeFamilies.Template))
                {
                    // Lite mode simply returns to the root page. Otherwise any open editor is
                    // closed through OnClose before popping back to HomePage, so the new label is
                    // not stacked on top of an old editor.
                    if (IsELMLite)
                    {
                        await CustomNavigation.PopToRootAsync();
                    }
                    else
                    {
                        var page = CustomNavigation.NavigationStack.FirstOrDefault(p => p.GetType() == typeof(EditorPage)) as EditorPage;
                        if (page != null)
                        {
                            await page.OnClose();
                        }
                        await CustomNavigation.PopToPageAsync(typeof(HomePage));
                    }

                    (LabelDesignFile label, string filepath) = await OpenFileHelper.OpenFile(localFileService, fullFilePath);

                    // The label's ApplicationType picks the page that hosts it; types other than
                    // pipemarker and safety use the general editor.
                    if (label.ApplicationType == AppType.UsPipemarker)
                    {
                        var pipemarkerListPage = new PipemarkerListPage();
                        // The page is pushed before OpenLabel runs, so it is already on screen
                        // while the label loads. In the code shown, only this route records
                        // LastOpenedLabelPath.
                        await CustomNavigation.PushAsync(pipemarkerListPage);
                        await pipemarkerListPage.OpenLabel(label, filepath, OpenFromLocation.FromEmail, localFileService);
                        AppSettings.LastOpenedLabelPath = filepath;
                        pipemarkerListPage = null;
                    }
                    else if (label.ApplicationType == AppType.Safety)
                    {
                        var safetyPage = new SafetyEditorPage();
                        await CustomNavigation.PushAsync(safetyPage);
                        // OpenLabel on the safety page is called without awaiting it.
                        safetyPage.OpenLabel(label, filepath);
                        safetyPage = null;
                    }
                    else
                    {
                        // The editor is told not to load printer information on appearing; the
                        // helper either navigates to the editor or prompts at print time.
                        await new EditorPage(localFileService) { LoadPrinterInfoOnAppearing = false }.NavigateToEditorPageOrPromptAtPrint(label, filepath, OpenFromLocation.FromEmail);
                    }

                    // Setting fileOpened is what makes the analytics block at the end log a
                    // successful open.
                    fileOpened = true;
                    label = null;
                    filepath = null;
                }
                else if (FileTypeHelper.FileExtensionToFileTypeFamily(Path.GetExtension(fullFilePath)) == FileTypeFamilies.Font)
                {
                    // Only Path is set here; HydrateFontFileFromPath fills in the rest from the
                    // file. Adding it to the cache makes the font usable right away without a
                    // restart.
                    var familyName = new FontFile { Path = fullFilePath };
                    await GetInstance<IFontServices>().HydrateFontFileFromPath(familyName);
                    FontMapper.AddFontToFontCache(familyName);

                    // Reuses the import title and message strings, formatted with the file name.
                    await (CustomNavigation?.DisplayAlertMessage(StringExtensions.Localize("CSVImportTitle"), string.Format(StringExtensions.Localize("CSVImportMessage"), Path.GetFileName(fullFilePath))));

                    //if the commands are in the nav stack, refresh the lists of installed fonts
                    if (CustomNavigation != null)
                    {
                        // Any FontControlPage already in the stack refreshes its installed font
                        // list so the new font appears there.
                        if (CustomNavigation.NavigationStack.Any(page => page is FontControlPage))
                        {
                            var page = (FontControlPage)CustomNavigation.NavigationStack.FirstOrDefault(page => page is FontControlPage);
                            page?.RefreshInstalledFonts();
                        }
                    }

                    fileOpened = true;
                    familyName = null;
                }
                else if (IsELMLite || !CustomPartViewModel.CheckIfSyranexPartsFile(fullFilePath))
                {
                    await (CustomNavigation?.DisplayAlertMessage(StringExtensions.Localize("CSVImportTitle"), string.Format(StringExtensions.Localize("CSVImportMessage"), Path.GetFileName(fullFilePath))));
                    fileOpened = true;
                }
                else
                {
                    // Recognised parts files are read into a new view model through the local file
                    // service stream.
                    var newPartViewModel = new CustomPartViewModel();
                    newPartViewModel.CurrentTitle = StringExtensions.Localize("SettingsPage_CustomSupplies");

                    using (var s = await localFileService.OpenFile(new PathRequest { Path = fullFilePath }))
                        await newPartViewModel.AddLocalPartsFile(s);

                    // Pushes a custom supplies page only if none is open. Otherwise the open page
                    // receives the new view model, so no second settings page is stacked.
                    if (CustomNavigation != null && !CustomNavigation.NavigationStack.Any(page => page is CustomPartSettingsPage))
                    {
                        var customPartSettingsPage = new CustomPartSettingsPage(newPartViewModel);
                        await CustomNavigation.PushAsync(customPartSettingsPage);
                    }
                    else
                    {
                        if (CustomNavigation != null)
                        {
                            var partSettingsPage = (CustomPartSettingsPage)CustomNavigation.NavigationStack.FirstOrDefault(page => page is CustomPartSettingsPage);
                            partSettingsPage?.UpdateViewModel(newPartViewModel);
                        }
                    }

                    fileOpened = true;
                    newPartViewModel = null;
                }

                // Success analytics record the lower-cased extension, and only when one of the
                // branches above set fileOpened.
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    if (fileOpened)
                    {
                        var action = "Opened from Email";
                        var label = "Type: " + ext + ", Source: Email";
                        Analytics?.LogEvent("Files", action, label);
                    }
                });
                fullFilePath = null;
                localFileService = null;
            }
            catch (Exception ex)
            {
                // The catch closes the stream but does not rethrow, so callers never see the
                // exception; the user sees the generic email error alert.
                ProxyLogger.Instance.Error(typeof(Common), ex, "an error occurred while opening file from email");
                await CustomNavigation?.NavigationStack?.LastOrDefault()?.DisplayAlert(StringExtensions.Localize("EmailFileErrorTitle"), StringExtensions.Localize("EmailFileErrorMessage"), StringExtensions.Localize("OK"));
                if (attachment != null)
                {
                    attachment.Close();
                }
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    if (!string.IsNullOrEmpty(filename))
                    {
                        Analytics?.LogEvent("Error", "Error Loading from Email",
                            Path.GetExtension(filename));
                    }
                });
            }
        }

        /// <summary>
        /// Loads the embedded XML on every call without caching; XDocument.Load reads the whole
        /// stream before it is disposed.
        /// </summary>
        public static XDocument OpenSourcePartnersReader()
        {
            using (Stream stream = typeof(Common).GetTypeInfo().Assembly.GetManifestResourceStream(_openSourcePartners))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Gets part family suitable for being displayed to the user, localized.
        /// </summary>
        /// <returns>Localized part family display name.</returns>
        public static string PartFamilyDisplayNameLocalized(Guid id)
        {
            // Checks the five known family ids in turn and returns the localized name of the one
            // that matches.
            if (id == LabelFamilyInfo.ContinuousPartFamilyId)
            {
                return "PartFamily_Continuous".Localize();
            }

            if (id == LabelFamilyInfo.DieCutPartFamilyId)
            {
                return "PartFamily_DieCut".Localize();
            }

            if (id == LabelFamilyInfo.OneSidedSleevePartFamilyId)
            {
                return "PartFamily_OneSidedSleeve".Localize();
            }

            if (id == LabelFamilyInfo.TerminalBlockPartFamilyId)
            {
                return "PartFamily_TerminalBlock".Localize();
            }

            if (id == LabelFamilyInfo.TwoSidedSleevePartFamilyId)
            {
                return "PartFamily_TwoSidedSleeve".Localize();
            }

            // An id matching none of the five families yields an empty string rather than a key or
            // an exception.
            return string.Empty;
        }

        /// <summary>
        /// Lazy loads parts database.
        /// </summary>
        /// <returns>Database of Syranex part info.</returns>
        public static PartsDatabase GetPartsDb()
        {
            // For no null reference exceptions, force getting parts DB if it's null.
            if (_partsDb == null || !_partsDb.IsValueCreated)
            {
                // While no value has been created, a new Lazy replaces the old one. The lock block
                // below reads Value straight away, so in practice only the first call builds the
                // database.
                _partsDb = new Lazy<PartsDatabase>(() =>
                {
                    var partsDb = new PartsDatabase();

                    using (Stream stream = PartsDatabaseResourceStream()) // Open resource stream.
                    {
                        // The factory reads the optimized records from the platform stream, and
                        // the using block disposes that stream afterwards.
                        partsDb.ReadOptimizedPartsDbRecords(stream);
                        return partsDb;
                    }
                });
            }

            // The merge runs when the parts file isn't loaded or a reload was forced; otherwise
            // the lock is taken only to test the condition.
            lock (_partsDbLoadLock)
            {
                // This will force loading parts db on app startup if db is not loaded or loading is forced.
                if (!_partsDb.Value.IsPartsFileLoaded || ForceGetPartsDb)
                {
                    // The flag is cleared before GetCustomPartsDb runs because that method calls
                    // GetPartsDb again when its color or printer type lists are empty. The lock is
                    // re-entrant on the same thread, so that nested call enters, and the cleared
                    // flag keeps it from merging again for this reason.
                    ForceGetPartsDb = false;

                    // Load custom parts.
                    foreach (var part in GetCustomPartsDb()?.Parts ?? Enumerable.Empty<LabelPartInfo>())
                    {
                        // Determine if part with Y-number already exists. Skip if exists.
                        if (_partsDb.Value.Parts.Any(p => p.DefaultYNumber == part.DefaultYNumber))
                        {
                            // Parts are matched on DefaultYNumber, and a built-in part keeps
                            // precedence over a custom part with the same number. Parts merged on
                            // an earlier pass are skipped, so a forced re-merge adds only the new
                            // ones.
                            continue;
                        }

                        _partsDb.Value.Parts.Add(part);
                    }

                    // Cached per-app part lists are built from this database, so they are
                    // invalidated to pick up the parts just added.
                    AppDefaultsPartsFilter.InvalidateCachedPartsLists();
                }
            }
            return _partsDb.Value;
        }

        /// <summary>
        /// Loads a dictionary of new M710 parts numbers mapped to old M710 parts numbers
        /// </summary>
        /// <returns>Dictionary of new parts to old M710 printer parts</returns>
        public static Dictionary<string, string> GetM710PartsMap()
        {
            // Only a null check guards creation; the Lazy then builds the map once on the first
            // Value read.
            if (_m710PartsMap == null)
            {
                _m710PartsMap = new Lazy<Dictionary<string, string>>(() =>
                {
                    using (Stream stream = typeof(Common).GetTypeInfo().Assembly.GetManifestResourceStream(_m710PartsMapResourceName))
                    {
                        var m710PartsMap = new Dictionary<string, string>();
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            while (!reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                // Lines containing "Old" are skipped as the header row; any data
                                // line containing that text would be skipped too. The property
                                // pattern rejects null lines.
                                if (line is { } && !line.Contains("Old"))
                                {
                                    // Column 0 is the key and column 3 the value; for example,
                                    // "A,B,C,D" maps "A" to "D", and a row whose fourth field is
                                    // empty is skipped. A row with fewer than four fields or a
                                    // repeated key throws inside the factory, and Lazy then
                                    // rethrows that same exception on every later Value read.
                                    var values = line.Split(',');
                                    if (values[3].Length > 0)
                                        m710PartsMap.Add(values[0], values[3]);
                                }
                            }
                        }
                        return m710PartsMap;
                    }

                });
            }

            return _m710PartsMap.Value;
        }

        /// <summary>
        /// Checks to see if a part in the printer has been upgraded to a new part number
        /// </summary>
        /// <param name="labelPartYNumber"></param>
        /// <param name="partInPrinterYNumber"></param>
        /// <returns>A boolean indicating whether the part in the printer is the correct new part based on conversion mapping</returns>
        public static bool IsPartMismatchWithNewYNumber(string labelPartYNumber, string partInPrinterYNumber)
        {
            // Returns false only when the label's number maps to a replacement that matches the
            // printer's part. Both numbers come without the "Y" prefix, which is added here
            // because map keys and values carry it.
            TapeColor tapeColor;
            bool isMismatch = true;
            // A label number missing from the map leaves isMismatch true, so any part not in the
            // map counts as a mismatch.
            if (GetM710PartsMap().TryGetValue("Y" + labelPartYNumber, out var newYNumber))
            {
                // For example, label "1234" maps to "Y5678"; printer part "5678" gives "Y5678" and
                // no mismatch, while printer part "9999" goes on to the colour check below.
                isMismatch = newYNumber != "Y" + partInPrinterYNumber;
                if (isMismatch)
                {
                    // Second chance: the printer's part still counts as a match when the
                    // replacement part lists a related part with the same number and the same tape
                    // colour as the printer's tape.
                    tapeColor = GetPartsDb().GetTapeColorByYNumber(partInPrinterYNumber);
                    // Replace removes every "Y" in the string, not only the leading one.
                    var part = GetPartsDb().GetLabelPartByYNumber(newYNumber.Replace("Y", ""));
                    if (part != null && tapeColor != null)
                    {
                        isMismatch = !part.RelatedParts.Any(p => p.Color.Color == tapeColor.Color &&
                                                                         p.YNumber == partInPrinterYNumber);
                    }
                }
            }
            return isMismatch;
        }

        public static PrinterSpecificInfoDataBase GetPrinterSpecificDb()
        {
            // Load is called right after the Lazy is created, which also forces its factory to
            // run. Later calls find IsValueCreated true and return the loaded instance.
            if (_printerSpecificDb == null || !_printerSpecificDb.IsValueCreated)
            {
                _printerSpecificDb = new Lazy<PrinterSpecificInfoDataBase>(() =>
                {
                    var assembly = typeof(Common).GetTypeInfo().Assembly;
                    var document = new XmlDocument();
                    // Each call to the platform delegate opens a new stream, which is disposed
                    // once the XML document is loaded.
                    using (Stream stream = PrinterDataResourceStream())
                    {
                        document.Load(stream);
                        return new PrinterSpecificInfoDataBase(document);
                    }
                });
                _printerSpecificDb.Value.Load();
            }
            return _printerSpecificDb.Value;
        }

        /// <summary>
        /// Builds a new custom parts database from the data directory on each call, so changes must
        /// be written back with SaveCustomPartsDb. Returns null if the file can't be read or
        /// parsed.
        /// </summary>
        internal static PartsDatabase GetCustomPartsDb()
        {
            PartsDatabase customPartsDb;
            var partsDatabaseFile = Path.Combine(AppSettings.DataDirectoryPath, AppConstants.CustomPartsFile);

            var localFileService = GetInstance<ILocalFileService>();
            // Create file in local application data if not exists.
            if (!localFileService.FileExistsNonAsync(partsDatabaseFile))
            {
                // On first use the embedded default file is copied into the data directory;
                // rewinding to position 0 makes the save start from the beginning of the stream.
                using (Stream stream = typeof(Common).GetTypeInfo().Assembly.GetManifestResourceStream(_customPartsDatabaseResourceName))
                {
                    stream.Position = 0;

                    localFileService.SaveFile(partsDatabaseFile, stream);
                }
            }

            // Read parts from file.
            try
            {
                // .Result blocks the calling thread until the asynchronous open completes.
                using (var stream = localFileService.OpenFile(new PathRequest {Path = partsDatabaseFile}).Result)
                {
                    customPartsDb = new PartsDatabase(XDocument.Load(stream));
                    customPartsDb.Load(true);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(Common), ex, "Error loading Custom Parts file.");
                return null;
            }

            // If some of the printer type / tape color / ribbon color entries are empty, populate using built in partsDB
            if (customPartsDb.TapeColors.Count == 0)
            {
                // Each empty list in the custom file is filled item by item from the built-in
                // database with the objects Clone() returns. Calling GetPartsDb here is the
                // re-entry that GetPartsDb allows for.
                foreach (var tapeColor in GetPartsDb().TapeColors)
                {
                    customPartsDb.TapeColors.Add((TapeColor)tapeColor.Clone());
                }
            }

            if (customPartsDb.RibbonColors.Count == 0)
            {
                foreach (var ribbonColor in GetPartsDb().RibbonColors)
                {
                    customPartsDb.RibbonColors.Add((RibbonColor)ribbonColor.Clone());
                }
            }

            if (customPartsDb.PrinterTypes.Count == 0)
            {
                foreach (var printTypes in GetPartsDb().PrinterTypes)
                {
                    customPartsDb.PrinterTypes.Add((PrinterTypeInfo)printTypes.Clone());
                }
            }

            // Validate data for non-empty tape color.
            foreach (LabelPartInfo part in customPartsDb.Parts)
            {
                foreach (var relatedPart in part.RelatedParts)
                {
                    // A related part with no colour gets one with alpha, red, green and blue all
                    // 255, which is opaque white, so later colour comparisons don't hit a null.
                    if (relatedPart.Color == null)
                    {
                        relatedPart.Color = new TapeColor();
                        relatedPart.Color.Color = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                    }
                }
            }

            return customPartsDb;
        }

        /// <summary>
        /// Adds an auto-detected part to the custom file and then forces a merge into the built-in
        /// database, so the part can be looked up right away. The merge still skips it if its
        /// DefaultYNumber already exists there.
        /// </summary>
        internal static void AddUnknownPartAsCustom(LabelPartInfo unknownPartInfo)
        {
            // Validate data for non-empty tape color.
            foreach (var relatedPart in unknownPartInfo.RelatedParts)
            {
                if (relatedPart.Color == null)
                {
                    relatedPart.Color = new TapeColor();
                    relatedPart.Color.Color = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                }
            }

            PartsDatabase customDb = GetCustomPartsDb();
            customDb.Parts.Add(unknownPartInfo);
            SaveCustomPartsDb(customDb);
            // With the flag set, the GetPartsDb call below re-runs the merge and logs the
            // analytics event afterwards.
            ForceGetPartsDb = true;

            GetPartsDb();

            AnalyticsHelper.TryLogAnalytics(() => Analytics?.LogEvent("Parts", "Custom Supply Added", "Custom_Supply_Added_Auto_Detect"));
        }

        /// <summary>
        /// Serialises into memory first, so a failure while serialising happens before the existing
        /// file is deleted. Errors are logged and swallowed, and the caller gets no signal that the
        /// save failed.
        /// </summary>
        internal static void SaveCustomPartsDb(PartsDatabase customDb)
        {
            try
            {
                using Stream partsDbStream = new MemoryStream();
                customDb.SaveToStream(partsDbStream);

                var partsDatabaseFile = Path.Combine(AppSettings.DataDirectoryPath, AppConstants.CustomPartsFile);

                var localFileService = DI.Container.GetInstance<ILocalFileService>();

                // The old file is deleted and then written again from the in-memory copy.
                localFileService.DeleteFile(partsDatabaseFile);
                localFileService.SaveFile(partsDatabaseFile, partsDbStream);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(Common), ex, "Error writing Custom Parts file.");
            }
        }

        public static LabelLengthsDatabase GetLabelLengthsDb()
        {
            if (_labelLengthsDb == null || !_labelLengthsDb.IsValueCreated)
            {
                // Reads a fresh stream from the same PrinterDataResourceStream delegate that the
                // printer-specific database uses, and disposes it after loading.
                _labelLengthsDb = new Lazy<LabelLengthsDatabase>(() =>
                {
                    var assembly = typeof(Common).GetTypeInfo().Assembly;
                    using (Stream stream = PrinterDataResourceStream())
                    {
                        var reader = XDocument.Load(stream);
                        // Read file.
                        var labelLengthsDb = new LabelLengthsDatabase();
                        labelLengthsDb.Load(reader);
                        return labelLengthsDb;
                    }
                });
            }
            return _labelLengthsDb.Value;
        }

        public static AppCategories GetAppCategories()
        {
            if (_appCategories == null)
            {
                // The whole JSON resource is read into a string and parsed once; later calls
                // return the cached object.
                using(StreamReader reader = new StreamReader(typeof(Common).GetTypeInfo().Assembly.GetManifestResourceStream(_appsJsonDataResourceName)))
                {
                    _appCategories = AppCategories.FromJson(reader.ReadToEnd());
                }
            }

            return _appCategories;
        }

        /// <summary>
        /// Gets AppTypes of the Preset families that the user has selected.
        /// Returns all AppTypes if "All" category selected and returns all custom presets if user has selected "Custom Presets" group
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<AppData> GetSelectedAppPresets()
        {
            // There are three cases. Custom presets follow the order of the saved names, and an
            // app found in several categories appears once per category. "All" concatenates every
            // category without removing duplicates. Any other id returns that category joined with
            // the required category.
            if (AppSettings.SelectedPresetCategoryId == AppResource.Preset_CustomPresets)
            {
                // Get all presets from every category
                var allApps = GetAppCategories().AppCategoriesList.SelectMany(c => c.AppsData);
                // Get all custom presets based on saved preset ids
                return AppSettings.HomepageCustomGalleryItemNames.SelectMany(name => allApps.Where(app => app.AppTypeId == name));
            }
            else if (AppSettings.SelectedPresetCategoryId == AppResource.Preset_All)
            {
                return GetAppCategories().AppCategoriesList.SelectMany(c => c.AppsData);
            }

            // A null category id falls back to the data-comm category. Union drops apps that
            // appear in both lists, and First throws if either category id is missing.
            string selectedCategory = AppSettings.SelectedPresetCategoryId ?? "categoryDataComm";
            return GetAppCategories().AppCategoriesList.First(cat => cat.Id == selectedCategory).AppsData.Union(GetAppCategories().AppCategoriesList.First(cat => cat.Id == "categoryRequired").AppsData);
        }

        /// <summary>
        /// Navigates to file browser for getting project files using cloud services.
        /// </summary>
        /// <param name="fileSelectedAction"> The action to take when a file is selected. </param>
        public static async Task NavigateToCloudFileBrowser(FileTypeFamilies fileType, Func<FileModel, Task> fileSelectedAction, ICloudFileService cloudFileService)
        {
            var nav = CustomNavigation;
            // At most one file browser is kept in the stack; if one is already open, the call does
            // nothing.
            var otherCloudBrowserExists = nav.NavigationStack.OfType<FileBrowserPage>().Any();
            if (otherCloudBrowserExists)
            {
                return;
            }

            var fileBrowserPage = new FileBrowserPage(new FileBrowserViewModel(cloudFileService, fileType, fileSelectedAction));
            await nav.PushAsync(fileBrowserPage);
        }

        /// <summary>
        /// Returns true if either of two public sites answers a HEAD request with a success status.
        /// Any exception, such as a DNS failure or a timeout, simply counts as no connection.
        /// </summary>
        public static async Task<bool> ConnectedToInternet()
        {
            bool connectionWorking = false;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Head, new Uri(@"https://www.microsoft.com"));
                // Code after this await runs without the captured synchronization context; nothing
                // later in the method touches the UI.
                var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                connectionWorking = response.IsSuccessStatusCode;
            }
            catch
            {
                // Do nothing, because exception is expected.
                // This is likely a result of incorrect DNS resolution.
            }

            // The second site is tried only when the first request threw or returned a non-success
            // status.
            if (!connectionWorking)
            {
                try
                {
                    // If Microsoft site is not accessible at some point in the future, then get an alternative site.
                    var request = new HttpRequestMessage(HttpMethod.Head, new Uri(@"https://www.labelmaker.example"));
                    var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                    _ = connectionWorking = response.IsSuccessStatusCode;
                }
                catch
                {
                    // Do nothing, because exception is expected.
                    // This is likely a result of incorrect DNS resolution.
                }
            }

            return connectionWorking;
        }
        
        /// <summary>
        ///Gets a unique new file name for a file as a string based off of the file's directory path, the new file's name prefix and the new file's extension
        /// </summary>
        /// <param name="defaultNewFilenamePrefix"></param>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public static async Task<string> GetUniqueNewFilename(string defaultNewFilenamePrefix, string fileExtension)
        {
            // Numbering starts at 1 and always appends a number, even when the bare prefix is
            // free. For example, "Label" with ".x" gives "Label 1.x", or "Label 2.x" if that
            // exists. Only the user files directory is checked.
            var filenameNumber = 1;
            string directoryPath = AppSettings.ApplicationUserFilesDirectoryPath;

            var fileService = GetInstance<ILocalFileService>();

            string filename;
            // The loop has no upper bound and stops at the first number whose file does not exist.
            while (true)
            {
                filename = $"{defaultNewFilenamePrefix} {filenameNumber}{fileExtension}";
                if (!await fileService.FileExists(new PathRequest { Path = Path.Combine(directoryPath, filename) }))
                {
                    break;
                }

                filenameNumber++;
            }

            return filename;
        }

        /// <summary>
        /// Gets the part from the PartsDB by name and yNumber when you do not know if the tag exists somewhere in the PartsDB yet. First, tries by Name, then by YNumber
        /// </summary>
        /// <param name="partName"></param>
        /// <param name="yNumber"></param>
        /// <returns></returns>
        public static LabelPartInfo GetPartFromPartsDbByNameAndYNumber(string partName, string yNumber)
        {
            // A name match takes precedence; the Y-number is used only when the name is empty or
            // finds nothing.
            LabelPartInfo foundPart = null;
            if (!string.IsNullOrEmpty(partName))
            {
                foundPart = GetPartsDb().GetLabelPartByName(partName);
            }

            if (foundPart == null && !string.IsNullOrEmpty(yNumber))
            {
                foundPart = GetPartsDb().GetLabelPartByYNumber(yNumber);
            }

            return foundPart;
        }

        /// <summary>
        /// Sets the default part and ribbon for each app based on the part and ribbon in the printer/tape
        /// </summary>
        public static void SetSelectedPrinterPartAndRibbonAsDefaultForSupportedApps()
        {
            // Uses the part last discovered in the selected printer and does nothing when none is
            // known.
            var printerInformation = AppSettings.SelectedPrinterInformation;
            var partInPrinter =
               PrinterConnectionHelper.GetLastDiscoveredPartInPrinter(printerInformation);
            if(partInPrinter == null)
            {
                return;
            }

            // Template and pipemarker apps are left out; every other AppType value is checked.
            var appTypeList = Enum.GetValues(typeof(AppType)).Cast<AppType>().Where(a => a != AppType.Template && a != AppType.UsPipemarker);
            foreach (var appType in appTypeList)
            {
                try
                {
                    var appSettings = AppSettings.GetAppDefaultSettings(appType, partInPrinter.DefaultYNumber);
                    var allSupportedPartsForApp = AppDefaultsPartsFilter.GetAppDefaultsParts(appType);
                    // The part counts as supported when a part with the same name, compared
                    // case-insensitively, survives the app's extra family filtering.
                    var isPartSupportedForApp = appSettings.ExtraFamilyFiltering(allSupportedPartsForApp)
                       .Any(p => p.Name.Equals(partInPrinter.Name, StringComparison.OrdinalIgnoreCase));
                    if (isPartSupportedForApp)
                    {
                        // In the code shown, the work done per app is to record the part's
                        // Y-number as a recent part for that app.
                        RecentPartsPerAppManager.AddRecentPartForApp(appType, partInPrinter.DefaultYNumber);
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one app is logged and the loop carries on with the next app.
                    ProxyLogger.Instance.Error(typeof(Common), ex, "Error when setting part and ribbon for supported apps.");
                }
            }
        }

        /// <summary>
        /// Logs the app version and default device settings on app startup
        /// </summary>
        public static void LogAppInfo(string versionInfo, bool isAndroid)
        {
            // Writes one line with the version, Android or iOS, and the client id, for example
            // "ELM - Version: … - DeviceType: Android - Client ID: …".
            ProxyLogger.Instance.Info(typeof(Common), $"{(IsBaidu ? "ELM Baidu" : "ELM")} - Version: {versionInfo} - DeviceType: {(isAndroid ? "Android" : "iOS")} - Client ID: {AppSettings.ClientId}");
        }

        public static EndOfJobCutOption GetDefaultCutOptionBasedOnLabelFamilyType(LabelFamilyInfo labelFamilyInfo)
        {
            // A null family gets an end cut, which is also the result for every family not listed
            // below.
            if (labelFamilyInfo == null)
            {
                return EndOfJobCutOption.EndCut;
            }

            if (labelFamilyInfo.Id == LabelFamilyInfo.ContinuousPartFamilyId
               || labelFamilyInfo.Id == LabelFamilyInfo.TerminalBlockPartFamilyId)
            {
                // Continuous and terminal block families get no end cut.
                return EndOfJobCutOption.NoCut;
            }

            if (labelFamilyInfo.Id == LabelFamilyInfo.DieCutPartFamilyId
               || labelFamilyInfo.Id == LabelFamilyInfo.OneSidedSleevePartFamilyId
               || labelFamilyInfo.Id == LabelFamilyInfo.TwoSidedSleevePartFamilyId)
            {
                return EndOfJobCutOption.EndCut;
            }

            return EndOfJobCutOption.EndCut;
        }

        /// <summary>
        /// Returns Bluetooth devices paired at OS level that the app hasn't paired, isn't ignoring
        /// and hasn't already offered. The result is a copy of every printer offered so far in this
        /// process, not only the ones found on this call.
        /// </summary>
        public static List<PrinterInformation> CheckForPairedPrinters()
        {
            // Initially get the number of system paired printers
            // Try to find printers that are OS paired but not app paired
            var systemPairedPrinters = Common.BluetoothPrinterServices.BondedDevices;

            // permBondedPrinters can be populated using APK
            var foundPrintersForm = new ObservableCollection<PrinterInformation>();
            

            // Keys of the ignored-printers setting whose value is 3 or more. The deferred query is
            // evaluated again for each printer in the loop.
            var permBonded = AppSettings.PreviouslyIgnoredPrintersList
               .Where(kvp => kvp.Value >= 3)
               .Select(pair => pair.Key);

            foreach (var printer in systemPairedPrinters)
            {
                var alreadyPaired = AppSettings.PrinterInformationList
                   .Any(p => p.InitialPrinterName == printer.InitialPrinterName);

                var alreadyDiscovered = _previouslyDiscoveredPrinters
                   .Any(p => p.InitialPrinterName == printer.InitialPrinterName);

                var isPermBonded = permBonded
                   .Any(p => p.InitialPrinterName == printer.InitialPrinterName);

                // Printers are matched by InitialPrinterName against the app's printer list, the
                // printers already offered and the permanently ignored set.
                if (!alreadyPaired && !alreadyDiscovered && !isPermBonded)
                {
                    foundPrintersForm.Add(printer);
                }
            }

            if (foundPrintersForm.Any())
            {
                foreach (var printer in foundPrintersForm)
                {
                    _previouslyDiscoveredPrinters.Add(printer);
                }
            }

            return _previouslyDiscoveredPrinters.ToList();
        }

        /// <summary>
        /// Opens the file at the given file path and handles exceptions. For one exception, we take a particular action.
        /// </summary>
        public static async Task<(LabelDesignFile, string)> OpenFileAndHandleExceptions(
            IFileService fileService, string filePath, Action errorAction, bool loadPatchPanelWiremarkerDesignFile = false)
        {
            // Both values stay null when any failure below is caught, so callers must check the
            // result before using it.
            var fileData = (labelDesignFile: (LabelDesignFile) null, filepathToStore: (string) null);
            try
            {
                fileData = await OpenFileHelper.OpenFile(fileService, filePath, loadPatchPanelWiremarkerDesignFile);
                // The spinner is hidden on success and in every catch branch.
                await CustomNavigation.HideLoadingSpinner();
            }
            catch (FileServiceApiException fsa)
            {
                string errorStatus;
                // The status code only changes the log text; the user sees the same loading-error
                // popup whatever the status.
                switch (fsa.StatusCode)
                {
                    case HttpStatusCode.NotFound:
                        errorStatus = "File not found";
                        break;
                    case HttpStatusCode.ServiceUnavailable:
                        errorStatus = "Connection error";
                        break;
                    default:
                        errorStatus = "Error loading file";
                        break;
                }

                ProxyLogger.Instance.Error(typeof(Common), fsa,
                    $"Status: {errorStatus}. Path: {filePath}. Storage Provider: {fileService?.StorageProvider}.");

                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Analytics?.LogEvent("Error", "Error Loading File");
                });

                await CustomNavigation.HideLoadingSpinner();

                await CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                    StringExtensions.Localize("MainPage_ErrorLoadingFile"), null, null, false, errorAction);
            }
            catch (OutOfMemoryException oom)
            {
                // Running out of memory is reported with the same image-too-big message as
                // ImageTooBigException.
                ProxyLogger.Instance.Error(typeof(Common), oom,
                    $"Path: {filePath}. Storage Provider: {fileService?.StorageProvider}");
                await CustomNavigation.HideLoadingSpinner();

                await CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                    StringExtensions.Localize("MultiplePages_ImageTooBig"), null, null, false, errorAction);
            }
            catch (ImageTooBigException itb)
            {
                ProxyLogger.Instance.Error(typeof(Common), itb,
                    $"Path: {filePath}. Storage Provider: {fileService?.StorageProvider}");

                await CustomNavigation.HideLoadingSpinner();

                await CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                    StringExtensions.Localize("MultiplePages_ImageTooBig"), null, null, false, errorAction);
            }
            catch (Exception e)
            {
                // Multi-label templates are recognised by comparing the exception message with a
                // constant. They get an unsupported-design popup with an OK button and no
                // errorAction, plus an analytics event, but no error log.
                if (AppConstants.MultiLabelTemplateException.Equals(e.Message))
                {
                    await CustomNavigation.HideLoadingSpinner();
                    await CustomNavigation.OpenPopupMessage(StringExtensions.Localize("LabelEditorPage_UnsupportedDesign"),
                        StringExtensions.Localize("MultiLabelTemplateErrorMessage"), StringExtensions.Localize("OK"), null, false, null);

                    AnalyticsHelper.TryLogAnalytics(() =>
                    {
                        Analytics?.LogEvent("Editing", "Entity Not Supported", "Entity Not Supported: Multilabel Templates");
                    });
                }
                else
                {
                    ProxyLogger.Instance.Error(typeof(Common), e,
                        $"Path: {filePath}. Storage Provider: {fileService?.StorageProvider}");
                    await CustomNavigation.HideLoadingSpinner();
                    await CustomNavigation.OpenPopupMessage(StringExtensions.Localize("Error"),
                        StringExtensions.Localize("MainPage_ErrorLoadingFile"), null, null, false, errorAction);
                }
            }

            return fileData;
        }

        /// <summary>
        /// Shares the file. Returns true if share was successed, false if failure.
        /// </summary>
        public static async Task<bool> ShareFile(string filePath, View callingView)
        {
            try
            {
                var fileService = GetInstance<ILocalFileService>();
                // The file is copied under the same name into the cache directory, overwriting any
                // earlier copy, and that copy is what gets shared.
                var cacheDir = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(filePath));
                fileService.CopyFile(filePath, cacheDir, true);

                var request = new ShareFileRequest
                {
                    Title = StringExtensions.Localize("FileOptions_Share"),
                    File = new ShareFile(cacheDir, "application/octet-stream")
                };

                // On iPad the share sheet is anchored as a popover, so the calling view's absolute
                // bounds become its source rectangle.
                if (callingView != null && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    var bounds = callingView.GetAbsoluteBounds();
                    // The bounds are truncated to whole numbers before the rectangle is built.
                    request.PresentationSourceBounds = new Microsoft.Maui.Graphics.Rect((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
                }

                await Share.RequestAsync(request);
                AnalyticsHelper.TryLogAnalytics(() =>
                {
                    Analytics?.LogEvent("Files", "File Options Used", "Share");
                    // The id logged comes from the current LabelDesignFile instance, not from
                    // filePath.
                    Analytics?.LogEvent("Files", "File Shared", LabelDesignFile.Instance.LabelDesignFileId);
                });
                return true;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(Common), e,
                    $"Error when sharing file {filePath}.");
                return false;
            }
        }
        
        /// <summary>
        /// Determines the threshold below which it is assumed the part is too small for the across web EOL cutter
        /// </summary>
        /// <param name="printerInformation"></param>
        /// <param name="labelPartInfo"></param>
        /// <returns></returns>
        public static bool IsLabelTooSmallForEndOfLabelCutting(PrinterInformation printerInformation, LabelPartInfo labelPartInfo)
        {
            // Missing input yields false, as does a printer whose data says it always cuts.
            if (printerInformation == null || labelPartInfo == null)
            {
                return false;
            }
            
            // Do not modify M710.
            if (printerInformation.PrinterData.WillAlwaysCut)
            {
                return false;
            }

            // The printer type is found by driver name, and its length entry is matched either by
            // that type's name or by the printer's PrinterLengthInfoName.
            var printerInfo = GetPartsDb().GetPrinterTypeInfoByName(printerInformation.DriverName);
            var minLength = GetLabelLengthsDb().PrinterLengths
               .Find(p => p.Name == printerInfo.Name || p.Name == printerInformation.PrinterLengthInfoName)
               .MinLength;

            // A page strictly shorter than the minimum counts as too small; for example, a minimum
            // of 20 with a page length of 15 gives true, while a page length of exactly 20 gives
            // false.
            return labelPartInfo.LabelPageLength < minLength;
        }
        
        /// <summary>
        /// Checks to make sure that bluetooth is enabled and requests access, and shows warnings / error messages to user
        /// </summary>
        /// <param name="requireScanning"></param>
        public static async Task<bool> VerifyAndPromptForBluetoothAccess(bool requireScanning, bool showMessage = true)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // On Android, false is returned when permission is missing; otherwise Bluetooth is
                // checked and, if it is off, the user is asked to turn it on.
                bool bluetoothReady = false;
                // Check permission first
                if (await PermissionHelper.IsBluetoothPermissionGranted())
                {
                    bluetoothReady = BluetoothPrinterServices.IsBluetoothEnabled;
                    if (!bluetoothReady)
                    {
                        bluetoothReady = await BluetoothPrinterServices.VerifyBluetoothOn();
                    }

                    try
                    {
                        // For BLE >= Android 6 we need to verify that location services are on
                        if (bluetoothReady && requireScanning && WifiPrinterServices != null && !WifiPrinterServices.IsLocationServiceEnabled())
                        {
                            // Scanning also needs location services, so the user is asked to
                            // enable them. An exception during this check is ignored and leaves
                            // bluetoothReady as it was.
                            bluetoothReady = await WifiPrinterServices.VerifyLocationServicesOn();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Ignore
                    }
                }

                return bluetoothReady;
            }

            // On iOS, we should have checked for permissions on initial install
            if (!BluetoothPrinterServices.IsBluetoothEnabled && showMessage)
            {
                // The alert is shown on the first page of the navigation stack.
                await CustomNavigation.NavigationStack.First().DisplayAlert("BluetoothSetup_TurnOnBTTitle".Localize(), "BluetoothSetup_TurnOnBTText".Localize(), "OK".Localize());
            }

            // With showMessage false this always returns true, even if Bluetooth is off; with
            // showMessage true it reports whether Bluetooth is enabled.
            return BluetoothPrinterServices.IsBluetoothEnabled || !showMessage;
        }

        public static void UpdateRecentFiles(string filepath, string recentFilepathToRemove = null)
        {
            var fileService = Common.GetInstance<ILocalFileService>();
            // History stores paths relative to the user files directory, not full paths.
            var relativePath = fileService.GetRelativePathFromUserFilesDirectory(filepath);

            List<string> fileHistory = AppSettings.FileHistory.ToList();
            if (fileHistory.Contains(relativePath))
            {
                fileHistory.Remove(relativePath);
            }

            // The entry moves to the front; for example, [a, b, c] becomes [b, a, c] when b is
            // opened. Entries beyond the tenth are dropped.
            fileHistory.Insert(0, relativePath);
            if (fileHistory.Count > 10) // maximum 10 recent files.
            {
                fileHistory.RemoveRange(10, fileHistory.Count - 10);
            }

            // The removal happens after the cap, so the list can end up with nine entries. If this
            // path equals filepath, the entry just inserted is removed.
            if (!string.IsNullOrWhiteSpace(recentFilepathToRemove))
            {
                var relativePathToRemove = fileService.GetRelativePathFromUserFilesDirectory(recentFilepathToRemove);
                fileHistory.Remove(relativePathToRemove);
            }

            AppSettings.FileHistory = fileHistory;
        }

        /// <summary>
        /// Shows popup with a switch. Returns whether the switch was switched on or not
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static async Task<bool> ShowPopupWithSwitch(string title, string message)
        {
            // Use a SepaphoreSlim as a very basic way of waiting for a response without blocking the main thread
            var waitSemaphore = new SemaphoreSlim(0);
            // Title and message arrive as resource keys and are localized here; the switch starts
            // off.
            var vm = new MessageViewWithSwitchViewModel
            {
                // Fill out text without using global properties to avoid cross-class dependencies
                Title = title.Localize(), 
                Message = message.Localize(), 
                SwitchText = "CloseTemplateView_DoNotShow".Localize(),
                AcceptText = "CloseTemplateView_GotIt".Localize(),
                IsSwitchToggled = false,
            };
            // Accept closes the popup without waiting for it to finish and then releases the
            // waiting call below. The semaphore is disposed and nulled so a second accept can't
            // release it again.
            vm.AcceptAction = () =>
            {
                CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex =>
                {
                    ProxyLogger.Instance.Error(typeof(Common), ex, "Error when closing popup.");
                }, false);
                waitSemaphore?.Release();
                waitSemaphore?.Dispose();
                waitSemaphore = null;
            };

            var view = new MessageViewWithSwitchPopup(vm);

            await CustomNavigation.OpenPopup(view);
            // The semaphore starts at zero, so this wait completes only when the accept action
            // releases it, without blocking the UI thread.
            await waitSemaphore.WaitAsync();
            // Returns true, meaning show again, unless the user turned the switch on.
            return !vm.IsSwitchToggled;
        }

        /// <summary>
        /// Selects locale-specific privacy policy website
        /// </summary>
        public static void ShowPrivacyPolicy()
        {
            // The culture code from the culture service picks a regional privacy page; several
            // cultures share the same regional page.
            var locale = DI.Container.GetInstance<ICultureService>().GetCulture();
            string url;
            switch (locale)
            {
                case "da-DK":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "cs-CZ":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "de-DE":
                    url = "http://www.labelmaker-de.example/de-de/allgemeine-seiten/datenschutzrichtlinie";
                    break;
                case "en-GB":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "es-ES":
                    url = "http://www.labelmaker-es.example/es-es/p%C3%A1ginas-generales/pol%C3%ADtica-de-privacidad";
                    break;
                case "fi-FI":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "fr-FR":
                    url = "http://www.labelmaker-fr.example/fr-fr/pages-g%C3%A9n%C3%A9rales/charte-de-confidentialit%C3%A9";
                    break;
                case "it-IT":
                    url = "https://www.labelmaker-it.example/generale/politica-sulla-privacy";
                    break;
                case "nl-NL":
                    url = "http://www.labelmaker-be.example/nl-be/algemene-pagina/website-privacy-policy";
                    break;
                case "nb-NO":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "pl-PL":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "pt-PT":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "ro-RO":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "ru-RU":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "sv-SE":
                    url = "http://www.labelmaker-eu.example/en-eu/general-pages/website-privacy-policy";
                    break;
                case "zh-CN":
                    url = "http://www.labelmaker-cn.example/other/privacy_policy.htm";
                    break;
                // Any culture not listed opens the default English page.
                default:
                    url = "https://privacy.labelmaker.example/languages/english";
                    break;
            }

            // The browser is launched without awaiting it, and a launch failure is only logged.
            Launcher.OpenAsync(new Uri(url)).SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(typeof(Common), ex, "Error launching privacy policy in browser.");
            });

            AnalyticsHelper.TryLogAnalytics(() =>
            {
                Analytics?.LogEvent("Environment", "About Accessed", "Privacy Policy Viewed");
            });
        }


        /// <summary>
        /// Sets up Labels namespace for data binding behavior to run.(This avoids behaviors being linked away).
        /// </summary>
        public static void Startup()
        {
            // The culture is set first, then the data-binding factory is pointed at the adapter
            // configuration embedded in this assembly, and finally the data-validation factory is
            // registered.
            SetupAppCulture();

            DataBindingFactory.DataAdapterConfigAssemblyName =
                typeof(Common).GetTypeInfo().Assembly.FullName;
            DataBindingFactory.DataAdapterConfigResourceName = _dataAdaptersResourceName;

            ApplicationData.RegisterApplicationDataFactory(new DataValidationApplicationDataFactory());
        }

        public static void RegisterCommonServices()
        {
            // Both registrations are SimpleInjector singletons, so the same handler factory and
            // client factory are shared app-wide.
            DI.Container.Register<HttpClientHandlerFactory>(SimpleInjector.Lifestyle.Singleton);
            DI.Container.Register<IHttpClientFactory, HttpClientFactory>(SimpleInjector.Lifestyle.Singleton);
        }

        public static async Task InitializeAppWithPermissions()
        {
            // Create local directory to store files in, if not exists.
            var fileService = Common.GetInstance<ILocalFileService>();
            // Both directories are created before fonts are loaded from the font folder and before
            // email attachments are copied into them.
            fileService.CreateDirectory(AppSettings.ApplicationUserFilesDirectoryPath);
            fileService.CreateDirectory(AppSettings.ApplicationFontDirectoryPath);

            // Fonts are cached in order: system fonts, embedded fonts, then user fonts. Saved
            // mappings are restored after that so they can refer to any cached font, and the
            // default font is applied last.
            FontHelper.AddSystemFontsToFontCache();
            await FontHelper.AddEmbeddedFontsToFontCache();
            await FontHelper.AddFontsFromFolderToFontCache(AppSettings.ApplicationFontDirectoryPath);
            FontHelper.RestoreFontMappings();
            FontMapper.DefaultFont = AppSettings.DefaultFontSetting;

            AddDefaultFontMappings();
        }

        public static void LogInstalledPrinters()
        {
            // Nothing is logged when no printers are installed.
            var printerInformationList = AppSettings.PrinterInformationList;

            if (printerInformationList.Count == 0)
                return;

            StringBuilder sb = new();
            foreach (var printer in printerInformationList)
            {
                // The first entry gets the "Installed printers: " prefix and later entries are
                // separated by commas.
                sb.Append(sb.Length == 0 ? "Installed printers: " : ", ");
                sb.Append(printer.DriverName);

                // Each printer is labelled by connection type: Wi-Fi or Wi-Fi Direct first, then
                // BLE with its debug name and session owner id, otherwise Bluetooth.
                if (printer is WifiPrinterInformation wifi)
                    sb.Append(wifi.IsWifiDirect ? " Wifi Direct" : " Wifi");
                else if (BleGenericPrinterInformationHelper.IsBlePrinter(printer))
                {
                    var blePrinter = printer as BleGenericPrinterInformation;
                    sb.Append($"BLE - {blePrinter?.DebugName} {blePrinter.SessionOwnershipGuid}");
                }
                else
                    sb.Append(" Bluetooth");
            }

            ProxyLogger.Instance.Info(typeof(Common), sb.ToString());
        }

        /// <summary>
        /// Sets the app's current culture, chosen by user or deduced from device when app is opening,
        /// And ensures a valid culture is set (fall back to a default if it doesn't work).
        /// </summary>
        private static void SetupAppCulture()
        {
            try
            {
                var cultureService = GetInstance<ICultureService>();
                // The device culture name is used to choose a language when the user hasn't picked
                // one yet.
                var currentCulture = cultureService.GetNativeCulture(); // Get device culture

                ProxyLogger.Instance.Info(typeof(Common), "Device culture: " + currentCulture);

                var selectedLanguage = AppSettings.SelectedLanguage;
                // The special-case list holds a single entry, whose database culture differs from
                // its culture code.
                var specialCaseLanguages = new LanguageData()
                {
                    new LanguageViewModel()
                    {
                        CultureCode = "iw-il",
                        Name = CultureHelper.GetName("he-IL"),
                        PartsDatabaseCultureCode = "he-IL"
                    }
                };

                // This will default to the device culture if a language hasn't been selected yet
                if (selectedLanguage == null)
                {
                    // An exact, case-insensitive match of the device culture against the
                    // special-case codes is tried first.
                    selectedLanguage = specialCaseLanguages.FirstOrDefault(l => string.Compare(currentCulture, l.CultureCode, StringComparison.OrdinalIgnoreCase) == 0);

                    // Failing that, the first two letters are compared, so a device code that
                    // shares its language letters with an entry matches it.
                    if (selectedLanguage == null && currentCulture.Length >= 2)
                    {
                        // We did not find the culture, so let's see if we can find a matching language (e.g.: "en" for "en-ZZ")
                        selectedLanguage = specialCaseLanguages.FirstOrDefault(l => string.Compare(currentCulture.Substring(0, 2), l.CultureCode.Substring(0, 2), StringComparison.OrdinalIgnoreCase) == 0);
                    }

                    if (selectedLanguage != null && selectedLanguage.CultureCode == "iw-il")
                    {
                        selectedLanguage = specialCaseLanguages.FirstOrDefault(l => l.CultureCode == "he-IL");
                    }

                    // The device culture does not match any of our languages, default to English
                    if (selectedLanguage == null)
                    {
                        // With no match at all, the language falls back to US English.
                        selectedLanguage = new LanguageViewModel()
                        {
                            Name = new CultureInfo("en-US").NativeName,
                            CultureCode = "en-US"
                        };
                    }
                }

                var availableCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).ToList();
                var deviceCulture = cultureService.GetNativeCulture(); // Culture may have changed after previous platform override (language set by user) 
                // A device culture unknown to CultureInfo is replaced by the special-case entry
                // whose code has the same region letters at positions 3 and 4, or by null if none
                // does.
                if (availableCultures.All(c => c.Name != deviceCulture))
                {
                    deviceCulture = specialCaseLanguages.FirstOrDefault(l => l.CultureCode.Length >= 5 &&
                                                            string.Compare(deviceCulture.Substring(3, 2), l.CultureCode.Substring(3, 2), StringComparison.OrdinalIgnoreCase) == 0)?.CultureCode;
                }

                // The device culture wins when it is known; the selected language's code is used
                // only when it is null.
                cultureService.SetCulture(deviceCulture ?? selectedLanguage.CultureCode);

                // The language chosen here is saved, so later launches skip the device-based
                // choice above.
                AppSettings.SelectedLanguage = selectedLanguage;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(Common), e, "Error finding and/or setting culture.");
                // Any failure while choosing or setting the culture falls back to US English.
                GetInstance<ICultureService>().SetCulture("en-US");
            }
        }

        /// <summary>
        /// Makes sure the default font resolves on each platform. If the preferred font for the
        /// platform isn't cached or mapped, it is mapped to the other font; otherwise mappings are
        /// left unchanged.
        /// </summary>
        private static void AddDefaultFontMappings()
        {
            // Set default font to Arial Unicode MS.
            var fontOne = new FontFile
            {
                FontFamily = "Arial",
                FullFontName = "Arial",
                SupportsBold = true,
                SupportsItalic = false,
                IsEmbedded = false,
                Path = null
            };

            var fontTwo = new FontFile
            {
                FontFamily = "Arial Unicode MS",
                FullFontName = "Arial Unicode MS",
                SupportsBold = false,
                SupportsItalic = false,
                IsEmbedded = true,
                Path = "ARIALUNI.ttf"
            };

            // Swap fonts as default font based on platform.
            if (DeviceInfo.Platform ==  DevicePlatform.iOS)
            {
                // On iOS the embedded font is preferred and falls back to the system font.
                if (FontMapper.GetCachedOrMappedFont(fontTwo) == null)
                {
                    FontMapper.AddOrReplaceFontMapping(fontTwo, fontOne);
                }
            }
            else
            {
                // On other platforms the system font is preferred and falls back to the embedded
                // font.
                if (FontMapper.GetCachedOrMappedFont(fontOne) == null)
                {
                    FontMapper.AddOrReplaceFontMapping(fontOne, fontTwo);
                }
            }

            // Settings are notified with the current font map whether or not a mapping was added.
            AppSettings.NotifyFontMapChanged(FontMapper.FontMap);
        }

        /// <summary>
        /// Adds up X plus left margin and Y plus top margin of the view and of every ancestor that
        /// is a View. Non-View ancestors such as pages add nothing. For example, X 10 with margin 5
        /// inside a parent at X 20 with margin 0 gives 35.
        /// </summary>
        public static Microsoft.Maui.Graphics.Rect GetAbsoluteBounds(this View element)
        {
            Element looper = element;

            var absoluteX = element.X + element.Margin.Left;
            var absoluteY = element.Y + element.Margin.Top;

            while (looper.Parent != null)
            {
                looper = looper.Parent;
                if (looper is View looperView)
                {
                    absoluteX += looperView.X + looperView.Margin.Left;
                    absoluteY += looperView.Y + looperView.Margin.Top;
                }
            }

            // Width and height come from the view itself; only positions and margins are summed.
            return new Microsoft.Maui.Graphics.Rect(absoluteX, absoluteY, element.Width, element.Height);
        }
    }
}
