// Stand-in for the Raygun4Maui package (not served here), written from its callers.

using Mindscape.Raygun4Net;

namespace Raygun4Maui;

/// <summary>
/// The app's crash reporting client, set up by AddRaygun. It sends nothing, so
/// <see cref="SendingMessage"/> is never raised.
/// </summary>
public class RaygunMauiClient
{
    internal RaygunMauiClient()
    {
    }

    public static RaygunMauiClient Current { get; internal set; }

    public event EventHandler<RaygunSendingMessageEventArgs>? SendingMessage;
}
