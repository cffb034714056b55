// Stand-in for Mono.Android's Android.Webkit.MimeTypeMap: the common extensions.
namespace Android.Webkit
{
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Far fewer types than Android's table; any other extension gives null.
        /// </summary>
        static readonly Dictionary<string, string> s_types = new Dictionary<string, string>
        {
            ["txt"] = "text/plain", ["csv"] = "text/csv", ["xml"] = "text/xml", ["pdf"] = "application/pdf",
            ["png"] = "image/png", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["ttf"] = "font/ttf", ["otf"] = "font/otf", ["json"] = "application/json", ["zip"] = "application/zip",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ["xls"] = "application/vnd.ms-excel",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) => extension != null && s_types.TryGetValue(extension.ToLowerInvariant(), out var t) ? t : null;

        public string GetExtensionFromMimeType(string mimeType) => s_types.FirstOrDefault(kv => kv.Value == mimeType).Key;

        /// <summary>
        /// Keeps any query or fragment, which Android strips first.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url) => Path.GetExtension(url ?? "").TrimStart('.');
    }
}
