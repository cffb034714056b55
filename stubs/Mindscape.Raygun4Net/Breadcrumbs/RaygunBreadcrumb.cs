// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net.Breadcrumbs;

/// <summary>
/// One step the user took, as crash reports list them.
/// </summary>
public class RaygunBreadcrumb
{
    public string? Message { get; set; }

    public string? Type { get; set; }
}
