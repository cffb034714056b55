// Stand-in for the Nager.Country package (not served here), written from its callers.

using System.Globalization;

namespace Nager.Country;

/// <summary>
/// The countries that .NET's globalization data knows, each once, by its two-letter code, in the
/// order of their English names.
/// </summary>
public class CountryProvider
{
    private static readonly Lazy<IReadOnlyList<RegionInfo>> Regions = new(LoadRegions);

    private static readonly Lazy<IReadOnlyList<ICountryInfo>> Countries = new(() =>
        Regions.Value.Select(r => (ICountryInfo)new CountryInfo(r.EnglishName, r.NativeName)).ToList());

    public IEnumerable<ICountryInfo> GetCountries() => Countries.Value;

    /// <summary>
    /// The country of a two-letter code such as "US", in any case; null for an unknown code.
    /// </summary>
    public ICountryInfo? GetCountry(string alpha2Code)
    {
        for (var i = 0; i < Regions.Value.Count; i++)
        {
            if (string.Equals(Regions.Value[i].TwoLetterISORegionName, alpha2Code, StringComparison.OrdinalIgnoreCase))
                return Countries.Value[i];
        }

        return null;
    }

    private static IReadOnlyList<RegionInfo> LoadRegions()
    {
        var codes = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => culture.Name.Split('-').Last())
            // Two letters: a country, not a wider area such as "419" (Latin America).
            .Where(code => code.Length == 2 && code.All(char.IsLetter))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        var countries = new List<RegionInfo>();
        foreach (var code in codes)
        {
            try
            {
                // A region made from its bare code takes the country's own language for NativeName:
                // "DE" gives "Deutschland".
                countries.Add(new RegionInfo(code));
            }
            catch (ArgumentException)
            {
                // A code that is no region of its own.
            }
        }

        return countries
            .GroupBy(r => r.TwoLetterISORegionName, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderBy(r => r.EnglishName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
