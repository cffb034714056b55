// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// One barcode read: its text, its symbology and the extra data read with it.
/// </summary>
public class BarcodeResult
{
    public string Value { get; init; } = string.Empty;

    public BarcodeFormat Format { get; init; }

    public IReadOnlyDictionary<MetadataType, object> Metadata { get; init; } = new Dictionary<MetadataType, object>();
}
