// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// How the reader looks for barcodes in a frame.
/// </summary>
public class BarcodeReaderOptions
{
    public bool AutoRotate { get; set; }

    public bool TryHarder { get; set; }
}
