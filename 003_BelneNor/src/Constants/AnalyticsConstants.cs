/*
 * Holds the analytics strings: super event names, then Category, Action and Label values whose
 * prefixes match the category, action and label parameters of IAnalytics.LogEvent. The string
 * values are the text that gets logged, and the member names exist only inside the code. Because
 * these are C# const fields, each value is built into every assembly that uses it. An edited value
 * therefore reaches other assemblies only after they are rebuilt.
 */
namespace BelneNor.Constants
{
    public static class AnalyticsConstants
    {
        /// <summary>
        /// Super event names all end in ActionSuperEvent. IAnalytics.StartSuperEvent takes such a
        /// name as a plain string.
        /// </summary>
        public const string SuperEventLoadFile = "LoadFileActionSuperEvent";

        public const string SuperEventPrinting = "PrintActionSuperEvent";

        public const string SuperEventPrivacyPolicy = "PrivacyPolicyActionSuperEvent";

        /// <summary>
        /// Category values mix single words with underscored phrases such as Printer_Error. A value
        /// cannot be rebuilt from its member name, so compare against the exact text, which is case
        /// and space sensitive.
        /// </summary>
        public const string CategoryChineseAppIsLaunched = "Chinese_app_is_launched";

        public const string CategoryData = "Data";

        public const string CategoryDeviceIsTablet = "Device_is_tablet";

        public const string CategoryDiagnostics = "Diagnostics";

        public const string CategoryEditing = "Editing";

        public const string CategoryEnvironment = "Environment";

        public const string CategoryError = "Error";

        public const string CategoryFiles = "Files";

        public const string CategoryParts = "Parts";

        public const string CategoryPrinterError = "Printer_Error";

        public const string CategoryPrinting = "Printing";

        public const string CategoryRegularAppIsLaunched = "Regular_app_is_launched";

        public const string CategoryAdvertisements = "Advertisements";

        /// <summary>
        /// Action values start here. Most are free-text phrases with spaces and mixed case, and
        /// some contain other characters, such as the slash in ActionDateTime, so treat them as
        /// display text rather than identifiers.
        /// </summary>
        public const string ActionAboutAccessed = "About Accessed";

        public const string ActionAutoPrint = "Auto Print";

        public const string ActionAppLanguage = "App Language";

        public const string ActionAskForFontSubstitutes = "Ask for Font Substitutes";

        public const string ActionBarcode = "Barcode";

        public const string ActionBarcodeScanned = "Barcode_Scanned";

        public const string ActionBluetoothPrinterConnectedViaDeviceSettings = "Bluetooth Printer Connected Via Device Settings";

        public const string ActionCapsLock = "Caps Lock";

        public const string ActionCheckForErrorsBeforePrinting = "Check for errors before printing";

        /// <summary>
        /// Holds the same text as CategoryChineseAppIsLaunched, so this event's category and action
        /// read identically. ActionDeviceIsTablet and CategoryDeviceIsTablet match in the same way.
        /// </summary>
        public const string ActionChineseAppIsLaunched = "Chinese_app_is_launched";

        public const string ActionCollated = "Collated";

        /// <summary>
        /// Custom, double sided and multi column supplies each have a Printed action. Custom
        /// supplies also have an Added action, and multi color has its own Printed action.
        /// </summary>
        public const string ActionCustomSupplyAdded = "Custom Supply Added";

        public const string ActionCustomSupplyPrinted = "Custom Supply Printed";

        public const string ActionDoubleSidedSupplyPrinted = "Double Sided Supply Printed";

        public const string ActionMultiColumnSupplyPrinted = "Multi Column Supply Printed";

        public const string ActionMultiColorPrinted = "Multi Color Printed";

        public const string ActionDataSourceApplied = "Data Source Applied";

        public const string ActionDateTime = "Date/Time object";

        public const string ActionDefaultFont = "Default Font";

        public const string ActionDeviceIsTablet = "Device_is_tablet";

