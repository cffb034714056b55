/*
 * Prepares Android bitmaps for monochrome output in two ways. In the pixel round trip,
 * GetBgraPixels stores a mutable copy of the source in _bitmap and returns its pixels as bytes,
 * and CreateBitmapFromBgraPixels writes bytes back into that same copy. The two must therefore run
 * in that order on one instance, with a byte array of the same pixel count. The legacy methods
 * each copy the source, rewrite every ARGB pixel in one pass, and wrap the result in a new
 * BitmapImage.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using PE.LabelEditor.Renderers.Droid;
using static CymeNia.Common.DI;
using CymeNia.UDF;
using BitmapImage = PE.LabelEditor.Renderers.Droid.BitmapImage;
using Rect = Android.Graphics.Rect;
using Point = Android.Graphics.Point;

namespace BelneNor.Droid.PlatformDependencies
{
    public class AndroidBitmapMonochromizer : BitmapMonochromizerBase
    {
        protected override byte[] GetBgraPixels(IBitmapImage bitmapImage)
        {
            if (bitmapImage == null)
            {
                throw new ArgumentNullException(nameof(bitmapImage));
            }

            if (bitmapImage is not BitmapImage)
            {
                throw new ArgumentException(@"Bitmap image argument is not the correct type.", nameof(bitmapImage));
            }

            if (((BitmapImage) bitmapImage).GetBitmap() is not global::Android.Graphics.Bitmap originalBitmap)
            {
                throw new ArgumentException("Bitmap image argument has no internal bitmap.", nameof(bitmapImage));
            }

            // The copy is mutable (true), which the later SetPixels needs, and the caller's bitmap
            // is left untouched.
            _bitmap = originalBitmap.Copy(originalBitmap.GetConfig(), true);
            var information = new int[_bitmap.Width * _bitmap.Height];
            _bitmap.GetPixels(information, 0, _bitmap.Width, 0, 0, _bitmap.Width, _bitmap.Height);

            // Each ARGB int is reinterpreted as four bytes in native little-endian order, B, G, R,
            // A, so a 10×10 bitmap yields 400 bytes.
            return MemoryMarshal.Cast<int, byte>(information).ToArray();
        }

        /// <summary>
        /// Holds the bitmap from the most recent GetBgraPixels call for the next
        /// CreateBitmapFromBgraPixels call.
        /// </summary>
        private global::Android.Graphics.Bitmap _bitmap;

        protected override IBitmapImage CreateBitmapFromBgraPixels(byte[] bgraPixels)
        {
            if (bgraPixels == null)
            {
                throw new ArgumentNullException(nameof(bgraPixels));
            }

            // Every four bytes fold back into one ARGB int, and SetPixels reads Width × Height of
            // them from this array.
            var argbs = MemoryMarshal.Cast<byte, int>(bgraPixels).ToArray();
            _bitmap.SetPixels(argbs, 0, _bitmap.Width, 0, 0, _bitmap.Width, _bitmap.Height);
            _bitmap = global::Android.Graphics.Bitmap.CreateBitmap(_bitmap);
            // The returned image comes from the DI container and is filled from the rebuilt
            // bitmap.
            var toPrintBitmap = Container.GetInstance<IBitmapImage>();
            toPrintBitmap.InitializeFromImage(_bitmap);

            return toPrintBitmap;
        }

        public override IBitmapImage GetLegacyBlackAndWhiteImage(IBitmapImage bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            var nativeBitmap = (global::Android.Graphics.Bitmap) bitmap.GetBitmap();

            // make a copy
            var modifiedBitmap = nativeBitmap.Copy(nativeBitmap.GetConfig(), true);
            var information = new int[modifiedBitmap.Width * modifiedBitmap.Height];
            modifiedBitmap.GetPixels(information, 0, modifiedBitmap.Width, 0, 0, modifiedBitmap.Width,
                modifiedBitmap.Height);
            for (var ndx = 0; ndx < information.Length; ndx++)
            {
                var color = new global::Android.Graphics.Color(information[ndx]);
                // Luma weights red, green and blue by 0.299, 0.587 and 0.114. Example: pure red
                // gives 76, which is under 128, so it turns black. A pixel whose int is 0 (fully
                // transparent black) turns white despite its luma of 0.
                var luma = (byte) (0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
                information[ndx] = luma < 128 && information[ndx] != 0
                    ? new global::Android.Graphics.Color(0, 0, 0, 255).ToArgb()
                    : new global::Android.Graphics.Color(255, 255, 255, 255).ToArgb();
            }

            modifiedBitmap.SetPixels(information, 0, modifiedBitmap.Width, 0, 0, modifiedBitmap.Width,
                modifiedBitmap.Height);
            modifiedBitmap = global::Android.Graphics.Bitmap.CreateBitmap(modifiedBitmap);
            var finalBitmap = new BitmapImage();
            finalBitmap.InitializeFromImage(modifiedBitmap);

            return finalBitmap;
        }

        public override IBitmapImage GetLegacyMonoImage(IBitmapImage bitmap, System.Drawing.Color foreColor,
            System.Drawing.Color backColor)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            var nativeBitmap = (global::Android.Graphics.Bitmap) bitmap.GetBitmap();

            // make a copy
            var modifiedBitmap = nativeBitmap.Copy(nativeBitmap.GetConfig(), true);
            var information = new int[modifiedBitmap.Width * modifiedBitmap.Height];
            modifiedBitmap.GetPixels(information, 0, modifiedBitmap.Width, 0, 0, modifiedBitmap.Width,
                modifiedBitmap.Height);
            for (var ndx = 0; ndx < information.Length; ndx++)
            {
                var originalColor = new global::Android.Graphics.Color(information[ndx]);
                // Only pixels with red, green and blue all 0, at any alpha, take foreColor made
                // opaque; every other pixel takes backColor with its own alpha.
                information[ndx] = (int) (originalColor.R == 0x00 && originalColor.G == 0x00 && originalColor.B == 0x00
                    ? new global::Android.Graphics.Color(foreColor.R, foreColor.G, foreColor.B, 0xFF)
                    : new global::Android.Graphics.Color(backColor.R, backColor.G, backColor.B, backColor.A));
            }

            modifiedBitmap.SetPixels(information, 0, modifiedBitmap.Width, 0, 0, modifiedBitmap.Width,
                modifiedBitmap.Height);
            modifiedBitmap = global::Android.Graphics.Bitmap.CreateBitmap(modifiedBitmap);
            var finalBitmap = new BitmapImage();
            finalBitmap.InitializeFromImage(modifiedBitmap);

            return finalBitmap;
        }
    }
}
