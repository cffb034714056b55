namespace PE.Renderers;

/// <summary>
/// The layout of a pixel in a render target. The default value is 32 bits per pixel, blue, green,
/// red and alpha, with the colours premultiplied by alpha (what <see cref="PixelFormats.Pbgra32"/> gives).
/// </summary>
public struct PixelFormat
{
}
