/*
 * Builds a list of PrinterLengthInfo objects, one per DirectPrinter element of a PrinterData
 * document.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CymeNia.LabelPartsDB
{
  public class LabelLengthsDatabase
  {
    public List<PrinterLengthInfo> PrinterLengths { get; set; }

    public LabelLengthsDatabase()
    {
      PrinterLengths = new List<PrinterLengthInfo>();
    }

    public void Load(XDocument xmlDoc)
    {
      // Clearing comes before validation, so a document without a PrinterData root throws
      // InvalidDataException and leaves the list empty.
      PrinterLengths.Clear();
      ValidateFileStructure(xmlDoc);
      // Every DirectPrinters group under the root is searched, and their DirectPrinter children
      // are added in document order.
      var directPrintersElement = xmlDoc.Element("PrinterData").Elements("DirectPrinters");
      var printerNodes = directPrintersElement.Elements("DirectPrinter");
      foreach (var directPrinterNode in printerNodes)
      {
        PrinterLengthInfo printerInfo = new PrinterLengthInfo();
        printerInfo.LoadFromXml(directPrinterNode);        
        this.PrinterLengths.Add(printerInfo);
      }
    }

    private XDocument GetXmlDocument(Stream stream)
    {
      return XDocument.Load(stream);
    }


    private void ValidateFileStructure(XDocument xmlDoc)
    {
      var printerDataElement = xmlDoc.Element("PrinterData");

      if (printerDataElement == null)
      {
        throw new InvalidDataException("Invalid file format.");
      }
    }
  }
}
