// Stand-in for the Raygun4Maui package (not served here), written from its callers.

using Mindscape.Raygun4Net;

namespace Raygun4Maui;

/// <summary>
/// Keeps the user it is given; no report goes out that would name them.
/// </summary>
internal sealed class RaygunMauiUserProvider : IRaygunMauiUserProvider
{
    public RaygunIdentifierMessage? User { get; private set; }

    public void SetUser(RaygunIdentifierMessage user) => User = user;
}
