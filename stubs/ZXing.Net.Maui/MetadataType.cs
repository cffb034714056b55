// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// Kinds of extra data read with a barcode, with the values of the served ZXing.Net's
/// ResultMetadataType.
/// </summary>
public enum MetadataType
{
    UpcEanExtension = (int)global::ZXing.ResultMetadataType.UPC_EAN_EXTENSION,
}
