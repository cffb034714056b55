// Stand-in for the ZXing.Net.Maui package (not served here), written from its callers.

namespace ZXing.Net.Maui;

/// <summary>
/// Which camera the reader uses.
/// </summary>
public enum CameraLocation
{
    Rear,
    Front,
}
