using PE.Renderers;
using System;

namespace PE.LabelEditor.Renderers.Droid
{
    /// <summary>
    /// Owns an ARGB 8888 bitmap that is sized once at construction.
    /// </summary>
    public class DroidRenderTargetBitmap : RasterizedRenderTargetBitmap
    {
        private bool _disposed;

        public override object NativeBitmap => Bitmap;

        public Android.Graphics.Bitmap Bitmap { get; private set; }

        public DroidRenderTargetBitmap(int w, int h, double dpix, double dpiy, PixelFormat pixel_format)
            : base(w, h, dpix, dpiy)
        {
            Bitmap = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
        }

        /// <summary>
        /// Only the int array is filled, one ARGB value per pixel, row by row. The byte array is
        /// always null, and both are null if reading fails.
        /// </summary>
        public override void GetBitmapPixelValues(out byte[] byteBmpPixels, out int[] intBmpPixels)
        {
            intBmpPixels = null;
            byteBmpPixels = null;
            try
            {
                intBmpPixels = new int[Bitmap.Width * Bitmap.Height];
                Bitmap.GetPixels(intBmpPixels, 0, Bitmap.Width, 0, 0, Bitmap.Width, Bitmap.Height);
            }
            catch
            {
                intBmpPixels = null;
                byteBmpPixels = null;
            }
        }

        public override int GetBitmapWidth()
        {
            return Bitmap.Width;
        }

        /// <summary>
        /// Reads pixel by pixel and packs the rows tightly. The stride and offset are ignored, and
        /// output always starts at index 0. extractedPixels must hold at least Width*Height ints.
        /// </summary>
        public override void CopyPixels(Int32Rect sourceRect, int[] extractedPixels, int stride, int offset)
        {
            // From the docs: CopyPixels: Copies the pixels of the specified source rectangle into a pixel buffer.
            // We cannot write to a different location in pixelBuffer than indexed by the source rectangle,
            // so the best we can do here is loop through the rectangle and pull out row by row

            int startX = sourceRect.X;
            int startY = sourceRect.Y;
            int stopX = sourceRect.X + sourceRect.Width;
            int stopY = sourceRect.Y + sourceRect.Height;
            int desiredWidth = sourceRect.Width;
            int desiredHeight = sourceRect.Height;

            // This will always be an equal size as the source rect
            int[] rectBuffer = new int[desiredWidth * desiredHeight];

            int bufferCounter = 0;

            for (int y = startY; y < stopY; y++)
            {
                for (int x = startX; x < stopX; x++)
                {
                    int pixelATX = Bitmap.GetPixel(x, y);
                    rectBuffer[bufferCounter++] = pixelATX;
                }
            }

            // We don't have to use the stride here because that was handled by the actual source rect.

            // Move the rect buffer's contents into the requested pixel buffer
            rectBuffer.CopyTo(extractedPixels, 0);
        }

        public override void Dispose()
        {
            DoDispose();
        }


        /// <summary>
        /// Safe to call more than once. The finalizer runs the same path, and the bitmap is
        /// released only the first time.
        /// </summary>
        private void DoDispose()
        {
            if (!_disposed)
                Bitmap?.Dispose();

            _disposed = true;
        }

        ~DroidRenderTargetBitmap() => DoDispose();
    }
}
