/*
 * A sub-category: its id and name as XML attributes, and its graphics as File items under Files.
 */
using System.Xml.Serialization;

namespace GraphicManager;

public class GraphicSubCategory
{
    [XmlAttribute]
    public Guid SubCategoryId { get; set; }

    [XmlAttribute]
    public string SubCategoryName { get; set; }

    [XmlArray("Files")]
    [XmlArrayItem("File")]
    public List<GraphicFile> FileList { get; set; } = new();
}
