// Stand-in for the ZXing.Net.Maui.Controls package (not served here), written from its callers.

using Microsoft.Maui.Controls;
using SkiaSharp;

namespace ZXing.Net.Maui.Controls;

/// <summary>
/// A camera preview that reports the barcodes it reads. The camera is a device that is not here: what it sees is
/// the image file that the setting BELNENOR_CAMERA_IMAGE names. While the view is detecting, it decodes that
/// image with the served ZXing.Net a few times a second, as frames come, and reports each barcode read.
/// </summary>
public class CameraBarcodeReaderView : View
{
    const int FrameMillis = 300;

    public static readonly BindableProperty OptionsProperty =
        BindableProperty.Create(nameof(Options), typeof(BarcodeReaderOptions), typeof(CameraBarcodeReaderView));

    CancellationTokenSource? _detecting;

    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

    public static string? CameraImage { get; set; } = Environment.GetEnvironmentVariable("BELNENOR_CAMERA_IMAGE");

    public BarcodeReaderOptions? Options
    {
        get => (BarcodeReaderOptions?)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    public bool IsDetecting
    {
        get => _detecting != null;
        set
        {
            if (value == IsDetecting)
                return;
            if (value)
            {
                var detecting = _detecting = new CancellationTokenSource();
                Task.Run(() => Detect(detecting.Token));
            }
            else
            {
                _detecting!.Cancel();
                _detecting = null;
            }
        }
    }

    public CameraLocation CameraLocation { get; set; }

    async Task Detect(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var results = Read(CameraImage);
            if (results.Length > 0 && !token.IsCancellationRequested)
                BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(results));
            try
            {
                await Task.Delay(FrameMillis, token);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }

    BarcodeResult[] Read(string? path)
    {
        using var bitmap = File.Exists(path) ? SKBitmap.Decode(path) : null;
        if (bitmap == null)
            return Array.Empty<BarcodeResult>();
        var rgb = new byte[bitmap.Width * bitmap.Height * 3];
        var pixels = bitmap.Pixels;
        for (int i = 0; i < pixels.Length; i++)
        {
            rgb[i * 3] = pixels[i].Red;
            rgb[i * 3 + 1] = pixels[i].Green;
            rgb[i * 3 + 2] = pixels[i].Blue;
        }
        var reader = new global::ZXing.BarcodeReaderGeneric { AutoRotate = Options?.AutoRotate ?? false };
        reader.Options.TryHarder = Options?.TryHarder ?? false;
        var result = reader.Decode(new global::ZXing.RGBLuminanceSource(rgb, bitmap.Width, bitmap.Height, global::ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
        if (result == null)
            return Array.Empty<BarcodeResult>();
        return new[]
        {
            new BarcodeResult
            {
                Value = result.Text,
                Format = (BarcodeFormat)(int)result.BarcodeFormat,
                Metadata = (result.ResultMetadata ?? new Dictionary<global::ZXing.ResultMetadataType, object>())
                    .Where(m => Enum.IsDefined(typeof(MetadataType), (int)m.Key))
                    .ToDictionary(m => (MetadataType)(int)m.Key, m => m.Value),
            },
        };
    }
}
