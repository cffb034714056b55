using System.Globalization;
using System.Xml.Serialization;

namespace GraphicManager;

/// <summary>
/// Reads the graphics metadata and answers which categories, sub-categories and files a graphic
/// type has, with category names in the culture it was made for.
/// </summary>
public class ManageGraphics
{
    private readonly CultureInfo _culture;

    public ManageGraphics(CultureInfo culture)
    {
        _culture = culture ?? CultureInfo.InvariantCulture;
    }

    public GraphicFileBase CurrentGraphicFileBase { get; private set; } = new();

    public void LoadMetadata(Stream metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        CurrentGraphicFileBase = (GraphicFileBase)new XmlSerializer(typeof(GraphicFileBase)).Deserialize(metadata);
    }

    /// <summary>
    /// The categories of a graphic type by id, each named in this culture where the metadata has
    /// that name, else by its own name.
    /// </summary>
    public Dictionary<Guid, string> GetCategories(string graphicTypeName)
    {
        return CategoriesOf(graphicTypeName)
            .ToDictionary(c => c.CategoryId, c => LocalizedName(c));
    }

    public Dictionary<Guid, string> GetSubCategories(string graphicTypeName, Guid categoryId)
    {
        return CategoriesOf(graphicTypeName)
            .Where(c => c.CategoryId == categoryId)
            .SelectMany(c => c.SubCategoryList)
            .ToDictionary(s => s.SubCategoryId, s => s.SubCategoryName);
    }

    public IEnumerable<string> GetFiles(string graphicTypeName, Guid categoryId, Guid subCategoryId)
    {
        return CategoriesOf(graphicTypeName)
            .Where(c => c.CategoryId == categoryId)
            .SelectMany(c => c.SubCategoryList)
            .Where(s => s.SubCategoryId == subCategoryId)
            .SelectMany(s => s.FileList)
            .Select(f => f.FileName)
            .ToList();
    }

    /// <summary>
    /// The files whose name or search words contain the text (any case), each once; with
    /// <paramref name="excludeColorGraphics"/> only the monochrome set is searched. No text finds
    /// nothing.
    /// </summary>
    public IEnumerable<string> GetFilesBySearchWordForExpressLabels(string searchWord, bool excludeColorGraphics)
    {
        if (string.IsNullOrWhiteSpace(searchWord))
        {
            return [];
        }

        string word = searchWord.Trim();
        return CurrentGraphicFileBase.GraphicTypeList
            .Where(t => !excludeColorGraphics || !string.Equals(t.GraphicTypeName, "Color", StringComparison.OrdinalIgnoreCase))
            .SelectMany(t => t.CategoryList)
            .SelectMany(c => c.SubCategoryList)
            .SelectMany(s => s.FileList)
            .Where(f => Contains(f.FileName, word) || f.SearchWords.Any(w => Contains(w, word)))
            .Select(f => f.FileName)
            .Distinct()
            .ToList();
    }

    private IEnumerable<GraphicCategory> CategoriesOf(string graphicTypeName)
    {
        return CurrentGraphicFileBase.GraphicTypeList
            .Where(t => string.Equals(t.GraphicTypeName, graphicTypeName, StringComparison.OrdinalIgnoreCase))
            .SelectMany(t => t.CategoryList);
    }

    private string LocalizedName(GraphicCategory category)
    {
        var names = CurrentGraphicFileBase.CategoriesLocalizations
            .Where(l => l.CategoryId == category.CategoryId)
            .ToList();

        return (names.FirstOrDefault(l => string.Equals(l.CultureCode, _culture.Name, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(l => string.Equals(l.CultureCode, _culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)))
               ?.CategoryName ?? category.CategoryName;
    }

    private static bool Contains(string text, string word)
    {
        return text != null && text.Contains(word, StringComparison.OrdinalIgnoreCase);
    }
}
