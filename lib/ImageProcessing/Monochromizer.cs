namespace ImageProcessing;

/// <summary>
/// Works on 32-bit pixel data in B, G, R, A byte order, four bytes a pixel, rows one after the
/// other. Results come in the same layout: black pixels are opaque black, white ones opaque white,
/// and transparent pixels stay transparent white.
/// </summary>
public class Monochromizer
{
    private const int BytesPerPixel = 4;

    private readonly ParallelConfigInfo _config;

    public Monochromizer(ParallelConfigInfo config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public byte[] GetMonochromizedImage(MonochromizationMode mode, byte[] bgraPixels, int pixelWidth, int pixelHeight, ImageProcessParameters parameters)
    {
        CheckSize(bgraPixels, pixelWidth, pixelHeight);
        parameters ??= new ImageProcessParameters();

        byte[] result = new byte[bgraPixels.Length];
        ForEachPixel(bgraPixels.Length, offset =>
        {
            byte alpha = bgraPixels[offset + 3];
            int pixel = offset / BytesPerPixel;
            bool black = alpha >= 128 && IsBlack(mode, bgraPixels[offset], bgraPixels[offset + 1], bgraPixels[offset + 2], parameters, pixel % pixelWidth, pixel / pixelWidth);
            byte value = black ? (byte)0 : (byte)255;
            result[offset] = value;
            result[offset + 1] = value;
            result[offset + 2] = value;
            result[offset + 3] = alpha >= 128 ? (byte)255 : (byte)0;
        });

        return result;
    }

    /// <summary>
    /// Paints a black-and-white image in two colours: black pixels take <paramref name="foreBgra"/>
    /// and opaque white pixels <paramref name="backBgra"/>; transparent pixels stay as they are.
    /// </summary>
    public byte[] UpdateForeOrBackgroundColor(byte[] bgraPixels, byte[] foreBgra, byte[] backBgra, int pixelWidth, int pixelHeight)
    {
        CheckSize(bgraPixels, pixelWidth, pixelHeight);
        if (foreBgra == null || foreBgra.Length != BytesPerPixel) throw new ArgumentException("Four colour bytes are needed.", nameof(foreBgra));
        if (backBgra == null || backBgra.Length != BytesPerPixel) throw new ArgumentException("Four colour bytes are needed.", nameof(backBgra));

        byte[] result = (byte[])bgraPixels.Clone();
        ForEachPixel(bgraPixels.Length, offset =>
        {
            if (bgraPixels[offset + 3] == 0)
                return;

            int luminance = (bgraPixels[offset] + bgraPixels[offset + 1] + bgraPixels[offset + 2]) / 3;
            byte[] color = luminance < 128 ? foreBgra : backBgra;
            Buffer.BlockCopy(color, 0, result, offset, BytesPerPixel);
        });

        return result;
    }

    /// <summary>
    /// Thresholds for the ordered dither, one for each position in a 4 x 4 tile.
    /// </summary>
    private static readonly int[,] BayerMatrix =
    {
        { 0, 8, 2, 10 },
        { 12, 4, 14, 6 },
        { 3, 11, 1, 9 },
        { 15, 7, 13, 5 }
    };

    /// <summary>The grey level with the brightness and contrast applied: brightness scales it; contrast stretches it about mid grey.</summary>
    private static double Adjusted(double luminance, ImageProcessParameters parameters)
        => (luminance * parameters.BrightnessThreshold - 0.5) * parameters.ContrastThreshold + 0.5;

    private static bool IsBlack(MonochromizationMode mode, byte b, byte g, byte r, ImageProcessParameters parameters, int x, int y)
    {
        double luminance = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;

        switch (mode)
        {
            case MonochromizationMode.Legacy:
                return luminance < 0.5;
            case MonochromizationMode.AlgorithmC:
            case MonochromizationMode.Thresholding:
                return Adjusted(luminance, parameters) < parameters.BlackWhiteThreshold;
            case MonochromizationMode.OrderedDither:
                return Adjusted(luminance, parameters) < (BayerMatrix[y % 4, x % 4] + 0.5) / 16.0;
            case MonochromizationMode.Google:
                return luminance < parameters.BlackWhiteThreshold;
            case MonochromizationMode.ColorMono:
                return Math.Min(r, Math.Min(g, b)) < 230;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }

    private void ForEachPixel(int byteCount, Action<int> action)
    {
        int pixelCount = byteCount / BytesPerPixel;
        if (byteCount < _config.ParallelismThresholdMinByteCount || _config.MaxThreadCount <= 1)
        {
            for (int i = 0; i < pixelCount; i++)
                action(i * BytesPerPixel);
            return;
        }

        Parallel.For(0, pixelCount, new ParallelOptions { MaxDegreeOfParallelism = _config.MaxThreadCount },
            i => action(i * BytesPerPixel));
    }

    private static void CheckSize(byte[] bgraPixels, int pixelWidth, int pixelHeight)
    {
        if (bgraPixels == null) throw new ArgumentNullException(nameof(bgraPixels));
        if (pixelWidth < 0 || pixelHeight < 0 || bgraPixels.Length != pixelWidth * pixelHeight * BytesPerPixel)
            throw new ArgumentException("The pixel data does not match the image size.", nameof(bgraPixels));
    }
}
