/*
 * Extension method that turns a whole image stream into one string: the file name, a semicolon,
 * then the stream's bytes in Base64. For example, "a.png" with bytes 1, 2, 3 gives "a.png;AQID".
 */
using System;
using System.IO;

namespace Pipemarkers.Common
{
    public static class ImageStreamFormatHelper
    {
        public static string ImageToEncodedPipemarkerString(this Stream imageStream, string imageFilename)
        {
            if (imageStream == null) throw new ArgumentNullException(nameof(imageStream));
            if (string.IsNullOrWhiteSpace(imageFilename)) throw new ArgumentException("Extension cannot be null or whitespace.", nameof(imageFilename));

            var imageBytes = new byte[imageStream.Length];
            imageStream.Read(imageBytes, 0, (int)imageStream.Length);

            string encodedString = imageFilename + ";" + Convert.ToBase64String(imageBytes);
            return encodedString;
        }
    }
}
