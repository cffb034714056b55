// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net;

/// <summary>
/// The error that a crash report tells of.
/// </summary>
public class RaygunErrorMessage
{
    public string? Message { get; set; }
}
