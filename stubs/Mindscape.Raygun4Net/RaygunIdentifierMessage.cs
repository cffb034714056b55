// Stand-in for the Mindscape.Raygun4Net package (not served here), written from its callers.

namespace Mindscape.Raygun4Net;

/// <summary>
/// The user that crash reports name.
/// </summary>
public class RaygunIdentifierMessage
{
    public RaygunIdentifierMessage(string user)
    {
        Identifier = user;
    }

    public string Identifier { get; }
}
