/*
 * A category of a graphic type: its id and name as XML attributes, and its sub-categories under a
 * SubCategories element.
 */
using System.Xml.Serialization;

namespace GraphicManager;

public class GraphicCategory
{
    [XmlAttribute]
    public Guid CategoryId { get; set; }

    [XmlAttribute]
    public string CategoryName { get; set; }

    [XmlArray("SubCategories")]
    [XmlArrayItem("SubCategory")]
    public List<GraphicSubCategory> SubCategoryList { get; set; } = new();
}
