using CymeNia.Common;
using System.Drawing;
using System.Threading;

namespace CymeNia.UDF
{
    /// <summary>
    /// Provides base class functionality for monochromizing bitmaps.
    /// </summary>
    public abstract class BitmapMonochromizerBase
    {
        /// <summary>
        /// Gets or sets the threshold used to control parallelism.
        /// </summary>
        public int ParallelismThresholdMinByteCount { get; set; } = 4096;

        /// <summary>
        /// Gets or sets the maximum number of threads that can be used for monochromizing.
        /// </summary>
        public int MaxThreadCount { get; set; } = 32;

        /// <summary>
        /// Gets or sets the <see cref="ImageProcessing.MonochromizationMode"/>.
        /// </summary>
        public ImageProcessing.MonochromizationMode Mode { get; set; } =
            ImageProcessing.MonochromizationMode.Google;

        /// <summary>
        /// Gets or sets <see cref="ImageProcessing.ImageProcessParameters"/>.
        /// </summary>
        public ImageProcessing.ImageProcessParameters ProcessParameters { get; set; } =
            new ImageProcessing.ImageProcessParameters();

        /// <summary>
        /// Returns the image monochromized, based on the legacy monochromization algorithm.
        /// </summary>
        /// <param name="bitmap">The <see cref="IBitmapImage"/> to use as the base for the
        /// returned image.</param>
        /// <returns>A black and white image based on the legacy monochromization algorithm.</returns>
        public abstract IBitmapImage GetLegacyBlackAndWhiteImage(IBitmapImage bitmap);

        /// <summary>
        /// Creates a bitmap monochromized using the legacy algorithm.
        /// </summary>
        /// <param name="bitmap">The <see cref="IBitmapImage"/> to use as the base for the monochromized image.</param>
        /// <param name="foreColor">The foreground color for the monochromized image.</param>
        /// <param name="backColor">The background color for the monochromized image.</param>
        /// <returns>The newly-created monochromized bitmap.</returns>
        public abstract IBitmapImage GetLegacyMonoImage(IBitmapImage bitmap, Color foreColor, Color backColor);

        /// <summary>
        /// Gets the pixel data for the specified bitmap.
        /// </summary>
        /// <param name="bitmapImage">The method returns the pixel data for this bitmap.</param>
        /// <returns>The pixel data for <paramref name="bitmapImage"/>.</returns>
        protected abstract byte[] GetBgraPixels(IBitmapImage bitmapImage);

        /// <summary>
        /// Creates a bitmap based on the specified pixel data.
        /// </summary>
        /// <param name="bgraPixels">The method uses this pixel data to create the returned bitmap.</param>
        /// <returns>A bitmap consisting of the pixel data in <paramref name="bgraPixels"/>.</returns>
        protected abstract IBitmapImage CreateBitmapFromBgraPixels(byte[] bgraPixels);

        /// <summary>
        /// Gets a black and white version of the specified image.
        /// </summary>
        /// <param name="bitmap">The base for the returned image.</param>
        /// <returns>A black and whiite version of the image represented by
        /// <paramref name="bitmap"/>.</returns>
        public virtual IBitmapImage GetBlackAndWhiteImage(IBitmapImage bitmap)
        {
            byte[] imageBytes = GetBgraPixels(bitmap);
            // The worker count is the lower of the thread pool's available worker threads and
            // MaxThreadCount.
            ThreadPool.GetAvailableThreads(out int maxThreadCount, out _);
            ImageProcessing.Monochromizer monochromizer = new ImageProcessing.Monochromizer(
                new ImageProcessing.ParallelConfigInfo(
                    System.Math.Min(maxThreadCount, MaxThreadCount), ParallelismThresholdMinByteCount));

            // The pixel data is in BGRA order, as supplied by GetBgraPixels.
            imageBytes = monochromizer.GetMonochromizedImage(Mode, imageBytes, bitmap.PixelWidth, bitmap.PixelHeight, ProcessParameters);
            return CreateBitmapFromBgraPixels(imageBytes);
        }
        
        /// <summary>
        /// Gets a monochromized version of the specified image.
        /// </summary>
        /// <param name="bitmap">The base for the returned image.</param>
        /// <param name="foreColor">The foreground (black) color for the monochromized image.</param>
        /// <param name="backColor">The background (white) color for the monochromized image.</param>
        /// <returns>A monochromized version of the image represented by
        /// <paramref name="bitmap"/>.</returns>
        public IBitmapImage GetMonoImage(IBitmapImage bitmap, Color foreColor, Color backColor)
        {
            byte[] imageBytes = GetBgraPixels(bitmap);

            ThreadPool.GetAvailableThreads(out int maxThreadCount, out _);

            ImageProcessing.Monochromizer monochromizer = new ImageProcessing.Monochromizer(
                new ImageProcessing.ParallelConfigInfo(
                    System.Math.Min(maxThreadCount, MaxThreadCount), ParallelismThresholdMinByteCount));

            // Update the foreground/background colors within the image.
            imageBytes = monochromizer.UpdateForeOrBackgroundColor(imageBytes,
                new byte[] { foreColor.B, foreColor.G, foreColor.R, foreColor.A },
                new byte[] { backColor.B, backColor.G, backColor.R, backColor.A },
                bitmap.PixelWidth, bitmap.PixelHeight);

            return CreateBitmapFromBgraPixels(imageBytes);
        }
        
        /// <summary>
        /// Performs any cleanup necessary.
        /// </summary>
        protected virtual void Cleanup()
        {
        }
    }
}
