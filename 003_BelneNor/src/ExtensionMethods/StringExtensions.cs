using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Color = System.Drawing.Color;
using KnownColor = System.Drawing.KnownColor;

namespace BelneNor.ExtensionMethods;

public static class StringExtensions
{
    /// <summary>
    /// Gets the current language version of the string
    /// </summary>
    public static string Localize(this string key) => Translator.Localize(key);

    /// <summary>
    /// Gets the specified language version of the string
    /// </summary>
    public static string Localize(this string key, string culture) => Translator.Localize(key, culture);

    /// <summary>
    /// Changes the first character in a string to uppercase
    /// </summary>
    public static string UpperFirst(this string val) =>
        string.IsNullOrEmpty(val)
        ? string.Empty
        : val[0].ToString().ToUpper() + val.Substring(1, val.Length - 1);

    /// <summary>
    /// Check whether this string is valid as an IP address.
    /// </summary>
    /// <param name="ipAddress">String to check.</param>
    /// <returns>True if IPv4 according to RFC 791.</returns>
    public static bool IsValidIpAddress(this string ipAddress)
    {
        // Throws on null. Each of the four parts must parse as 0 to 255, but int.TryParse also
        // accepts signs and surrounding white space.
        string[] strSplitted = ipAddress.Split('.');

        // An IPv4 address is formed of 4 bytes, separated by 3 dots '.'
        if (strSplitted.Length != 4)
            return false;

        foreach (var strNum in strSplitted)
        {
            if (!int.TryParse(strNum, out int num))
                return false;
            if (num < 0 || num > 255) // 255 = 2^8-1, in 8 bits one byte
                return false;
        }

        return true;
    }



    public static string[] GetPathSegments(this string path)
    {
        // Null gives an empty array; both separator kinds split, and empty segments from leading
        // or doubled separators are dropped.
        var pathSegments = new string[] { };
        if (path != null)
            pathSegments = path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        return pathSegments;
    }

    public static bool ContainsUsingStringComparison(this string text, string value, StringComparison stringComparison)
    {
        return text.IndexOf(value, stringComparison) >= 0;
    }

    /// <summary>
    /// Gets an equivalent <see cref="Color"/> from a color string.
    /// </summary>
    /// <param name="colorString">String to be parsed into a <see cref="Color"/> struct. This can be in hexadecimal format, as recognized by the <see cref="Color"/> struct, or one of the values from the <see cref="KnownColor"/> enumeration.</param>
    /// <returns>An equivalent <see cref="Color"/> struct.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the <paramref name="colorString"/> is null, empty, or white space.</exception>
    /// <exception cref="Exception">Thrown if unsuccessful parsing the <paramref name="colorString"/>.</exception>
    public static Color ParseColorFromString(this string colorString)
    {
        if (string.IsNullOrWhiteSpace(colorString))
            throw new ArgumentNullException(nameof(colorString));

        // Color.Empty marks "not parsed yet" between the three attempts, so later formats are
        // tried only while it stays empty.
        Color color = Color.Empty;

        // First we check if it is in the KnownColor enumeration
        try
        {
            // Enum.TryParse also accepts numeric text, and names are matched case-sensitively
            // here.
            if (Enum.TryParse(colorString, out KnownColor knownColor))
                color = Color.FromKnownColor(knownColor);
        }
        catch { }

        // Next we'll attempt to parse it as a string from CymeNia.UDF.ColorEntity.BackgroundColor & CymeNia.UDF.ColorEntity.ForegroundColor;
        if (color == Color.Empty)
        {
            try
            {
                // Matches text such as "A=255, R=10, G=20, B=30"; a value above 255 makes FromArgb
                // throw, which the catch swallows.
                var colorValueMatch = Regex.Match(colorString, "A=(?<alpha>\\d+),\\s*R=(?<red>\\d+),\\s*G=(?<green>\\d+),\\s*B=(?<blue>\\d+)");
                if (colorValueMatch.Success)
                {
                    int a = int.Parse(colorValueMatch.Groups["alpha"].Value);
                    int r = int.Parse(colorValueMatch.Groups["red"].Value);
                    int g = int.Parse(colorValueMatch.Groups["green"].Value);
                    int b = int.Parse(colorValueMatch.Groups["blue"].Value);
                    color = Color.FromArgb(a, r, g, b);
                }
            }
            catch { }
        }

        // Lastly, will attempt to parse it as a hexadecimal string precisely according to the .NET `Color` struct requirements http://msdn.microsoft.com/en-us/library/system.drawing.color(v=vs.110).aspx
        if (color == Color.Empty)
        {
            // Only length is checked, so the first character is skipped and need not be '#'; bad
            // hex digits make int.Parse throw.
            if (colorString.Length != 9)
                throw new ArgumentException("Unexpected color format string. Color string should be in the format of '#AARRGGBB'.", nameof(colorString));

            color = Color.FromArgb(
                int.Parse(colorString.Substring(1, 2), System.Globalization.NumberStyles.HexNumber),
                int.Parse(colorString.Substring(3, 2), System.Globalization.NumberStyles.HexNumber),
                int.Parse(colorString.Substring(5, 2), System.Globalization.NumberStyles.HexNumber),
                int.Parse(colorString.Substring(7, 2), System.Globalization.NumberStyles.HexNumber));
        }

        return color;
    }

    public static string TrimEnd(this string original, string partToTrim)
    {
        if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(partToTrim))
            return original;

        // Only one trailing occurrence is removed, compared with the current culture.
        if (original.EndsWith(partToTrim))
            original = original.Substring(0, original.Length - partToTrim.Length);

        return original;
    }

    /// <summary>
    /// Perform basic validation of a candidate email address.
    /// </summary>
    /// <param name="email">Email address to check</param>
    /// <returns>True if the email is a valid email</returns>
    public static bool IsValidEmail(this string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        // Use IdnMapping class to convert Unicode domain names.
        try
        {
            // The domain is converted to its ASCII form first so the pattern below sees only
            // ASCII; invalid domains throw ArgumentException and give false.
            email = Regex.Replace(email, @"(@)(.+)$", DomainMapper,
                                  RegexOptions.None, TimeSpan.FromMilliseconds(200));
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }

        // Return true if email is in valid email format.
        try
        {
            // Requires one '@', no white space, and at least one dot after the '@'.
            return Regex.IsMatch(email,
                                 @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                 RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
    }

    private static string DomainMapper(Match match)
    {
        // Use IdnMapping class to convert Unicode domain name.
        IdnMapping idn = new IdnMapping();

        // Pull out and process domain name (throws ArgumentException on invalid)
        string domainName = idn.GetAscii(match.Groups[2].Value);

        // Group 1 is the '@' itself, so the result is the '@' followed by the converted domain.
        return match.Groups[1].Value + domainName;
    }

    /// <summary>
    /// Appends the second string to the first with a delimiter that separates them in between IF the first string isn't null/empty.
    /// </summary>
    public static string AppendWithDelimiter(this string origString, string delimiter, string newString)
    {
        // White space counts as empty here, so the original is replaced rather than joined.
        if (string.IsNullOrWhiteSpace(origString))
            return newString;
        else
            return origString + delimiter + newString;
    }
}
