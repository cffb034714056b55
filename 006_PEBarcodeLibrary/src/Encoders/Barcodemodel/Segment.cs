using System;
using System.Collections.Generic;
using System.Linq;

namespace PE.BarcodeLibrary.Encoders.Barcodemodel
{
	/// <summary>
	/// Encapsulates all properties characterizing a single segment.
	/// A segment consists of one or more blocks, where a block can be
	/// either a space or a bar. A segment type can be either SegmentType.GUARD,
	/// SegmentType.CODE or SegmentType.QUIET_ZONE.
	/// </summary>
	/// <seealso cref="BarcodeModel"/>
	public class Segment
	{
        /// <summary>
        /// The bit sets are indexed from left to right. The constructors read the masks from the
        /// least significant bit, so mask bit i becomes block length-i-1.
        /// </summary>
        private SegmentType segmentType;
        private Sharpen.BitSet blockFillArray;
        private Sharpen.BitSet blockWideArray;
        private byte[] blockHeightArray;
        private int thinBlockCount;
        private int wideBlockCount;
        private byte maxBarHeight;
        /// <summary>
        /// This is a byte in every constructor, so it is at most 255. The masks hold only 32 bits,
        /// so bits past 31 do not map cleanly.
        /// </summary>
        private int length;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="segmentType">segment type</param>
        /// <param name="length">segment length</param>
        /// <param name="filledMask">fill mask</param>
        public Segment(SegmentType segmentType, byte length, uint filledMask)
        {
            this.segmentType = segmentType;
            blockFillArray = new Sharpen.BitSet(length);
            for (byte i = 0; i < length; i++)
            {
                // Reverse mapping example: length 3 with mask 0b001 fills only block 2, the
                // rightmost one.
                blockFillArray.Set(length - i - 1, (filledMask & (((uint)1) << i)) != 0);
            }
            // Without a wide mask, every block counts as thin and wideBlockCount stays 0.
            thinBlockCount = length;
            this.length = length;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="segmentType">segment type</param>
        /// <param name="length">segment length</param>
        /// <param name="filledMask">fill mask</param>
        /// <param name="wideMask">wide mask</param>
        public Segment(SegmentType segmentType, byte length, int filledMask, int wideMask)
        {
            this.segmentType = segmentType;
            blockFillArray = new Sharpen.BitSet(length);
            for (byte i = 0; i < length; i++)
            {
                blockFillArray.Set(length - i - 1, (filledMask & (1 << i)) != 0);
            }
            // A zero wide mask leaves blockWideArray null, and GetBlockAt then reports every block
            // as thin.
            if (wideMask == 0)
            {
                thinBlockCount = length;
            }
            else
            {
                blockWideArray = new Sharpen.BitSet(length);
                for (byte i = 0; i < length; i++)
                {
                    bool wide = (wideMask & (1 << i)) != 0;
                    blockWideArray.Set(length - i - 1, wide);
                    if (wide)
                    {
                        wideBlockCount++;
                    }
                    else
                    {
                        thinBlockCount++;
                    }
                }
            }
            this.length = length;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="segmentType">segment type</param>
        /// <param name="length">segment length</param>
        /// <param name="filledMask">fill mask</param>
        /// <param name="wideMask">wide mask</param>
        /// <param name="heightMask">height mask</param>
        public Segment(SegmentType segmentType, byte length, int filledMask, int wideMask,
            int heightMask) : this(segmentType, length, filledMask, wideMask)
        {
            this.length = length;
            blockHeightArray = new byte[length];
            // Each block takes two bits of heightMask. For example, 0b1101 gives block 0 a height
            // of 1 and block 1 a height of 3, and these are stored from the right.
            for (int i = 0, bits = 0; i < length; i++, bits = i * 2)
            {
                // The mask is cast to uint before the shift, so the shift is logical and a set
                // sign bit does not spread.
                byte blockHeight = (byte)(((uint)(heightMask & (3 << bits))) >> bits);
                maxBarHeight = Math.Max(maxBarHeight, blockHeight);
                blockHeightArray[length - i - 1] = blockHeight;
            }
        }

        /// <returns>Segment type</returns>
        public virtual SegmentType GetSegmentType()
        {
            return segmentType;
        }

        /// <returns>Segment length</returns>
        public virtual int GetSegmentLength()
        {
            return length;
        }

        /// <returns>Number of thin blocks in this segment</returns>
        public virtual int GetThinBlockCount()
        {
            return thinBlockCount;
        }

        /// <returns>Number of wide blocks in this segment</returns>
        public virtual int GetWideBlockCount()
        {
            return wideBlockCount;
        }

        /// <returns>Height of tallest bar in measured in pts</returns>
        public virtual byte GetMaxBarHeight()
        {
            return maxBarHeight;
        }

        /// <summary>
        /// A block at <param name="index"/>
        /// </summary>
        /// <param name="index">index zero-based block index in this segment</param>
        /// <returns>Block</returns>
        public virtual Block GetBlockAt(int index)
        {
            bool isFilled = blockFillArray.Get(index);
            // A null array means no wide mask was given, so the block is treated as thin.
            bool isWide = blockWideArray != null && blockWideArray.Get(index);
            // A segment built without a height mask reports height 0 for every block.
            byte height = blockHeightArray == null ? (byte)0 : blockHeightArray[index];
            return new Block(isFilled, isWide, height);
        }

        /// <summary>
        /// Gets an array containing all blocks
        /// </summary>
        /// <returns>Block array</returns>
        public virtual Block[] ToArray()
        {
            int length = GetSegmentLength();
            Block[] array = new Block[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = GetBlockAt(i);
            }
            return array;
        }

        /// <returns>An ArrayList containing all blocks in this segment</returns>
        public virtual IList<Block> GetAllBlocks()
        {
            int length = GetSegmentLength();
            IList<Block> list = new List<Block>(length);
            for (int i = 0; i < length; i++)
            {
                list.Add(GetBlockAt(i));
            }
            return list;
        }
	}
}
