using System.Xml.Serialization;

namespace GraphicManager;

/// <summary>
/// One graphic: its file name (the SVG resource) and the words it is found by.
/// </summary>
public class GraphicFile
{
    [XmlAttribute]
    public string FileName { get; set; }

    [XmlArray("SearchWords")]
    [XmlArrayItem("Word")]
    public List<string> SearchWords { get; set; } = new();
}
