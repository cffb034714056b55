using System;

using PE.BarcodeLibrary.Encoders.Barcodemodel;

namespace PE.BarcodeLibrary.Encoders.Linear.Eanandupc
{
    /// <summary>
    /// Provides methods to work with the family of barcodes supporting 7 byte data segments.
    /// </summary>
    public sealed class FamilyEanAndUpc
    {
        /// <summary>
        /// Every data character spans seven modules.
        /// </summary>
        public const Byte DataSegmentLength = 7;
        /// <summary>
        /// Represents normal guard bar.
        /// </summary>
        public static Segment NormalGuardBarPattern = new Segment(SegmentType.Guard, 3, 0x05, 0, 0x15);
        /// <summary>
        /// Represents center guard bar.
        /// </summary>
        public static Segment CenterGuardBarPattern = new Segment(SegmentType.Guard, 5, 0x0A, 0, 0x155);
        /// <summary>
        /// Represents addon guard bar.
        /// </summary>
        public static Segment AddonGuardBar = new Segment(SegmentType.Guard, 4, 0x0B);
        /// <summary>
        /// Represents addon delineator.
        /// </summary>
        public static Segment AddonDelineator = new Segment(SegmentType.Guard, 0x02, 0x01);
        /// <summary>
        /// The table 0 uses odd data parity; tables 1 and 2 use even data parity.
        /// </summary>
        public static readonly byte[][] Tables = {
            new byte[] { 0x0D, 0x19, 0x13, 0x3D, 0x23, 0x31, 0x2F,0x3B, 0x37, 0x0B },//0
            new byte[] { 0x27, 0x33, 0x1B, 0x21, 0x1D, 0x39, 0x05, 0x11, 0x09, 0x17 },//1
            new byte[] { 0x72, 0x66, 0x6C, 0x42, 0x5C, 0x4E, 0x50, 0x44, 0x48, 0x74 }
        };
        /// <summary>
        /// Determines parity.
        /// </summary>
        public static readonly byte[] TableSelectionEAN = { 0x00, 0x0B, 0x0D, 0x0E, 0x13, 0x19, 0x1C, 0x15, 0x16, 0x1A };
        /// <summary>
        /// Encodes the UPC-E symbol character start value and number system character to a series of bits.
        /// </summary>
        public static readonly byte[] TableSelectionUPCE = { 0x38, 0x34, 0x32, 0x31, 0x2C, 0x26, 0x23, 0x2A, 0x29, 0x25 };
        /// <summary>
        /// Checks parity of series of bits.
        /// </summary>
        public static readonly byte[] Verify5DigitAddon = { 0x18, 0x14, 0x12, 0x11, 0x0C, 0x06, 0x03, 0x0A, 0x09, 0x05 };
        /// <summary>
        /// Gets the specified <see cref="Segment"/>.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="digit">The digit.</param>
        /// <returns></returns>
        public static Segment GetDataSegment(Byte tableId, Byte digit)
        {
            return new Segment(SegmentType.Data, 7, Tables[tableId][digit]);
        }
        /// <summary>
        /// Gets the specified <see cref="Segment"/>.
        /// </summary>
        /// <param name="segmentType">Type of the segment.</param>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="digit">The digit.</param>
        /// <param name="heightMask">The height mask.</param>
        /// <returns></returns>
        public static Segment GetSegment(SegmentType segmentType, Byte tableId, Byte digit, Int32 heightMask)
        {
           return new Segment(segmentType,DataSegmentLength,Tables[tableId][digit],0, heightMask);
        }
    }
}
