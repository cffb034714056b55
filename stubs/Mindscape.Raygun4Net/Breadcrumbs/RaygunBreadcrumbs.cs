// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net.Breadcrumbs;

/// <summary>
/// The steps that a crash report would carry. No report is sent here, so a step is taken and dropped.
/// </summary>
public static class RaygunBreadcrumbs
{
    public static void Record(RaygunBreadcrumb breadcrumb)
    {
    }
}
