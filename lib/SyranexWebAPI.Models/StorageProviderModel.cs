namespace SyranexWebAPI.Models;

/// <summary>
/// A cloud storage provider the user can sign in to, with the OAuth settings of its sign-in.
/// </summary>
public class StorageProviderModel
{
    public StorageProviderType StorageProviderType { get; set; }

    public string StorageProviderName { get; set; }

    public string Icon { get; set; }

    public string ClientId { get; set; }

    public string Scope { get; set; }

    public string RedirectUrl { get; set; }

    public string AuthorizeUrl { get; set; }

    public string AccessTokenUrl { get; set; }

    /// <summary>
    /// Extra query parameters sent with the authorize request.
    /// </summary>
    public Dictionary<string, string> AuthQueryParameters { get; set; }

    /// <summary>
    /// Extra query parameters sent with the token request.
    /// </summary>
    public Dictionary<string, string> TokenQueryParameters { get; set; }
}
