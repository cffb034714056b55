using System.Xml.Serialization;

namespace GraphicManager;

/// <summary>
/// A category's name in one language (culture code such as "de" or "de-DE").
/// </summary>
public class CategoryNameLocalization
{
    [XmlAttribute]
    public Guid CategoryId { get; set; }

    [XmlAttribute]
    public string CultureCode { get; set; }

    [XmlAttribute]
    public string CategoryName { get; set; }
}
