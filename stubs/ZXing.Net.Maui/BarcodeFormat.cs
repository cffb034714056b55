// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// Barcode symbologies as flags, with the values of the served ZXing.Net's own BarcodeFormat.
/// </summary>
[Flags]
public enum BarcodeFormat
{
    Ean8 = (int)global::ZXing.BarcodeFormat.EAN_8,
    Ean13 = (int)global::ZXing.BarcodeFormat.EAN_13,
    MaxiCode = (int)global::ZXing.BarcodeFormat.MAXICODE,
    Rss14 = (int)global::ZXing.BarcodeFormat.RSS_14,
    RssExpanded = (int)global::ZXing.BarcodeFormat.RSS_EXPANDED,
    UpcA = (int)global::ZXing.BarcodeFormat.UPC_A,
    UpcE = (int)global::ZXing.BarcodeFormat.UPC_E,
    Msi = (int)global::ZXing.BarcodeFormat.MSI,
    PlesseyCode = (int)global::ZXing.BarcodeFormat.PLESSEY,
    Imb = (int)global::ZXing.BarcodeFormat.IMB,
}
