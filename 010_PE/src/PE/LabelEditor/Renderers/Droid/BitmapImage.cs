using System;
using System.IO;
using System.Linq;

using Android.Graphics;
using Android.Runtime;

using CymeNia.UDF;
using Rect = Android.Graphics.Rect;

namespace PE.LabelEditor.Renderers.Droid
{
    public class BitmapImage : IBitmapImage, IDisposable
    {
        private bool _disposed;

        public byte[] ImageAsPng
        {
            get
            {
                // Get the Submitted Image and Serialize it as a Png
                byte[] imageBuffer;
                using (MemoryStream stream = new MemoryStream())
                {
                    // PNG ignores the quality argument, so 0 still gives lossless output.
                    InnerBitmapImage.Compress(Bitmap.CompressFormat.Png, 0, stream);

                    imageBuffer = stream.ToArray();
                }

                return imageBuffer;
            }
        }

        internal Bitmap InnerBitmapImage { get; private set; }

        // Convenience method that copes with InnerBitmapImage being null
        public int PixelWidth => InnerBitmapImage?.Width ?? 0;

        public int PixelHeight => InnerBitmapImage?.Height ?? 0;

        /// <summary>
        /// Bitmap density is the single DPI Android keeps, so both axes report the same value.
        /// </summary>
        public double DpiX => InnerBitmapImage?.Density ?? 0;

        public double DpiY => InnerBitmapImage?.Density ?? 0;

        public bool IsSupportedFileFormat(string filePath)
        {
            bool result = false;

            // Verify the supported file formats of the current BitmapImageSource
            string fileExtension = System.IO.Path.GetExtension(filePath);

            if (string.Compare(fileExtension, ".bmp", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                result = true;
            else if (string.Compare(fileExtension, ".jpg", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                result = true;
            else if (string.Compare(fileExtension, ".jpeg", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                result = true;
            else if (string.Compare(fileExtension, ".png", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                result = true;
            else if (string.Compare(fileExtension, ".gif", System.StringComparison.CurrentCultureIgnoreCase) == 0)
                result = true;

            return result;
        }

        /// <summary>
        /// Only an Android Bitmap is accepted; the instance takes it without copying.
        /// </summary>
        public void InitializeFromImage(object nativeImage)
        {
            var bitmap = nativeImage as Bitmap;

            if (bitmap == null)
                throw new ArgumentException($"The value passed in parameter {nameof(nativeImage)} is not of type {typeof(Bitmap)}.");

            InnerBitmapImage = bitmap;
        }

        public void LoadBitmap(Stream imageStream)
        {
            LoadBitmap(imageStream, -1, -1);
        }

        /// <summary>
        /// Load a Bitmap while protecting it out against expansion of the pixel data to increase the image resolution
        /// and while protecting against 2G memory maximum per image, regardless of the memory available on the device.
        /// </summary>
        /// <param name="imageStream"></param>
        /// <param name="pixelWidth"></param>
        /// <param name="pixelHeight"></param>
        public void LoadBitmap(Stream imageStream, int pixelWidth, int pixelHeight)
        {
            // Estimates the memory the process can still claim: max heap minus used (total minus
            // free).
            long maximumMemoryOnDevice = Java.Lang.Runtime.GetRuntime().MaxMemory() - Java.Lang.Runtime.GetRuntime().TotalMemory() + Java.Lang.Runtime.GetRuntime().FreeMemory();
            // Each image may use a sixteenth of that, at 4 bytes per ARGB pixel.
            int maximumImageSizeBytes = (int)(maximumMemoryOnDevice / 16);
            BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = true };

            // With a requested size, bounds are decoded first and a power-of-two sample size
            // chosen; without one the sample size stays at its default.
            if (pixelWidth > 0 && pixelHeight > 0)
            {
                BitmapFactory.DecodeStream(imageStream, null, options);

                int inSampleSize = CalculateInSampleSize(options, pixelWidth, pixelHeight);
                options.InSampleSize = inSampleSize;
            }

            // Each decode consumes the stream, so it must be seekable and is rewound before every
            // pass.
            imageStream.Seek(0, SeekOrigin.Begin);

            BitmapFactory.DecodeStream(imageStream, null, options);

            int imageSizeBytes = options.OutWidth * options.OutHeight * 4;

            // Halves resolution until the decoded size fits; e.g. 4000x3000 is 48,000,000 bytes,
            // and with a 20,000,000 limit sample size 2 gives 2000x1500 = 12,000,000.
            while (imageSizeBytes > maximumImageSizeBytes)
            {
                if(options.InSampleSize == 0)
                    options.InSampleSize = 1;
                else
                    options.InSampleSize *= 2;

                imageStream.Seek(0, SeekOrigin.Begin);

                BitmapFactory.DecodeStream(imageStream, null, options);

                imageSizeBytes = options.OutWidth * options.OutHeight * 4;
            }

            // Only now are pixels actually decoded, using the sample size found above.
            options.InJustDecodeBounds = false;

            options.InMutable = false;

            imageStream.Seek(0, SeekOrigin.Begin);

            InnerBitmapImage = BitmapFactory.DecodeStream(imageStream, new Rect(0, 0, 0, 0), options);
        }

        public void Save(CompressedImageFormat format, Stream target, float quality = 1.0f)
        {
            // Quality 0..1 maps to 0..100; PNG ignores it.
            InnerBitmapImage.Compress(format == CompressedImageFormat.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png, (int)(quality * 100.0f), target);
        }

        public object GetBitmap()
        {
            return InnerBitmapImage;
        }

        /// <summary>
        /// Returns the largest power of two that keeps both halved dimensions at or above the
        /// request; e.g. 4000x3000 to 1000x750 gives 4.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, int widthInPixels, int heightInPixels)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > heightInPixels || width > widthInPixels)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                while (((halfHeight / inSampleSize) >= heightInPixels) && ((halfWidth / inSampleSize) >= widthInPixels))
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // A bitmap whose handle is already gone is left alone, so repeated or late
                // disposal does not touch a released native object.
                if (InnerBitmapImage != null && InnerBitmapImage.Handle != System.IntPtr.Zero)
                {
                    // The bitmap is recycled immediately so that the native layers can free the memory of
                    // its pixels; the managed object would otherwise stick around until garbage collection,
                    // which may lead to OutOfMemory when many bitmaps are created.
                    // Bitmap.Recycle() marks the InnerBitmapImage managed object ready to be destroyed,
                    // and Dispose() frees up the underlying unmanaged resource.
                    InnerBitmapImage.Recycle();
                    InnerBitmapImage.Dispose();
                    InnerBitmapImage = null;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
