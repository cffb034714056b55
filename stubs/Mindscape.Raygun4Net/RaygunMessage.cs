// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net;

/// <summary>
/// A crash report.
/// </summary>
public class RaygunMessage
{
    public RaygunMessageDetails Details { get; set; } = new();
}
