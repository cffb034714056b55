/*
 * Gives tests a small parts database built from the XML string in this class, plus Guid fields
 * equal to IDs inside that XML, so results can be checked by ID. Load parses the string, wraps it
 * in a PartsDatabase and loads it. Each call builds a new database, so a test that changes one
 * leaves the others untouched. PrintJobTests takes the part M61-FLAG-1 from it.
 */
using System.Xml.Linq;
using CymeNia.LabelPartsDB;

namespace BelneNor.Tests.LabelPartsDb;

/// <summary>
/// A small parts database: two printers, three parts (one continuous, one die-cut with two
/// zones, one more die-cut sharing a Y number with the first), colours and families.
/// </summary>
internal static class PartsFixture
{
    /// <summary>
    /// ID of the M610 printer type. M610-FLAG-1 is the only part listed for it, and it is the only
    /// printer with a ribbon colour (Black).
    /// </summary>
    public static readonly Guid M610 = new("{6a1f0d11-0000-4000-8000-000000000610}");
    /// <summary>
    /// ID of the M611 printer type, the printer of M61-C-342 and M61-FLAG-1.
    /// </summary>
    public static readonly Guid M611 = new("{6a1f0d11-0000-4000-8000-000000000611}");
    /// <summary>
    /// White is the colour of the related parts with Y numbers 100001 and 200001. Yellow is the
    /// colour of M61-C-342-YL.
    /// </summary>
    public static readonly Guid White = new("{7c000001-0000-4000-8000-000000000001}");
    public static readonly Guid Yellow = new("{7c000001-0000-4000-8000-000000000002}");
    public static readonly Guid Black = new("{7c000002-0000-4000-8000-000000000001}");
    /// <summary>
    /// M61-C-342 is the only part marked IsContinuous. It has unprintable margins, landscape
    /// output, one tag and two related parts.
    /// </summary>
    public static readonly Guid Tape = new("{9a000001-0000-4000-8000-000000000001}");
    public static readonly Guid Flag = new("{9a000001-0000-4000-8000-000000000002}");
    /// <summary>
    /// M610-FLAG-1 has the same DefaultYNumber (200001) and size as M61-FLAG-1, but it belongs to
    /// M610, has no zones, has a related part with no Color, and has a printer adjustment for
    /// driver M610. A search by 200001 therefore has two candidates.
    /// </summary>
    public static readonly Guid FlagTwin = new("{9a000001-0000-4000-8000-000000000003}");
    /// <summary>
    /// Zone1 of M61-FLAG-1 is the printable zone at offset 0,0, above the nonprintable Zone2. Zone2
    /// and the family IDs have no field here.
    /// </summary>
    public static readonly Guid FlagZone1 = new("{2b000001-0000-4000-8000-000000000001}");

