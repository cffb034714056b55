using System.Xml.Serialization;

namespace GraphicManager;

/// <summary>
/// One set of graphics, named by its type ("Color" or "Monochrome").
/// </summary>
public class GraphicType
{
    [XmlAttribute]
    public string GraphicTypeName { get; set; }

    [XmlArray("Categories")]
    [XmlArrayItem("Category")]
    public List<GraphicCategory> CategoryList { get; set; } = new();
}
