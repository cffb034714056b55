/*
 * Static settings store for the app. Most properties read or write one value under a fixed string
 * key through Settings.GetSettings and Settings.SetSettings. A few path and voice values go
 * through MAUI Preferences instead, and some values live only in static fields for the life of the
 * process. Complex values are written as Newtonsoft JSON, usually with type names embedded. These
 * include the selected printer, supply, language, font map, per-app default settings and per-app
 * alignment maps. Most dictionary-shaped values are loaded lazily into a static field on first
 * read and rewritten whole on each change. Per-app defaults flow from GetAppDefaultSettings
 * through CreateDefaultSettingsModel and SaveAppDefaultSettings to
 * SerializeAppDefaultSettingsDictionary. Several getters migrate or repair stored data as a side
 * effect of being read.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using BelneNor.Controls;
using BelneNor.Converters.JsonConverters;
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.Models.AppDefaults;
using BelneNor.Models.BreakerBox;
using BelneNor.Models.PatchPanel;
using BelneNor.Models.TerminalBlock;
using BelneNor.Resources.Translations;
using BelneNor.ViewModels;
using Microsoft.Maui.Storage;
using CloudFileProvider.ServiceProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PE.Fonts;
using CymeNia.LabelPartsDB;
using PE.PrinterServices;
using CymeNia.Logging;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using System.Linq;
using PE.Ble;
using FontFile = PE.Fonts.FontFile;
using HorizontalAlignment = PE.UDF.Enumerations.HorizontalAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;

namespace BelneNor
{
    public class AppSettings
    {
        /// <summary>
        /// Each of these constants is the storage key for one setting. Renaming a key string leaves
        /// any value already stored under the old key unread, so the strings are part of the
        /// persisted format rather than ordinary identifiers.
        /// </summary>
        private const string _defaultFontCacheKey = "app_defaultFontCacheKey";
        private const string _savedBarcodeTypeKey = "app_savedBarcodeTypeKey";
        private const string _defaultScanListItemKey = "app_defaultScanListItemKey";
        private const string _savedBarcodeDensityKey = "app_savedBarcodeDensityKey";
        private const string _savedContinuousLabelLengthKey = "app_savedContinuousLabelLengthKey";
        private const string _savedBarcodeHRTextKey = "app_savedBarcodeHRTextKey";
        private const string _savedBarcodeRatioKey = "app_savedBarcodeRatioKey";
        private const string _savedBarcodeHeightKey = "app_savedBarcodeHeightKey";
        /// <summary>
        /// Despite its name this is used as a complete key, not a prefix. NotifyFontMapChanged
        /// writes the whole serialized font map under it, and SavedFontMappings reads it back from
        /// the same key.
        /// </summary>
        private const string _fontMappingCacheKeyPrefix = "app_fontMappingKey";
        private const string _unitsOfMeasureKey = "app_unitsOfMeasureInInchesKey";
        private const string _capsLockKey = "app_capLockKey";
        private const string _selectedSupplyInformationKey = "app_selectedSupplyKey";
        private const string _languageSelectedKey = "app_LanguageSelectedKey";
        private const string _selectedPrinterInformationCacheKey = "app_selectedPrinterKey";
        private const string _printerInformationListCacheKey = "app_printerInformationListKey";
        /// <summary>
        /// Evaluated once when the type initializes: a region whose RegionInfo.IsMetric is false
        /// defaults to inches, any other to millimeters. It is only the default value that
        /// IsUnitOfMeasureInInches passes to GetSettings.
        /// </summary>
        private static readonly bool _unitsOfMeasureInInchesDefault = !RegionInfo.CurrentRegion.IsMetric;
        /// <summary>
        /// This field and the other path and version fields below live only in memory and are never
        /// persisted by this class. They must be assigned through their properties each run before
        /// members that depend on them read them, such as ApplicationFontDirectoryPath or the
        /// LastOpened*Path getters.
        /// </summary>
        private static string _applicationUserFilesDirectoryPath;
        /// <summary>
        /// Raised with a null sender and empty event args after every assignment to
        /// SelectedPrinterInformation, including an assignment of null. Because it is static,
        /// handlers remain subscribed until they remove themselves.
        /// </summary>
        public static event EventHandler SelectedPrinterInformationPropertyChangedEventHandler;
        private static string _externalStorageRootPath;
        private static string _dataDirectoryPath;
        private static string _appVersion;

        private const string _saveLabelSettingCacheKey = "app_SaveLabelSetting";
        private const string _insertPanelDisplaySettingCacheKey = "app_InsertPanelDisplaySetting";
        private const string _lineModeKey = "app_savedLineModeKey";
        private const string _showTemplateWarning = "app_showTemplateWarningKey";
        private const string _showDoubleSidedPartWarning = "app_showDoubleSidedPartWarningKey";
        private const string _fileHistoryKey = "app_savedFileHistoryKey";
        /// <summary>
        /// Flag read by FileHistory to choose its delimiter. It defaults to true, so a history
        /// stored without the flag is split on commas until the FileHistory setter rewrites it with
        /// U+001C and clears the flag.
        /// </summary>
        private const string _usingOldFileHistorySeparatorKey = "app_usingOldFileHistorySeparatorKey";
        private const string _fontSizeKey = "app_savedFontSize";
        private const string _uomSetKey = "app_uomSetKey";
        private const string _voiceDisplaySetting = "app_voiceDisplaySetting";
        private const string _voiceSpeechTiming = "app_voiceSpeechTiming";

        /// <summary>
        /// Defaults passed to GetSettings as their ToString names by LabelSaveSetting and
        /// InsertPanelDisplaySetting. Being protected, they are also visible to derived classes.
        /// </summary>
        protected static readonly SaveSettingEnum SaveSettingDefaultValue = SaveSettingEnum.SaveSetting_Ask;
        protected static readonly InsertPanelDisplaySettingEnum InsertPanelDisplaySettingDefaultValue = InsertPanelDisplaySettingEnum.InsertPanelDisplay_WhenTapped;
        private const string _canAutoSendCrashes = "app_logError";
        private const string _logUsage = "app_logUsage";
        private const string _askforFontReplacement = "app_askforFontReplacement";
        private const string _firstTimePrinterSetupKey = "app_FirstTimePrinterSetupKey";
        private const string _selectedLanguageUpdated = "app_selectedLanguageUpdated";
        private const string _galleryItemsKey = "app_orderedGalleryItemsKey";
        private const string _customSafetyHeadersAsStringKey = "app_customSafetyHeadersAsStringKey";
        private const string _selectedPresetCategoryId = "app_selectedPresetCategoryId";
        private const string _checkErrorsPrePrinting = "app_checkErrorsPrePrintingKey";
        private const string _lastAppCrashKey = "app_lastAppCrashKey";
        private const string _clientIdKey = "app_clientIdKey";
        private const string _showThumbnailsKey = "app_showThumbnailsKey";
        private const string _breakerBoxModelKey = "app_breakerBoxModelKey";
        private const string _terminalBlockModelKey = "app_terminalBlockModelKey";
        private const string _patchPanelModelKey = "app_patchPanelModelKey";
        private const string _showSaveConfirmationPopupKey = "app_showSaveConfirmationPopupKey";
        private const string _showPortRecognitionPopupKey = "app_showPortRecognitionPopupKey";
        private const string _elmLiteDontPrintTrailerKey = "app_elmLiteDontPrintTrailerKey";
        private const string _firstTimeVoiceInstructionSeen = "app_firstTimeVoiceInstructionSeen";
        private const string _showDualEntitySequenceCSVWarning = "app_showDualEntitySequenceCSVWarning";
        private const string _lastOpenedFilePathCacheKey = "app_lastOpenedFileKey";
        private const string _lastOpenedSpreadsheetPathCacheKey = "app_lastOpenedSpreadsheetKey";
        private const string _lastOpenedImagePathCacheKey = "app_lastOpenedImageKey";
        private const string _refreshDateTimeOnOpenCacheKey = "app_RefreshDateTimeOnOpenKey";
        /// <summary>
        /// Kept as strings rather than bools because RefreshDateTimeOnOpen and
        /// RefreshDateTimeOnPrint round-trip through bool.ToString and bool.Parse. bool.Parse
        /// accepts both "false" and "False".
        /// </summary>
        private static readonly string _refreshDateTimeOnOpen = "false";
        private const string _refreshDateTimeOnPrintCacheKey = "app_RefreshDateTimeOnPrintKey";
        private static readonly string _refreshDateTimeOnPrint = "false";
        private const string _dateTimeFormatStringCacheKey = "app_DateTimeFormatStringKey";
        /// <summary>
        /// "d" is the .NET standard short-date format specifier and serves only as the default for
        /// DateTimeFormatString.
        /// </summary>
        private static readonly string _dateTimeFormatString = "d";
        private const string _appDefaultSettingsDictionaryCacheKey = "app_appDefaultSettingsDictionaryKey";
        /// <summary>
        /// Lazy cache behind AppDefaultSettingsDictionaryInstance; null means not loaded yet. Once
        /// loaded it is the working copy that SaveAppDefaultSettings and
        /// DeleteAppDefaultSettingsUsingPart change in place before the whole map is written back.
        /// </summary>
        private static Dictionary<AppDefaultSettingsDictionaryKey, DefaultSettingsBaseModel> _appDefaultSettingsDictionary;
        private const string _appDefaultSettingsLastUsedPartPerAppDictionaryCacheKey = "app_appDefaultSettingsLastUsedPartPerAppDictionaryKey";
        private const string _lastDiscoveredPrinterPartPerPrinterTypeDictionaryCacheKey = "app_lastDiscoveredPrinterPartPerPrinterTypeDictionaryCacheKey";
        private const string _lastAnalyticsUploadTimePerPrinterTypeDictionaryCacheKey = "app_lastAnalyticsUploadTimePerPrinterTypeDictionaryCacheKey";
        /// <summary>
        /// Lazy caches for the dictionary-valued properties and per-app preference maps below. Each
        /// starts null and is filled from its JSON key the first time its getter runs.
        /// </summary>
        private static Dictionary<string, Dictionary<AppType, string>> _appDefaultsSettingsLastUsedPartPerAppDictionary;
        private static Dictionary<Guid, string> _lastDiscoveredPrinterPartPerPrinterInstanceDictionary;
        private static Dictionary<string, string> _lastAnalyticsUploadTimePerPrinterInstanceDictionary;
        private static Dictionary<AppType, HorizontalAlignment> _lastUsedLinemodeHorizontalAlignmentPerApp;
        private static Dictionary<AppType, VerticalAlignment> _lastUsedLinemodeVerticalAlignmentPerApp;
        private const string _lastUsedLinemodeHorizontalAlignmentPerAppKey = "app_lastUsedLinemodeHorizontalAlignmentPerAppKey";
        private const string _lastUsedLinemodeVerticalAlignmentPerAppKey = "app_lastUsedLinemodeVerticalAlignmentPerAppKey";

        /// <summary>
        /// Outer key of the last-used-part map when SelectedPrinterInformation is null. When a
        /// printer is selected, its DriverName is used as the outer key instead.
        /// </summary>
        private const string _allPrintersKey = "AllPrinters";
        /// <summary>
        /// Per-app autofit choices, loaded on the first GetAutofitPreference call and rewritten
        /// whole by SetAutofitPreference.
        /// </summary>
        private static Dictionary<AppType, bool> _autofitPreferencePerApp;
        private const string _autofitPreferencePerAppKey = "app_autofitPreferencePerAppKey";

        /// <summary>
        /// In-memory copies for LastAppCrash and ClientId, so a successfully read value is not read
        /// from storage again in the same run.
        /// </summary>
        private static DateTime? _lastAppCrash;
        private static Guid? _clientId;

        private const string _previouslyIgnoredPrintersListKey = "app_PreviouslyIgnoredPrintersListKey";
        /// <summary>
        /// Cache for PreviouslyIgnoredPrintersList. Its keys are PrinterInformation objects, so
        /// lookups depend on how that type defines equality and hashing.
        /// </summary>
        private static Dictionary<PrinterInformation, int> _previouslyIgnoredPrintersList;
        private const string _previousFriendlyPrinterNamesListKey = "app_previousFriendlyPrinterNamesListKey";
        /// <summary>
        /// List of (initial printer name, friendly name) pairs shared by
        /// GetPreviousFriendlyPrinterName and SetPreviousFriendlyPrinterName. Whichever of the two
        /// runs first loads it from storage.
        /// </summary>
        private static List<Tuple<string, string>> _previousFriendlyPrinterNamesList;

        private const string _customUsPipemarkerChemicalsKey = "app_customUsPipemarkerChemicalsKey";
        /// <summary>
        /// Caches for the custom and recent pipe-marker chemical lists. Each is filled from its
        /// JSON key on first read and replaced when its setter stores a non-empty sequence.
        /// </summary>
        private static List<ChemicalCategoriesInfoModel> _customUsPipemarkerChemicalsList;

        private const string _recentUsPipemarkerChemicalsKey = "app_recentUsPipemarkerChemicalsKey";
        private static IEnumerable<ChemicalCategoriesInfoModel> _recentUsPipemarkerChemicalsList;
        private const string _countryKey = "app_countryKey";
        private const string _emailKey = "app_emailKey";
        private const string _usePersonalDataKey = "app_usePersonalDataKey";

        /// <summary>
        /// The ordinal comparison only skips assigning a string identical to the current one. The
        /// version is held in memory and is not stored.
        /// </summary>
        public static string AppVersion
        {
            get => _appVersion; 
            set { if (string.CompareOrdinal(_appVersion, value) != 0){ _appVersion = value; } }
        }

        /// <summary>
        /// Picks the localization key from Common.IsELMLite and localizes it on each read; nothing
        /// is cached.
        /// </summary>
        public static string AppName =>

            Common.IsELMLite ? StringExtensions.Localize("AppName_Lite") : StringExtensions.Localize("AppName");

        #region GalleryViewSettings Properties

        /// <summary>
        /// Held only in memory and reset to true whenever the type is loaded, unlike the persisted
        /// ShowDoubleSidedPartWarning below.
        /// </summary>
        public static bool ShowTwoSidedPartWarning { get; set; } = true;

        /// <summary>
        /// Gallery item names are stored as one comma-joined string. A name that itself contains a
        /// comma therefore comes back split into two entries.
        /// </summary>
        public static IEnumerable<string> HomepageCustomGalleryItemNames
        {
            get
            {
                // Saved names are returned only while the selected preset category equals the
                // localized custom-presets string. Any other category, including none at all,
                // yields an empty sequence without reading the stored names.
                if (SelectedPresetCategoryId != Resources.Translations.AppResource.Preset_CustomPresets)
                {
                    return Enumerable.Empty<string>();
                }

                var val = Settings.GetSettings(_galleryItemsKey, (string) null);
                // With nothing stored, the result is an empty list rather than null, so callers
                // can enumerate it directly.
                if (val == null)
                {
                    return new List<string>();
                }

                return val.Split(',').ToList();
            }
            set
            {
                // A null assignment is ignored and leaves the stored names untouched. An empty
                // sequence is joined to an empty string and stored as that.
                if (value != null)
                {
                    var val = string.Join(",", value);
                    Settings.SetSettings(_galleryItemsKey, val);
                }
            }
        }

        /// <summary>
        /// Headers persist as one comma-joined string; for example ["A", "B"] is stored as "A,B"
        /// and read back as two entries.
        /// </summary>
        public static IEnumerable<string> CustomSafetyHeaders
        {
            get
            {
                var val = Settings.GetSettings(_customSafetyHeadersAsStringKey, (string) null);
                if (val != null)
                {
                    return val.Split(',').ToList();
                }

                return new List<string>();
            }
            set
            {
                // An empty sequence stores null rather than an empty string. The getter then takes
                // its no-value branch and returns an empty list instead of splitting "" into a
                // single empty header.
                if (value.Count() != 0)
                {
                    var val = string.Join(",", value);
                    Settings.SetSettings(_customSafetyHeadersAsStringKey, val);
                }
                else
                {
                    Settings.SetSettings(_customSafetyHeadersAsStringKey, null);
                }
            }
        }

        /// <summary>
        /// Assigning null is ignored, so this property cannot clear a category once one has been
        /// stored.
        /// </summary>
        public static string SelectedPresetCategoryId
        {
            get => Settings.GetSettings(_selectedPresetCategoryId, (string) null);
            set
            {
                if (value != null)
                {
                    Settings.SetSettings(_selectedPresetCategoryId, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Composite key for the per-app default-settings map: one entry per application type and
        /// part YNumber. As a struct with no Equals or GetHashCode of its own, it compares by all
        /// of its fields, including _partName. Keys built with the constructor therefore match on
        /// ApplicationType and YNumber alone, because _partName is null in all of them.
        /// </summary>
        internal struct AppDefaultSettingsDictionaryKey
        {
            public AppType ApplicationType { readonly get; set; }
            public string YNumber { readonly get; set; }

            /// <summary>
            /// Older way to fill the key from a part name. A non-null name is looked up in the
            /// parts database, and YNumber is overwritten with the YNumber of that part's first
            /// related part. Assigning the same name again does nothing. Assigning null clears the
            /// name but keeps the current YNumber.
            /// </summary>
            [Obsolete("This method is deprecated is should not be used. Use YNumber instead.")]
            public string PartName
            {
                get => _partName;
                set
                {
                    if (_partName != value)
                    {
                        _partName = value;
                        if (_partName != null)
                        {
                            YNumber = Common.GetPartsDb().GetLabelPartByName(_partName, true).RelatedParts.First().YNumber;
                        }
                    }
                }
            }

            private string _partName;

            /// <summary>
            /// _partName is set to null so that keys created here carry no part name and compare on
            /// type and YNumber only.
            /// </summary>
            public AppDefaultSettingsDictionaryKey(AppType applicationType, string yNumber)
            {
                ApplicationType = applicationType;
                YNumber = yNumber;
                _partName = null;
            }
        }

        /// <summary>
        /// Rebuilds the font substitution map from storage on every read. When nothing is stored or
        /// the JSON fails to parse, DeserializeDictionaryOfFontFiles returns null and an empty
        /// ObservableDictionary is returned instead.
        /// </summary>
        public static IEnumerable<KeyValuePair<FontFile, FontFile>> SavedFontMappings
        {
            get
            {
                var mappings = DeserializeDictionaryOfFontFiles(Settings.GetSettings(_fontMappingCacheKeyPrefix, (string) null));

                return mappings ?? new ObservableDictionary<FontFile, FontFile>();
            }
        }

        /// <summary>
        /// True as soon as any LabelSaveSetting value has been written, because this asks
        /// GetSettings for null as its default and only checks for null. The stored value itself is
        /// not examined.
        /// </summary>
        public static bool HasAlreadyPromptedUserForPreferredSaveSetting
        {
            get { return Settings.GetSettings(_saveLabelSettingCacheKey, (string)null) != null; }
        }

        /// <summary>
        /// A missing entry reads back the default name passed in and parses to SaveSetting_Ask. The
        /// setter stores the member name from ToString.
        /// </summary>
        public static SaveSettingEnum LabelSaveSetting
        {
            get 
            {
                // If the stored text fails to parse, Enum.TryParse leaves its out value at the
                // enum's zero value, so a damaged entry reads as that member rather than the
                // default.
                Enum.TryParse(Settings.GetSettings(_saveLabelSettingCacheKey, SaveSettingDefaultValue.ToString()), out SaveSettingEnum saveLabelSetting);
                
                return saveLabelSetting; 
            }
            set { Settings.SetSettings(_saveLabelSettingCacheKey, value.ToString()); }
        }

        public static string DefaultScanListItem
        {
            get { return Settings.GetSettings(_defaultScanListItemKey, (string)null); }
            set { Settings.SetSettings(_defaultScanListItemKey, value); }
        }

        public static InsertPanelDisplaySettingEnum InsertPanelDisplaySetting
        {
            get
            {
                // Same pattern as LabelSaveSetting: a missing entry parses to
                // InsertPanelDisplay_WhenTapped, and unparseable text yields the enum's zero
                // value.
                Enum.TryParse(Settings.GetSettings(_insertPanelDisplaySettingCacheKey, InsertPanelDisplaySettingDefaultValue.ToString()), out InsertPanelDisplaySettingEnum insertPanelDisplaySetting);
                return insertPanelDisplaySetting;
            }
            set { Settings.SetSettings(_insertPanelDisplaySettingCacheKey, value.ToString()); }
        }

        /// <summary>
        /// Plain boolean flags follow; each passes its own default to GetSettings, here false.
        /// </summary>
        public static bool LineMode
        {
            get { return Settings.GetSettings(_lineModeKey, false); }
            set { Settings.SetSettings(_lineModeKey, value); }
        }

        /// <summary>
        /// The warning and popup flags below default to true when nothing has been stored, and
        /// false is written once they are switched off.
        /// </summary>
        public static bool ShowTemplateWarning
        {
            get { return Settings.GetSettings(_showTemplateWarning, true); }
            set { Settings.SetSettings(_showTemplateWarning, value); }
        }

        public static bool ShowDoubleSidedPartWarning
        {
            get { return Settings.GetSettings(_showDoubleSidedPartWarning, true); }
            set { Settings.SetSettings(_showDoubleSidedPartWarning, value); }
        }

        /// <summary>
        /// Thumbnails default to off until a value is stored.
        /// </summary>
        public static bool ShowThumbnails
        {
            get { return Settings.GetSettings(_showThumbnailsKey, false); }
            set { Settings.SetSettings(_showThumbnailsKey, value); }
        }

        /// <summary>
        /// Supply JSON is read and written with TypeNameHandling.All, so a derived label-part type
        /// comes back as its concrete type. ReferenceLoopHandling.Ignore lets object graphs that
        /// refer back to a parent still be written. Each read deserializes a new object, so edits
        /// to it persist only when it is assigned back.
        /// </summary>
        public static LabelPartInfo SelectedSupplyInformation
        {
            get
            {
                try
                {
                    var json = Settings.GetSettings(_selectedSupplyInformationKey, (string)null);
                    // With nothing stored, the part is looked up by a fixed part name in the parts
                    // database. The catch below uses the same lookup as its fallback when the
                    // stored JSON cannot be deserialized.
                    if (json == null)
                    {
                        return Common.GetPartsDb().GetLabelPartByName("PTL-42-439", true);
                    }

                    var selectedLabelPart = JsonConvert.DeserializeObject<LabelPartInfo>(json, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.All,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        ContractResolver = JsonConverterContractResolver.Instance
                    });

                    return selectedLabelPart;
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize selected supply information");
                    return Common.GetPartsDb().GetLabelPartByName("PTL-42-439", true);
                }
            }
            set
            {
                // Assigning null removes the key instead of storing a null value, so the next read
                // falls back to the fixed part.
                if (value == null)
                {
                    Settings.Remove(_selectedSupplyInformationKey);
                    return;
                }

                var json = JsonConvert.SerializeObject(value, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ContractResolver = JsonConverterContractResolver.Instance
                });
                Settings.SetSettings(_selectedSupplyInformationKey, json);
            }
        }

        /// <summary>
        /// The first-time and one-shot flags below default to false until they are set.
        /// </summary>
        public static bool IsFirstTimePrinterSetupComplete
        {
            get { return Settings.GetSettings(_firstTimePrinterSetupKey, false); }
            set { Settings.SetSettings(_firstTimePrinterSetupKey, value); }
        }

        public static bool IsFirstTimeVoiceInstructionSeen
        {
            get
            {
                return Settings.GetSettings(_firstTimeVoiceInstructionSeen, false);
            }
            set { Settings.SetSettings(_firstTimeVoiceInstructionSeen, value); }
        }

        /// <summary>
        /// Defaults to true, so the CSV warning shows until false is stored.
        /// </summary>
        public static bool ShowDualEntitySequenceCSVWarning
        {
            get { return Settings.GetSettings(_showDualEntitySequenceCSVWarning, true); }
            set { Settings.SetSettings(_showDualEntitySequenceCSVWarning, value); }
        }

        public static bool ShowSaveConfirmationPopup
        {
            get { return Settings.GetSettings(_showSaveConfirmationPopupKey, true); }
            set { Settings.SetSettings(_showSaveConfirmationPopupKey, value); }
        }

        public static bool ShowPortRecognitionPopup
        {
            get { return Settings.GetSettings(_showPortRecognitionPopupKey, true); }
            set { Settings.SetSettings(_showPortRecognitionPopupKey, value); }
        }
        
        /// <summary>
        /// Stored under the Lite-specific key; defaults to false.
        /// </summary>
        public static bool DontPrintTrailerKey
        {
            get { return Settings.GetSettings(_elmLiteDontPrintTrailerKey, false); }
            set { Settings.SetSettings(_elmLiteDontPrintTrailerKey, value); }
        }

        /// <summary>
        /// Set to true by the SelectedLanguage getter once its one-time code migration has run; it
        /// gates that migration.
        /// </summary>
        public static bool IsSelectedLanguageUpdated
        {
            get { return Settings.GetSettings(_selectedLanguageUpdated, false); }
            set { Settings.SetSettings(_selectedLanguageUpdated, value); }
        }

        /// <summary>
        /// Each read deserializes a new PrinterInformation from storage. Changes to the returned
        /// object are therefore not saved unless it is assigned back.
        /// </summary>
        public static PrinterInformation SelectedPrinterInformation
        {
            get
            {
                var json = Settings.GetSettings(_selectedPrinterInformationCacheKey, (string)null);
                if (json == null)
                {
                    return null;
                }

                try
                {
                    // Returns null when nothing is stored, when deserialization throws, or when
                    // Common.IsELMLite is true and the stored DriverName is not the one driver
                    // name accepted there. In that last case the stored JSON is left in place.
                    var printer = JsonConvert.DeserializeObject<PrinterInformation>(json, _defaultJsonSerializerSettings);
                    if(Common.IsELMLite && printer.DriverName != "MM100BT")
                    {
                        return null;

                    }
                    return printer;
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize selected printer information");
                    return null;
                }
            }
            set
            {
                // Null is passed to SetSettings rather than removing the key.
                if (value != null)
                {
                    var json = JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings);
                    Settings.SetSettings(_selectedPrinterInformationCacheKey, json);
                }
                else
                {
                    Settings.SetSettings(_selectedPrinterInformationCacheKey, null);
                }

                // Raised after the write, so handlers that read SelectedPrinterInformation get the
                // new value. It fires even when the same printer is assigned again.
                SelectedPrinterInformationPropertyChangedEventHandler?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Deserialized anew on every read, so changes to the returned list are lost unless the
        /// list is assigned back. Missing or unreadable JSON yields an empty list.
        /// </summary>
        public static List<PrinterInformation> PrinterInformationList
        {
            get
            {
                var json = Settings.GetSettings(_printerInformationListCacheKey, (string)null);
                if (json == null)
                {
                    return new List<PrinterInformation>();
                }

                try
                {
                    var printers = JsonConvert.DeserializeObject<List<PrinterInformation>>(json, _defaultJsonSerializerSettings);
                    return printers;
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize printer information list");
                    return new List<PrinterInformation>();
                }
            }
            set
            {
                // A null assignment is ignored, which leaves the previously stored list in place.
                if (value != null)
                {
                    var json = JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings);
                    Settings.SetSettings(_printerInformationListCacheKey, json);
                }
            }
        }

        /// <summary>
        /// Loaded once and cached; mutating the returned dictionary changes the cache, but nothing
        /// is written until the setter runs.
        /// </summary>
        public static Dictionary<PrinterInformation, int> PreviouslyIgnoredPrintersList
        {
            get
            {
                if (_previouslyIgnoredPrintersList == null)
                {
                    var json = Settings.GetSettings(_previouslyIgnoredPrintersListKey, (string)null);
                    if (json == null)
                    {
                        _previouslyIgnoredPrintersList = new Dictionary<PrinterInformation, int>();
                    }
                    else
                    {
                        try
                        {
                            // The map is stored as a JSON list of key/value pairs because
                            // Newtonsoft writes dictionary keys as strings and cannot rebuild
                            // PrinterInformation keys from them. ToDictionary turns the list back
                            // into a map; a duplicate key throws, which lands in the catch and
                            // starts the map empty.
                            _previouslyIgnoredPrintersList = JsonConvert
                                .DeserializeObject<List<KeyValuePair<PrinterInformation, int>>>(json,
                                    _defaultJsonSerializerSettings).ToDictionary(x => x.Key, x => x.Value);
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize previously ignored printers list");
                            _previouslyIgnoredPrintersList = new Dictionary<PrinterInformation, int>();
                        }
                    }
                }

                return _previouslyIgnoredPrintersList;
            }
            set
            {
                // Replaces the cache with the given instance and then persists it as a key/value
                // list.
                _previouslyIgnoredPrintersList = value;
                var val = JsonConvert.SerializeObject(_previouslyIgnoredPrintersList.ToList(), _defaultJsonSerializerSettings);
                Settings.SetSettings(_previouslyIgnoredPrintersListKey, val);
            }
        }

        /// <summary>
        /// The ordinal check only skips reassigning an identical string.
        /// </summary>
        public static string ApplicationUserFilesDirectoryPath
        {
            get => _applicationUserFilesDirectoryPath; 
            set { if (string.CompareOrdinal(_applicationUserFilesDirectoryPath, value) != 0){ _applicationUserFilesDirectoryPath = value; } }
        }

        /// <summary>
        /// Computed on each read from ApplicationUserFilesDirectoryPath plus a "fonts" subfolder;
        /// for example "/data/files" gives "/data/files/fonts" where '/' is the separator.
        /// Path.Combine throws ArgumentNullException if the base path has not been assigned yet.
        /// </summary>
        public static string ApplicationFontDirectoryPath => Path.Combine(ApplicationUserFilesDirectoryPath, "fonts");

        /// <summary>
        /// Memory-only path; like the other path properties, assignment is skipped when the new
        /// string is ordinally equal to the current one.
        /// </summary>
        public static string ExternalStorageRootPath
        {
            get => _externalStorageRootPath; 
            set
            {
                if (string.CompareOrdinal(_externalStorageRootPath, value) != 0)
                {
                    _externalStorageRootPath = value;
                }
            }
        }

        public static string DataDirectoryPath
        {
            get => _dataDirectoryPath;
            set
            {
                if (string.CompareOrdinal(_dataDirectoryPath, value) != 0)
                {
                    _dataDirectoryPath = value;
                }
            }
        }

        /// <summary>
        /// Stored as a string with "11" as the default value passed to GetSettings.
        /// </summary>
        public static string SavedFontSize
        {
            get { return Settings.GetSettings(_fontSizeKey, "11"); }
            set
            {
                Settings.SetSettings(_fontSizeKey, value); 
                // Runs after the write, so the logged text reads the new size back; for example it
                // becomes "Default: <family> 12" after storing "12".
                AnalyticsHelper.TryLogAnalytics(() => 
                    {
                        var filterString = $"Default: {SavedFontName} {SavedFontSize}";
                        Common.Analytics?.LogEvent("Environment", "Default Font", filterString);
                    });
            } 
        }

        /// <summary>
        /// The getter goes through DefaultFontSetting and can therefore trigger that getter's
        /// fallback write.
        /// </summary>
        public static string SavedFontName
        {
            get { return DefaultFontSetting.FontFamily; }
            set
            {
                // Accepts either a full font name or a family name and stores the first
                // FontMapper.FontCache entry that matches. A name not found in the cache is
                // ignored without any error.
                var font = FontMapper.FontCache.FirstOrDefault(f => f.FullFontName == value || f.FontFamily == value);
                if (font != null)
                    DefaultFontSetting = font;
            }
        }

        /// <summary>
        /// A saved font is honored only if FontMapper.FontCache still holds an entry with the same
        /// FullFontName. Otherwise, including when nothing is saved or the JSON fails to parse, the
        /// embedded fallback font is written back through the setter and returned. Reading this
        /// property can therefore change storage.
        /// </summary>
        public static FontFile DefaultFontSetting
        {
            get
            {
                var json = Settings.GetSettings(_defaultFontCacheKey, (string) null);

                // The fallback is built on every read, whether or not it ends up being returned.
                var defaultBradyFixedSpaceFont = new FontFile
                {
                    FontFamily = "Syranex Fixed Width Condensed",
                    FullFontName = "Syranex Fixed Width Condensed",
                    SupportsBold = false,
                    SupportsItalic = false,
                    IsEmbedded = true,
                    Path = "Syranex Fixed Width Condensed.ttf"
                };

                FontFile savedFontSetting = null;
                if (!string.IsNullOrWhiteSpace(json))
                {
                    try
                    {
                        savedFontSetting = JsonConvert.DeserializeObject<FontFile>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize default font setting");
                    }
                }

                if (savedFontSetting != null && FontMapper.FontCache.Any(f => f.FullFontName == savedFontSetting.FullFontName))
                {
                    return savedFontSetting;
                }

                // Persisting the fallback means later reads find a stored font and skip the
                // parse-failure path, as long as that font is also in FontCache.
                DefaultFontSetting = defaultBradyFixedSpaceFont;
                return defaultBradyFixedSpaceFont;
            }
            set
            {
                var serializedJson = JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings);
                Settings.SetSettings(_defaultFontCacheKey, serializedJson);
            }
        }

        /// <summary>
        /// With nothing stored the type is Code128.
        /// </summary>
        public static BarcodeType SavedBarcodeType
        {
            get
            {
                var p = Settings.GetSettings(_savedBarcodeTypeKey, (string) null);
                if (p == null)
                {
                    return BarcodeType.Code128;
                }

                // Enum.Parse accepts the member name written by the setter; text that names no
                // BarcodeType member makes it throw to the caller.
                return (BarcodeType) Enum.Parse(typeof(BarcodeType), p);
            }
            set { Settings.SetSettings(_savedBarcodeTypeKey, value.ToString()); }
        }

        /// <summary>
        /// Reading returns the history with entries for files that no longer exist filtered out,
        /// but it never rewrites storage.
        /// </summary>
        public static IEnumerable<string> FileHistory
        {
            get
            {
                var rawValue = Settings.GetSettings(_fileHistoryKey, (string) null);

                // U+001C is the ASCII file-separator control character. Using it as the delimiter
                // means paths that contain commas survive the round trip; the comma is used only
                // while the legacy flag is still true.
                var separatorToUse = '\u001C';
                if (Settings.GetSettings(_usingOldFileHistorySeparatorKey, true))
                {
                    separatorToUse = ',';
                }
                // RemoveEmptyEntries drops blanks, so an empty stored string, or consecutive or
                // trailing separators, produce no entries. A missing value becomes an empty list
                // just below.
                var fileHistory = rawValue?.Split(new[] {separatorToUse}, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (fileHistory == null)
                {
                    fileHistory = new List<string>();
                }

                //filter out deleted files
                var _localFileService = Common.GetInstance<ILocalFileService>();
                // Each entry costs one synchronous existence check against its path relative to
                // the user files directory. Entries that were filtered out remain in storage until
                // the setter writes a new history.
                fileHistory.RemoveAll(f => !_localFileService.FileExistsNonAsync(_localFileService.GetPathRelativeToUserFilesDirectory(f)));

                return fileHistory;
            }
            set
            {
                var fileHistory = string.Join("\u001C", value);

                Settings.SetSettings(_fileHistoryKey, fileHistory);
                Settings.SetSettings(_usingOldFileHistorySeparatorKey, false);
            }
        }

        /// <summary>
        /// Negative infinity is the default passed to GetSettings and serves as the not-set marker,
        /// which is mapped to null. A real density is returned as stored.
        /// </summary>
        public static double? SavedBarcodeDensity
        {
            get
            {
                var result = Settings.GetSettings(_savedBarcodeDensityKey, double.NegativeInfinity);
                return double.IsNegativeInfinity(result) ? (double?) null : result;
            }
            // Values are written as invariant-culture text: 0.5 becomes "0.5" even under a culture
            // that uses a decimal comma. Null writes null to clear the setting.
            set { Settings.SetSettings(_savedBarcodeDensityKey, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null); }
        }

        /// <summary>
        /// Same scheme as SavedBarcodeDensity: negative infinity stands for not set, and values are
        /// written as invariant-culture text.
        /// </summary>
        public static double? SavedBarcodeHeight
        {
            get
            {
                var result = Settings.GetSettings(_savedBarcodeHeightKey, double.NegativeInfinity);
                return double.IsNegativeInfinity(result) ? (double?)null : result;
            }
            set { Settings.SetSettings(_savedBarcodeHeightKey, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null); }
        }

        /// <summary>
        /// 0.0 is the default. Unlike density and height there is no null state, so a stored 0
        /// cannot be told apart from never set.
        /// </summary>
        public static double SavedBarcodeRatio
        {
            get { return Settings.GetSettings(_savedBarcodeRatioKey, 0.0); }
            set { Settings.SetSettings(_savedBarcodeRatioKey, value); }
        }

        /// <summary>
        /// A blank or missing value reads as null; any other text goes through Enum.Parse, which
        /// throws for a name that is not a PositionPoint member.
        /// </summary>
        public static PositionPoint? SavedBarcodeHRTextLocation
        {
            get
            {
                var text = Settings.GetSettings(_savedBarcodeHRTextKey, (string) null);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return (PositionPoint) Enum.Parse(typeof(PositionPoint), text);
                }

                return null;
            }
            // For a null PositionPoint?, ToString returns an empty string, which the getter's
            // IsNullOrWhiteSpace check turns back into null.
            set { Settings.SetSettings(_savedBarcodeHRTextKey, value.ToString()); }
        }

        /// <summary>
        /// Loaded once and then kept in the static field. TypeNameHandling.All in the shared
        /// settings records each value's concrete subclass, so for example a
        /// DefaultSettingsTubeModel entry comes back as that type rather than as
        /// DefaultSettingsBaseModel.
        /// </summary>
        private static Dictionary<AppDefaultSettingsDictionaryKey, DefaultSettingsBaseModel> AppDefaultSettingsDictionaryInstance
        {
            get
            {
                if (_appDefaultSettingsDictionary == null)
                {
                    var json = Settings.GetSettings(_appDefaultSettingsDictionaryCacheKey, (string) null);

                    if (json == null)
                    {
                        _appDefaultSettingsDictionary = new Dictionary<AppDefaultSettingsDictionaryKey, DefaultSettingsBaseModel>();
                    }
                    else
                    {
                        try
                        {
                            // Read as a list of key/value pairs because struct keys cannot be
                            // Newtonsoft dictionary property names. If parsing fails the map
                            // starts empty, and the old JSON stays in storage until
                            // SerializeAppDefaultSettingsDictionary next overwrites it.
                            _appDefaultSettingsDictionary = JsonConvert
                                .DeserializeObject<List<KeyValuePair<AppDefaultSettingsDictionaryKey, DefaultSettingsBaseModel>>>(json,
                                    _defaultJsonSerializerSettings)
                                .ToDictionary(x => x.Key, x => x.Value);
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize app default settings dictionary");
                            _appDefaultSettingsDictionary = new Dictionary<AppDefaultSettingsDictionaryKey, DefaultSettingsBaseModel>();
                        }
                    }
                }

                return _appDefaultSettingsDictionary;
            }
        }

        /// <summary>
        /// The outer key is a printer driver name or _allPrintersKey, the inner key an application
        /// type, and the value the part last used for that app on that printer. The first read
        /// loads and, if needed, migrates the stored JSON. Later reads return the cached map, which
        /// callers change in place before SerializeAppDefaultSettingsDictionary persists it.
        /// </summary>
        public static Dictionary<string, Dictionary<AppType, string>> AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance
        {
            get
            {
                if (_appDefaultsSettingsLastUsedPartPerAppDictionary == null)
                {
                    var json = Settings.GetSettings(_appDefaultSettingsLastUsedPartPerAppDictionaryCacheKey, (string) null);

                    if (json == null)
                    {
                        _appDefaultsSettingsLastUsedPartPerAppDictionary = new Dictionary<string, Dictionary<AppType, string>>();
                    }
                    else
                    {
                        try
                        {
                            // First attempt: the current nested layout, keyed by printer and then
                            // by app.
                            _appDefaultsSettingsLastUsedPartPerAppDictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<AppType, string>>>(json, _defaultJsonSerializerSettings);
                        }
                        catch
                        {
                            // Fallback for the flat AppType-to-part layout. The same inner
                            // dictionary instance is added under the DriverName of each
                            // ExpressLabelsPrinterData entry whose PrinterData.SaveLastUsed is
                            // true, so those printers share one inner dictionary until the map is
                            // reloaded. If this layout also fails, the map starts empty. Either
                            // way the result is then written back, and that write reads the
                            // property, which returns the field directly because it is already
                            // set.
                            try
                            {
                                //If the json is saved as an out of date printerType : part(yPartString) key/value pair, this will parse that out and convert it into the new format
                                var printTypeOldAppDefaults =
                                    JsonConvert.DeserializeObject<Dictionary<AppType, string>>(json, _defaultJsonSerializerSettings);
                                _appDefaultsSettingsLastUsedPartPerAppDictionary = new Dictionary<string, Dictionary<AppType, string>>();

                                foreach (var data in ExpressLabelsPrinterData.ExpressLabelsPrinterDataList)
                                {
                                    if (data.PrinterData.SaveLastUsed)
                                    {
                                        _appDefaultsSettingsLastUsedPartPerAppDictionary.Add(data.PrinterData.DriverName, printTypeOldAppDefaults);
                                    }
                                }
                            }
                            catch
                            {
                                _appDefaultsSettingsLastUsedPartPerAppDictionary = new Dictionary<string, Dictionary<AppType, string>>();
                            }

                            //make sure json is saved as new format
                            Settings.SetSettings(_appDefaultSettingsLastUsedPartPerAppDictionaryCacheKey, JsonConvert.SerializeObject(AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance, _defaultJsonSerializerSettings));
                        }
                    }

                    //convert last used parts per apps (for LMs) to be y-numbers instead of part names so that it works after changing language
                    try
                    {
                        // Conversion runs only when the first inner value of the first printer
                        // entry still resolves as a part name, which is taken to mean that the map
                        // holds names. Every name is then replaced by the YNumber of its part's
                        // first related part, and is dropped if it no longer resolves. For
                        // example, {"AllPrinters": {Custom: <part name>}} becomes {"AllPrinters":
                        // {Custom: <that part's YNumber>}} and is saved at once.
                        var partsDb = Common.GetPartsDb();
                        if (_appDefaultsSettingsLastUsedPartPerAppDictionary.Count > 0 && _appDefaultsSettingsLastUsedPartPerAppDictionary.First().Value.Count > 0 && 
                            partsDb.GetLabelPartByName(_appDefaultsSettingsLastUsedPartPerAppDictionary.First().Value.First().Value) != null)
                        {
                            // A new map is built rather than editing the loaded one in place. A
                            // printer whose names all fail to resolve is kept with an empty inner
                            // dictionary.
                            var convertedPartNameToYNumberDict = new Dictionary<string, Dictionary<AppType, string>>(_appDefaultsSettingsLastUsedPartPerAppDictionary.Count);
                            
                            foreach ( var printerKvp in _appDefaultsSettingsLastUsedPartPerAppDictionary)
                            {
                                var appDic = new Dictionary<AppType, string>(printerKvp.Value.Count);
                                foreach (var appTypekvp in printerKvp.Value)
                                {
                                    var part = partsDb.GetLabelPartByName(appTypekvp.Value, true);
                                    var yNumber = part?.RelatedParts.First().YNumber;
                                    if (yNumber != null)
                                    {
                                        appDic.Add(appTypekvp.Key, yNumber);
                                    }
                                }
                                convertedPartNameToYNumberDict.Add(printerKvp.Key, appDic);
                            }

                            _appDefaultsSettingsLastUsedPartPerAppDictionary = convertedPartNameToYNumberDict;
                            Settings.SetSettings(_appDefaultSettingsLastUsedPartPerAppDictionaryCacheKey, JsonConvert.SerializeObject(_appDefaultsSettingsLastUsedPartPerAppDictionary, _defaultJsonSerializerSettings));
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure in the check or the conversion discards the whole map, not
                        // just the entries that could not be converted, and the empty map is not
                        // written back here.
                        ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Error converting last used parts per app from part names to y-numbers.");
                        _appDefaultsSettingsLastUsedPartPerAppDictionary = new Dictionary<string, Dictionary<AppType, string>>();
                    }
                }

                return _appDefaultsSettingsLastUsedPartPerAppDictionary;
            }
        }

        /// <summary>
        /// Keyed by a printer instance Guid. The getter caches what it loads, and JSON that cannot
        /// be read gives an empty dictionary.
        /// </summary>
        public static Dictionary<Guid, string> LastDiscoveredPrinterPartPerPrinterDictionaryInstance
        {
            get
            {
                if (_lastDiscoveredPrinterPartPerPrinterInstanceDictionary == null)
                {
                    var json = Settings.GetSettings(_lastDiscoveredPrinterPartPerPrinterTypeDictionaryCacheKey, (string) null);

                    try
                    {
                        _lastDiscoveredPrinterPartPerPrinterInstanceDictionary = json == null ? new Dictionary<Guid, string>() : JsonConvert.DeserializeObject<Dictionary<Guid, string>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize last discovered printer part per printer dictionary");
                        _lastDiscoveredPrinterPartPerPrinterInstanceDictionary = new Dictionary<Guid, string>();
                    }
                }

                return _lastDiscoveredPrinterPartPerPrinterInstanceDictionary;
            }
            // Writes the given dictionary to storage only; the cached field that the getter
            // returns is not reassigned here.
            set
            {
                Settings.SetSettings(_lastDiscoveredPrinterPartPerPrinterTypeDictionaryCacheKey, JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings));
            }
        }

        /// <summary>
        /// Upload times are kept as plain strings per printer key, with no date parsing in this
        /// class. Loading and caching follow the same pattern as the printer-part dictionary above.
        /// </summary>
        public static Dictionary<string, string> LastAnalyticsUploadTimePerPrinterDictionaryInstance
        {
            get
            {
                if (_lastAnalyticsUploadTimePerPrinterInstanceDictionary == null)
                {
                    var json = Settings.GetSettings(_lastAnalyticsUploadTimePerPrinterTypeDictionaryCacheKey, (string) null);

                    try
                    {
                        _lastAnalyticsUploadTimePerPrinterInstanceDictionary = json == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize last analytics upload time per printer dictionary");
                        _lastAnalyticsUploadTimePerPrinterInstanceDictionary = new Dictionary<string, string>();
                    }
                }

                return _lastAnalyticsUploadTimePerPrinterInstanceDictionary;
            }
            set
            {
                Settings.SetSettings(_lastAnalyticsUploadTimePerPrinterTypeDictionaryCacheKey, JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings));
            }
        }

        /// <summary>
        /// -1 means unset or blank. Both double.Parse and ToString use the current culture's number
        /// format, unlike the invariant-culture barcode values above.
        /// </summary>
        public static double SavedContinuousLabelLength
        {
            get
            {
                var val = Settings.GetSettings(_savedContinuousLabelLengthKey, (string) null);
                if (string.IsNullOrWhiteSpace(val))
                {
                    return -1;
                }
                else
                {
                    return double.Parse(val);
                }
            }
            set { Settings.SetSettings(_savedContinuousLabelLengthKey, value.ToString()); }
        }

        /// <summary>
        /// Returns null only when nothing is stored or when the fallback in the catch itself fails.
        /// </summary>
        public static LanguageViewModel SelectedLanguage
        {
            get
            {
                try
                {
                    var json = Settings.GetSettings(_languageSelectedKey, (string)null);
                    if (json == null)
                    {
                        return null;
                    }

                    var languageViewModel = JsonConvert.DeserializeObject<LanguageViewModel>(json, _defaultJsonSerializerSettings);
                    // One-time upgrade of a stored language. The display name is recomputed from
                    // the culture code, and en-GB, es-MX, fr-CA and pt-BR collapse to their
                    // neutral codes; other codes such as en-US are kept. The result is saved and
                    // IsSelectedLanguageUpdated is set, so this block does not run again.
                    if (!IsSelectedLanguageUpdated)
                    {
                        languageViewModel.Name = CultureHelper.GetName(languageViewModel.CultureCode);
                        switch (languageViewModel.CultureCode)
                        {
                            case "en-GB":
                                languageViewModel.CultureCode = "en";
                                break;
                            case "es-MX":
                                languageViewModel.CultureCode = "es";
                                break;
                            case "fr-CA":
                                languageViewModel.CultureCode = "fr";
                                break;
                            case "pt-BR":
                                languageViewModel.CultureCode = "pt";
                                break;
                        }

                        SelectedLanguage = languageViewModel;
                        IsSelectedLanguageUpdated = true;
                    }

                    // A missing parts-database culture code is filled in from LanguageData by
                    // matching CultureCode. The fill-in is not written back, so it is recomputed
                    // on each read, and it stays null when no entry matches.
                    if (string.IsNullOrWhiteSpace(languageViewModel.PartsDatabaseCultureCode))
                    {
                        languageViewModel.PartsDatabaseCultureCode = new LanguageData()
                            .FirstOrDefault(l => l.CultureCode == languageViewModel.CultureCode)?.PartsDatabaseCultureCode;
                    }

                    return languageViewModel;
                }
                catch (Exception e)
                {
                    // Any failure falls back to US English, which is saved and flagged as already
                    // updated. This includes stored JSON that deserializes to null and then fails
                    // at its first member access. If even that save throws, null is returned.
                    try
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error getting language view model from settings. Defaulting to en-us.");
                        var defaultLanguage = new LanguageViewModel
                        {
                            CultureCode = "en-US",
                            Name = "English",
                            PartsDatabaseCultureCode = "en-us"
                        };
                        IsSelectedLanguageUpdated = true;
                        SelectedLanguage = defaultLanguage;
                        return defaultLanguage;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            // A null value is serialized as the JSON text "null"; the getter then deserializes it
            // to null and ends up in the catch fallback.
            set
            {
                var json = JsonConvert.SerializeObject(value, _defaultJsonSerializerSettings);
                Settings.SetSettings(_languageSelectedKey, json);
            }
        }
        
        /// <summary>
        /// Cached after the first successful parse. When storage holds nothing parseable the cache
        /// stays null, and storage is read again on the next access. Both DateTime.ToString() and
        /// DateTime.TryParse use the current culture.
        /// </summary>
        public static DateTime? LastAppCrash
        {
            get 
            { 
                if(_lastAppCrash.HasValue)
                    return _lastAppCrash;

                var lastAppCrashString = Settings.GetSettings(_lastAppCrashKey, (string) null);
                if (lastAppCrashString != null && DateTime.TryParse(lastAppCrashString, out DateTime dt))
                {
                    _lastAppCrash = dt;
                }
                return _lastAppCrash;
            }
            set
            {
                // Only a changed value is written; assigning null stores null through SetSettings
                // and clears the cache.
                if (_lastAppCrash != value)
                {
                    _lastAppCrash = value;
                    Settings.SetSettings(_lastAppCrashKey, _lastAppCrash?.ToString());
                }
            }
        }

        /// <summary>
        /// Created on first demand: a stored GUID is reused, otherwise a new one is generated and
        /// saved at once, so later reads return the same value. The property has no setter and
        /// never returns null.
        /// </summary>
        public static Guid? ClientId
        {
            get
            {
                if (_clientId.HasValue)
                    return _clientId;

                var json = Settings.GetSettings(_clientIdKey, (string)null);
                if (Guid.TryParse(json, out var clientId))
                {
                    _clientId = clientId;
                }
                else
                {
                    _clientId = Guid.NewGuid();
                    Settings.SetSettings(_clientIdKey, _clientId.Value.ToString());
                }

                return _clientId;
            }
        }


        /// <summary>
        /// Loaded lazily like the other cached lists; missing or unreadable JSON yields an empty
        /// list.
        /// </summary>
        public static IEnumerable<ChemicalCategoriesInfoModel> CustomUsPipemarkerChemicalsList
        {
            get
            {
                if (_customUsPipemarkerChemicalsList == null)
                {
                    var json = Settings.GetSettings(_customUsPipemarkerChemicalsKey, (string)null);

                    try
                    {
                        _customUsPipemarkerChemicalsList = json == null ? new List<ChemicalCategoriesInfoModel>() : JsonConvert.DeserializeObject<List<ChemicalCategoriesInfoModel>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize custom US pipemarker chemicals list");
                        _customUsPipemarkerChemicalsList = new List<ChemicalCategoriesInfoModel>();
                    }
                }
                
                return _customUsPipemarkerChemicalsList;
            }
            set
            {
                // Null or an empty sequence deletes the stored entry rather than writing an empty
                // JSON array.
                if (value == null || !value.Any())
                {
                    if (Settings.Contains(_customUsPipemarkerChemicalsKey))
                    {
                        Settings.Remove(_customUsPipemarkerChemicalsKey);
                    }
                    return;
                }

                // ToList copies the incoming sequence, so a lazily evaluated query is evaluated
                // once here, and later changes to the source do not reach the cache.
                _customUsPipemarkerChemicalsList = value.ToList();
                Settings.SetSettings(_customUsPipemarkerChemicalsKey, JsonConvert.SerializeObject(_customUsPipemarkerChemicalsList, _defaultJsonSerializerSettings));
            }
        }

        /// <summary>
        /// Same load-and-cache pattern as the custom list, stored under its own key.
        /// </summary>
        public static IEnumerable<ChemicalCategoriesInfoModel> RecentUsPipemarkerChemicalsList
        {
            get
            {
                if (_recentUsPipemarkerChemicalsList == null)
                {
                    var json = Settings.GetSettings(_recentUsPipemarkerChemicalsKey, (string)null);

                    try
                    {
                        _recentUsPipemarkerChemicalsList = json == null ? new List<ChemicalCategoriesInfoModel>() : JsonConvert.DeserializeObject<IEnumerable<ChemicalCategoriesInfoModel>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize recent US pipemarker chemicals list");
                        _recentUsPipemarkerChemicalsList = new List<ChemicalCategoriesInfoModel>();
                    }
                }
                
                return _recentUsPipemarkerChemicalsList;
            }
            set
            {
                if (value == null || !value.Any())
                {
                    if (Settings.Contains(_recentUsPipemarkerChemicalsKey))
                    {
                        Settings.Remove(_recentUsPipemarkerChemicalsKey);
                    }
                    return;
                }

                _recentUsPipemarkerChemicalsList = value.ToList();
                Settings.SetSettings(_recentUsPipemarkerChemicalsKey, JsonConvert.SerializeObject(_recentUsPipemarkerChemicalsList, _defaultJsonSerializerSettings));
            }
        }

        // Local Settings

        public static BreakerBoxModel LastUsedOrDefaultBreakerBoxModelSettings
        {
            // Uses plain JsonConvert without the shared settings, so no type names are written or
            // expected for this layout model. When nothing is stored or parsing fails, a new
            // default is returned with six poles of 1 and a solid separator. Orientation and
            // breaker width follow IsUnitOfMeasureInInches: vertical with width 0.75 for inches,
            // horizontal with a different fixed width otherwise.
            get
            {
                try
                {
                    if (Settings.Contains(_breakerBoxModelKey))
                    {
                        return JsonConvert.DeserializeObject<BreakerBoxModel>(Settings.GetSettings(_breakerBoxModelKey, (string)null));
                    }
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error when deserializing breaker box model.");
                }

                return new BreakerBoxModel
                {
                    IsVertical = IsUnitOfMeasureInInches,
                    Separator = BreakerSeparatorType.Solid,
                    BreakerWidth = IsUnitOfMeasureInInches ? 0.75 : 0.6889764,
                    PoleConfiguration = new List<double> {1, 1, 1, 1, 1, 1},
                };
            }
            // Serialized with default JsonConvert settings to match the plain read in the getter.
            set => Settings.SetSettings(_breakerBoxModelKey, JsonConvert.SerializeObject(value));
        }

        public static TerminalBlockModel LastUsedOrDefaultTerminalBlockModelSettings
        {
            // Each read returns a new object, so edits persist only when assigned back. The
            // default is horizontal with solid separators and six positions, each at the 0.15
            // default pitch.
            get
            {
                try
                {
                    if (Settings.Contains(_terminalBlockModelKey))
                    {
                        return JsonConvert.DeserializeObject<TerminalBlockModel>(Settings.GetSettings(_terminalBlockModelKey, (string)null));
                    }
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error when deserializing terminal block model.");
                }

                return new TerminalBlockModel
                {
                    IsVertical = false,
                    Separator = TerminalBlockSeparatorType.Solid,
                    DefaultPitch = 0.15,
                    PitchConfiguration = new List<double>(Enumerable.Repeat(0.15, 6))
                };
            }
            set => Settings.SetSettings(_terminalBlockModelKey, JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The default is horizontal with dashed separators and six ports, each 0.61 to match
        /// Distance. Like the models above, it is read and written without type names.
        /// </summary>
        public static PatchPanelModel LastUsedOrDefaultPatchPanelModelSettings
        {
            get 
            { 
                try
                {
                    if (Settings.Contains(_patchPanelModelKey))
                    {
                        return JsonConvert.DeserializeObject<PatchPanelModel>(Settings.GetSettings(_patchPanelModelKey, (string)null));
                    }
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error when deserializing patch panel model.");
                }

                return new PatchPanelModel()
                {
                    IsVertical = false,
                    Separator = PatchPanelSeparatorType.DashedLines,
                    Distance = 0.61,
                    PortConfiguration = new List<double>(Enumerable.Repeat(0.61,6))
                }; 
            }
            set => Settings.SetSettings(_patchPanelModelKey, JsonConvert.SerializeObject(value));
        }
        /// <summary>
        /// Profile values are stored as given, with null as the default; UsePersonalData defaults
        /// to false.
        /// </summary>
        public static string Country
        {
            get => Settings.GetSettings(_countryKey, (string)null);
            set => Settings.SetSettings(_countryKey, value);
        }
        public static string Email
        {
            get => Settings.GetSettings(_emailKey, (string)null);
            set => Settings.SetSettings(_emailKey, value);
        }
        /// <summary>
        /// Defaults to false until a value is stored.
        /// </summary>
        public static bool UsePersonalData
        {
            get => Settings.GetSettings(_usePersonalDataKey, false);
            set => Settings.SetSettings(_usePersonalDataKey, value);
        }

        #region Font Mapping

        /// <summary>
        /// Null or empty maps are ignored rather than stored. The saved substitution map can
        /// therefore be replaced through this method but never cleared.
        /// </summary>
        public static void NotifyFontMapChanged(ObservableDictionary<FontFile, FontFile> newFontMap)
        {
            if (newFontMap == null || newFontMap.Count == 0)
            {
                return;
            }

            var dictString = SerializeDictionaryOfFontFiles(newFontMap);
            Settings.SetSettings(_fontMappingCacheKeyPrefix, dictString);
        }

        #endregion

        #region Helpwise Settings Methods

        /// <summary>
        /// Resolves which part an application should default to, then returns its saved settings or
        /// new ones. Without a yNumber, the last-used part for the selected printer is tried first,
        /// then the printer's default part. A YNumber not found in the local parts database becomes
        /// null, so the lookup and creation below use a key with no part.
        /// </summary>
        public static DefaultSettingsBaseModel GetAppDefaultSettings(AppType appType, string yNumber = null)
        {
            var fellBackToDefaultPartForPrinter = false;

            // True only when the caller supplies yNumber; the value is copied into
            // HadBidiOnCreation on the returned model.
            var isYNumberFromBid = true;
            if (yNumber == null)
            {
                isYNumberFromBid = false;
                // The driver name of the selected printer, or _allPrintersKey when none is
                // selected, picks the outer entry of the last-used map.
                var lastUsedPartPerAllPrinters = SelectedPrinterInformation?.DriverName ?? _allPrintersKey;

                if (AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.ContainsKey(lastUsedPartPerAllPrinters) &&
                    AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters].ContainsKey(appType))
                {
                    yNumber = AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters][appType];
                }

                if (yNumber == null)
                {
                    //if no last used parts per app/printer then get the default part based on printer size and use darkenst white part
                    var partNumber = ExpressLabelsPrinterData.GetDefaultPart(SelectedPrinterInformation?.DriverName, appType);

                    // Orders the default part's related parts with SpecificColorFirstComparer,
                    // given opaque white (ARGB 255,255,255,255), and takes the first YNumber. An
                    // unknown part leaves yNumber null.
                    yNumber = Common.GetPartsDb().GetLabelPartByName(partNumber, true)
                        ?.RelatedParts.OrderBy(rp => rp.Color.Color, new SpecificColorFirstComparer(System.Drawing.Color.FromArgb(255, 255, 255, 255)))
                        .First().YNumber;

                    // Marks a YNumber that came from the printer default so that it is not
                    // recorded as the user's last-used part below.
                    fellBackToDefaultPartForPrinter = yNumber != null;
                }
            }

            //check if y-number is actually in local parts db
            if (Common.GetPartsDb().GetLabelPartByYNumber(yNumber, true) == null)
            {
                yNumber = null;
            }

            // TryGetValue leaves defaultSettings null when the key is absent, which the next
            // branch treats as the signal to create new settings.
            AppDefaultSettingsDictionaryInstance.TryGetValue(new AppDefaultSettingsDictionaryKey(appType, yNumber), out var defaultSettings);

            if (defaultSettings == null)
            {
                defaultSettings = CreateDefaultSettingsModel(appType, yNumber);

                // Saving happens only for a real part chosen by the caller or taken from the
                // last-used map. Settings for a printer default or a null YNumber are returned but
                // not stored. For example, the first use of an app on a printer with no history
                // gets the printer default, and nothing is written until SaveAppDefaultSettings is
                // called.
                if (yNumber != null && !fellBackToDefaultPartForPrinter)
                {
                    SaveAppDefaultSettings(defaultSettings);
                }
            }
            
            // Set on every call, including on models already held in the cached map, so the flag
            // reflects the latest request rather than the model's first creation.
            defaultSettings.HadBidiOnCreation = isYNumberFromBid;

            return defaultSettings;
        }

        /// <summary>
        /// Upserts the model under its (ApplicationType, YNumber) key and records that YNumber as
        /// the app's last-used part for the current printer key, then writes both maps. The model
        /// object itself is cached, so later changes to it appear in the cache before the next
        /// save.
        /// </summary>
        internal static void SaveAppDefaultSettings(DefaultSettingsBaseModel defaultSettings)
        {
            var appDefaultSettingsDictionaryKey = new AppDefaultSettingsDictionaryKey(defaultSettings.ApplicationType, defaultSettings.YNumber);
            if (AppDefaultSettingsDictionaryInstance.ContainsKey(appDefaultSettingsDictionaryKey))
            {
                AppDefaultSettingsDictionaryInstance[appDefaultSettingsDictionaryKey] = defaultSettings;
            }
            else
            {
                AppDefaultSettingsDictionaryInstance.Add(new AppDefaultSettingsDictionaryKey(defaultSettings.ApplicationType, defaultSettings.YNumber), defaultSettings);
            }

            // Same printer-key rule as GetAppDefaultSettings, so a save and a later lookup meet
            // under the same outer entry.
            var lastUsedPartPerAllPrinters = SelectedPrinterInformation?.DriverName ?? _allPrintersKey;

            //save last used parts per application
            if (AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.ContainsKey(lastUsedPartPerAllPrinters))
            {
                if (AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters].ContainsKey(defaultSettings.ApplicationType))
                {
                    AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters][defaultSettings.ApplicationType] = defaultSettings.YNumber;
                }
                else
                {
                    AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters].Add(defaultSettings.ApplicationType, defaultSettings.YNumber);
                }
            }
            else
            {
                AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.Add(lastUsedPartPerAllPrinters, new Dictionary<AppType, string> {{defaultSettings.ApplicationType, defaultSettings.YNumber}});
            }

            SerializeAppDefaultSettingsDictionary();
        }

        /// <summary>
        /// Removes a part from the stored defaults for every AppType. It drops the settings entry
        /// keyed by that YNumber and removes each whole printer entry whose last-used part for that
        /// app is this part. It also clears the part from the recent-parts lists, then saves both
        /// maps once. Blank input returns at once. Errors are logged and not rethrown, and in that
        /// case the maps are not saved.
        /// </summary>
        internal static void DeleteAppDefaultSettingsUsingPart(string yNumber)
        {
            if (string.IsNullOrWhiteSpace(yNumber))
            {
                return;
            }

            try
            {
                //remove from app default settings dictionary
                //remove from save last printed parts per app
                foreach (var appType in Enum.GetNames(typeof(AppType)).Select(a => Enum.Parse(typeof(AppType), a)))
                {
                    var key = new AppDefaultSettingsDictionaryKey((AppType)appType, yNumber);

                    if (AppDefaultSettingsDictionaryInstance.ContainsKey(key))
                    {
                        AppDefaultSettingsDictionaryInstance.Remove(key);
                    }

                    // A match removes the printer's entire inner dictionary, not only that app's
                    // entry.
                    foreach (var lastUsedPartPerAppKvp in AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance)
                    {
                        if (lastUsedPartPerAppKvp.Value.ContainsKey((AppType)appType) &&
                            AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAppKvp.Key][(AppType)appType] == yNumber)
                        {
                            AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.Remove(lastUsedPartPerAppKvp.Key);
                        }
                    }

                    //remove from recently used parts per app
                    RecentPartsPerAppManager.DeletePartFromRecentUsedPartsForApp((AppType)appType, yNumber);
                }

                SerializeAppDefaultSettingsDictionary();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(typeof(AppSettings), ex, "Error deleting app default settings using part.");
            }
        }

        /// <summary>
        /// Crash reporting and usage tracking both default to true when nothing has been stored.
        /// </summary>
        public static bool CanAutoSendCrashes
        {
            get => Settings.GetSettings(_canAutoSendCrashes, true); set => Settings.SetSettings(_canAutoSendCrashes, value);
        }

        public static bool CanTrackUsage
        {
            get => Settings.GetSettings(_logUsage, true); set => Settings.SetSettings(_logUsage, value);
        }

        /// <summary>
        /// Without a yNumber, this answers whether the current printer key has a last-used part for
        /// the app. With one, it answers whether the settings map holds an entry for that exact app
        /// and YNumber. Unlike GetAppDefaultSettings, it does not consult the parts database.
        /// </summary>
        public static bool HasSavedPartSetting(AppType appType, string yNumber = null)
        {
            var lastUsedPartPerAllPrinters = SelectedPrinterInformation?.DriverName ?? _allPrintersKey; 

            if (yNumber == null)
            {
                return AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance.ContainsKey(lastUsedPartPerAllPrinters) &&
                       AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance[lastUsedPartPerAllPrinters].ContainsKey(appType);
            }

            return AppDefaultSettingsDictionaryInstance.ContainsKey(new AppDefaultSettingsDictionaryKey(appType, yNumber));
        }

        #endregion

        /// <summary>
        /// The value is written either way, but analytics is logged only when the option is
        /// switched on.
        /// </summary>
        public static bool AlwaysAskForFontSubstitutes
        {
            get { return Settings.GetSettings(_askforFontReplacement, false); }
            set 
            { 
                Settings.SetSettings(_askforFontReplacement, value);
                if (value)
                    AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Ask for Font Substitutes", "Always ask for substitutes"));
            }
        }

        #region no longer needed options, just default to saving
        /// <summary>
        /// Memory-only flag that starts false each run; nothing in this class persists it.
        /// </summary>
        public static bool HasiCloud { get; set; } = false;
        #endregion

        #region Settings Properties

        /// <summary>
        /// Defaults to true. The setter compares against the stored value, so assigning an
        /// unchanged value neither writes nor logs. The logged label is the new value read back,
        /// "True" or "False".
        /// </summary>
        public static bool CheckForErrorsPrePrinting
        {
            get { return Settings.GetSettings(_checkErrorsPrePrinting, true); }
            set
            {
                if (!CheckForErrorsPrePrinting.Equals(value))
                {
                    Settings.SetSettings(_checkErrorsPrePrinting, value);
                    AnalyticsHelper.TryLogAnalytics(
                        () => Common.Analytics?.LogEvent("Environment", "Check for errors before printing", CheckForErrorsPrePrinting.ToString()));
                }
            } 
        }

        /// <summary>
        /// Loads the per-app map on the first call and caches it. An app with no entry gets Right,
        /// and a corrupt stored map is logged and treated as empty.
        /// </summary>
        public static HorizontalAlignment GetLastUsedLinemodeHorizontalAlignment(AppType appType)
        {
            if (_lastUsedLinemodeHorizontalAlignmentPerApp == null)
            {
                var json = Settings.GetSettings(_lastUsedLinemodeHorizontalAlignmentPerAppKey, (string)null);

                if (json == null)
                {
                    _lastUsedLinemodeHorizontalAlignmentPerApp = new Dictionary<AppType, HorizontalAlignment>();
                }
                else
                {
                    try
                    {
                        _lastUsedLinemodeHorizontalAlignmentPerApp =
                            JsonConvert.DeserializeObject<Dictionary<AppType, HorizontalAlignment>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize last used linemode horizontal alignment per app dictionary");
                        _lastUsedLinemodeHorizontalAlignmentPerApp = new Dictionary<AppType, HorizontalAlignment>();
                    }
                }
            }
            
            // ContainsKey then indexer performs two lookups; a missing app falls to the Right
            // default instead of throwing KeyNotFoundException.
            if (!_lastUsedLinemodeHorizontalAlignmentPerApp.ContainsKey(appType))
            {
                return HorizontalAlignment.Right;
            }

            return _lastUsedLinemodeHorizontalAlignmentPerApp[appType];
        }

        /// <summary>
        /// Updates the cached map for one app and rewrites the whole map as JSON under its key.
        /// </summary>
        public static void SetLastUsedLinemodeHorizontalAlignment(AppType appType, HorizontalAlignment alignment)
        {
            if (_lastUsedLinemodeHorizontalAlignmentPerApp == null)
            {
                _lastUsedLinemodeHorizontalAlignmentPerApp = new Dictionary<AppType, HorizontalAlignment>();
            }

            if (_lastUsedLinemodeHorizontalAlignmentPerApp.ContainsKey(appType))
            {
                _lastUsedLinemodeHorizontalAlignmentPerApp[appType] = alignment;
            }
            else
            {
                _lastUsedLinemodeHorizontalAlignmentPerApp.Add(appType, alignment);
            }

            Settings.SetSettings(_lastUsedLinemodeHorizontalAlignmentPerAppKey, JsonConvert.SerializeObject(_lastUsedLinemodeHorizontalAlignmentPerApp, _defaultJsonSerializerSettings));
        }

        /// <summary>
        /// Same lazy load as the alignment maps; an app with no stored entry has autofit on.
        /// </summary>
        public static bool GetAutofitPreference(AppType appType)
        {
            if (_autofitPreferencePerApp == null)
            {
                var json = Settings.GetSettings(_autofitPreferencePerAppKey, (string)null);

                if (json == null)
                {
                    _autofitPreferencePerApp = new Dictionary<AppType, bool>();
                }
                else
                {
                    try
                    {
                        _autofitPreferencePerApp =
                            JsonConvert.DeserializeObject<Dictionary<AppType, bool>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize autofit preference per app dictionary");
                        _autofitPreferencePerApp = new Dictionary<AppType, bool>();
                    }
                }
            }

            if (!_autofitPreferencePerApp.ContainsKey(appType))
            {
                return true;
            }
            return _autofitPreferencePerApp[appType];
        }

        /// <summary>
        /// Upserts one app's choice and persists the whole map.
        /// </summary>
        public static void SetAutofitPreference(AppType appType, bool autofitOn)
        {
            if (_autofitPreferencePerApp == null)
            {
                _autofitPreferencePerApp = new Dictionary<AppType, bool>();
            }

            if (_autofitPreferencePerApp.ContainsKey(appType))
            {
                _autofitPreferencePerApp[appType] = autofitOn;
            }
            else
            {
                _autofitPreferencePerApp.Add(appType, autofitOn);
            }

            Settings.SetSettings(_autofitPreferencePerAppKey, JsonConvert.SerializeObject(_autofitPreferencePerApp, _defaultJsonSerializerSettings));
        }

        /// <summary>
        /// Loads and caches the map on first use. An app with no entry gets Center.
        /// </summary>
        public static VerticalAlignment GetLastUsedLinemodeVerticalAlignment(AppType appType)
        {
            if (_lastUsedLinemodeVerticalAlignmentPerApp == null)
            {
                var json = Settings.GetSettings(_lastUsedLinemodeVerticalAlignmentPerAppKey, (string)null);

                if (json == null)
                {
                    _lastUsedLinemodeVerticalAlignmentPerApp = new Dictionary<AppType, VerticalAlignment>();
                }
                else
                {
                    try
                    {
                        _lastUsedLinemodeVerticalAlignmentPerApp =
                            JsonConvert.DeserializeObject<Dictionary<AppType, VerticalAlignment>>(json, _defaultJsonSerializerSettings);
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize last used linemode vertical alignment per app dictionary");
                        _lastUsedLinemodeVerticalAlignmentPerApp = new Dictionary<AppType, VerticalAlignment>();
                    }
                }
            }

            if (!_lastUsedLinemodeVerticalAlignmentPerApp.ContainsKey(appType))
            {
                return VerticalAlignment.Center;
            }

            return _lastUsedLinemodeVerticalAlignmentPerApp[appType];
        }

        /// <summary>
        /// Upserts one app's vertical alignment and rewrites the whole map.
        /// </summary>
        public static void SetLastUsedLinemodeVerticalAlignment(AppType appType, VerticalAlignment alignment)
        {
            if (_lastUsedLinemodeVerticalAlignmentPerApp == null)
            {
                _lastUsedLinemodeVerticalAlignmentPerApp = new Dictionary<AppType, VerticalAlignment>();
            }

            if (_lastUsedLinemodeVerticalAlignmentPerApp.ContainsKey(appType))
            {
                _lastUsedLinemodeVerticalAlignmentPerApp[appType] = alignment;
            }
            else
            {
                _lastUsedLinemodeVerticalAlignmentPerApp.Add(appType, alignment);
            }

            Settings.SetSettings(_lastUsedLinemodeVerticalAlignmentPerAppKey, JsonConvert.SerializeObject(_lastUsedLinemodeVerticalAlignmentPerApp, _defaultJsonSerializerSettings));
        }
        
        /// <summary>
        /// Resolved on each read, so it follows IsUnitOfMeasureInInches immediately after that
        /// setting changes.
        /// </summary>
        public static string MeasurementSymbolShort => IsUnitOfMeasureInInches
            ? "Shared_Inch_Symbol".Localize()
            : "Shared_Millimeter_Symbol".Localize();

        /// <summary>
        /// With nothing stored, the region default applies: a region where IsMetric is true reads
        /// as false, meaning millimeters.
        /// </summary>
        public static bool IsUnitOfMeasureInInches
        {
            get => Settings.GetSettings(_unitsOfMeasureKey, _unitsOfMeasureInInchesDefault);
            set { Settings.SetSettings(_unitsOfMeasureKey, value); }
        }

        public static bool IsCapLockOn
        {
            get { return Settings.GetSettings(_capsLockKey, false); }
            set { Settings.SetSettings(_capsLockKey, value); }
        }

        /// <summary>
        /// Separate from IsUnitOfMeasureInInches; that property's setter does not touch this flag.
        /// </summary>
        public static bool IsUOMDefined
        {
            get { return Settings.GetSettings(_uomSetKey, false); }
            set { Settings.SetSettings(_uomSetKey, value); }
        }

        /// <summary>
        /// Stored as "True" or "False" from bool.ToString; bool.Parse throws FormatException for
        /// any other stored text.
        /// </summary>
        public static bool RefreshDateTimeOnPrint
        {
            get { return bool.Parse(Settings.GetSettings(_refreshDateTimeOnPrintCacheKey, _refreshDateTimeOnPrint)); }
            set { Settings.SetSettings(_refreshDateTimeOnPrintCacheKey, value.ToString()); }
        }

        public static bool RefreshDateTimeOnOpen
        {
            get { return bool.Parse(Settings.GetSettings(_refreshDateTimeOnOpenCacheKey, _refreshDateTimeOnOpen)); }
            set { Settings.SetSettings(_refreshDateTimeOnOpenCacheKey, value.ToString()); }
        }

        /// <summary>
        /// Returned exactly as stored; nothing here checks that it is a valid format string.
        /// </summary>
        public static string DateTimeFormatString
        {
            get { return Settings.GetSettings(_dateTimeFormatStringCacheKey, _dateTimeFormatString); }
            set { Settings.SetSettings(_dateTimeFormatStringCacheKey, value); }
        }

        /// <summary>
        /// Uses MAUI Preferences directly rather than Settings. On first read the key is seeded
        /// with ApplicationUserFilesDirectoryPath through the setter, so that directory is returned
        /// until another path is saved.
        /// </summary>
        public static string LastOpenedLabelPath
        {
            get
            {
                if (!Preferences.ContainsKey(_lastOpenedFilePathCacheKey))
                {
                    LastOpenedLabelPath = ApplicationUserFilesDirectoryPath;
                }
                return Preferences.Get(_lastOpenedFilePathCacheKey, null);
            }
            set
            {
                // Writes only when the key is missing or the ordinal comparison finds a different
                // string, so assigning the current value does not write again.
                if (!Preferences.ContainsKey(_lastOpenedFilePathCacheKey) || string.CompareOrdinal(Preferences.Get(_lastOpenedFilePathCacheKey, null).ToString(), value) != 0)
                {
                    Preferences.Set(_lastOpenedFilePathCacheKey, value);
                }
            }
        }

        /// <summary>
        /// The first read seeds the value from the localized Voice_Setting_Option1 text, keeping
        /// what comes before the first '-' with spaces trimmed: "A - B" stores "A". Once seeded,
        /// the text stays the same if the language changes later.
        /// </summary>
        public static string VoiceDisplaySetting
        {
            get
            {
                if (!Preferences.ContainsKey(_voiceDisplaySetting))
                {
                    VoiceDisplaySetting = StringExtensions.Localize("Voice_Setting_Option1").Split('-')[0].Trim();//should be done only the first time
                }
                return Preferences.Get(_voiceDisplaySetting, null);
            }
            set
            {
                if (!Preferences.ContainsKey(_voiceDisplaySetting) || string.CompareOrdinal(Preferences.Get(_voiceDisplaySetting, null).ToString(), value) != 0)
                {
                    Preferences.Set(_voiceDisplaySetting, value);
                }
            }
        }

        /// <summary>
        /// Seeded with the string "3" on first read and kept as a string.
        /// </summary>
        public static string VoiceSpeechTiming
        {
            get
            {
                if (!Preferences.ContainsKey(_voiceSpeechTiming))
                {
                    VoiceSpeechTiming = "3";//should be done only the first time
                }
                return Preferences.Get(_voiceSpeechTiming, null);
            }
            set
            {
                if (!Preferences.ContainsKey(_voiceSpeechTiming) || string.CompareOrdinal(Preferences.Get(_voiceSpeechTiming, null).ToString(), value) != 0)
                {
                    Preferences.Set(_voiceSpeechTiming, value);
                }
            }
        }

        /// <summary>
        /// Same seed-on-first-read pattern as LastOpenedLabelPath, under its own Preferences key.
        /// </summary>
        public static string LastOpenedSpreadsheetPath
        {
            get
            {
                if (!Preferences.ContainsKey(_lastOpenedSpreadsheetPathCacheKey))
                {
                    LastOpenedSpreadsheetPath = ApplicationUserFilesDirectoryPath;
                }
                return Preferences.Get(_lastOpenedSpreadsheetPathCacheKey, null);
            }
            set
            {
                if (!Preferences.ContainsKey(_lastOpenedSpreadsheetPathCacheKey) || string.CompareOrdinal(Preferences.Get(_lastOpenedSpreadsheetPathCacheKey, null).ToString(), value) != 0)
                {
                    Preferences.Set(_lastOpenedSpreadsheetPathCacheKey, value);
                }
            }
        }
        
        /// <summary>
        /// Same pattern again for images: seeded with the user files directory and written only
        /// when the value changes.
        /// </summary>
        public static string LastOpenedImagePath
        {
            get
            {
                if (!Preferences.ContainsKey(_lastOpenedImagePathCacheKey))
                {
                    LastOpenedImagePath = ApplicationUserFilesDirectoryPath;
                }
                return Preferences.Get(_lastOpenedImagePathCacheKey, null);
            }
            set
            {
                if (!Preferences.ContainsKey(_lastOpenedImagePathCacheKey) || string.CompareOrdinal(Preferences.Get(_lastOpenedImagePathCacheKey, null).ToString(), value) != 0)
                {
                    Preferences.Set(_lastOpenedImagePathCacheKey, value);
                }
            }
        }

        /// <summary>
        /// Returns a fixed address string; it is not stored and cannot be changed.
        /// </summary>
        public static string BradyBuySupplyUrl
        {
            get
            {
                return "https://www.labelsupplies.example/product-category/labels#ShopLabels";
            }
        }

        #endregion

        /// <summary>
        /// Maps each supported AppType to its settings model. The model is built from a part
        /// YNumber when labelDesignFile is null, or otherwise from the design file, in which case
        /// yNumber is ignored. Any AppType without a case throws ArgumentOutOfRangeException, so a
        /// new AppType member needs a case here.
        /// </summary>
        public static DefaultSettingsBaseModel CreateDefaultSettingsModel(AppType appType, string yNumber = null,
            LabelDesignFile labelDesignFile = null)
        {
            DefaultSettingsBaseModel defaultSettings;
            switch (appType)
            {
                case AppType.BreakerBox:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsBreakerBoxModel(yNumber) : new DefaultSettingsBreakerBoxModel(labelDesignFile);
                    break;
                case AppType.CableFlag:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsCableFlagModel(yNumber) : new DefaultSettingsCableFlagModel(labelDesignFile);
                    break;
                case AppType.Custom:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsCustomModel(yNumber) : new DefaultSettingsCustomModel(labelDesignFile);
                    break;
                case AppType.CableWrap:
                    // A CableWrap design file without a WrapType gets a DefaultSettingsCustomModel
                    // rather than a wrap model.
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsCableWrapModel(yNumber) :
                        !labelDesignFile.WrapType.HasValue ? new DefaultSettingsCustomModel(labelDesignFile) : new DefaultSettingsCableWrapModel(labelDesignFile);
                    break;
                case AppType.CableWrapSleeve:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsCableWrapSleeveModel(yNumber) : new DefaultSettingsCableWrapSleeveModel(labelDesignFile);
                    break;
                case AppType.PatchPanel:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsPatchPanelModel(yNumber) : new DefaultSettingsPatchPanelModel(labelDesignFile);
                    break;
                case AppType.Safety:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsSafetyModel(yNumber) : new DefaultSettingsSafetyModel(labelDesignFile);
                    break;
                case AppType.Slide:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsSlideModel(yNumber) : new DefaultSettingsSlideModel(labelDesignFile);
                    break;
                case AppType.TerminalBlock:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsTerminalBlockModel(yNumber) : new DefaultSettingsTerminalBlockModel(labelDesignFile);
                    break;
                case AppType.Tube:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsTubeModel(yNumber) : new DefaultSettingsTubeModel(labelDesignFile);
                    break;
                case AppType.Vial:
                    defaultSettings = labelDesignFile == null ? new DefaultSettingsVialModel(yNumber) : new DefaultSettingsVialModel(labelDesignFile);
                    break;
                // Raised for any AppType without a case above.
                default:
                    throw new ArgumentOutOfRangeException(nameof(appType), appType, null);
            }

            return defaultSettings;
        }

        /// <summary>
        /// Returns the friendly name last saved for a printer, matching the initial name
        /// case-insensitively. Returns null when there is no match or on any error. Loads the
        /// shared list on first use, the same way SetPreviousFriendlyPrinterName does.
        /// </summary>
        public static string GetPreviousFriendlyPrinterName(string initialPrinterName)
        {
            try
            {
                if (_previousFriendlyPrinterNamesList == null)
                {
                    var json = Settings.GetSettings(_previousFriendlyPrinterNamesListKey, (string)null);

                    if (json == null)
                    {
                        _previousFriendlyPrinterNamesList = new List<Tuple<string, string>>();
                    }
                    else
                    {
                        try
                        {
                            _previousFriendlyPrinterNamesList = JsonConvert.DeserializeObject<List<Tuple<string, string>>>(json, _defaultJsonSerializerSettings);
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize previous friendly printer names list");
                            _previousFriendlyPrinterNamesList = new List<Tuple<string, string>>();
                        }
                    }
                }
                
                return _previousFriendlyPrinterNamesList.FirstOrDefault(p =>
                    p.Item1.Equals(initialPrinterName, StringComparison.OrdinalIgnoreCase))?.Item2;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error when deserializing/getting previous printer friendly name.");
                return null;
            }
        }

        /// <summary>
        /// Blank initial names are ignored. Otherwise the pair is stored, replacing any pair whose
        /// initial name matches case-insensitively, and the whole list is rewritten. Errors are
        /// logged and not rethrown.
        /// </summary>
        public static void SetPreviousFriendlyPrinterName(string initialPrinterName, string friendlyPrinterName)
        {
            if (string.IsNullOrWhiteSpace(initialPrinterName))
            {
                return;
            }

            try
            {
                // The name passes through TrimEnd(".local.") before it is matched and stored.
                initialPrinterName = initialPrinterName.TrimEnd(".local.");

                if (_previousFriendlyPrinterNamesList == null)
                {
                    var json = Settings.GetSettings(_previousFriendlyPrinterNamesListKey, (string)null);

                    if (json == null)
                    {
                        _previousFriendlyPrinterNamesList = new List<Tuple<string, string>>();
                    }
                    else
                    {
                        try
                        {
                            _previousFriendlyPrinterNamesList = JsonConvert.DeserializeObject<List<Tuple<string, string>>>(json, _defaultJsonSerializerSettings);
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize previous friendly printer names list");
                            _previousFriendlyPrinterNamesList = new List<Tuple<string, string>>();
                        }
                    }
                }

                var previousFriendlyPrinterName = _previousFriendlyPrinterNamesList.FirstOrDefault(p =>
                    p.Item1.Equals(initialPrinterName, StringComparison.OrdinalIgnoreCase));
                if (previousFriendlyPrinterName == null)
                {
                    _previousFriendlyPrinterNamesList.Add(new Tuple<string, string>(initialPrinterName, friendlyPrinterName));
                }
                else
                {
                    // Tuple items are read-only, so an existing pair is replaced by removing it
                    // and appending a new one. The updated pair therefore moves to the end of the
                    // list.
                    _previousFriendlyPrinterNamesList.Remove(previousFriendlyPrinterName);
                    _previousFriendlyPrinterNamesList.Add(new Tuple<string, string>(initialPrinterName, friendlyPrinterName));
                }

                // The whole list is written with the shared settings, so the tuples carry type
                // names in the stored JSON.
                Settings.SetSettings(_previousFriendlyPrinterNamesListKey, JsonConvert.SerializeObject(_previousFriendlyPrinterNamesList, _defaultJsonSerializerSettings));
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(AppSettings), e, "Error when deserializing/setting previous printer friendly name.");
            }
        }

        #region Serialization and Deserialization

        /// <summary>
        /// Newtonsoft writes dictionary keys as strings, so each FontFile key is first turned into
        /// its own JSON text. Two keys that serialize to the same text keep only the first mapping.
        /// The outer document uses the shared settings and indentation.
        /// </summary>
        private static string SerializeDictionaryOfFontFiles(ObservableDictionary<FontFile, FontFile> dict)
        {
            var stringDict = new ObservableDictionary<string, FontFile>();
            foreach (var kvp in dict)
            {
                var stringKey = SerializeFontFile(kvp.Key);

                if (!stringDict.ContainsKey(stringKey))
                {
                    stringDict.Add(stringKey, kvp.Value);
                }
            }

            return JsonConvert.SerializeObject(stringDict, Formatting.Indented, _defaultJsonSerializerSettings);
        }

        /// <summary>
        /// Reverses SerializeDictionaryOfFontFiles by parsing each key string back into a FontFile.
        /// Null input, a JSON null document or any parse failure returns null, which
        /// SavedFontMappings replaces with an empty map.
        /// </summary>
        private static ObservableDictionary<FontFile, FontFile> DeserializeDictionaryOfFontFiles(string dictString)
        {
            if (dictString == null)
            {
                return null;
            }

            try
            {
                var stringDict = JsonConvert.DeserializeObject<ObservableDictionary<string, FontFile>>(dictString, _defaultJsonSerializerSettings);
                if (stringDict == null)
                {
                    return null;
                }

                var newDict = new ObservableDictionary<FontFile, FontFile>();
                foreach (var kvp in stringDict)
                {
                    var keyObject = DeserializeFontFile(kvp.Key);
                    newDict.Add(keyObject, kvp.Value);
                }

                return newDict;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(typeof(AppSettings), e, "Failed to deserialize font map dictionary");
            }

            return null;
        }

        /// <summary>
        /// Uses default JsonConvert settings, so key strings carry no type-name metadata;
        /// DeserializeFontFile reads them back with the same defaults.
        /// </summary>
        private static string SerializeFontFile(FontFile fontFile)
        {
            return JsonConvert.SerializeObject(fontFile);
        }

        private static FontFile DeserializeFontFile(string fontFileString)
        {
            return JsonConvert.DeserializeObject<FontFile>(fontFileString);
        }

        /// <summary>
        /// Persists both per-app maps together. The settings map is written as a key/value list
        /// because its keys are structs, while the last-used map is written directly as nested
        /// dictionaries.
        /// </summary>
        private static void SerializeAppDefaultSettingsDictionary()
        {
            Settings.SetSettings(_appDefaultSettingsDictionaryCacheKey, JsonConvert.SerializeObject(AppDefaultSettingsDictionaryInstance.ToList(), _defaultJsonSerializerSettings));
            Settings.SetSettings(_appDefaultSettingsLastUsedPartPerAppDictionaryCacheKey, JsonConvert.SerializeObject(AppDefaultsSettingsLastUsedPartPerAppDictionaryInstance, _defaultJsonSerializerSettings));
        }

        /// <summary>
        /// Shared by most JSON reads and writes in this class. TypeNameHandling.All embeds $type
        /// names, so polymorphic values and collections come back with their concrete types. Static
        /// initializers run in textual order, and none of the earlier ones read this field, so
        /// declaring it last does not leave it null for them.
        /// </summary>
        private static readonly JsonSerializerSettings _defaultJsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            ContractResolver = JsonConverterContractResolver.Instance
        };

        #endregion
    }
}
