// Stand-in for the ZXing.Net.Maui.Controls package (not served here), written from its callers.

using Microsoft.Maui.Controls;

namespace ZXing.Net.Maui.Controls;

/// <summary>
/// A camera preview that reports the barcodes it reads. The camera is a device that is not here: the
/// view keeps its settings and never reports a barcode.
/// </summary>
public class CameraBarcodeReaderView : View
{
    public static readonly BindableProperty OptionsProperty =
        BindableProperty.Create(nameof(Options), typeof(BarcodeReaderOptions), typeof(CameraBarcodeReaderView));

    public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

    public BarcodeReaderOptions? Options
    {
        get => (BarcodeReaderOptions?)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    public bool IsDetecting { get; set; }

    public CameraLocation CameraLocation { get; set; }
}
