using System;
using System.Drawing;
using System.IO;

namespace CymeNia.UDF
{
	/// <summary>
	/// Each Write overload here has a matching Read in UdfBinaryReader, and the byte layout must
	/// stay in step with it.
	/// </summary>
	public class UdfBinaryWriter : BinaryWriter
	{
		public UdfBinaryWriter(Stream stream) : base (stream) 
		{
		}

		public void Write(System.Guid value)
		{
			// write the 16 bytes of the guid into a byte array so we
			// can write the length of the array into the stream

			byte[] buffer = value.ToByteArray();
			// For a Guid this length prefix is always 16.
			base.Write((byte)buffer.Length);
			this.Write(buffer);
		}

		public void Write(System.Drawing.Color value)
		{
            // Colors are stored using A,R,G,B value bytes 
			base.Write(value.A);
			base.Write(value.R);
			base.Write(value.G);
			base.Write(value.B);
		}

		public void Write(System.Drawing.PointF value)
		{
			// A point is always represented in UDF as a set of doubles
			base.Write((double)value.X);
			base.Write((double)value.Y);
		}

		public void Write(System.Drawing.RectangleF value)
		{
			// A rectangle can be stored as either an empty structure, or as the
			// rectangle

			if(value == RectangleF.Empty)
				base.Write(true);
			else
			{
				base.Write(false);
				base.Write((double)value.X);
				base.Write((double)value.Y);
				base.Write((double)value.Width);
				base.Write((double)value.Height);
			}			
		}

		public void Write(System.IO.MemoryStream value)
		{
			// Memory streams are stored as a 64bit int that specifies how many bytes 
			// follow representing the raw binary data encapsulated in the stream.
			// The 64bit int is immediately followed by the raw data.
			this.Write((System.Int64)value.Length);
			this.WriteRawData(value);
		}

		public void WriteRawData(System.IO.Stream stream)
		{
			// The whole stream is copied from its start, whatever its current position. The
			// position is restored afterwards, even if the copy throws.
			long save = stream.Position;
			try
			{
				stream.Seek(0L, System.IO.SeekOrigin.Begin);
				stream.CopyTo(this.BaseStream);
			}
			finally
			{
				stream.Position = save;
			}
		}

		public void Write(System.DateTime value)
		{
			// DateTimes are written as a 64 bit int holding the number of
			// milliseconds elapsed since the Unix epoch (UTC).
			DateTime workingValue = value;
			// Local values are converted to UTC first, while Utc and Unspecified values are used
			// as they are. Sub-millisecond ticks are truncated, and the reader returns local time.
			if (value.Kind == DateTimeKind.Local)
			{
				workingValue = value.ToUniversalTime();
			}
			long ticks = (workingValue.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond;
			base.Write(ticks);
		}

		public override void Write(string value)
		{
			// Null is written as an empty string, so it reads back as "" rather than null.
			string writeValue = string.Empty;
			if(value != null)
				writeValue = value;
			
			base.Write(writeValue);
		}
	}
}
