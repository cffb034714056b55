/*
 * Maps a file extension to an icon image for a file list. Convert lowercases the extension and
 * picks an image file name. GetCachedImage then returns the live image for that name, or reloads
 * it if the garbage collector has reclaimed it. Loaded images are shared across all converter
 * instances through a static cache.
 */
using System.Collections.Generic;
using System.Globalization;

namespace CloudFileProvider.UI.Mobile.Converters
{
    public class FileExtensionToImageValueConverter : IValueConverter
    {
        /// <summary>
        /// Keyed by image file name rather than extension, so extensions that share an icon share
        /// one entry. Weak references let unused images be collected while the key stays in place.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<ImageSource>> _imageCache = new Dictionary<string, WeakReference<ImageSource>>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a non-null string, since the cast and ToLower run without checks.
            string extension = (string)value;

            switch (extension.ToLower())
            {
                // An empty extension is treated as a folder.
                case (""):
                    
                    return GetCachedImage("ic_folder.png");

                case (".otf"):

                    return GetCachedImage("file_otf.png");

                case (".ttf"):

                    return GetCachedImage("file_ttf.png");

                case (".bws"):

                    return GetCachedImage("file_bws.png");

                case (".bwt"):

                    return GetCachedImage("file_bwt.png");

                case (".l6f"):

                    return GetCachedImage("file_l6f.png");

                case (".l6t"):

                    return GetCachedImage("file_l6t.png");

                case (".csv"):

                    return GetCachedImage("file_csv.png");
                // Text files reuse the CSV icon.
                case (".txt"):

                    return GetCachedImage("file_csv.png");

                case (".xls"):

                    return GetCachedImage("file_xls.png");

                case (".xlsx"):

                    return GetCachedImage("file_xlsx.png");

                // Every listed raster image type shares one generic image icon.
                case (".bmp"):

                    return GetCachedImage("file_image.png");

                case (".gif"):

                    return GetCachedImage("file_image.png");

                case (".jpg"):

                    return GetCachedImage("file_image.png");

                case (".jpeg"):

                    return GetCachedImage("file_image.png");

                case (".png"):

                    return GetCachedImage("file_image.png");

                // Any extension not listed gets the generic file icon.
                default:

                    return GetCachedImage("ic_file.png");
            }
        }

        /// <summary>
        /// Works in two stages. On a miss it adds a new weak-reference entry. If that entry's
        /// target was collected, it loads the image again and stores it into the same entry instead
        /// of adding a second key.
        /// </summary>
        private ImageSource GetCachedImage(string imageKey)
        {
            if (!_imageCache.TryGetValue(imageKey, out var imageRef))
            {
                imageRef = new WeakReference<ImageSource>(ImageSource.FromFile(imageKey));
                _imageCache.Add(imageKey, imageRef);
            }

            // An existing entry can still have lost its target once nothing else holds the image.
            if (!imageRef.TryGetTarget(out var cachedImage))
            {
                cachedImage = ImageSource.FromFile(imageKey);
                imageRef.SetTarget(cachedImage);
            }

            return cachedImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
