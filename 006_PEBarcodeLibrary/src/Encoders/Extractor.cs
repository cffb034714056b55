using System.Collections.Generic;
using System.Text.RegularExpressions;
using PE.BarcodeLibrary.Encoders.Composite;
using PE.BarcodeLibrary.Encoders.Linear.Code128;
using System.Linq;
using CymeNia.Logging;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders
{
   /// <summary>
   /// Base class for data extractors.
   /// </summary>
   /// <remarks>
   /// Some formats expose additional data encoded in the form of a prefix, such as {4S} for Codablock-F for example.
   /// These additional data are used to define special properties for the following generated barcode (height, width, ecc controll bits, etc).
   /// </remarks>
   internal class Extractor
   {
      /// <summary>
      /// DataMatrix size pattern.
      /// </summary>
      private const string _matrixSizePattern = @"(?<size>SIZE=\d+x\d+\s?)";

      /// <summary>
      /// DataMatrix ECC pattern. 
      /// </summary>
      private const string _matrixEccPattern = @"(?<eccm>ECC(000|050|080|100|140|200)\s?)";

      /// <summary>
      /// QR Code ECC pattern.
      /// </summary>
      private static string _qrEccPattern = @"(?<eccqr>(L|M|Q|H)\s?)";

      /// <summary>
      /// DataMatrix shape pattern.
      /// </summary>
      private const string _matrixShapePattern = @"(?<shapem>(Auto|Square|Rectangular))";

      /// <summary>
      /// PDF417 ECC pattern.
      /// </summary>
      private const string _pdfEccPattern = @"(?<eccp>ECC[0-8]\s?)";

      /// <summary>
      /// PDF417 truncate candidate pattern.
      /// </summary>
      private const string _pdfTruncatedPattern = @"(?<trunc>TRUNCATED\s?)";

      /// <summary>
      /// PDF417 row length pattern.
      /// </summary>
      private const string _rowLengthPattern = @"(?<rowlen>ROWLEN=\d+\s?)";

      /// <summary>
      /// PDF417 row count pattern.
      /// </summary>
      private const string _rowCountPattern = @"(?<rowcount>ROWCOUNT=\d+\s?)";


      /// <summary>
      /// The symbology name after '=' must match a HibcSymbology member name exactly for Enum.Parse
      /// to succeed.
      /// </summary>
      private const string _hibcSymbologyPattern = @"(?<HIBCSym>SYMBOLOGY=(Code39|Code128|CodablockF|DataMatrix)\s?)";

      /// <summary>
      /// Code 128 table pattern.
      /// </summary>
      private const string _code128Pattern = @"(?<Code128Table>CODE128(A|B|C)\s?)";

      /// <summary>
      /// The bearer keywords are upper case, and Extract maps each one onto a Bearer value itself.
      /// </summary>
      private const string _int25BearerPattern = "(?<Int25Pattern>(NONE|BARS|BOX)\\s?)";

      /// <summary>
      /// All patterns.
      /// </summary>
      private static readonly List < string > _allPrefixPatterns = new List < string >
                                                                   {
                                                                      _matrixSizePattern, _matrixEccPattern, _qrEccPattern, _matrixShapePattern,
                                                                      _rowLengthPattern, _pdfEccPattern, _pdfTruncatedPattern, _rowCountPattern,
                                                                      _hibcSymbologyPattern, _code128Pattern, _int25BearerPattern
                                                                   };


      /// <summary>
      /// pattern to recognize prefixes (pattern is similar to a Raw string in python or ruby).
      /// </summary>
      private const string _pattern = @"\x7B{0}?{1}?{2}?{3}?{4}?{5}?{6}?{7}?{8}?{9}?\x7D";

      /// <summary>
      /// pattern to recognize a decimal value.
      /// </summary>
      private const string _decimalPattern = @"\d+";

      /// <summary>
      /// Matrix height value.
      /// </summary>
      private int _matrixHeight;

      /// <summary>
      /// Matrix width value.
      /// </summary>
      private int _matrixWidth;

      /// <summary>
      /// Matrix height value.
      /// </summary>
      internal int MatrixHeight => _matrixHeight;

      /// <summary>
      /// Matrix width value.
      /// </summary>
      internal int MatrixWidth => _matrixWidth;

      /// <summary>
      /// Matrix ECC value.
      /// </summary>
      private DmxErrorCorrection matrixECC = DmxErrorCorrection.ECC140;

      /// <summary>
      /// Matrix ECC value.
      /// </summary>
      public virtual DmxErrorCorrection GetMatrixECC()
      {
         // Ecc140 is used unless a prefix sets it. The parse is done on the matched text, which
         // starts with ECC.
         return matrixECC;
      }

      /// <summary>
      /// QR ECC value.
      /// </summary>
      private QRErrorCorrection qrECC = QRErrorCorrection.M;

      /// <summary>
      /// QR ECC value.
      /// </summary>
      internal QRErrorCorrection QRECC => qrECC;

      /// <summary>
      /// Matrix shape value.
      /// </summary>
      private DmxShape _matrixShape = DmxShape.Auto;

      /// <summary>
      /// Matrix shape value.
      /// </summary>
      internal DmxShape MatrixShape => _matrixShape;

      /// <summary>
      /// PDF row length value.
      /// </summary>
      private int pdfRowLength = 2;

      /// <summary>
      /// PDF row lenght value.
      /// </summary>
      public virtual int GetPDFRowLength()
      {
         // Rows, ECC and truncation keep the defaults shown unless a prefix sets them. The same
         // extractor instance keeps values from earlier Extract calls.
         return pdfRowLength;
      }

      /// <summary>
      /// Codablock row length value.
      /// </summary>
      private int codablockRowLength = 0;

      /// <summary>
      /// Codablock row length value.
      /// </summary>
      public virtual int GetCodablockRowLength()
      {
         return codablockRowLength;
      }

      /// <summary>
      /// PDF column height value.
      /// </summary>
      private int pdfColumnHeigth = 3;

      /// <summary>
      /// Codablock column height
      /// </summary>
      private int codablockColumnHeight = 0;

      /// <summary>
      /// This is zero until a ROWCOUNT prefix sets it.
      /// </summary>
      public virtual int GetCodablockColumnHeight()
      {
         return codablockColumnHeight;
      }

      /// <summary>
      /// PDF truncated value.
      /// </summary>
      private bool pdfTruncated = false;

      /// <summary>
      /// PDF truncated value.
      /// </summary>
      public virtual bool GetPDFTruncated()
      {
         return pdfTruncated;
      }

      /// <summary>
      /// PDF ECC value.
      /// </summary>
      private int pdfECC = 0;

      /// <summary>
      /// PDF ECC value.
      /// </summary>
      public virtual int GetPDFECC()
      {
         return pdfECC;
      }

      /// <summary>
      /// PDF Column height value.
      /// </summary>
      public virtual int GetPDFColumnHeigth()
      {
         return pdfColumnHeigth;
      }

      /// <summary>
      /// HIBC symbology value.
      /// </summary>
      private HibcSymbology hibcSymbology = HibcSymbology.Code39;

      /// <summary>
      /// HIBC symbology value.
      /// </summary>
      public virtual HibcSymbology GetHIBCSymbology()
      {
         return hibcSymbology;
      }

      /// <summary>
      /// Code 128 table value.
      /// </summary>
      private Code128Table code128Table = Code128Table.Auto;

      /// <summary>
      /// Code 128 table value.
      /// </summary>
      public virtual Code128Table GetCode128Table()
      {
         return code128Table;
      }
      
      private Bearer int25bearer = Bearer.None;
      
      public virtual Bearer GetInt25Bearer()
      {
         return int25bearer;
      }

      /// <summary>
      /// Defaults differ: plain Int25 has no bearer and ITF14 has a box, until a bearer prefix sets
      /// both.
      /// </summary>
      private Bearer int25ITF14bearer = Bearer.BearerBox;
      internal Bearer Int25ITF14Bearer => int25ITF14bearer;

      /// <summary>
      /// Extract special characters (prefixes) from the specified string.
      /// </summary>
      /// <param name="input">String to extract data from.</param>
      /// <returns>Same received string without the special characters.</returns>
      internal string Extract(string input)
      {
         // clean stays true unless at least one option is applied. In that case the prefix is kept
         // in the returned text.
         var clean = true;
         // Each option group is optional but must appear in this list's order with no separators,
         // apart from the single optional space inside a group. For example, "{SIZE=10x10 ECC200}"
         // matches, while the reversed order does not.
         var prefix = @"{";
         foreach (var item in _allPrefixPatterns)
            prefix += item + @"?";
         prefix += @"}";
         var regex = new Regex(prefix);
         // Match finds the first occurrence anywhere, but it is used only if it starts the string.
         // An empty "{}" also matches.
         var result = regex.Match(input);

         // Groups with no match give empty values, so each block below runs only for options that
         // are present.
         if (result.Success && result.Index == 0)
         {
            string value;
            if (!string.IsNullOrEmpty(value = result.Groups["size"].Value))
            {
               // The first number is the width and the second the height, so SIZE=16x24 gives a
               // width of 16 and a height of 24.
               var itemVal = Regex.Match(value, _decimalPattern);
               if (itemVal.Success && int.TryParse(itemVal.Value, out int w))
               {
                  itemVal = itemVal.NextMatch();
                  if (itemVal.Success && int.TryParse(itemVal.Value, out int h))
                  {
                     _matrixWidth = w;
                     _matrixHeight = h;
                     clean = false;
                  }
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["eccm"].Value))
            {
               try
               {
                  // The value keeps a possible trailing space. Enum.Parse ignores surrounding
                  // spaces, but the text must name a DmxErrorCorrection member, or the option is
                  // silently skipped.
                  matrixECC = (DmxErrorCorrection)System.Enum.Parse(typeof(DmxErrorCorrection), value);
                  clean = false;
               }
               catch (System.Exception ex)
               {
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["eccqr"].Value))
            {
               try
               {
                  // L, M, Q or H are parsed directly as QRErrorCorrection names. A failure is
                  // logged and leaves the default M.
                  qrECC = (QRErrorCorrection)System.Enum.Parse(typeof(QRErrorCorrection), value);
                  clean = false;
               }
               catch (System.ArgumentException ex)
               {
                  if (!string.IsNullOrWhiteSpace(value))
                     ProxyLogger.Instance.Error(GetType(), ex, $"Extract() type eccqr for value: {value} failed.");
                  else
                     ProxyLogger.Instance.Error(GetType(), ex, "Extract() type eccqr failed.");
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["shapem"].Value))
            {
               try
               {
                  _matrixShape = (DmxShape)System.Enum.Parse(typeof(DmxShape), value);
                  clean = false;
               }
               catch (System.Exception ex)
               {
               }
            }

            // PDF417 or Codablock
            if (!string.IsNullOrEmpty(value = result.Groups["rowlen"].Value))
            {
               // ROWLEN sets the PDF417 and Codablock row lengths together, and ROWCOUNT below
               // does the same for both heights.
               var itemVal = Regex.Match(value, _decimalPattern);
               if (itemVal.Success && int.TryParse(itemVal.Value, out int res))
               {
                  pdfRowLength = codablockRowLength = res;
                  clean = false;
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["eccp"].Value))
            {
               // ECC0 to ECC8 give the PDF417 level 0-8, taken from the single digit.
               var itemVal = Regex.Match(value, _decimalPattern);
               if (itemVal.Success && int.TryParse(itemVal.Value, out int res))
               {
                  pdfECC = res;
                  clean = false;
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["trunc"].Value))
            {
               pdfTruncated = true;
               clean = false;
            }

            // PDF417 or Codablock
            if (!string.IsNullOrEmpty(value = result.Groups["rowcount"].Value))
            {
               var itemVal = Regex.Match(value, _decimalPattern);
               if (itemVal.Success && int.TryParse(itemVal.Value, out int res))
               {
                  pdfColumnHeigth = codablockColumnHeight = res;
                  clean = false;
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["HIBCSym"].Value))
            {
               try
               {
                  // The text after '=' is used, so "SYMBOLOGY=Code128 " gives "Code128 " for
                  // Enum.Parse.
                  var symbologyName = value.Substring(value.IndexOf('=') + 1);
                  hibcSymbology = (HibcSymbology)System.Enum.Parse(typeof(HibcSymbology), symbologyName);
                  clean = false;
               }
               catch (System.Exception ex)
               {
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["Code128Table"].Value))
            {
               try
               {
                  // Skipping the 7 characters of "CODE128" leaves the table letter, such as A, B
                  // or C, for the Code128Table parse.
                  var tableLetter = value.Substring(7);
                  code128Table = (Code128Table)System.Enum.Parse(typeof(Code128Table), tableLetter);
                  clean = false;
               }
               catch (System.Exception ex)
               {
               }
            }

            if (!string.IsNullOrEmpty(value = result.Groups["Int25Pattern"].Value))
            {
               try
               {
                  // The switch compares exactly, so a match that kept its trailing space, such as
                  // "BARS ", hits no case. It still marks the prefix consumed and leaves both
                  // bearers unchanged.
                  switch (value)
                  {
                     case "NONE":
                        int25bearer = Bearer.None;
                        int25ITF14bearer = Bearer.None;
                        break;
                     case "BARS":
                        int25bearer = Bearer.BearerBars;
                        int25ITF14bearer = Bearer.BearerBars;
                        break;
                     case "BOX":
                        int25bearer = Bearer.BearerBox;
                        int25ITF14bearer = Bearer.BearerBox;
                        break;
                  }

                  clean = false;
               }
               catch (System.Exception ex)
               {
               }
            }
         }

         // Only the matched prefix length is cut, and the match is known to start at index 0 here.
         if (!clean)
            input = input.Substring(result.Length);

         return input;
      }
   }
}
