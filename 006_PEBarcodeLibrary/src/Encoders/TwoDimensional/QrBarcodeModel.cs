/*
 * Holds a QR encoding result: the encoded text, also used as the human-readable text, a density
 * value, and a pixel grid indexed [x, y].
 */
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    public class QrBarcodeModel: BarcodeModel
    {
        public string Data { get; }

        public double Density { get; }

        public bool[,] Pixels { get; }

        public  QrBarcodeModel(string data, double density, bool[,] pixels)
            : base(BarcodeType.QR, data)
        {
            Data = data;
            Density = density;
            Pixels = pixels;
        }
    }
}
