// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// The barcodes read from one camera frame.
/// </summary>
public class BarcodeDetectionEventArgs : EventArgs
{
    public BarcodeDetectionEventArgs(BarcodeResult[] results)
    {
        Results = results;
    }

    public BarcodeResult[] Results { get; }
}
