/*
 * Holds a color's Guid, RGB value and a table of names keyed by upper-cased language code, and
 * moves that data to and from an XML element and a compact binary record. Each reader takes fields
 * back in the order its writer emits them. Neither format stores alpha, so loaded colors are
 * opaque. The element name comes from the string constructor, and Clone fills in the blank
 * instance a derived class returns from CreateRawCopyInstance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using System.Drawing;
using System.IO;

namespace CymeNia.LabelPartsDB
{
  public abstract class AbstractColor : ICloneable
  {
    private const string RecordId = "AC-01";
    /// <summary>
    /// SetLocalizedColor always upper-cases keys, so lookups ignore the case of the language code.
    /// </summary>
    private Dictionary<string, string> m_localizedColors = new Dictionary<string, string>();

    public AbstractColor(string xmlElementName)
    {
      this.XmlElementName = xmlElementName;
    }

    protected AbstractColor(Guid id)
    {
      Id = id;
    }

    /// <summary>
    /// Copies only the Id and the RGB channels. FromArgb with three values gives alpha 255, so the
    /// copy is opaque, and its names table starts empty.
    /// </summary>
    protected AbstractColor(AbstractColor color)
      : this(color.Id)
    {
      Color = Color.FromArgb(color.Color.R, color.Color.G, color.Color.B);
    }

    private string XmlElementName { get; set; }

    public Guid Id { get; set; }

    public Color Color { get; set; }

    /// <summary>
    /// Rebuilds the color from its four channels, alpha included, so it carries the same ARGB value
    /// as Color.
    /// </summary>
    public Color BrushColor
    {
      get
      {
        byte r = Color.R;
        byte g = Color.G;
        byte b = Color.B;
        byte alpha = Color.A;
        return Color.FromArgb(alpha, r, g, b);
      }
    }

    /// <summary>
    /// Reads the English name from the "English" key first and falls back to "en-US". Setting it
    /// writes both keys, so either lookup finds the value.
    /// </summary>
    public string Name
    {
      get
      {
        string name = this.GetLocalizedColor("English");
        return name == null ? this.GetLocalizedColor("en-US") : name;
      }

      set
      {
        this.SetLocalizedColor("en-US", value);
        this.SetLocalizedColor("English", value);
      }
    }

    public string GetLocalizedColor(string language)
    {
      // A null language yields null rather than throwing. Any other code is upper-cased to match
      // the stored keys, so "en-us" finds "EN-US".
      string sapCode = language?.ToUpperInvariant();

      if (sapCode == null)
        return null;

      return !this.m_localizedColors.ContainsKey(sapCode) ? null : this.m_localizedColors[sapCode];
    }

    public void SetLocalizedColor(string language, string color)
    {
      // Unlike the getter, this throws on a null language. An existing key is overwritten, so the
      // last value set wins.
      string sapCode = language.ToUpperInvariant();

      if (!this.m_localizedColors.ContainsKey(sapCode))
      {
        this.m_localizedColors.Add(sapCode, color);
      }
      else
      {
        this.m_localizedColors[sapCode] = color;
      }
    }

    public void SaveToXml(XElement colorsElement)
    {
      // The channels become invariant-culture text such as "255,128,0", the form LoadFromXml
      // splits on commas.
      string text = Convert.ToString(this.Color.R, CultureInfo.InvariantCulture) + ",";
      text += Convert.ToString(this.Color.G, CultureInfo.InvariantCulture) + ",";
      text += Convert.ToString(this.Color.B, CultureInfo.InvariantCulture);

      XElement element = new XElement(
          this.XmlElementName,
          new XAttribute("ID", this.Id.ToString("B")),
          new XAttribute("rgb", text));

      foreach (KeyValuePair<string, string> pair in this.m_localizedColors)
      {
        XElement localizedElement;
        // A key that names a known culture becomes a <Culture name="KEY"> element. Any other key
        // falls into the catch and becomes the element name itself, and LoadFromXml reads both
        // forms back.
        try
        {
          CultureInfo info = new CultureInfo(pair.Key);
          localizedElement = new XElement("Culture", new XAttribute("name", pair.Key));
        }
        catch (CultureNotFoundException)
        {
          localizedElement = new XElement(pair.Key);
        }

        localizedElement.SetValue(pair.Value);
        element.Add(localizedElement);
      }
      colorsElement.Add(element);
    }

    public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
    {
      binaryWriter.Write(RecordId);
      binaryWriter.Write(this.Id.ToByteArray());
      binaryWriter.Write(this.Color.R);
      binaryWriter.Write(this.Color.G);
      binaryWriter.Write(this.Color.B);
      binaryWriter.Write((short)this.m_localizedColors.Keys.Count);

      foreach (KeyValuePair<string, string> pair in this.m_localizedColors)
      {
        binaryWriter.Write(pair.Key);
        binaryWriter.Write(pair.Value);
      }
    }

    public void LoadFromXml(XElement node)
    {
      this.Id = Guid.Parse(node.Attribute("ID").Value);
      // Expects three comma-separated integers in R,G,B order, as SaveToXml writes them. Fewer
      // parts make the indexing throw IndexOutOfRangeException.
      string[] rgb = node.Attribute("rgb").Value.Split(new char[] { ',' });
      int r = Convert.ToInt32(rgb[0], CultureInfo.InvariantCulture);
      int g = Convert.ToInt32(rgb[1], CultureInfo.InvariantCulture);
      int b = Convert.ToInt32(rgb[2], CultureInfo.InvariantCulture);
      Color = System.Drawing.Color.FromArgb((byte)r, (byte)g, (byte)b);
      if (node.HasElements)
      {
        // Names are added on top of any already held, so loading into a used instance merges
        // rather than replaces.
        foreach (XElement localizedElement in node.Elements())
        {
          string sapCode;
          string translation = localizedElement.Value;
          if (localizedElement.Name == "Culture")
          {
            sapCode = localizedElement.Attribute("name").Value;
          }
          else
          {
            sapCode = localizedElement.Name.ToString();
          }
          SetLocalizedColor(sapCode, translation);
        }
      }
    }

    public virtual void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
    {
      string recordId = binaryReader.ReadString();
      this.Id = new Guid(binaryReader.ReadBytes(16));
      byte r = binaryReader.ReadByte();
      byte g = binaryReader.ReadByte();
      byte b = binaryReader.ReadByte();
      Color = System.Drawing.Color.FromArgb((int)r, (int)g, (int)b);
      short value = binaryReader.ReadInt16();

      if (value > 0)
      {
        for (int i = 0; i < value; i++)
        {
          string sapCode = binaryReader.ReadString();
          string translation = binaryReader.ReadString();
          this.SetLocalizedColor(sapCode, translation);
        }
      }
    }

    public object Clone()
    {
      // The derived class supplies a fresh instance. Its names table must not already hold any of
      // these keys, since Dictionary.Add throws on a duplicate. Unlike the copy constructor, Color
      // is copied whole, alpha included.
      AbstractColor clone = CreateRawCopyInstance();
      clone.Id = this.Id;
      clone.Color = this.Color;

      foreach (KeyValuePair<string, string> pair in this.m_localizedColors)
      {
        clone.m_localizedColors.Add(new string(pair.Key.ToCharArray()), new string(pair.Value.ToCharArray()));
      }

      return clone;
    }

    protected abstract AbstractColor CreateRawCopyInstance();
  }
}
