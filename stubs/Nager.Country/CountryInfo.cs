// Stand-in for the Nager.Country package (not served here), written from its callers.

namespace Nager.Country;

internal sealed class CountryInfo : ICountryInfo
{
    public CountryInfo(string commonName, string nativeName)
    {
        CommonName = commonName;
        NativeName = nativeName;
    }

    public string CommonName { get; }

    public string NativeName { get; }
}
