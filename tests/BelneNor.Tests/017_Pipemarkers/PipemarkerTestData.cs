/*
 * Holds two pipe marker data files as constant XML strings and opens each one as a UTF-8 memory
 * stream for the data access factory. Xml has US, British, European and Australian national
 * standards, each with size rows by pipe diameter and colour norms by content. In the British
 * standard, each classification refers by id to named basic identification and safety colours
 * instead of holding colours itself. SymbolArrowXml has the US and European tables in the symbol
 * and arrow form. Unlike Xml, its size and classification rows sit directly under each national
 * standard, and the US standard adds a default classification. Each Open call returns a new stream
 * at position zero, so callers never share a read position.
 */
using System.Text;

namespace BelneNor.Tests.Pipemarkers;

/// <summary>
/// A pipe marker data file of the form the data access layer reads, with a few rows of each
/// standard's tables: marker sizes by pipe diameter (inches) and colours by pipe content.
/// </summary>
internal static class PipemarkerTestData
{
    /// <summary>
    /// These ids match, in braced form, the Id attributes of the British colour norms in Xml, which
    /// the classifications refer to.
    /// </summary>
    public static readonly Guid UkGreen = new("0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a01");
    /// <summary>
    /// Only the Natural Gas classification refers to this colour.
    /// </summary>
    public static readonly Guid UkYellowOchre = new("0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a02");
    /// <summary>
    /// The only safety colour in the British table; Fire Extinguishing Water refers to it.
    /// </summary>
    public static readonly Guid UkRed = new("0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a03");

    /// <summary>
    /// Raw string literal: the closing quotes' indentation is removed from every line, so the XML
    /// declaration starts the text. Colours are R,G,B triples. The &lt; in diameter ranges is
    /// escaped as &amp;lt; to keep the XML valid. Fire Water appears in both the US and Australian
    /// tables with the same red and white. Natural Gas has an empty SafetyOrCodeColors element, so
    /// it is a British classification with no safety colour.
    /// </summary>
    public const string Xml = """
        <?xml version="1.0" encoding="utf-8"?>
        <PipemarkerData>
          <NationalStandard Name="US">
            <Dimensions>
              <Dimension><PipeDiameter>3/4" - 1 1/4"</PipeDiameter><PipemarkerWidth>1.125</PipemarkerWidth><PipemarkerMediaWidth>1.125</PipemarkerMediaWidth><Length>8</Length><TextHeight>0.5</TextHeight></Dimension>
              <Dimension><PipeDiameter>2 1/2" - 6"</PipeDiameter><PipemarkerWidth>2.25</PipemarkerWidth><PipemarkerMediaWidth>2.25</PipemarkerMediaWidth><Length>12</Length><TextHeight>1.25</TextHeight></Dimension>
            </Dimensions>
            <Classifications>
              <Classification>
                <PipeContents Category="Flammable fluids"><Chemical>Acetone</Chemical><Chemical>Gasoline</Chemical></PipeContents>
                <ColorNorm Name="ASME A13.1"><RibbonColor>0,0,0</RibbonColor><RibbonColorName>Black</RibbonColorName><TapeColor>255,210,0</TapeColor><TapeColorName>Yellow</TapeColorName></ColorNorm>
              </Classification>
              <Classification>
                <PipeContents Category="Fire quenching fluids"><Chemical>Fire Water</Chemical></PipeContents>
                <ColorNorm Name="ASME A13.1"><RibbonColor>255,255,255</RibbonColor><RibbonColorName>White</RibbonColorName><TapeColor>200,16,46</TapeColor><TapeColorName>Red</TapeColorName></ColorNorm>
              </Classification>
            </Classifications>
          </NationalStandard>
          <NationalStandard Name="British">
            <BasicIdColors>
              <ColorNorm Name="Green" Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a01}"><RibbonColor>255,255,255</RibbonColor><RibbonColorName>White</RibbonColorName><TapeColor>0,122,61</TapeColor><TapeColorName>Green</TapeColorName></ColorNorm>
              <ColorNorm Name="Yellow ochre" Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a02}"><RibbonColor>0,0,0</RibbonColor><RibbonColorName>Black</RibbonColorName><TapeColor>200,150,40</TapeColor><TapeColorName>Yellow ochre</TapeColorName></ColorNorm>
            </BasicIdColors>
            <SafetyAndCodeColors>
              <ColorNorm Name="Red" Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a03}"><RibbonColor>255,255,255</RibbonColor><RibbonColorName>White</RibbonColorName><TapeColor>200,16,46</TapeColor><TapeColorName>Red</TapeColorName></ColorNorm>
            </SafetyAndCodeColors>
            <Classifications>
              <Classification>
                <PipeContents Category="Water"><Chemical>Fire Extinguishing Water</Chemical></PipeContents>
                <ColorNorm Name="BS 1710 (United Kingdom)">
                  <BasicIdColor Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a01}" />
                  <SafetyOrCodeColors><SafetyOrCodeColor Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a03}" /></SafetyOrCodeColors>
                </ColorNorm>
              </Classification>
              <Classification>
                <PipeContents Category="Gases"><Chemical>Natural Gas</Chemical></PipeContents>
                <ColorNorm Name="BS 1710 (United Kingdom)">
                  <BasicIdColor Id="{0b3e7b47-5a70-4c3b-9e4c-6c1f0b9d0a02}" />
                  <SafetyOrCodeColors />
                </ColorNorm>
              </Classification>
            </Classifications>
          </NationalStandard>
          <NationalStandard Name="European">
            <Dimensions>
              <Dimension><PipeDiameter>&lt; 50 mm</PipeDiameter><PipemarkerWidth>1</PipemarkerWidth><PipemarkerMediaWidth>1</PipemarkerMediaWidth><Length>8</Length><TextHeight>0.35</TextHeight></Dimension>
              <Dimension><PipeDiameter>50 - 150 mm</PipeDiameter><PipemarkerWidth>2</PipemarkerWidth><PipemarkerMediaWidth>2</PipemarkerMediaWidth><Length>12</Length><TextHeight>0.7</TextHeight></Dimension>
            </Dimensions>
            <Classifications>
              <Classification>
                <PipeContents Category="Flammable gases"><Chemical>Methane</Chemical></PipeContents>
                <ColorNorm Name="DIN 2403"><RibbonColor>0,0,0</RibbonColor><RibbonColorName>Black</RibbonColorName><TapeColor>255,210,0</TapeColor><TapeColorName>Yellow</TapeColorName></ColorNorm>
              </Classification>
            </Classifications>
          </NationalStandard>
          <NationalStandard Name="Australian">
            <Dimensions>
              <Dimension><PipeDiameter>&lt; 40 mm</PipeDiameter><PipemarkerWidth>1</PipemarkerWidth><PipemarkerMediaWidth>1</PipemarkerMediaWidth><Length>8</Length><TextHeight>0.4</TextHeight></Dimension>
              <Dimension><PipeDiameter>40 - 150 mm</PipeDiameter><PipemarkerWidth>2</PipemarkerWidth><PipemarkerMediaWidth>2</PipemarkerMediaWidth><Length>12</Length><TextHeight>0.8</TextHeight></Dimension>
            </Dimensions>
            <Classifications>
              <Classification>
                <PipeContents Category="Fire services"><Chemical>Fire Water</Chemical></PipeContents>
                <ColorNorm Name="AS 1345"><RibbonColor>255,255,255</RibbonColor><RibbonColorName>White</RibbonColorName><TapeColor>200,16,46</TapeColor><TapeColorName>Red</TapeColorName></ColorNorm>
              </Classification>
            </Classifications>
          </NationalStandard>
        </PipemarkerData>
        """;

