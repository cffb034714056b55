/*
 * Collects the identifier strings that name PICL components, groups and properties, and binds them
 * into ready-made PICLProperty entries. Each entry combines a display name with one component ID,
 * one group ID, one property ID and a flag, so a value is pinned down by the three IDs together,
 * not by the property ID alone. Property IDs repeat: the seven area IDs recur under four area
 * groups, and the five displayed-error IDs recur under two components. The nested structs hold
 * only static readonly fields and act as named scopes, reached as
 * Constants.PICLProperties.RibbonColor and the like.
 */
using PE.MonitoringEngine.Protocol.BMP;

namespace PE.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// A static class cannot be instantiated, so every value here is reached through the nested
    /// struct names; none of the fields is const, so they are read at run time and cannot be used
    /// as constant case labels or attribute arguments.
    /// </summary>
    public static class Constants
    {        
        /// <summary>
        /// Component IDs fill the second constructor argument of every PICLProperty below; four of
        /// them appear there: FirmwareDriver, PerMainAndApps, MainEditor and PrintSpooler.
        /// </summary>
        public struct PICLComponentIds
        {
            /// <summary>
            /// Owner of every entry in PICLProperties except the ten displayed-error entries and
            /// the two spooler entries. Its string differs from PICLPropertyIds.FirmwareDriver, a
            /// property ID that shares the member name, so always qualify which struct is meant.
            /// </summary>
            public static readonly string FirmwareDriver = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734";
            public static readonly string PerMainAndApps = "9829BC5B-6892-46DB-A8AA-A6FEAB588255";
            /// <summary>
            /// MainEditor owns the second set of displayed-error entries; PerMainAndApps, above,
            /// owns the first.
            /// </summary>
            public static readonly string MainEditor = "D3997F5A-EBEA-46EC-AE7C-026E45702086";
            /// <summary>
            /// PrintSpooler owns TotalJobsQueued and AllJobsGroup below.
            /// </summary>
            public static readonly string PrintSpooler = "90AF7DE7-6DB1-45AF-A46F-C66605612E61";
            public static readonly string PropertyServer = "955CFDC2-8EA6-478E-A927-7C870022EA03";
            public static readonly string JobHandler = "15C182D3-7F25-40AE-AF4E-36DAAD1DA4A4";
        }

        /// <summary>
        /// Group IDs fill the third constructor argument; one group can hold properties from
        /// different components, as General does for DotsPerInch under the firmware driver and
        /// TotalJobsQueued under the print spooler.
        /// </summary>
        public struct PICLGroupIds
        {
            /// <summary>
            /// The two invalid flags, RibbonIsInvalid and SubstrateIsInvalid, sit in this group
            /// rather than in the ribbon or substrate group, so a search by group must look here
            /// for them.
            /// </summary>
            public static readonly string Error = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867";
            public static readonly string Components = "ADC1E631-2C12-4267-B128-95830EC9857D";
            public static readonly string General = "99A61D40-20CE-41EA-A579-EB92C6ED94C6";
            /// <summary>
            /// Holds four ribbon entries: part number, color, remaining and remaining percent.
            /// </summary>
            public static readonly string RibbonPrinterProperties = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC";
            /// <summary>
            /// Holds most substrate entries, plus FileRevisionY and FileRevisionYB.
            /// </summary>
            public static readonly string SubstratePrinterProperties = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3";
            /// <summary>
            /// Both ROM identifiers share this group and the firmware driver component, so only the
            /// property ID tells the ribbon entry from the substrate entry.
            /// </summary>
            public static readonly string RomIdProperties = "D1D094E9-AF88-4586-9438-888FF24168BB";
            /// <summary>
            /// Shared by the displayed-error entries of both PerMainAndApps and MainEditor.
            /// </summary>
            public static readonly string UserError = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544";
            /// <summary>
            /// Holds AcConnected and BatteryChargePercentage, both owned by the firmware driver
            /// component.
            /// </summary>
            public static readonly string Battery = "FDA4C5D4-8C46-45E5-80E4-48504451C7B5";
            /// <summary>
            /// Paired with PrintSpooler in the AllJobsGroup entry, which carries no property ID.
            /// </summary>
            public static readonly string AllJobsGroup = "D3BDA7E5-BDC4-46E4-85F9-286A2602048D";
            /// <summary>
            /// Holds the firmware driver name, firmware version, printer serial number and product
            /// name entries.
            /// </summary>
            public static readonly string ProductInfo = "222D688A-1554-4C0E-B7A0-0BC377EF4071";
            public static readonly string AccessoryProperties = "AE766260-8427-4D56-B979-E1D9D5524B3E";
            public static readonly string PrintOperations = "6883533A-B81A-40AD-8F1A-722A99A3AB41";
            /// <summary>
            /// Unlike the GUID-form IDs above, the four area groups are plain text with the area
            /// index 0 to 3 at the end; each one takes the same seven area property IDs, so an area
            /// is told apart only by which of these groups it sits under. Adding a fifth area means
            /// a new group here and seven new entries in PICLProperties.
            /// </summary>
            public static readonly string SubstrateArea0Group = "Substrate Area 0";
            public static readonly string SubstrateArea1Group = "Substrate Area 1";
            public static readonly string SubstrateArea2Group = "Substrate Area 2";
            /// <summary>
            /// Area 3 is the highest area group; PICLProperties has no entries for any area past
            /// it.
            /// </summary>
            public static readonly string SubstrateArea3Group = "Substrate Area 3";
        }
        /// <summary>
        /// Property IDs fill the fourth constructor argument; one ID may appear in several entries,
        /// each with a different group or component, so matching must use all three IDs.
        /// </summary>
        public struct PICLPropertyIds
        {
            /// <summary>
            /// Used by the FirmwareDriverName entry in the ProductInfo group; despite the shared
            /// member name this is not the component ID of the same name.
            /// </summary>
            public static readonly string FirmwareDriver = "F2EF2A72-D816-4D36-8F0D-905C3528A5D6";
            public static readonly string FirmwareVersion = "ACEB1224-1DAF-42A2-BBAA-4678D5D3C8DA";
            /// <summary>
            /// The Y and YB revisions get separate IDs; both entries are filed under the substrate
            /// group, not ProductInfo.
            /// </summary>
            public static readonly string FileRevisionY = "B20821F0-23E6-4B5E-ACE7-95B2DD33B0C4";
            public static readonly string FileRevisionYB = "C2AFA71A-1D52-4AF7-8809-B19A1F239D6A";
            public static readonly string PrinterSerialNumber = "AE2955D7-1AE3-4520-BB1C-1DC0C2B5A58B";
            public static readonly string DotsPerInch = "890AF444-4F6B-44E9-B3F6-EA0239DE6317";
            public static readonly string RibbonPartNumber = "349FA937-C9C0-4605-A382-B5FEE4A56C0D";
            public static readonly string RibbonColor = "44AB42C3-3804-4D41-805A-F7D59E3C9982";
            public static readonly string RibbonRemaining = "4769F73D-2362-4351-A163-BFA12DB61FAA";
            /// <summary>
            /// Ribbon remaining has two IDs, one for the amount and one for the percentage;
            /// substrate remaining follows the same pairing.
            /// </summary>
            public static readonly string RibbonRemainingPercent = "5DA4C82D-C498-4DB2-A87A-D65499E225A0";
            public static readonly string RibbonIsInvalid = "FB01FE2F-A52D-4A67-A8D5-B4D122CD4B43";
            public static readonly string RibbonRomId = "FB735D10-A20C-4522-B8FA-364D3253A526";
            public static readonly string SubstratePartNumber = "1F59F145-04F2-4199-ABC9-4FA9BDEC89EB";
            public static readonly string SubstrateYNumber = "778B241E-BEA5-4600-8871-D5EAF833B775";
            public static readonly string SubstrateLabelColor = "64D5F9B9-B239-458D-B8B7-20E2979E3E18";
            /// <summary>
            /// Whole-substrate width and height use these IDs; the per-area size IDs further down
            /// are separate strings.
            /// </summary>
            public static readonly string SubstrateWidth = "DA6D0191-4329-4E8C-9B68-456ACEB4F7DF";
            public static readonly string SubstrateHeight = "0A610815-EE87-45D1-8CC8-1C719C558332";
            public static readonly string SubstrateRomId = "9632B771-F51B-48BC-9B77-CC49203EC385";
            public static readonly string SubstrateRemaining = "47A1EBED-A810-428D-826C-0462C3E16C79";
            public static readonly string SubstrateRemainingPercent = "946A015D-6FE0-42B8-A194-79994463B4D3";
            public static readonly string SubstrateIsInvalid = "3033B200-8D64-4D46-A50E-12E93BA03F42";
            public static readonly string SubstrateIsTearoff = "F9518A79-64DB-470E-A92A-A288FA2BFEC4";
            public static readonly string SubstrateIsPrePrinted = "3D4394AA-91FB-4F5B-819B-B56005AD283D";
            /// <summary>
            /// The parts-across, gap and liner-width IDs are wrapped below in the substrate group
            /// with a false flag.
            /// </summary>
            public static readonly string SubstratePartsAcross = "677EDED8-529E-4BAF-A801-4812E5798E87";
            public static readonly string SubstrateVerticalGap = "0C1E32F1-22F7-4286-92B2-4F2F7D135003";
            public static readonly string SubstrateHorizontalGap = "E37D3767-2D08-43AC-B74E-58ADB7EC6E59";
            public static readonly string SubstrateLinerWidth = "E2A9DCBF-13A2-4F56-91A1-5A609E7672F1";
            public static readonly string SubstrateIsDieCut = "1BC6EE50-5F32-4CAA-8D32-D70167E0792D";
            /// <summary>
            /// Continuous, gap-sensed, edge-notched and die-cut are separate flag IDs, each wrapped
            /// as its own entry below.
            /// </summary>
            public static readonly string SubstrateIsContinuous = "1AB35077-D002-403D-899B-C59CFF7D111E";
            public static readonly string SubstrateIsGapSensed = "8C4BC54C-FB49-4B44-9CA9-4B77929EC8BD";
            public static readonly string SubstrateIsEdgeNotched = "29320F92-4FEF-4269-834F-0B4A2C996F7A";
            public static readonly string SubstrateIsDirectThermal = "878DDE29-ED21-430D-9047-9B2FC05669DF";
            /// <summary>
            /// Wrapped below as SubstrateNumberOfAreas, so a search by the entry name will not
            /// match this field name.
            /// </summary>
            public static readonly string NumberOfAreas = "2270433C-3F11-4328-83AB-D7B439E0125C";
            /// <summary>
            /// Each of these five error-text IDs is used twice below, once under PerMainAndApps and
            /// once under MainEditor, both in the UserError group.
            /// </summary>
            public static readonly string DisplayedErrorBody = "1465C679-31E4-4FE0-8AAE-739B226735EF";
            public static readonly string DisplayedErrorRemedy = "CDA4804D-E2DB-4645-AB48-36C18F18E3DE";
            public static readonly string DisplayedErrorSeverity = "78C70C95-068B-4EBA-AC29-9B72246F7D87";
            public static readonly string DisplayedErrorShortTitle = "ABF1EA80-0162-49F7-ADDA-47763F2BB392";
            public static readonly string DisplayedErrorTitle = "ACDA858D-A78B-4E3E-B185-ED7D4E8C2D1C";
            public static readonly string AcConnected = "ECDD0A3C-DFCB-4F47-A2EA-235C5803657C";
            public static readonly string BatteryChargePercentage = "62160CE4-7FED-4F3B-BE27-9D773CFB84DC";
            public static readonly string ExternalJobStatus = "B32A3258-62D1-4E43-8D73-3B352B61B6C8";
            public static readonly string TotalJobsQueued = "90F8019C-1732-4C60-9E16-450C9557E354";
            public static readonly string JobId = "2F46CD7D-FA0F-40C9-87FE-6128F9DD2BD5";
            public static readonly string JobName = "BD3B1263-94AB-47E6-82AB-3146D000EBE6";
            public static readonly string JobTime = "2FDFC795-7E7B-4BFE-801C-F4B65F976DD3";
            public static readonly string JobNumberOfPages = "9420F174-13FC-4788-89FC-D270F6AC4B9D";
            /// <summary>
            /// These seven area IDs belong to no single area; the SubstrateArea group passed
            /// alongside them supplies the area index.
            /// </summary>
            public static readonly string AreaHeight = "165A7A98-82D0-44D3-84FA-FB272645E95B";
            public static readonly string AreaHorizontalOffset = "EA0869B1-04FD-4B2C-9045-E9A8A0E330AC";
            public static readonly string AreaIsPrintable = "C08750A3-80E7-4961-833D-580ED41581DD";
            public static readonly string AreaRotation = "E7CBB620-9556-4979-AEF0-76DAB1FBAC8E";
            public static readonly string AreaShape = "397C7C34-8B09-4B78-8F0F-2849BD059C99";
            public static readonly string AreaVerticalOffset = "E0741817-145E-4CF6-9CAA-FDFAB711CEA1";
            public static readonly string AreaWidth = "63F071EC-F39C-45B3-AE59-4A1400B7C956";
            public static readonly string ProductName = "F2EF2A72-D816-4D36-8F0D-905C3528A5D6";
            public static readonly string PostPrintAccessoryType = "1CC7C409-31A2-4A09-B864-FCE3A6D15FE2";
        }
        /// <summary>
        /// Every entry passes, in order, a display name, a component ID, a group ID, a property ID
        /// and a flag, and PICLProperty decides what the flag does. Static field initialisers run
        /// in the order written, but these entries read only the other nested structs, so their
        /// order here is free; an entry that read a later field of this struct would see null.
        /// </summary>
        public struct PICLProperties
        {
            /// <summary>
            /// The flag is true from RibbonPartNumber through SubstrateIsTearoff, for all ten
            /// displayed-error entries, FirmwareVersion, DotsPerInch, both battery entries and both
            /// spooler entries, and false for every other entry.
            /// </summary>
            public static readonly PICLProperty RibbonPartNumber = new PICLProperty("Ribbon Part Number", PICLComponentIds.FirmwareDriver, PICLGroupIds.RibbonPrinterProperties, PICLPropertyIds.RibbonPartNumber, true);
            public static readonly PICLProperty RibbonColor = new PICLProperty("Ribbon Color", PICLComponentIds.FirmwareDriver, PICLGroupIds.RibbonPrinterProperties, PICLPropertyIds.RibbonColor, true);
            /// <summary>
            /// The display text gives the unit of this remaining amount as mils.
            /// </summary>
            public static readonly PICLProperty RibbonRemaining = new PICLProperty("Ribbon Remaining (mils)", PICLComponentIds.FirmwareDriver, PICLGroupIds.RibbonPrinterProperties, PICLPropertyIds.RibbonRemaining, true);
            public static readonly PICLProperty RibbonRemainingPercent = new PICLProperty("Ribbon Remaining Percent", PICLComponentIds.FirmwareDriver, PICLGroupIds.RibbonPrinterProperties, PICLPropertyIds.RibbonRemainingPercent, true);
            public static readonly PICLProperty RibbonIsInvalid = new PICLProperty("Ribbon Is Invalid", PICLComponentIds.FirmwareDriver, PICLGroupIds.Error, PICLPropertyIds.RibbonIsInvalid, true);
            public static readonly PICLProperty RibbonRomId = new PICLProperty("Ribbon ROM Identifier", PICLComponentIds.FirmwareDriver, PICLGroupIds.RomIdProperties, PICLPropertyIds.RibbonRomId, true);
            public static readonly PICLProperty SubstratePartNumber = new PICLProperty("Substrate Part Number", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstratePartNumber, true);
            public static readonly PICLProperty SubstrateYNumber = new PICLProperty("Substrate Y Number", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateYNumber, true);
            public static readonly PICLProperty SubstrateWidth = new PICLProperty("Substrate Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateWidth, true);
            public static readonly PICLProperty SubstrateHeight = new PICLProperty("Substrate Height", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateHeight, true);
            public static readonly PICLProperty SubstrateRomId = new PICLProperty("Substrate ROM Identifier", PICLComponentIds.FirmwareDriver, PICLGroupIds.RomIdProperties, PICLPropertyIds.SubstrateRomId, true);
            public static readonly PICLProperty SubstrateLabelColor = new PICLProperty("Substrate Label Color", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateLabelColor, true);
            public static readonly PICLProperty SubstrateRemaining = new PICLProperty("Substrate Remaining Percent", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateRemaining, true);
            /// <summary>
            /// Pairs with SubstrateRemaining above: same group and component, different property
            /// ID.
            /// </summary>
            public static readonly PICLProperty SubstrateRemainingPercent = new PICLProperty("Substrate Remaining Percent", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateRemainingPercent, true);
            /// <summary>
            /// The display text reads Media rather than Substrate, so a search by display name must
            /// use that word.
            /// </summary>
            public static readonly PICLProperty SubstrateIsInvalid = new PICLProperty("Media Is Invalid", PICLComponentIds.FirmwareDriver, PICLGroupIds.Error, PICLPropertyIds.SubstrateIsInvalid, true);
            public static readonly PICLProperty SubstrateIsTearoff = new PICLProperty("Substrate Is Tearoff", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsTearoff, true);
            public static readonly PICLProperty SubstrateIsPrePrinted = new PICLProperty("Substrate Is Pre Printed", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsPrePrinted, false);
            public static readonly PICLProperty SubstratePartsAcross = new PICLProperty("Substrate Parts Across", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstratePartsAcross, false);
            public static readonly PICLProperty SubstrateVerticalGap = new PICLProperty("Substrate Vertical Gap", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateVerticalGap, false);
            public static readonly PICLProperty SubstrateHorizontalGap = new PICLProperty("Substrate Horizontal Gap", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateHorizontalGap, false);
            public static readonly PICLProperty SubstrateLinerWidth = new PICLProperty("Substrate Liner Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateLinerWidth, false);
            public static readonly PICLProperty SubstrateIsDieCut = new PICLProperty("Substrate Is Die Cut", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsDieCut, false);
            public static readonly PICLProperty SubstrateIsContinuous = new PICLProperty("Substrate Is Continuous", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsContinuous, false);
            public static readonly PICLProperty SubstrateIsGapSensed = new PICLProperty("Substrate Is Gap Sensed", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsGapSensed, false);
            public static readonly PICLProperty SubstrateIsEdgeNotched = new PICLProperty("Substrate Is Edge Notched", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsEdgeNotched, false);
            public static readonly PICLProperty SubstrateNumberOfAreas = new PICLProperty("Substrate Number Of Areas", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.NumberOfAreas, false);
            public static readonly PICLProperty SubstrateIsDirectThermal = new PICLProperty("Substrate Is Direct Thermal", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.SubstrateIsDirectThermal, false);
            /// <summary>
            /// The five PerMainAndApps error entries and the five MainEditor entries after them
            /// have the same group and property IDs in the same order, and matching display names
            /// too; only the component ID separates, for example, PerMainAndAppsDisplayedErrorBody
            /// from MainEditorDisplayedErrorBody.
            /// </summary>
            public static readonly PICLProperty PerMainAndAppsDisplayedErrorBody = new PICLProperty("Displayed Error Body", PICLComponentIds.PerMainAndApps, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorBody, true);
            public static readonly PICLProperty PerMainAndAppsDisplayedErrorRemedy = new PICLProperty("Displayed Error Remedy", PICLComponentIds.PerMainAndApps, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorRemedy, true);
            public static readonly PICLProperty PerMainAndAppsDisplayedErrorSeverity = new PICLProperty("Displayed Error Severity", PICLComponentIds.PerMainAndApps, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorSeverity, true);
            public static readonly PICLProperty PerMainAndAppsDisplayedErrorShortTitle = new PICLProperty("Displayed Error Short Title", PICLComponentIds.PerMainAndApps, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorShortTitle, true);
            public static readonly PICLProperty PerMainAndAppsDisplayedErrorTitle = new PICLProperty("Displayed Error Title", PICLComponentIds.PerMainAndApps, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorTitle, true);
            public static readonly PICLProperty MainEditorDisplayedErrorBody = new PICLProperty("Displayed Error Body", PICLComponentIds.MainEditor, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorBody, true);
            public static readonly PICLProperty MainEditorDisplayedErrorRemedy = new PICLProperty("Displayed Error Remedy", PICLComponentIds.MainEditor, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorRemedy, true);
            public static readonly PICLProperty MainEditorDisplayedErrorSeverity = new PICLProperty("Displayed Error Severity", PICLComponentIds.MainEditor, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorSeverity, true);
            public static readonly PICLProperty MainEditorDisplayedErrorShortTitle = new PICLProperty("Displayed Error Short Title", PICLComponentIds.MainEditor, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorShortTitle, true);
            public static readonly PICLProperty MainEditorDisplayedErrorTitle = new PICLProperty("Displayed Error Title", PICLComponentIds.MainEditor, PICLGroupIds.UserError, PICLPropertyIds.DisplayedErrorTitle, true);
            public static readonly PICLProperty FirmwareDriverName = new PICLProperty("Firmware Driver Name", PICLComponentIds.FirmwareDriver, PICLGroupIds.ProductInfo, PICLPropertyIds.FirmwareDriver, false);
            /// <summary>
            /// FirmwareVersion takes a true flag while the other ProductInfo entries take false.
            /// </summary>
            public static readonly PICLProperty FirmwareVersion = new PICLProperty("Firmware Version", PICLComponentIds.FirmwareDriver, PICLGroupIds.ProductInfo, PICLPropertyIds.FirmwareVersion, true);
            /// <summary>
            /// Both file revision entries sit in the substrate group with a false flag; the YB
            /// entry's display text differs in form from the Y entry's.
            /// </summary>
            public static readonly PICLProperty FileRevisionY = new PICLProperty("File Revision Y", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.FileRevisionY, false);
            public static readonly PICLProperty FileRevisionYB = new PICLProperty("YB File Json Revision", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstratePrinterProperties, PICLPropertyIds.FileRevisionYB, false);
            public static readonly PICLProperty PrinterSerialNumber = new PICLProperty("Printer Serial Number", PICLComponentIds.FirmwareDriver, PICLGroupIds.ProductInfo, PICLPropertyIds.PrinterSerialNumber, false);        
            public static readonly PICLProperty DotsPerInch = new PICLProperty("Dots Per Inch", PICLComponentIds.FirmwareDriver, PICLGroupIds.General, PICLPropertyIds.DotsPerInch, true);
            /// <summary>
            /// AcConnected and BatteryChargePercentage make up the whole Battery group here.
            /// </summary>
            public static readonly PICLProperty AcConnected = new PICLProperty("AC Connected", PICLComponentIds.FirmwareDriver, PICLGroupIds.Battery, PICLPropertyIds.AcConnected, true);               
            public static readonly PICLProperty BatteryChargePercentage = new PICLProperty("Battery Charge Percentage", PICLComponentIds.FirmwareDriver, PICLGroupIds.Battery, PICLPropertyIds.BatteryChargePercentage, true);
            public static readonly PICLProperty TotalJobsQueued = new PICLProperty("Total Jobs Queued", PICLComponentIds.PrintSpooler, PICLGroupIds.General, PICLPropertyIds.TotalJobsQueued, true);
            /// <summary>
            /// Passes null as the property ID, so this entry names the whole spooler group rather
            /// than one property, and any code reading its property ID must allow for null.
            /// </summary>
            public static readonly PICLProperty AllJobsGroup = new PICLProperty("All Jobs Group", PICLComponentIds.PrintSpooler, PICLGroupIds.AllJobsGroup, null, true);
            public static readonly PICLProperty ProductName = new PICLProperty("Product Name", PICLComponentIds.FirmwareDriver, PICLGroupIds.ProductInfo, PICLPropertyIds.ProductName, false);
            /// <summary>
            /// The only entry in the AccessoryProperties group.
            /// </summary>
            public static readonly PICLProperty PostPrintAccessoryType = new PICLProperty("Post Print Accessory Type", PICLComponentIds.FirmwareDriver, PICLGroupIds.AccessoryProperties, PICLPropertyIds.PostPrintAccessoryType, false);
            /// <summary>
            /// Area 0 block: seven entries on the FirmwareDriver component and the Substrate Area 0
            /// group, one per area property ID. Areas 1 to 3 repeat this block with only the group
            /// and names changed; for example SubstrateArea0Width and SubstrateArea2Width differ
            /// only in group, Substrate Area 0 against Substrate Area 2.
            /// </summary>
            public static readonly PICLProperty SubstrateArea0Width = new PICLProperty("Substrate Area 0 Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaWidth, false);
            public static readonly PICLProperty SubstrateArea0Height = new PICLProperty("Substrate Area 0 Height", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaHeight, false);
            public static readonly PICLProperty SubstrateArea0HorizontalOffset = new PICLProperty("Substrate Area 0 Horizontal Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaHorizontalOffset, false);            
            public static readonly PICLProperty SubstrateArea0IsPrintable = new PICLProperty("Substrate Area 0 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaIsPrintable, false);
            public static readonly PICLProperty SubstrateArea0Rotation = new PICLProperty("Substrate Area 0 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaRotation, false);
            public static readonly PICLProperty SubstrateArea0VerticalOffset = new PICLProperty("Substrate Area 0 Vertical Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaVerticalOffset, false);
            public static readonly PICLProperty SubstrateArea0Shape = new PICLProperty("Substrate Area 0 Shape", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea0Group, PICLPropertyIds.AreaShape, false);
            /// <summary>
            /// Area 1 block, the same seven property IDs as area 0 under the Substrate Area 1
            /// group.
            /// </summary>
            public static readonly PICLProperty SubstrateArea1Width = new PICLProperty("Substrate Area 1 Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaWidth, false);
            public static readonly PICLProperty SubstrateArea1Height = new PICLProperty("Substrate Area 1 Height", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaHeight, false);
            public static readonly PICLProperty SubstrateArea1HorizontalOffset = new PICLProperty("Substrate Area 1 Horizontal Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaHorizontalOffset, false);
            public static readonly PICLProperty SubstrateArea1IsPrintable = new PICLProperty("Substrate Area 1 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaIsPrintable, false);
            public static readonly PICLProperty SubstrateArea1Rotation = new PICLProperty("Substrate Area 1 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaRotation, false);
            public static readonly PICLProperty SubstrateArea1VerticalOffset = new PICLProperty("Substrate Area 1 Vertical Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaVerticalOffset, false);
            public static readonly PICLProperty SubstrateArea1Shape = new PICLProperty("Substrate Area 1 Shape", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea1Group, PICLPropertyIds.AreaShape, false);
            /// <summary>
            /// Area 2 block, the same seven property IDs under the Substrate Area 2 group.
            /// </summary>
            public static readonly PICLProperty SubstrateArea2Width = new PICLProperty("Substrate Area 2 Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaWidth, false);
            public static readonly PICLProperty SubstrateArea2Height = new PICLProperty("Substrate Area 2 Height", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaHeight, false);
            public static readonly PICLProperty SubstrateArea2HorizontalOffset = new PICLProperty("Substrate Area 2 Horizontal Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaHorizontalOffset, false);
            public static readonly PICLProperty SubstrateArea2IsPrintable = new PICLProperty("Substrate Area 2 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaIsPrintable, false);
            public static readonly PICLProperty SubstrateArea2Rotation = new PICLProperty("Substrate Area 2 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaRotation, false);
            public static readonly PICLProperty SubstrateArea2VerticalOffset = new PICLProperty("Substrate Area 2 Vertical Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaVerticalOffset, false);
            public static readonly PICLProperty SubstrateArea2Shape = new PICLProperty("Substrate Area 2 Shape", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea2Group, PICLPropertyIds.AreaShape, false);
            /// <summary>
            /// Area 3 block, the last of the four; adding an area means another block like this
            /// after it.
            /// </summary>
            public static readonly PICLProperty SubstrateArea3Width = new PICLProperty("Substrate Area 3 Width", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaWidth, false);
            public static readonly PICLProperty SubstrateArea3Height = new PICLProperty("Substrate Area 3 Height", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaHeight, false);
            public static readonly PICLProperty SubstrateArea3HorizontalOffset = new PICLProperty("Substrate Area 3 Horizontal Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaHorizontalOffset, false);
            public static readonly PICLProperty SubstrateArea3IsPrintable = new PICLProperty("Substrate Area 3 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaIsPrintable, false);
            public static readonly PICLProperty SubstrateArea3Rotation = new PICLProperty("Substrate Area 3 Is Printable", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaRotation, false);
            public static readonly PICLProperty SubstrateArea3VerticalOffset = new PICLProperty("Substrate Area 3 Vertical Offset", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaVerticalOffset, false);
            /// <summary>
            /// The shape ID is the seventh property of every area block and ends this one.
            /// </summary>
            public static readonly PICLProperty SubstrateArea3Shape = new PICLProperty("Substrate Area 3 Shape", PICLComponentIds.FirmwareDriver, PICLGroupIds.SubstrateArea3Group, PICLPropertyIds.AreaShape, false);
        }
    }
}