        /// <summary>
        /// Most error action values start with "Error", including ActionSaveError and
        /// ActionSpreadsheetReadError further down. Their capitalisation varies, as in "Error
        /// Loading File" beside "Error loading image". ActionInvalidBarcodeError reads "Invalid
        /// Barcode data", so a prefix match on "Error" misses it.
        /// </summary>
        public const string ActionEmailFileError = "Error emailing file";

        public const string ActionEntityNotSupported = "Entity Not Supported";

        public const string ActionErrorLoadingFile = "Error Loading File";

        public const string ActionErrorLoadingFromEmail = "Error Loading from Email";

        public const string ActionErrorLoadingImage = "Error loading image";

        public const string ActionErrorReadingCustomParts = "Error reading custom parts file";

        public const string ActionErrorSavingCustomParts = "Error saving custom parts file";

        public const string ActionFileBrowserError = "Error opening file browser";

        public const string ActionFileOptionsUsed = "File Options Used";

        public const string ActionFileRenamed = "File Renamed";

        public const string ActionFirstLabelFontInfo = "First Label Font Info";

        public const string ActionFirstLabelParagraphInfo = "First Label Paragraph Info";

        public const string ActionFontInstalled = "Font Installed";

        public const string ActionFontSubstituted = "Font Substituted";

        public const string ActionFontsAddedWhenLabelClosed = "Fonts Added When Label Closed";

        public const string ActionForgetPrinter = "Forget Printer";

        public const string ActionFrame = "Frame";

        public const string ActionGraphicObjectAdded = "Graphic Object Added";

        public const string ActionImagePlaceholder = "Image Placeholder";

        public const string ActionIncompatibleSupply = "Incompatible Supply";

        public const string ActionInsertPanelDisplayOption = "Insert Panel Display";

        public const string ActionInvalidBarcodeError = "Invalid Barcode data";

        public const string ActionIpAddress = "IP Address";

        /// <summary>
        /// Several values differ from their member names. This one adds "in Editor",
        /// ActionInsertPanelDisplayOption drops "Option", ActionPrintQueueAccessed reads "Print
        /// Jobs in Queue Accessed", and ActionOutsidePrintableArea begins with "Object". Search
        /// logs by the value, not the name.
        /// </summary>
        public const string ActionLabelAdded = "Label added in Editor";

        public const string ActionLabelCount = "Label Count";

        public const string ActionLabelDeleted = "Label deleted in Editor";

        /// <summary>
        /// Language appears in three separate strings: "App Language", "Language Changed" and
        /// "Selected Language".
        /// </summary>
        public const string ActionLanguageChanged = "Language Changed";

        public const string ActionLogoutOfCloudProvider = "Logout of Cloud Provider";

        public const string ActionMeasurementUnitsChanged = "Measurement Units Changed";

        public const string ActionMightyMateUserLabelPreferences = "Mighty Mate User Label Prefs";

        public const string ActionMightyMateUserProfession = "Mighty Mate User Profession";

        public const string ActionMirrorPrint = "Mirror Print";

        public const string ActionMissingFont = "Missing Font";

        public const string ActionNewFileCreated = "New File Created";

        public const string ActionObjectAlignment = "Object Alignment";

        /// <summary>
        /// Written in camel case with no spaces, like ActionBorderStyle's "BorderStyle" and unlike
        /// the phrase-style actions around it.
        /// </summary>
        public const string ActionObjectMovedWithDPad = "ObjectMovedWithDPad";

        /// <summary>
        /// The Opened actions are plain "Opened" plus From Email, From Local and From Recent. The
        /// Template actions near the end use the same three sources, which OpenFromLocation also
        /// lists as Local, FromEmail and FromRecent.
        /// </summary>
        public const string ActionOpened = "Opened";

        public const string ActionOpenedFromEmail = "Opened From Email";

        public const string ActionOpenedFromLocal = "Opened From Local";

        public const string ActionOpenedFromRecent = "Opened From Recent";

        public const string ActionOutsidePrintableArea = "Object outside of Printable Area";