    /// <summary>
    /// The symbol and arrow tape data file: the US and European tables in the form the symbol
    /// and arrow marker data access layer reads (it serves the CLP standard too).
    /// </summary>
    public const string SymbolArrowXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <SymbolArrowmarkerData>
          <NationalStandard Name="US">
            <Dimension><PipeDiameter>2"</PipeDiameter><SymbolArrowmarkerWidth>2</SymbolArrowmarkerWidth><SymbolArrowmarkerMediaWidth>2</SymbolArrowmarkerMediaWidth><Length>10</Length><TextHeight>0.75</TextHeight></Dimension>
            <Classification>
              <PipeContents Category="Water"><Chemical>Cooling Water</Chemical></PipeContents>
              <ColorNorm Name="ASME A13.1"><RibbonColor>255,255,255</RibbonColor><RibbonColorName>White</RibbonColorName><TapeColor>0,122,61</TapeColor><TapeColorName>Green</TapeColorName></ColorNorm>
            </Classification>
            <DefaultClassification>
              <ColorNorm Name="ASME A13.1"><RibbonColor>0,0,0</RibbonColor><RibbonColorName>Black</RibbonColorName><TapeColor>255,255,255</TapeColor><TapeColorName>White</TapeColorName></ColorNorm>
            </DefaultClassification>
          </NationalStandard>
          <NationalStandard Name="European">
            <Dimension><PipeDiameter>50 - 150 mm</PipeDiameter><SymbolArrowmarkerWidth>2</SymbolArrowmarkerWidth><SymbolArrowmarkerMediaWidth>2</SymbolArrowmarkerMediaWidth><Length>12</Length><TextHeight>0.7</TextHeight></Dimension>
            <Classification>
              <PipeContents Category="Flammable gases"><Chemical>Methane</Chemical></PipeContents>
              <ColorNorm Name="DIN 2403"><RibbonColor>0,0,0</RibbonColor><RibbonColorName>Black</RibbonColorName><TapeColor>255,210,0</TapeColor><TapeColorName>Yellow</TapeColorName></ColorNorm>
            </Classification>
          </NationalStandard>
        </SymbolArrowmarkerData>
        """;

    /// <summary>
    /// Opened by the US, UK and Australian tests; the factory reads the standard it was asked for.
    /// </summary>
    public static Stream Open() => new MemoryStream(Encoding.UTF8.GetBytes(Xml));

    /// <summary>
    /// Opened by the arrow tape and CLP tests, which both use the symbol and arrow access layer.
    /// </summary>
    public static Stream OpenSymbolArrow() => new MemoryStream(Encoding.UTF8.GetBytes(SymbolArrowXml));
}
