// Stand-in for Mono.Android's Android.Content.ContentResolver: file: and content: URIs name files on this machine
// (a content URI's path is the file's path); a query answers the display name and size columns.
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>
        /// A content URI's path is taken as a file path here, where Android asks the URI's content
        /// provider.
        /// </summary>
        static string LocalPath(Android.Net.Uri uri) => uri.Path;

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = LocalPath(uri);
            if (!System.IO.File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return System.IO.File.OpenRead(path);
        }

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            return System.IO.File.Create(LocalPath(uri));
        }

        public string GetType(Android.Net.Uri uri)
        {
            var ext = Path.GetExtension(LocalPath(uri) ?? "").TrimStart('.').ToLowerInvariant();
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext) ?? "application/octet-stream";
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var path = LocalPath(uri);
            if (!System.IO.File.Exists(path))
                return null;
            var columns = projection ?? new[] { "_display_name", "_size" };
            var row = columns.Select(c => c switch
            {
                "_display_name" => (object)Path.GetFileName(path),
                "_size" => new FileInfo(path).Length,
                _ => null,
            }).ToArray();
            return new Android.Database.MatrixCursor(columns, new[] { row });
        }
    }
}
