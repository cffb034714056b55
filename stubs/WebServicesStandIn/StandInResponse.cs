// Stand-in only (no real cable-test cloud or voice label service): an HTTP/1.1 response with a JSON (or empty) body
// and its Content-Length.
using System.Text;
using System.Text.Json;

namespace WebServicesStandIn
{
    public sealed class StandInResponse
    {
        public StandInResponse(int status, string reason, string body = "")
        {
            Status = status;
            Reason = reason;
            Body = body ?? string.Empty;
        }

        public int Status { get; }

        public string Reason { get; }

        public string Body { get; }

        public static StandInResponse Json(object value) => new StandInResponse(200, "OK", JsonSerializer.Serialize(value));

        public static StandInResponse Error(int status, string reason, string message) =>
            new StandInResponse(status, reason, JsonSerializer.Serialize(new { message }));

        public async Task WriteAsync(Stream stream, bool keepAlive)
        {
            var body = Encoding.UTF8.GetBytes(Body);
            var head = new StringBuilder($"HTTP/1.1 {Status} {Reason}\r\n");
            if (body.Length > 0)
                head.Append("Content-Type: application/json; charset=utf-8\r\n");
            head.Append($"Content-Length: {body.Length}\r\n");
            if (!keepAlive)
                head.Append("Connection: close\r\n");
            head.Append("\r\n");
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head.ToString()));
            await stream.WriteAsync(body);
            await stream.FlushAsync();
        }
    }
}
