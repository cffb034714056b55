// Stand-in for the Raygun4Maui package (not served here), written from its callers.

using Mindscape.Raygun4Net;

namespace Raygun4Maui;

/// <summary>
/// Names the user that crash reports are about.
/// </summary>
public interface IRaygunMauiUserProvider
{
    void SetUser(RaygunIdentifierMessage user);
}
