// Stand-in for the Nager.Country package (not served here), written from its callers.

namespace Nager.Country;

/// <summary>
/// A country's names.
/// </summary>
public interface ICountryInfo
{
    /// <summary>
    /// The name in English, e.g. "Germany".
    /// </summary>
    string CommonName { get; }

    /// <summary>
    /// The name in the country's own language, e.g. "Deutschland".
    /// </summary>
    string NativeName { get; }
}
