// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net;

public class RaygunMessageDetails
{
    public RaygunErrorMessage Error { get; set; } = new();
}
