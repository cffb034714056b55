/*
 * Checks PrinterSpecificInfoDataBase lookups against a two-printer document that Load builds again
 * on each call. The tests cover finding a printer by a key other than its Name attribute, the -1
 * for an unknown printer, and which firmware strings allow store-and-print on M611, whose minimum
 * is 2.1.
 */
using System.Xml;
using CymeNia.PrinterSpecificInfo;
using Xunit;

namespace BelneNor.Tests.LabelPartsDb;

public class PrinterSpecificInfoTests
{
    private static PrinterSpecificInfoDataBase Load()
    {
        var document = new XmlDocument();
        document.LoadXml("""
            <PrinterData><PrinterTypes>
              <PrinterType Name="BMP51(53)"><PrinterOrder>3</PrinterOrder><HasXYCutter>false</HasXYCutter></PrinterType>
              <PrinterType Name="M611"><HasXYCutter>true</HasXYCutter><CanStoreAndPrintJob>true</CanStoreAndPrintJob>
                <MinimumVersionCanStore>2.1</MinimumVersionCanStore></PrinterType>
            </PrinterTypes></PrinterData>
            """);
        var database = new PrinterSpecificInfoDataBase(document);
        database.Load();
        return database;
    }

    [Fact]
    public void PrinterIsFoundUnderItsPartsDatabaseKey()
    {
        PrinterSpecificInfoDataBase database = Load();

        // The entry named BMP51(53) must answer to BMP53, and m611 must find M611, so lookups do
        // not need the exact Name attribute.
        Assert.Equal(3, database.GetPrinterOrder("BMP53"));
        Assert.True(database.HasXYCutter("m611"));
        Assert.Equal(-1, database.GetPrinterOrder("UNKNOWN"));
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("2.0.5", false)]
    [InlineData("2.1.0", true)]
    [InlineData("dev-build", true)]
    [InlineData("beta", false)]
    public void StoreAndPrintNeedsTheMinimumFirmware(string firmware, bool expected)
    {
        Assert.Equal(expected, Load().CanStoreAndPrintJob("M611", firmware));
    }
}
