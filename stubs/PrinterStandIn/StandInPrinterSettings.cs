// Stand-in only (no real printer): the settings of the stand-in printer, each read from an environment variable
// once; a test or the launcher may also set them in code before the printer starts.
namespace PrinterStandIn
{
    public static class StandInPrinterSettings
    {
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

        /// <summary>BELNENOR_PRINTER_PORT: the status port on 127.0.0.1 (PICL 9102 or BMP 9101, as the app connects; 0 picks a free one).</summary>
        public static int Port { get; set; } = int.Parse(Env("BELNENOR_PRINTER_PORT", "9102"));

        /// <summary>BELNENOR_PRINTER_PRINT_PORT: the raw print port on 127.0.0.1 that print jobs go to (9100; 0 picks a free one).</summary>
        public static int PrintPort { get; set; } = int.Parse(Env("BELNENOR_PRINTER_PRINT_PORT", "9100"));

        /// <summary>BELNENOR_PRINTER_DRIVER: the driver name the printer reports (M611, i5300, S3700, BMP61, …).</summary>
        public static string DriverName { get; set; } = Env("BELNENOR_PRINTER_DRIVER", "M611");

        /// <summary>BELNENOR_PRINTER_SERIAL: the serial number it reports.</summary>
        public static string SerialNumber { get; set; } = Env("BELNENOR_PRINTER_SERIAL", "STANDIN0001");

        /// <summary>BELNENOR_PRINTER_FIRMWARE: the firmware version it reports.</summary>
        public static string FirmwareVersion { get; set; } = Env("BELNENOR_PRINTER_FIRMWARE", "1.0.106500");

        /// <summary>BELNENOR_PRINTER_PART: the part number of the labels loaded (empty: none reported).</summary>
        public static string SubstratePart { get; set; } = Env("BELNENOR_PRINTER_PART", "");

        /// <summary>BELNENOR_PRINTER_YNUMBER: the Y number of the labels loaded (empty: none reported).</summary>
        public static string SubstrateYNumber { get; set; } = Env("BELNENOR_PRINTER_YNUMBER", "");

        /// <summary>BELNENOR_PRINTER_JOBS: a folder where each print job received is also written as a file (none by default).</summary>
        public static string JobDirectory { get; set; } = Env("BELNENOR_PRINTER_JOBS", null);

        /// <summary>BELNENOR_PRINTER_STATE: a file of "property name=value" lines that sets the printer's state, read at
        /// start and again whenever it changes (e.g. "Cover Open=True", "Supply Loaded=False", "Battery Charge Percentage=15",
        /// "Substrate Width=1500"); none by default.</summary>
        public static string StateFile { get; set; } = Env("BELNENOR_PRINTER_STATE", null);
    }
}