        /// <summary>
        /// There are five part-in-printer actions: name, YNumber, ribbon name, ribbon ROM id and
        /// supply ROM id. ActionPartInPrinterSubstrateRomId says Substrate in its name but Supply
        /// in its value.
        /// </summary>
        public const string ActionPartInPrinterName = "Part in printer Name";

        public const string ActionPartInPrinterYNumber = "Part in printer YNumber";

        public const string ActionPartInPrinterRibbonName = "Part in printer Ribbon Name";

        public const string ActionPartInPrinterRibbonRomId = "Part in printer Ribbon Rom Id";

        public const string ActionPartInPrinterSubstrateRomId = "Part in printer Supply Rom Id";

        public const string ActionPartMismatch = "Part Mismatch";

        public const string ActionPartNotSupported = "Part Not Supported";

        public const string ActionPicklistPlaceholder = "Picklist Placeholder";

        public const string ActionPresets = "Presets";

        /// <summary>
        /// Print option actions cover copies, cut, XY cut, position offset, range, selection and
        /// job length. ActionPrintXYCutOption's value drops the word Option, which
        /// ActionPrintCutOption keeps.
        /// </summary>
        public const string ActionPrintCopies = "Print Copies";

        public const string ActionPrintCutOption = "Print Cut Option";

        public const string ActionPrintXYCutOption = "Print XY Cut";

        public const string ActionPrinterStatus = "Printer Status";

        public const string ActionPrinterType = "Printer Type";

        public const string ActionPrinterSerialNumber = "Printer Serial Number";

        public const string ActionPrinterFirmwareVersion = "Printer Firmware Version";

        public const string ActionPrintJobLength = "Print Job Length";

        public const string ActionPrintPositionOffset = "Print Position Offset";

        public const string ActionPrintQueueAccessed = "Print Jobs in Queue Accessed";

        public const string ActionPrintRange = "Print Range";

        public const string ActionPrintSelection = "Print Selection";

        public const string ActionPrivacyChoicesAccessed = "Privacy Choices Accessed";

        public const string ActionProtocol = "Protocol";

        /// <summary>
        /// All eight PrivacyPolicyPage actions begin with "Privacy Policy Page".
        /// ActionPrivacyChoicesAccessed and SuperEventPrivacyPolicy do not, so a filter on that
        /// prefix covers only these eight.
        /// </summary>
        public const string ActionPrivacyPolicyPageAccessed = "Privacy Policy Page Accessed";

        public const string ActionPrivacyPolicyPageEmailIsValid = "Privacy Policy Page Email Is Valid";

        public const string ActionPrivacyPolicyPageInitialCountry = "Privacy Policy Page Initial Country";

        public const string ActionPrivacyPolicyPageCountrySelected = "Privacy Policy Page Country Selected";

        public const string ActionPrivacyPolicyPageCountrySubmitted = "Privacy Policy Page Country Submitted";

        public const string ActionPrivacyPolicyPageUseDataChecked = "Privacy Policy Page Use Data Checked";

        public const string ActionPrivacyPolicyPageUseDataSubmitted = "Privacy Policy Page Use Data Submitted";

        public const string ActionPrivacyPolicyPageAccepted = "Privacy Policy Page Accepted";

        public const string ActionRateThisApp = "Rate this app";

        public const string ActionRegisterPrinter = "Register printer";

        /// <summary>
        /// Uses spaces, unlike the underscored CategoryRegularAppIsLaunched, so the category and
        /// action text for this event are not equal strings. The Chinese launch pair, by contrast,
        /// is identical.
        /// </summary>
        public const string ActionRegularAppIsLaunched = "Regular app is launched";

        public const string ActionRenamePrinter = "Rename Printer";

        public const string ActionRibbonMismatch = "Ribbon Mismatch";

        /// <summary>
        /// Ribbon and supply each have a Remaining and a RemainingPercentage action. The names
        /// carry no amount; LogEvent's optional long value is the only numeric argument its
        /// signature offers.
        /// </summary>
        public const string ActionRibbonRemaining = "Ribbon Remaining";

