// Stand-in only (no real printer): the PICL ids of the properties the stand-in printer reports by default.
namespace PrinterStandIn
{
    public static class PiclIds
    {
        public const string FirmwareDriverComponent = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734";
        public const string PrintSpoolerComponent = "90AF7DE7-6DB1-45AF-A46F-C66605612E61";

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
    }
}
