using System.Xml.Serialization;

namespace GraphicManager;

/// <summary>
/// The graphics metadata: each graphic type (colour, monochrome) with its categories, their
/// sub-categories and files, and the categories' names in other languages.
/// </summary>
[XmlRoot("GraphicFileBase")]
public class GraphicFileBase
{
    [XmlArray("GraphicTypes")]
    [XmlArrayItem("GraphicType")]
    public List<GraphicType> GraphicTypeList { get; set; } = new();

    [XmlArray("CategoriesLocalizations")]
    [XmlArrayItem("CategoryNameLocalization")]
    public List<CategoryNameLocalization> CategoriesLocalizations { get; set; } = new();
}