    /// <summary>
    /// The indentation of the closing quotes is stripped from every line of this raw literal.
    /// References between elements use only these braced GUID strings, so changing an ID means
    /// changing each reference and the matching field above.
    /// </summary>
    public const string Xml = """
        <PartsDatabase FileSchemaVersion="1.0">
          <TapeColors>
            <TapeColorType ID="{7c000001-0000-4000-8000-000000000001}" rgb="255,255,255"><English>White</English></TapeColorType>
            <TapeColorType ID="{7c000001-0000-4000-8000-000000000002}" rgb="255,255,0"><English>Yellow</English></TapeColorType>
          </TapeColors>
          <RibbonColors>
            <RibbonColorType ID="{7c000002-0000-4000-8000-000000000001}" rgb="0,0,0"><English>Black</English></RibbonColorType>
          </RibbonColors>
          <PrinterTypes>
            <PrinterType ID="{6a1f0d11-0000-4000-8000-000000000610}"><Name>M610</Name>
              <PrinterRibbonColors><Black>{7c000002-0000-4000-8000-000000000001}</Black></PrinterRibbonColors></PrinterType>
            <PrinterType ID="{6a1f0d11-0000-4000-8000-000000000611}"><Name>M611</Name></PrinterType>
          </PrinterTypes>
          <Families>
            <PartFamily ID="{40d9fa4d-337e-4fe5-8b09-d60bb38c3311}"><Name>Continuous</Name></PartFamily>
            <PartFamily ID="{18b0dd57-76c8-468f-baef-edc3256aaf2e}"><Name>Die-Cut</Name></PartFamily>
          </Families>
          <Parts>
            <Part ID="{9a000001-0000-4000-8000-000000000001}">
              <Name>M61-C-342</Name>
              <DefaultYNumber>100001</DefaultYNumber>
              <Family>{40d9fa4d-337e-4fe5-8b09-d60bb38c3311}</Family>
              <IsContinuous>true</IsContinuous>
              <Width>5000</Width><Height>20000</Height>
              <UnPrintableLeft>400</UnPrintableLeft><UnPrintableTop>1500</UnPrintableTop>
              <OutputOrientation>Landscape</OutputOrientation>
              <Tags><Tag>elm-wrap</Tag></Tags>
              <PrinterTypes><PrinterType>{6a1f0d11-0000-4000-8000-000000000611}</PrinterType></PrinterTypes>
              <RelatedParts>
                <RelatedPart PartName="M61-C-342" YNumber="100001" Color="{7c000001-0000-4000-8000-000000000001}" />
                <RelatedPart PartName="M61-C-342-YL" YNumber="100002" Color="{7c000001-0000-4000-8000-000000000002}" />
              </RelatedParts>
            </Part>
            <Part ID="{9a000001-0000-4000-8000-000000000002}">
              <Name>M61-FLAG-1</Name>
              <DefaultYNumber>200001</DefaultYNumber>
              <Family>{18b0dd57-76c8-468f-baef-edc3256aaf2e}</Family>
              <Width>10000</Width><Height>15000</Height>
              <PrinterTypes><PrinterType>{6a1f0d11-0000-4000-8000-000000000611}</PrinterType></PrinterTypes>
              <Zones>
                <Zone ID="{2b000001-0000-4000-8000-000000000001}"><Name>Zone1</Name><ZoneType>Printable</ZoneType>
                  <OffsetX>0</OffsetX><OffsetY>0</OffsetY><Width>10000</Width><Height>5000</Height></Zone>
                <Zone ID="{2b000001-0000-4000-8000-000000000002}"><Name>Zone2</Name><ZoneType>Nonprintable</ZoneType>
                  <OffsetX>0</OffsetX><OffsetY>5000</OffsetY><Width>10000</Width><Height>10000</Height></Zone>
              </Zones>
              <RelatedParts>
                <RelatedPart PartName="M61-FLAG-1" YNumber="200001" Color="{7c000001-0000-4000-8000-000000000001}" />
              </RelatedParts>
            </Part>
            <Part ID="{9a000001-0000-4000-8000-000000000003}">
              <Name>M610-FLAG-1</Name>
              <DefaultYNumber>200001</DefaultYNumber>
              <Family>{18b0dd57-76c8-468f-baef-edc3256aaf2e}</Family>
              <Width>10000</Width><Height>15000</Height>
              <PrinterTypes><PrinterType>{6a1f0d11-0000-4000-8000-000000000610}</PrinterType></PrinterTypes>
              <RelatedParts>
                <RelatedPart PartName="M610-FLAG-1" YNumber="200001" />
              </RelatedParts>
              <PrinterAdjustments>
                <PrinterAdjustment Driver="M610"><Width>0</Width><Height>0</Height><MarginLeft>500</MarginLeft><MarginTop>0</MarginTop><GapVertical>0</GapVertical><GapHorizontal>0</GapHorizontal></PrinterAdjustment>
              </PrinterAdjustments>
            </Part>
          </Parts>
        </PartsDatabase>
        """;

    public static PartsDatabase Load()
    {
        // Malformed XML makes XDocument.Parse throw before PartsDatabase is built.
        var database = new PartsDatabase(XDocument.Parse(Xml));
        database.Load();
        return database;
    }
}
