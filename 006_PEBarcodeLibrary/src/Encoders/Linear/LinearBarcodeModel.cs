/*
 * Holds the result of a linear encoder: an ordered segment list, the human-readable text, the
 * check digit and the bearer setting. The constructor sums thin and wide block counts and finds
 * the greatest bar height across all segments once. Changes made later through the list returned
 * by GetSegments are therefore not reflected in those totals. The bearer setting is not a
 * constructor argument and is assigned afterwards, either through SetBearerBars or the BearerBars
 * property, which share one field.
 */
using CymeNia.UDF;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using System;
using System.Collections.Generic;
using Sharpen;

namespace PE.BarcodeLibrary.Encoders.Linear
{
	/// <summary>
	/// A <see cref="BarcodeModel"/> that is built of a set of <see cref="Block"/> elements
	/// </summary>
	public class LinearBarcodeModel : BarcodeModel
	{
		private IList<Segment> segments;
		private int thinBarCount;
		private int wideBarCount;
		private byte maxBarHeight;
		private byte minBarHeight;
		
		private Bearer bearerBars;

		public LinearBarcodeModel(BarcodeType barcodeType, IList<Segment> segments, string humanReadableText, string checkDigit)
			: base(barcodeType, humanReadableText)
		{
			this.segments = segments;
			
			// Encoders pass string.Empty (or null from Codabar) when there is no check character.
			CheckDigit = BarcodeUtil.RemoveEscapeSequences(checkDigit);

			foreach (Segment s in segments)
			{
				// Guard segments count toward the totals as well as data segments.
				thinBarCount += s.GetThinBlockCount();
				wideBarCount += s.GetWideBlockCount();
				
				// The value starts at the byte default of 0, so an empty segment list gives a
				// maximum height of 0.
				maxBarHeight = Math.Max(maxBarHeight, s.GetMaxBarHeight());
				
				minBarHeight = 0;
			}
		}
		
		public virtual Bearer GetBearerBars()
		{
			return bearerBars;
		}
		
		public virtual void SetBearerBars(Bearer bearerBars)
		{
			this.bearerBars = bearerBars;
		}
		
		public virtual IList<Segment> GetSegments()
		{
			return segments;
		}
		
		public virtual int GetThinBarCount()
		{
			return thinBarCount;
		}
		
		public virtual int GetWideBarCount()
		{
			return wideBarCount;
		}
		
		public virtual byte GetMaxBarHeight()
		{
			return maxBarHeight;
		}
		
		public virtual byte GetMinBarHeight()
		{
			return minBarHeight;
		}

		/// <summary>
		/// With an empty check digit, this returns only the human-readable text.
		/// </summary>
		public virtual string GetHumanReadableTextWithCheckDigit()
		{
			return HumanReadableText + CheckDigit;
		}

		public Bearer BearerBars {
			get => bearerBars;
			set => bearerBars = value;
		}

		/// <summary>
		/// For now, it is useful to extract all Blocks from segments for Segmented Rendering Mode
		/// </summary>
		/// <returns></returns>
		public virtual IList<Block> GetBlocks()
		{
			// Builds a new list on every call, keeping segment order and then each segment's own
			// block order.
			IList<Block> blocks = new AList<Block>();
			foreach (Segment segment in segments)
			{
				Collections.AddAll(blocks, segment.GetAllBlocks());
			}
			
			return blocks;
		}
	}
}