        public const string ActionRibbonRemainingPercentage = "Ribbon Remaining Percentage";

        public const string ActionSaveError = "Error saving file";

        public const string ActionSaveOption = "Save options";

        public const string ActionSequence = "Sequence";

        public const string ActionShowOnEveryLabel = "Show On Every Label";

        public const string ActionSpreadsheetReadError = "Error loading spreadsheet file";

        public const string ActionStoreOnPrinter = "Store On Printer";

        public const string ActionSupplySelectedManually = "Supply Selected Manually";

        public const string ActionSupplyRemaining = "Supply Remaining";

        public const string ActionSupplyRemainingPercentage = "Supply Remaining Percentage";

        public const string ActionSupportViaEmail = "Support via Email";

        public const string ActionLayoutChanged = "Layout Changed";

        public const string ActionTemplateFromEmail = "Template From Email";

        public const string ActionTemplateFromLocal = "Template From Local";

        public const string ActionTemplateFromRecent = "Template From Recent";

        public const string ActionVideoTutorialsAccessed = "Video Tutorials accessed";

        public const string ActionWifiPrinterAddedMode = "Wifi printer added mode";

        public const string ActionWireMarker = "Wire marker";

        public const string ActionZoomControlsUsed = "Zoom Controls Used";

        public const string ActionUndoTapped = "Undo tapped";

        public const string ActionRedoTapped = "Redo tapped";

        public const string ActionPrinterErrorSnackBarTapped = "Printer error snackbar tapped";

        public const string ActionPartInEditorYNumber = "Part in editor YNumber";

        public const string ActionPartInEditorName = "Part in editor Name";

        public const string ActionObjectsOnLabel = "Objects Count";

        /// <summary>
        /// Bounds actions exist for text boxes, barcodes, symbols and images. Images also have a
        /// separate height-width action, and symbols a name action.
        /// </summary>
        public const string ActionTextBoxBounds = "TextBox Bounds";

        public const string ActionBarcodeSymbology = "Barcode Symbology";

        public const string ActionBarcodeBounds = "Barcode Bounds";

        public const string ActionSymbolBounds = "Symbol Bounds";

        public const string ActionImageBounds = "Image Bounds";

        public const string ActionImageHeightWidth = "Image Height Width";

        public const string ActionSymbolName = "Name of Symbol";

        public const string ActionBorderStyle = "BorderStyle";

        public const string ActionSelectedMeasurement = "Selected Measurement";

        public const string ActionSelectedLanguage = "Selected Language";

        public const string ActionFileShared = "File Shared";

        public const string ActionFileSaved = "File Saved";

        /// <summary>
        /// Like ActionObjectsOnLabel ("Objects Count"), this value and ActionCategoryOfTemplate
        /// ("Selected Category") use wording different from their member names.
        /// </summary>
        public const string ActionAppliedTemplateName = "Mighty Mate Label Name";

        public const string ActionCategoryOfTemplate = "Selected Category";

        public const string ActionFileCreatedFromBlank = "File Created From Blank Template";

        public const string ActionFileName = "File Name";

        public const string ActionFileId = "File Id";

        public const string ActionKnockoffCount = "Knockoff Count";

        /// <summary>
        /// There are two voice actions: one for an edited label and one for a label created by
        /// voice. Separately, IAnalytics.LogCommonEventFromKey takes a key such as "voice".
        /// </summary>
        public const string ActionVoiceLabelEdited = "Voice Label Edited";

        public const string ActionCreatedByVoice = "Created By Voice";

        public const string ActionAdvertisementSelection = "Advertisement Selection";

        /// <summary>
        /// Label values fill the third, optional string parameter of IAnalytics.LogEvent. These two
        /// separate a custom supply added by auto detection from one added by manual import, and
        /// are underscored like most categories.
        /// </summary>
        public const string LabelCustomSupplyAddedAutoDetect = "Custom_Supply_Added_Auto_Detect";

        public const string LabelCustomSupplyAddedManualImport = "Custom_Supply_Added_Manual_Import";
    }
}
