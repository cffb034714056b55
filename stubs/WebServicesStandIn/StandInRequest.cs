// Stand-in only (no real cable-test cloud or voice label service): one HTTP/1.1 request as the proxy read it, in
// origin form inside a CONNECT tunnel or in absolute form over plain HTTP. Bodies come with Content-Length.
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace WebServicesStandIn
{
    public sealed class StandInRequest
    {
        public string Method { get; private set; }

        /// <summary>The host the request is for (the CONNECT host, or the absolute URI's host).</summary>
        public string Host { get; private set; }

        public string Path { get; private set; }

        public NameValueCollection Query { get; private set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public byte[] Body { get; private set; } = Array.Empty<byte>();

        public string Version { get; private set; }

        public string BodyText => Encoding.UTF8.GetString(Body);

        public bool KeepAlive => Version == "HTTP/1.1"
            ? !string.Equals(Header("Connection"), "close", StringComparison.OrdinalIgnoreCase)
            : string.Equals(Header("Connection"), "keep-alive", StringComparison.OrdinalIgnoreCase);

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

        /// <summary>Reads the next request from the stream; null at the end of the stream. The head is read byte by
        /// byte so that nothing past it (a TLS handshake after CONNECT) is taken from the stream.</summary>
        public static async Task<StandInRequest> ReadAsync(Stream stream, string tunnelHost)
        {
            var line = await ReadLineAsync(stream);
            while (line == string.Empty)
                line = await ReadLineAsync(stream);
            if (line == null)
                return null;
            var parts = line.Split(' ');
            if (parts.Length != 3)
                throw new InvalidDataException("Bad request line: " + line);
            var request = new StandInRequest { Method = parts[0], Version = parts[2], Host = tunnelHost };
            string header;
            while (!string.IsNullOrEmpty(header = await ReadLineAsync(stream)))
            {
                var colon = header.IndexOf(':');
                if (colon > 0)
                    request.Headers[header[..colon].Trim()] = header[(colon + 1)..].Trim();
            }

            var target = parts[1];
            if (request.Method == "CONNECT")
            {
                // "host:port"
                request.Host = target.Split(':')[0];
                request.Path = target;
            }
            else
            {
                if (!target.StartsWith('/') && Uri.TryCreate(target, UriKind.Absolute, out var uri))
                {
                    request.Host = uri.Host;
                    target = uri.PathAndQuery;
                }
                request.Host ??= request.Header("Host")?.Split(':')[0];
                var q = target.IndexOf('?');
                request.Path = Uri.UnescapeDataString(q < 0 ? target : target[..q]);
                request.Query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : target[(q + 1)..]);
            }

            if (request.Header("Transfer-Encoding") != null)
                throw new InvalidDataException("Only bodies with Content-Length are read.");
            if (int.TryParse(request.Header("Content-Length"), out var length) && length > 0)
            {
                request.Body = new byte[length];
                await stream.ReadExactlyAsync(request.Body);
            }
            return request;
        }

        static async Task<string> ReadLineAsync(Stream stream)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                if (await stream.ReadAsync(one) == 0)
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                if (one[0] == '\n')
                    return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
        }
    }
}
