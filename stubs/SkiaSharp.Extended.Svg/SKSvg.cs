// Stand-in for the SkiaSharp.Extended.Svg package (not served here), written from its callers.

using System.IO;

namespace SkiaSharp.Extended.Svg;

/// <summary>
/// Loads an SVG document into a picture. The served Svg.Skia reads and draws the document.
/// </summary>
public class SKSvg
{
    private readonly global::Svg.Skia.SKSvg _svg = new();

    /// <summary>
    /// Svg.Skia takes the picture's size from the document, so the canvas size is not needed.
    /// </summary>
    public SKSvg(SKSize canvasSize)
    {
    }

    public SKPicture? Picture { get; private set; }

    public SKPicture? Load(Stream stream)
    {
        Picture = _svg.Load(stream);
        return Picture;
    }
}
