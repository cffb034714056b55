namespace PE.PrinterServices
{
    /// <summary>
    /// Builds an IPrinter from stored printer information; see the Android PrinterFactory.
    /// </summary>
    public interface IPrinterFactory
    {
        IPrinter CreatePrinter(PrinterInformation printerInformation);
    }
}
