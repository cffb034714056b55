// Stand-in only (no real printer): the PICL ids of the properties the stand-in printer reports by default.
namespace PrinterStandIn
{
    public static class PiclIds
    {
        public const string FirmwareDriverComponent = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734";
        public const string PrintSpoolerComponent = "90AF7DE7-6DB1-45AF-A46F-C66605612E61";
        /// <summary>The two components that report the error the printer displays (its main screen, its editor).</summary>
        public static readonly string[] DisplayedErrorComponents = { "9829BC5B-6892-46DB-A8AA-A6FEAB588255", "D3997F5A-EBEA-46EC-AE7C-026E45702086" };

        public const string DriverName = "222D688A-1554-4C0E-B7A0-0BC377EF4071:F2EF2A72-D816-4D36-8F0D-905C3528A5D6";
        public const string FirmwareVersion = "222D688A-1554-4C0E-B7A0-0BC377EF4071:ACEB1224-1DAF-42A2-BBAA-4678D5D3C8DA";
        public const string SerialNumber = "222D688A-1554-4C0E-B7A0-0BC377EF4071:AE2955D7-1AE3-4520-BB1C-1DC0C2B5A58B";
        public const string DotsPerInch = "99A61D40-20CE-41EA-A579-EB92C6ED94C6:890AF444-4F6B-44E9-B3F6-EA0239DE6317";
        public const string PostPrintAccessoryType = "AE766260-8427-4D56-B979-E1D9D5524B3E:1CC7C409-31A2-4A09-B864-FCE3A6D15FE2";
        public const string SubstratePartNumber = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:1F59F145-04F2-4199-ABC9-4FA9BDEC89EB";
        public const string SubstrateYNumber = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:778B241E-BEA5-4600-8871-D5EAF833B775";
        public const string SubstrateIsInvalid = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867:3033B200-8D64-4D46-A50E-12E93BA03F42";
        public const string RibbonColor = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC:44AB42C3-3804-4D41-805A-F7D59E3C9982";
        public const string TotalJobsQueued = "99A61D40-20CE-41EA-A579-EB92C6ED94C6:90F8019C-1732-4C60-9E16-450C9557E354";

        public const string RibbonPartNumber = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC:349FA937-C9C0-4605-A382-B5FEE4A56C0D";
        public const string RibbonRemaining = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC:4769F73D-2362-4351-A163-BFA12DB61FAA";
        public const string RibbonRemainingPercent = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC:5DA4C82D-C498-4DB2-A87A-D65499E225A0";
        public const string RibbonIsInvalid = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867:FB01FE2F-A52D-4A67-A8D5-B4D122CD4B43";
        public const string RibbonRomId = "D1D094E9-AF88-4586-9438-888FF24168BB:FB735D10-A20C-4522-B8FA-364D3253A526";
        public const string SubstrateWidth = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:DA6D0191-4329-4E8C-9B68-456ACEB4F7DF";
        public const string SubstrateHeight = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:0A610815-EE87-45D1-8CC8-1C719C558332";
        public const string SubstrateRomId = "D1D094E9-AF88-4586-9438-888FF24168BB:9632B771-F51B-48BC-9B77-CC49203EC385";
        public const string SubstrateLabelColor = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:64D5F9B9-B239-458D-B8B7-20E2979E3E18";
        public const string SubstrateRemaining = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:47A1EBED-A810-428D-826C-0462C3E16C79";
        public const string SubstrateRemainingPercent = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:946A015D-6FE0-42B8-A194-79994463B4D3";
        public const string SubstrateIsTearoff = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3:F9518A79-64DB-470E-A92A-A288FA2BFEC4";
        public const string AcConnected = "FDA4C5D4-8C46-45E5-80E4-48504451C7B5:ECDD0A3C-DFCB-4F47-A2EA-235C5803657C";
        public const string BatteryChargePercentage = "FDA4C5D4-8C46-45E5-80E4-48504451C7B5:62160CE4-7FED-4F3B-BE27-9D773CFB84DC";

        public const string DisplayedErrorBody = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544:1465C679-31E4-4FE0-8AAE-739B226735EF";
        public const string DisplayedErrorRemedy = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544:CDA4804D-E2DB-4645-AB48-36C18F18E3DE";
        public const string DisplayedErrorSeverity = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544:78C70C95-068B-4EBA-AC29-9B72246F7D87";
        public const string DisplayedErrorShortTitle = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544:ABF1EA80-0162-49F7-ADDA-47763F2BB392";
        public const string DisplayedErrorTitle = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544:ACDA858D-A78B-4E3E-B185-ED7D4E8C2D1C";

        /// <summary>The print spooler's group that lists the jobs ("Job 1", "Job 2", …), and the properties of each job's own group.</summary>
        public const string AllJobsGroup = "D3BDA7E5-BDC4-46E4-85F9-286A2602048D";
        public const string ExternalJobStatus = "B32A3258-62D1-4E43-8D73-3B352B61B6C8";
        public const string JobId = "2F46CD7D-FA0F-40C9-87FE-6128F9DD2BD5";
        public const string JobName = "BD3B1263-94AB-47E6-82AB-3146D000EBE6";
        public const string JobTime = "2FDFC795-7E7B-4BFE-801C-F4B65F976DD3";
        public const string JobNumberOfPages = "9420F174-13FC-4788-89FC-D270F6AC4B9D";
    }
}
