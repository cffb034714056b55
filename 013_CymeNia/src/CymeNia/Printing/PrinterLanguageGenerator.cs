namespace CymeNia.Printing;

/// <summary>
/// Provides support for how drawn data is sent to the printer,
/// sends to printer for Direct Print
/// </summary>
/// <remarks>
/// Multiple XLP printer languages or formats (both line mode and command mode) are supported.
/// The Printer language defaults to "XL" if it is never specified.<br/>
/// The types of communications with the printer are "line mode" and "command mode".<br/>
/// "Command mode" allows the host computer to change or dictate certain printer settings/values or parameters.
/// "Line mode" uses commands in the specific data rows to do the same.<br/>
/// </remarks>
public interface PrinterLanguageGenerator
{
  /// <summary>
  /// Sets up the proper coordinate start for Graphics
  /// </summary>
  /// <param name="renderData">data that describes where data for the label should be placed</param>
  void SetPageProcessingStartLocation(DirectRenderData renderData);

  /// <summary>
  /// Called to send the job start data to the printer
  /// </summary>
  /// <param name="renderData">data that describes where data for the label should be placed</param>
  void PrintJobStart(
    DirectRenderData renderData,
    bool sendSTX = true);

  /// <summary>
  /// Called to send the page start data to the printer
  /// </summary>
  /// <param name="renderData">data that describes where data for the label should be placed</param>
  void PrintPageStart(DirectRenderData renderData);

  /// <summary>
  /// Called to send the page end data to the printer
  /// </summary>
  /// <param name="renderData">data that describes where data for the label should be placed</param>
  void PrintPageEnd(DirectRenderData renderData);

  /// <summary>
  /// Called to send the job end to the printer
  /// </summary>
  /// <param name="renderData">data that describes where data for the label should be placed</param>
  void PrintJobEnd(DirectRenderData renderData);

  /// <summary>
  /// Method can be used to send any extra blank bits to the printer
  /// For the XL-300T printer, this line was needed as a spacer between
  /// the header and the rest of the job
  /// </summary>
  /// <param name="destStream"></param>
  void SendEmptyLines(
    Stream destStream,
    int nEmptyLineCount);

  /// <summary>
  /// These line methods write raw bytes to destStream in order. Callers check SupportsLineRepeat
  /// and UseStartGraphicsLine before using the repeat and start-line calls.
  /// </summary>
  void StartRunLengthLine(
    Stream destStream,
    int num);

  void StartGraphicsLine(
    Stream destStream,
    short nByteCount);

  /// <summary>
  /// nByteCount gives how many bytes of pData are sent, so it must not exceed the array length.
  /// </summary>
  void SendGraphicsLine(
    Stream destStream,
    byte[] pData,
    short nByteCount);

  void SendLineRepeat(
    Stream destStream,
    int num);

  /// <summary>
  /// This tells callers whether to emit run-length lines or JSON pages.
  /// </summary>
  PrinterLanguageImageType PrinterLanguageImageTypeSupported();

  /// <summary>
  /// Typically only used in full color
  /// </summary>
  /// <param name="destStream"></param>
  /// <param name="bOverPrint"></param>
  /// <param name="nPromptType"></param>
  /// <param name="bPrintInOrderSent"></param>
  /// <param name="nPanelColor"></param>
  void SetRibbonColor(
    Stream destStream,
    bool bOverPrint,
    int nPromptType,
    bool bPrintInOrderSent,
    int nPanelColor);

  void CutPageStart(DirectRenderData renderData);

  void CutPageEnd(DirectRenderData renderData);

  void CutPath(
      DirectRenderData renderData,
      System.Drawing.Point[] points,
      int nNumPoints,
      bool bClosePath);

  /// <summary>
  /// A null colour means no layer colour is given for this bitmap.
  /// </summary>
  void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData);

  bool SupportsLineRepeat();
  bool UseStartGraphicsLine();

  /// <summary>
  /// The page corner the printer starts processing a page from (DirectRenderData.nPageProcessingStartLoc).
  /// </summary>
  enum PrintPageProcessingStartLocations
  {
    TOP_RIGHT = 0,
    BOTTOM_RIGHT = 1,
    BOTTOM_LEFT = 2,
    TOP_LEFT = 3
  }
}

public enum PrinterLanguageImageType
{
  /// <summary>
  /// These values are numeric, so keep them stable if they are ever stored or compared.
  /// </summary>
  RLE = 0,
  JSON = 1,
}
