namespace CymeNia.Common.PartsDb;

/// <summary>
/// Helpers shared by the parts database and the printer data that is keyed by printer name.
/// </summary>
public static class PartsDbHelpers
{
    /// <summary>
    /// Printer names that share one entry in the parts database: the BMP51 and the BMP53 take the
    /// same supplies and stand there (and in the printer drivers) as "BMP51(53)".
    /// </summary>
    private static readonly Dictionary<string, string> _sharedPartsDatabaseKeys =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "BMP51", "BMP51(53)" },
            { "BMP53", "BMP51(53)" },
        };

    /// <summary>
    /// Gives the name under which the parts database keeps a printer: the name itself, trimmed,
    /// unless the printer shares its entry with another model. A null name gives null.
    /// </summary>
    public static string GetThePartsDatabaseKeyForThisName(string printerName)
    {
        if (printerName == null)
        {
            return null;
        }

        string name = printerName.Trim();
        return _sharedPartsDatabaseKeys.TryGetValue(name, out string key) ? key : name;
    }
}
