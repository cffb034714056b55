/*
 * Abstract, disposable bitmap contract: subclasses supply pixel data as bytes and ints, the width,
 * and region copies into an int buffer.
 */
using System;

namespace PE.Renderers
{
    public abstract class RenderTargetBitmap : IDisposable
    {
        public abstract void GetBitmapPixelValues(out byte[] byteBmpPixels, out int[] intBmpPixels);
        public abstract int GetBitmapWidth();
        public abstract void CopyPixels(Int32Rect sourceRect, int[] pixels, int stride, int offset);
        public abstract void Dispose();
    }
}
