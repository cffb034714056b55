using BelneNor.Data;

namespace BelneNor.Helpers;

/// <summary>
/// Helper class for dealing with file types
/// </summary>
public static class FileTypeHelper
{
    /// <summary>
    /// The fonts that are supported
    /// </summary>
    static readonly string[] _fonts = ["ttf", "otf"];

    /// <summary>
    /// Edison files that are supported
    /// </summary>
    static readonly string[] _elmFiles = ["l6f", "bws"];

    /// <summary>
    /// Edison template files that are supported
    /// </summary>
    static readonly string[] _elmTemplates = ["bwt", "l6t", "mwt"];

    /// <summary>
    /// LabelMate files that are supported
    /// </summary>
    static readonly string[] _mmFiles = ["bmm"];

    /// <summary>
    /// CSV, TXT and Excel files that are supported
    /// </summary>
    static readonly string[] _csv = ["csv", "txt", "xls", "xlsx"];

    /// <summary>
    /// Image files that are supported
    /// </summary>
    static readonly string[] _images = ["bmp", "gif", "jpg", "jpeg", "png"];

    /// <summary>
    /// Part files that are supported
    /// </summary>
    static readonly string[] _parts = ["xml"];

    /// <summary>
    /// Gets the supported <see cref="FileTypeFamilies"/> for a given file extension.
    /// </summary>
    public static FileTypeFamilies FileExtensionToFileTypeFamily(this string fileExtension)
    {
        // Accepts ".PNG", "png" or null alike; leading dots are removed and case is ignored.
        fileExtension = fileExtension?.ToLower().TrimStart('.');

        if (string.IsNullOrWhiteSpace(fileExtension))
        {
            return FileTypeFamilies.Unknown;
        }

        // The lite build only knows bmm label files, and the full build only knows l6f, bws and
        // the template types.
        if (!Common.IsELMLite && _elmFiles.Contains(fileExtension))
        {
            // l6f and bws are reported as LabelOrTemplate, while the template-only extensions
            // below are reported as Template.
            return FileTypeFamilies.LabelOrTemplate;
        }
        else if (!Common.IsELMLite && _elmTemplates.Contains(fileExtension))
        {
            return FileTypeFamilies.Template;
        }
        else if (Common.IsELMLite && _mmFiles.Contains(fileExtension))
        {
            return FileTypeFamilies.LabelOrTemplate;
        }
        else if (_csv.Contains(fileExtension))
        {
            // The checks run in order, but no extension appears in more than one list, so order
            // only matters for the build checks.
            return FileTypeFamilies.Csv;
        }
        else if (_images.Contains(fileExtension))
        {
            return FileTypeFamilies.Image;
        }
        else if (_fonts.Contains(fileExtension))
        {
            return FileTypeFamilies.Font;
        }
        else if (_parts.Contains(fileExtension))
        {
            return FileTypeFamilies.Part;
        }

        // Anything not listed, including a label type from the other build, ends up here.
        return FileTypeFamilies.Unknown;
    }

    /// <summary>
    /// Converts a <see cref="FileTypeFamilies"/> into an <see cref="IEnumerable{T}"/> containing the supported file extension for that type.
    /// </summary>
    /// <param name="fileTypeFamilies"></param>
    /// <returns></returns>
    public static IEnumerable<string> FileTypeFamilyToFileExtensions(this FileTypeFamilies fileTypeFamilies)
    {
        var retStrings = fileTypeFamilies switch
        {
            FileTypeFamilies.LabelOrTemplate => Common.IsELMLite ? _mmFiles.Select(m => $".{m}") : _elmFiles.Select(e => $".{e}").Concat(_elmTemplates.Select(t => $".{t}")),
            FileTypeFamilies.Csv => _csv.Select(c => $".{c}"),
            FileTypeFamilies.Font => _fonts.Select(f => $".{f}"),
            FileTypeFamilies.Image => _images.Select(i => $".{i}"),
            FileTypeFamilies.Template => _elmTemplates.Select(t => $".{t}"),
            FileTypeFamilies.Part => _parts.Select(p => $".{p}"),
            _ => (Array.Empty<string>()),
        };
        return retStrings;
    }

    /// <summary>
    /// Determines if a file extension is a file extension for a LabelMark label or template.
    /// </summary>
    /// <param name="fileExtension"></param>
    /// <returns></returns>
    public static bool IsLabelMarkFile(this string fileExtension)
    {
        // Looks at l6f and l6t only, whether or not this is the lite build.
        fileExtension = fileExtension?.ToLower().TrimStart('.');
        if (string.IsNullOrWhiteSpace(fileExtension))
        {
            return false;
        }
        List<string> lmFiles = ["l6f", "l6t"];
        return lmFiles.Contains(fileExtension);
    }
}
