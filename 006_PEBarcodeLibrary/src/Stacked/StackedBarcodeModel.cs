/*
 * Holds a stacked barcode as one flat segment list, plus the row length and row count that
 * describe how it splits into rows, on top of the base type and human-readable text.
 */
namespace PE.BarcodeLibrary.Stacked
{
    using System.Collections.Generic;

    using CymeNia.UDF;
    using PE.BarcodeLibrary.Encoders.Barcodemodel;

    public class StackedBarcodeModel : BarcodeModel
    {
        private readonly IList<Segment> segments;
        private readonly int rowLength;
        private readonly int rowCount;

        public IList<Segment> Segments
        {
            get { return this.segments; }
        }

        public int RowLength
        {
            get { return this.rowLength; }
        }

        public int RowCount
        {
            get { return this.rowCount; }
        }

        /// <summary>
        /// The list reference is stored as passed, not copied, so later changes the caller makes to
        /// it show through Segments.
        /// </summary>
        internal StackedBarcodeModel(
            BarcodeType barcodeType,
            IList<Segment> segments,
            int rowLength,
            int rowCount,
            string humanReadableText)
            : base(barcodeType, humanReadableText)
        {
            this.segments = segments;
            this.rowLength = rowLength;
            this.rowCount = rowCount;
        }
    }
}
