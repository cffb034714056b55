/*
 * Builds QR codes with ZXing. Validate checks that the input and its extracted text are non-empty
 * and that the input is within the length limit. Encode extracts the text and error-correction
 * level, writes that level into both hint sets, picks the UTF-8 hints only when the text has a
 * non-ASCII char, and copies ZXing's bit matrix into a bool grid. Both hint dictionaries are
 * instance state, so a level set by one Encode call stays for later calls on the same encoder.
 */
using System.Collections.Generic;
using System.Text;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    public class QrEncoder : Encoder
    {
        private readonly MultiFormatWriter _writer;
        private readonly Dictionary<EncodeHintType, object> _defaultHints;
        private readonly Dictionary<EncodeHintType, object> _utf8Hints;
        private readonly Encoding _asciiEncoding;

        private const string _utf8CharacterSet = "utf-8";

        public QrEncoder()
            : base(CheckDigitAlgorithm.None, CheckDigitAlgorithm.None)
        {
            _writer = new MultiFormatWriter();
            // Margin 0 leaves no quiet zone around the matrix; level H holds until
            // SetQrEccEncoding overwrites it.
            _defaultHints = new Dictionary<EncodeHintType, object>
                {
                { EncodeHintType.MARGIN, 0 },
                { EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H }
                };
            _utf8Hints = new Dictionary<EncodeHintType, object>
                {
                { EncodeHintType.MARGIN, 0 },
                { EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H },
                { EncodeHintType.CHARACTER_SET, _utf8CharacterSet }
                };
            // The clone gets an exception fallback so GetBytes throws on a non-ASCII char instead
            // of substituting one, which Encode uses as its ASCII test.
            _asciiEncoding = (Encoding)new System.Text.ASCIIEncoding().Clone();
            _asciiEncoding.EncoderFallback = new EncoderExceptionFallback();
        }

        internal override string Validate(string input)
        {
            input.NullOrEmpty();

            var extractor = new Extractor();
            string htmlText = extractor.Extract(input);
            htmlText.NullOrEmpty();

            // The length is checked on the raw input, not on the extracted text.
            input.LengthLessThan(4296);
            return input;
        }

        internal override BarcodeModel Encode(string input, CheckDigitAlgorithmHandle algorithm)
        {
            var extractor = new Extractor();
            input = extractor.Extract(input);

            SetQrEccEncoding(extractor.QRECC);

            bool isAscii = true;
            try { _asciiEncoding.GetBytes(input); }
            catch (EncoderFallbackException) { isAscii = false; }

            // With width and height of 1, ZXing returns the matrix at its natural size, one cell
            // per module.
            var bitmatrix = _writer.encode(input, BarcodeFormat.QR_CODE, width: 1, height: 1, isAscii ? _defaultHints : _utf8Hints);

            // The grid is indexed [x, y], so the first index runs across columns.
            bool[,] pixels = new bool[bitmatrix.Width, bitmatrix.Height];
            for (int x = 0; x < bitmatrix.Width; x++)
                for (int y = 0; y < bitmatrix.Height; y++)
                    pixels[x, y] = bitmatrix[x, y];

            double density = GetDensity();
            
            // Density is scaled by 1000 before being stored in the model.
            return new QrBarcodeModel(input, density * 1000, pixels);
        }

        private void SetQrEccEncoding(QRErrorCorrection qrErrorCorrection)
        {
            // Values matching no case keep level H.
            ErrorCorrectionLevel ecc = ErrorCorrectionLevel.H;
            switch (qrErrorCorrection)
            {
                case QRErrorCorrection.L:
                    ecc = ErrorCorrectionLevel.L;
                    break;
                case QRErrorCorrection.M:
                    ecc = ErrorCorrectionLevel.M;
                    break;
                case QRErrorCorrection.Q:
                    ecc = ErrorCorrectionLevel.Q;
                    break;
                case QRErrorCorrection.H:
                    ecc = ErrorCorrectionLevel.H;
                    break;
            }

            _defaultHints[EncodeHintType.ERROR_CORRECTION] = ecc;
            _utf8Hints[EncodeHintType.ERROR_CORRECTION] = ecc;
        }
    }
}
