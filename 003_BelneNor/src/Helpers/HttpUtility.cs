/*
 * Parses and builds URL query strings as an ordered list of key/value pairs, allowing repeated
 * keys and entries with no key. ParseQueryString strips a leading '?' and passes the rest to
 * HttpValueCollection. Its FillFromString splits on '&' and on the first '=' of each segment, then
 * unescapes each part. ToString reverses this by escaping keys and values and joining them with
 * '&'. Key lookups compare ordinally, ignoring case.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Text;

namespace BelneNor.Helpers
{/// <summary>
 /// Utility methods for use in encoding and decoding URLs.
 /// </summary>
    public sealed class HttpUtility
    {
        /// <summary>
        /// Parses a query string into a <see cref="HttpValueCollection"/> using UTF8 encoding.
        /// </summary>
        /// <param name="query">The query string to parse.</param>
        /// <returns>
        /// A <see cref="HttpValueCollection"/> of query parameters and values.
        /// </returns>
        public static HttpValueCollection ParseQueryString(string query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            if (query.Length > 0 && query[0] == '?')
            {
                query = query.Substring(1);
            }

            // The true flag makes every key and value percent-decoded.
            return new HttpValueCollection(query, true);
        }
    }

    /// <summary>
    /// Key/value pair for HTTP values. The key is not declared as read-only to ease serialization.
    /// </summary>
    public sealed class HttpValue
    {
        public HttpValue() { }

        public HttpValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Specialised collection for <see cref="HttpValue"/>s to make key and value retrieval simpler,
    /// accounting for multiple values per key.
    /// </summary>
    public class HttpValueCollection : Collection<HttpValue>
    {
        public HttpValueCollection() { }

        public HttpValueCollection(string query) : this(query, true) { }

        public HttpValueCollection(string query, bool urlencoded)
        {
            if (!string.IsNullOrEmpty(query))
            {
                FillFromString(query, urlencoded);
            }
        }

        public string this[string key]
        {
            // First throws InvalidOperationException when no key matches. With duplicate keys,
            // only the earliest entry is read or written.
            get => this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
            set => this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value = value;
        }

        public void Add(string key, string value) => Add(new HttpValue(key, value));

        public bool ContainsKey(string key) =>
            this.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));

        public string[] GetValues(string key) =>
            this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value)
                .ToArray();

        /// <summary>
        /// Matches are copied to a list before removal, so the collection is not changed while it
        /// is being enumerated.
        /// </summary>
        public void Remove(string key) =>
            this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).ToList().ForEach(x => Remove(x));

        public override string ToString() => ToString(true);

        public virtual string ToString(bool urlencoded) => ToString(urlencoded, null);

        public virtual string ToString(bool urlencoded, IDictionary excludeKeys)
        {
            // An empty collection gives an empty string.
            if (this.Count == 0)
                return string.Empty;

            var sb = new StringBuilder();

            foreach (var item in this)
            {
                var key = item.Key;

                // excludeKeys is checked against the raw key, before escaping.
                if ((excludeKeys is null) || (!excludeKeys.Contains(key)))
                {
                    var value = item.Value;
                    if (urlencoded && key is not null)
                    {
                        key = Uri.EscapeDataString(key);
                    }

                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }

                    // A null key writes only the value, with no '='. For example, ("a","1") and
                    // (null,"b") give "a=1&b", so a segment parsed from "b" round-trips.
                    sb.Append(key is null ? $"{key}" : $"{key}=");

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (urlencoded)
                        {
                            value = Uri.EscapeDataString(value);
                        }

                        sb.Append(value);
                    }
                }
            }

            return sb.ToString();
        }

        private void FillFromString(string query, bool urlencoded)
        {
            int queryLength = query != null ? query.Length : 0;

            for (int i = 0; i < queryLength; i++)
            {
                var startIndex = i;
                var equalSign = -1;

                // Scans to the next '&' or to the end, keeping only the first '=' so later ones
                // stay in the value. For example, "a=1=2" gives key "a" and value "1=2".
                while (i < queryLength)
                {
                    char c = query[i];
                    if (c == '=')
                    {
                        if (equalSign < 0)
                        {
                            equalSign = i;
                        }
                    }
                    else if (c == '&')
                    {
                        break;
                    }

                    i++;
                }

                string key = null;
                string value;
                if (equalSign >= 0)
                {
                    key = query.Substring(startIndex, equalSign - startIndex);
                    value = query.Substring(equalSign + 1, i - equalSign - 1);
                }
                else
                {
                    // A segment without '=' becomes a value with a null key.
                    value = query.Substring(startIndex, i - startIndex);
                }

                if (urlencoded)
                {
                    // Uri.UnescapeDataString decodes percent escapes only; a '+' stays as it is.
                    Add(key is null ? null : Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
                }
                else
                {
                    Add(key, value);
                }

                // A trailing '&' adds a null-key empty entry. For example, "a=1&" parses to
                // ("a","1") and (null,""), which ToString writes back as "a=1&".
                if (i == queryLength - 1 && query[i] == '&')
                    Add(null, string.Empty);
            }
        }
    }
}
