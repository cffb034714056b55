/*
 * Describes a label part family by Guid and name, with five fixed Guids for the families
 * DisplayName knows. The object is written to and read from a PartFamily XML element and a binary
 * record, each read back field for field. Two instances count as equal when their Ids match.
 */
using System.Xml.Linq;
using System;
using System.IO;
using System.Xml;

namespace CymeNia.LabelPartsDB
{
  public class LabelFamilyInfo : ICloneable
  {
    /// <summary>
    /// DisplayName compares Id against these values. Any other Id, Guid.Empty included, has an
    /// empty display name.
    /// </summary>
    public static Guid ContinuousPartFamilyId = new Guid("{40d9fa4d-337e-4fe5-8b09-d60bb38c3311}");
    public static Guid DieCutPartFamilyId = new Guid("{18b0dd57-76c8-468f-baef-edc3256aaf2e}");
    public static Guid TerminalBlockPartFamilyId = new Guid("{c2f8588e-506d-4a23-ab17-1770051005f9}");
    public static Guid TwoSidedSleevePartFamilyId = new Guid("{fe03d5b5-d964-4848-8820-36dd783d5370}");
    public static Guid OneSidedSleevePartFamilyId = new Guid("{6419929a-eae0-4e53-b4e8-4728a304045c}");

    /// <summary>
    /// Leads each binary record; the reader consumes it before the 16 Guid bytes.
    /// </summary>
    private const string RecordId = "LFI-1";
    private const string XmlFamilyElementName = "PartFamily";

    private Guid m_id = Guid.Empty;
    private string m_name = string.Empty;

    public Guid Id
    {
      get
      {
        return m_id;
      }

      set
      {
        m_id = value;
      }
    }

    public string Name
    {
      get
      {
        return m_name;
      }

      set
      {
        m_name = value;
      }
    }

    public string DisplayName
    {
      get
      {
        if (this.Id == ContinuousPartFamilyId)
        {
          return "Continuous";
        }
        else if (this.Id == DieCutPartFamilyId)
        {
          return "Die-Cut";
        }
        else if (this.Id == OneSidedSleevePartFamilyId)
        {
          return "One Sided Sleeve";
        }
        else if (this.Id == TerminalBlockPartFamilyId)
        {
          return "Terminal Block";
        }
        else if (this.Id == TwoSidedSleevePartFamilyId)
        {
          return "Two Sided Sleeve";
        }
        else
          return string.Empty;
      }
    }

    public LabelFamilyInfo() : this(Guid.Empty, string.Empty) { }

    public LabelFamilyInfo(Guid id, string name)
    {
      m_id = id;
      m_name = name;
    }

    public LabelFamilyInfo(LabelFamilyInfo info)
    {
      // Null is rejected here, while the Guid/name constructor accepts a null name.
      if (info == null)
        throw new ArgumentNullException("info");

      m_id = info.Id;
      m_name = info.Name;
    }

    public void SaveToXml(XElement familiesElement)
    {
      familiesElement.Add(new XElement(
          XmlFamilyElementName,
          new XAttribute("ID", this.Id.ToString("B")),
          new XElement("Name", this.Name)
      )
      );
    }

    public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
    {
      binaryWriter.Write(RecordId);
      binaryWriter.Write(this.Id.ToByteArray());
      // Written as a length-prefixed string, matching BinaryReader.ReadString in
      // ReadOptimizedPartsDbRecords.
      binaryWriter.Write(m_name);
    }

    public void LoadFromXml(PartsDatabase database, XElement partFamilyElement)
    {
      // A missing ID attribute or Name element makes this method throw NullReferenceException.
      this.Id = XmlConvert.ToGuid(partFamilyElement.Attribute("ID").Value);
      XElement nameElement = partFamilyElement.Element("Name");
      Name = nameElement.Value;
    }

    public void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
    {
      string recordId = binaryReader.ReadString();
      m_id = new Guid(binaryReader.ReadBytes(16));
      m_name = binaryReader.ReadString();
    }

    public object Clone()
    {
      LabelFamilyInfo clone = new LabelFamilyInfo();
      clone.Id = this.Id;
      // A null Name becomes the empty string in the clone. The parameterless constructor sets
      // string.Empty, and it is only overwritten when there is a name to copy.
      if (this.Name != null)
        clone.Name = new string(this.Name.ToCharArray());
      return clone;
    }

    /// <summary>
    /// Equality is by Id only, and GetHashCode is derived from Id as well.
    /// </summary>
    public override bool Equals(object obj)
    {
      LabelFamilyInfo lfi = obj as LabelFamilyInfo;

      if ( lfi != null )
        return Id == lfi.Id;

      // Objects of any other type fall back to object.Equals, which compares references.
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }
  }
}
