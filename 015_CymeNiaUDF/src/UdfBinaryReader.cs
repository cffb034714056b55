using System;
using System.IO;
using System.Drawing;

namespace CymeNia.UDF
{
	/// <summary>
	/// Reader counterpart of UdfBinaryWriter. Each Read method must consume exactly the bytes its
	/// matching Write produced, in the same order.
	/// </summary>
	public class UdfBinaryReader : BinaryReader
	{
		public UdfBinaryReader(System.IO.Stream stream) : base(stream)
		{
		}


		public System.Guid ReadGuid()
		{
			byte length = 0;
			byte[] buffer = null;
			System.Guid guid = System.Guid.Empty;

			// The GUID is prefixed by a one-byte length. The Guid constructor accepts only a
			// 16-byte array, so any other length throws.
			length = ReadByte();
			buffer = ReadBytes(length);
			guid = new System.Guid(buffer);

			return guid;
		}

		public Color ReadColor()
		{
			// C# evaluates arguments left to right, so the bytes are consumed as A, R, G, B,
			// matching the order the writer uses.
			Color color = Color.FromArgb(ReadByte(),ReadByte(),ReadByte(),ReadByte());
			
			return color;
		}

		public PointF ReadPoint()
		{
			// A point is always represented in UDF as a set of doubles

			PointF point = new PointF();

			point.X = (float)ReadDouble();
			point.Y = (float)ReadDouble();

			return point;
		}

		public RectangleF ReadRect()
		{
			// A rectangle can be stored as either an empty structure, or as the
			// rectangle

			RectangleF rect = RectangleF.Empty;
			// The flag is true for an empty rectangle. In that case no coordinates follow and
			// RectangleF.Empty is returned.
			bool empty = ReadBoolean();

			if(!empty)
			{
				rect = new RectangleF();
				rect.X = (float)ReadDouble();
				rect.Y = (float)ReadDouble();
				rect.Width = (float)ReadDouble();
				rect.Height = (float)ReadDouble();
			}

			return rect;
		}

		public System.IO.MemoryStream ReadMemoryStream()
		{
			long length = base.ReadInt64();

			// If the length stored in the file is 0, then this is an empty stream,
			// so we'll return a memoryStream that has nothing in it
			if(length == 0)
				return new MemoryStream();

			// Normally, we would read the bytes from the stream using the ReadBytes
			// method of the reader, since this is a simple memory stream.  However,
			// in special cases the stream we're reading from is the UDF buffer, 
			// which has been "opened" using an offset to a child table.  In this
			// case, we don't have a stream that we can call ReadBytes on...
			if(length < 0 || (this.BaseStream.CanSeek && length > this.BaseStream.Length - this.BaseStream.Position))
			{
				throw new System.ArgumentException("invalid UDF length");
			}

			// The copy runs in chunks of at most 81920 bytes, so a large stored length never
			// allocates one huge buffer.
			MemoryStream memStream = new MemoryStream();
			byte[] buffer = new byte[(int)Math.Min(length, 81920L)];
			long remaining = length;

			while(remaining > 0)
			{
				int bytesRead = this.BaseStream.Read(buffer, 0, (int)Math.Min(remaining, (long)buffer.Length));

				// A zero-byte read means the stream ended before the stated length was reached.
				if(bytesRead <= 0)
				{
					throw new System.ArgumentException("invalid UDF length");
				}

				memStream.Write(buffer, 0, bytesRead);
				remaining -= bytesRead;
			}

			// The stream is rewound so callers read from the start.
			memStream.Seek(0, SeekOrigin.Begin);

			return memStream;
		}

		public System.DateTime ReadBinaryDateTime()
		{
			// Reads the DateTime.ToBinary form, which keeps the Kind, unlike ReadDateTime.
			DateTime bd =  DateTime.FromBinary(this.ReadInt64());
			return bd;
		}

		public System.DateTime ReadDateTime()
		{
			long tmp = this.ReadInt64();
			// The stored value is milliseconds since the Unix epoch, and 621355968000000000 is
			// that epoch in ticks. Example: 1000 gives 1970-01-01 00:00:01 UTC before conversion
			// to local time.
			long a = tmp * TimeSpan.TicksPerMillisecond+621355968000000000;
			DateTime utcDateTime = new DateTime(a, DateTimeKind.Utc);
			DateTime localDt = utcDateTime.ToLocalTime();
			return localDt;
		}
	}
}
