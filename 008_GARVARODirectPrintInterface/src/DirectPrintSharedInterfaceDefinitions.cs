/*
 * Defines the shared contract for direct printer access: a printer data record, a status enum and
 * an interface for implementations to fill in. Callers name a printer, open a two-way or one-way
 * connection to it, look up its data and write raw bytes, reading an ErrorMessage from each call
 * that returns one.
 */
namespace GARVARO.DirectPrintInterface
{
    public class DirectPrinterData : System.ICloneable
    {
        #region Enumerated printer data
        public string Enumed_PrinterName;
        public string Enumed_DevicePath;
        public string Enumed_PrinterType;
        public string Enumed_HostName;
        public string Enumed_IPAddress;
        #endregion

        #region Additional printer data
        public string printerName;
        public string internalPrinterName;
        public string usbPortNumber;
        public bool bIsOnline;
        public string driverName;
        public bool bSupportsColor;
        #endregion

        #region ICloneable members
        /// <summary>
        /// Explicit implementation forwards to the typed Clone, so ICloneable callers get an object
        /// while direct callers get a DirectPrinterData without a cast.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
        //--------------------------------------------------------------------------------
        public DirectPrinterData Clone()
        {
            // All eleven fields are copied one by one, so a field added to the class needs a line
            // here or clones will silently lose it.
            DirectPrinterData dpd = new DirectPrinterData();

            dpd.Enumed_PrinterName = this.Enumed_PrinterName;
            dpd.Enumed_DevicePath = this.Enumed_DevicePath;
            dpd.Enumed_PrinterType = this.Enumed_PrinterType;
            dpd.Enumed_HostName = this.Enumed_HostName;
            dpd.Enumed_IPAddress = this.Enumed_IPAddress;

            dpd.printerName = this.printerName;
            dpd.internalPrinterName = this.internalPrinterName;
            dpd.usbPortNumber = this.usbPortNumber;
            dpd.bIsOnline = this.bIsOnline;
            dpd.driverName = this.driverName;
            dpd.bSupportsColor = this.bSupportsColor;

            return dpd;
        }
        #endregion
    }

    //--------------------------------------------------------------------------------
    public enum ErrorMessage
    {
        /// <summary>
        /// Success and failure codes share one enum, so callers must compare against specific
        /// values.
        /// </summary>
        ConnectionOpened,
        ConnectionFailed,
        ConnectionClosed,
        PrinterAlreadyConnected,
        DifferentPrinterConnected,
        PrinterNotFound,
        PrinterNotConnected,

        WriteSuccess,
        WriteFailed,
        ReadSuccess,
        ReadFailed
    }
    //--------------------------------------------------------------------------------
    public interface IDirectPrintInterface
    {
        ErrorMessage OpenBiDiConnection(string printerName);
        ErrorMessage OpenUniDiConnection(string printerName);

        /// <summary>
        /// C# requires every implementation to assign dpd before returning, though it may assign
        /// null.
        /// </summary>
        void FindDirectPrinterData(string printerName, out DirectPrinterData dpd);
        /// <summary>
        /// The byte count comes back apart from the status, as an out parameter.
        /// </summary>
        ErrorMessage Write(string printerName, byte[] bytes, out int nBytesWritten);
    }
}
