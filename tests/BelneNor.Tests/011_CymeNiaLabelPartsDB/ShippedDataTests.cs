/*
 * Ties the data embedded in the BelneNor.Full assembly to its sources. The parts binary must
 * equal, byte for byte, what PartsDatabase writes from the test assembly's XML. Each driver in
 * PrinterData.PrinterDataList must also be found in the parts, printer info and label lengths read
 * from the embedded files.
 */
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using CymeNia.Common.Framework;
using CymeNia.LabelPartsDB;
using CymeNia.PrinterSpecificInfo;
using Xunit;

namespace BelneNor.Tests.LabelPartsDb;

/// <summary>
/// The data files the app embeds (004): the parts database and the printer data.
/// </summary>
public class ShippedDataTests
{
    private static readonly Assembly App = Assembly.Load("BelneNor.Full");

    /// <summary>
    /// GetManifestResourceStream returns null for a missing resource, so the exception is thrown
    /// with the resource name instead.
    /// </summary>
    private static Stream AppResource(string name) =>
        App.GetManifestResourceStream($"BelneNor.Full.Data.{name}") ?? throw new InvalidOperationException(name);

    private static byte[] Bytes(Stream stream)
    {
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return memory.ToArray();
    }

    [Fact]
    public void ShippedPartsDatabaseIsTheWritersOutputOfThisXml()
    {
        using Stream xml = typeof(ShippedDataTests).Assembly.GetManifestResourceStream("Data.SyranexParts.xml")!;
        var database = new PartsDatabase(XDocument.Load(xml));
        database.Load();
        using var written = new MemoryStream();
        database.WriteOptimizedPartsDbRecords(written);

        // Any change to the XML or to the writer fails this test until SyranexParts.bin is rebuilt
        // from them.
        Assert.Equal(written.ToArray(), Bytes(AppResource("SyranexParts.bin")));
    }

    [Fact]
    public void ShippedDataCoversEveryPrinterDriver()
    {
        var parts = new PartsDatabase();
        parts.ReadOptimizedPartsDbRecords(AppResource("SyranexParts.bin"));
        var document = new XmlDocument();
        using (Stream stream = AppResource("PrinterData.xml"))
            document.Load(stream);
        var printerInfo = new PrinterSpecificInfoDataBase(document);
        printerInfo.Load();
        var lengths = new LabelLengthsDatabase();
        // PrinterData.xml is opened again because the first stream was read to its end.
        using (Stream stream = AppResource("PrinterData.xml"))
            lengths.Load(XDocument.Load(stream));

        foreach (string driver in PrinterData.PrinterDataList.Select(p => p.DriverName))
        {
            PrinterTypeInfo printerType = parts.GetPrinterTypeInfoByName(driver);
            // The driver name is the failure message, so a failing run names the missing driver.
            Assert.True(printerType != null, driver);
            Assert.NotEmpty(parts.GetLabelPartsByPrinterId(printerType.Id));
            Assert.True(printerInfo.GetInfo(driver) != null, driver);
            Assert.Contains(lengths.PrinterLengths, l => l.Name == driver);
        }

        Assert.Equal("M21-750", parts.GetLabelPartByYNumber("121751").Name);
    }
}
