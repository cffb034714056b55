// Stand-in for the ZXing.Net.Maui.Controls package (not served here), written from its callers.

using Microsoft.Maui.Hosting;

namespace ZXing.Net.Maui.Controls;

public static class AppHostBuilderExtensions
{
    /// <summary>
    /// Nothing to register: the reader view has no camera handler here.
    /// </summary>
    public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}
