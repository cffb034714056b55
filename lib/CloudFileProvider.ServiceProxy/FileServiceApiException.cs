using System.Net;

namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// A file service's server answered with an error status (404 for a missing file or folder).
/// </summary>
public class FileServiceApiException : Exception
{
    public HttpStatusCode StatusCode { get; }

    public string ReasonPhrase { get; }

    private FileServiceApiException(HttpStatusCode statusCode, string reasonPhrase, string message)
        : base(message)
    {
        StatusCode = statusCode;
        ReasonPhrase = reasonPhrase;
    }

    /// <summary>
    /// Builds the exception from the server's answer; its body, if any, goes into the message.
    /// </summary>
    public static async Task<FileServiceApiException> Create(HttpResponseMessage response)
    {
        string content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        string message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
        if (!string.IsNullOrWhiteSpace(content))
        {
            message += $": {content}";
        }

        return new FileServiceApiException(response.StatusCode, response.ReasonPhrase, message);
    }
}
