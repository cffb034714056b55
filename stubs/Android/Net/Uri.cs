// Stand-in for Mono.Android's Android.Net.Uri, over System.Uri.
namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        sealed class Parsed : Uri
        {
            public Parsed(string text) : base(text) { }
        }

        readonly string _text;
        readonly System.Uri _uri;

        protected Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Parsed(uriString);

        public static Uri FromFile(Java.IO.File file) => new Parsed(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => _uri?.Scheme;
        public string Host => _uri?.Host;
        public string Path => _uri != null ? System.Uri.UnescapeDataString(_uri.AbsolutePath) : _text;
        public string LastPathSegment => Path?.TrimEnd('/').Split('/').LastOrDefault();
        public string Authority => _uri?.Authority;
        /// <summary>
        /// An absolute URI with no query gives an empty string here, where Android gives null.
        /// </summary>
        public string Query => _uri?.Query.TrimStart('?');

        public string GetQueryParameter(string key)
        {
            foreach (var part in (Query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=', 2);
                if (System.Uri.UnescapeDataString(kv[0]) == key)
                    return kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1]) : "";
            }
            return null;
        }

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }
}
