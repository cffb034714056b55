using PE.BarcodeLibrary.Encoders.Barcodemodel;
using CymeNia.UDF;
using System.Collections;
using System.Collections.Generic;

namespace PE.BarcodeLibrary.Encoders.TwoDimensional
{
    /// <summary>
    /// Contains the matrix barcode (DataMatrix or Aztec) encoding result.
    /// </summary>
    public class MatrixBarcodeModel : BarcodeModel
    {
        /// <summary>
        /// Gets a collection of BitArray containing encoded data matrix barcode.
        /// </summary>
        public IList<BitArray> DataMatrix { get; }

        /// <summary>
        /// Gets the width of data matrix.
        /// </summary>
        public int Width
        {
            get
            {
                // Width comes from the first row, so an empty DataMatrix throws here. All rows are
                // built with the same length.
                return DataMatrix[0].Length;
            }
        }

        /// <summary>
        /// Gets the height of data matrix.
        /// </summary>
        public int Height
        {
            get
            {
                // Height is the row count. Row 0 is the bottom row of the symbol produced by
                // GS1DataMatrixEncoder.
                return DataMatrix.Count;
            }
        }

        internal MatrixBarcodeModel(BarcodeType barcodeType, IList<BitArray> dataMatrix, string humanReadableText)
            : base(barcodeType, humanReadableText)
        {
            DataMatrix = dataMatrix;
        }
    }
}
