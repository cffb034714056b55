// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

using System.ComponentModel;

namespace Mindscape.Raygun4Net;

/// <summary>
/// A crash report about to go out; setting Cancel keeps it back.
/// </summary>
public class RaygunSendingMessageEventArgs : CancelEventArgs
{
    public RaygunSendingMessageEventArgs(RaygunMessage message)
    {
        Message = message;
    }

    public RaygunMessage Message { get; }
}
