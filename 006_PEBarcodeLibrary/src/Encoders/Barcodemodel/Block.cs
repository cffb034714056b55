namespace PE.BarcodeLibrary.Encoders.Barcodemodel
{
	/// <summary>
	/// Encapsulates all properties characterizing a single block belonging to a segment.
	/// </summary>
	/// <seealso cref="Segment"/>
	public class Block
	{
		/// <summary>
		/// The values are fixed at construction, so a Block is immutable.
		/// </summary>
		private readonly bool _isFilled;
		private readonly bool _isWide;
		/// <summary>
		/// This comes from a 2-bit field of a Segment height mask, so the range is 0 to 3. It is 0
		/// when the segment has no height mask. A 4-state bar reads it as two bits: 1 when it
		/// reaches up from the tracker, 2 when it reaches down (LinearBarcodeRenderer.DrawFourState).
		/// </summary>
		private readonly byte _height;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="isFilled">true if block is filled, false otherwise</param>
		/// <param name="isWide">true if is wide, false otherwise</param>
		/// <param name="height">Height of the block</param>
		public Block(bool isFilled, bool isWide, byte height)
		{
			_isFilled = isFilled;
			_isWide = isWide;
			_height = height;
		}

		/// <returns>True if block is filled, false otherwise</returns>
		public virtual bool IsFilled()
		{
			return _isFilled;
		}

		/// <returns>True if block is wide, false otherwise</returns>
		public virtual bool IsWide()
		{
			return _isWide;
		}

		/// <returns>Height of bar measured in pts</returns>
		public virtual byte GetHeight()
		{
			return _height;
		}
	}
}
