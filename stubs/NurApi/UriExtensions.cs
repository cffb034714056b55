// Stand-in for NurApi's core: reading the parameters of a reader's connection URI ("ble://...?name=...").
namespace NurApiDotNet
{
    public static class UriExtensions
    {
        /// <summary>The unescaped value of the query parameter, or an empty string when the URI has none.</summary>
        public static string GetQueryParam(this Uri uri, string name)
        {
            foreach (var part in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=', 2);
                if (Uri.UnescapeDataString(kv[0]) == name)
                    return kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            return "";
        }
    }
}
