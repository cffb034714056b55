/*
 * Wraps a single barcode type as a list entry, fixing its type info, localized display name and
 * automation id at construction and choosing its icon from the type on each read.
 */
using System.Globalization;
using PE.BarcodeLibrary;
using CymeNia.UDF;

namespace BelneNor.ViewModels
{
    public class BarcodeListItemViewModel : ImageWithTextListItemViewModel
    {
        public BarcodeType BarcodeType { get; }
        public BarcodeTypeInfo BarcodeInfo { get; }
        public override ImageSource Image
        {
            get
            {
                // DataMatrix and GS1DataMatrix share one icon, as do PDF417 and MicroPDF417; any
                // type not listed gets the generic barcode icon.
                switch (BarcodeType)
                {
                    case BarcodeType.QR: return ImageSource.FromFile("ic_qrcode.png");
                    case BarcodeType.DataMatrix:
                    case BarcodeType.GS1DataMatrix:
                        return ImageSource.FromFile("ic_data_matrix.png");

                    case BarcodeType.PDF417:
                    case BarcodeType.MicroPDF417:
                        return ImageSource.FromFile("ic_pdf417.png");

                    case BarcodeType.Aztec:
                        return ImageSource.FromFile("ic_aztec.png");

                    default:
                        return ImageSource.FromFile("ic_barcode.png");
                }
            }
        }

        public BarcodeListItemViewModel(BarcodeType barcodeType)
        {
            BarcodeType = barcodeType;
            BarcodeInfo = BarcodeTypeInfo.GetInfo(BarcodeType);
            // The key ends with the enum name, so QR gives "BarcodeProperties_BarcodeType_QR"; the
            // invariant culture keeps it the same under every UI language.
            var key = string.Format(CultureInfo.InvariantCulture, "BarcodeProperties_BarcodeType_{0}", BarcodeType);
            DisplayName = Translator.Localize(key);
            IsDefault = false;
            // The automation id is just the enum name, for example "Aztec".
            AutoId = BarcodeType.ToString();
        }
    }
}
