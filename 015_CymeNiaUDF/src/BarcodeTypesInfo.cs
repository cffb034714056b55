using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF
{
    /// <summary>
    /// Provides information about barcode types.
    /// </summary>
    public static class BarcodeTypesInfo
     {
         /// <summary>
         /// Barcode types which do not have human readable text.
         /// </summary>
         public static readonly IEnumerable<BarcodeType> TypesWithoutHumanReadableText;
         /// <summary>
         /// Barcode types which are 2D.
         /// </summary>
         public static readonly IEnumerable<BarcodeType> Barcodes2D;
         /// <summary>
         /// Barcode types which can't be resized.
         /// </summary>
         public static readonly IEnumerable<BarcodeType> NonResizableBarcodes;

         /// <summary>
         /// Initialized once; membership checks are linear scans over these small arrays.
         /// </summary>
         static BarcodeTypesInfo()
         {
             // 2D types not listed here, such as PDF417 and Aztec, still count as drawing human
             // readable text.
             TypesWithoutHumanReadableText = new BarcodeType[] {BarcodeType.DataMatrix, BarcodeType.GS1DataMatrix, BarcodeType.QR };
             Barcodes2D = new BarcodeType[] {BarcodeType.DataMatrix, BarcodeType.QR, BarcodeType.PDF417, BarcodeType.GS1DataMatrix, BarcodeType.MicroPDF417, BarcodeType.Aztec};
             // Empty, so IsNonResizable currently returns false for every type.
             NonResizableBarcodes = new List<BarcodeType>();
         }

         /// <summary>
         /// Is human readable text drawn for barcodes of the specific type.
         /// </summary>
         public static bool IsRenderHumanReadableText(this BarcodeType barcodeType)
         {
             return !TypesWithoutHumanReadableText.Contains(barcodeType);
         }

         /// <summary>
         /// Return if barcode is 2D barcode
         /// </summary>
         public static bool Is2DBarcode(this BarcodeType barcodeType)
         {
             return Barcodes2D.Contains(barcodeType);
         }

         /// <summary>
         /// Returns if this barcode is non resizable.
         /// </summary>
         public static bool IsNonResizable(this BarcodeType barcodeType)
         {
             return NonResizableBarcodes.Contains(barcodeType);
         }
    }
}
