using System;
using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// One section of a UDF file. Its stream holds a 32-bit byte count (the count included) and the
    /// section's data. A load reads every store first and builds the design from them afterwards.
    /// </summary>
    public abstract class StoreBase
    {
        private const int LengthSize = sizeof(int);

        protected StoreBase()
        {
            StoreStream = new MemoryStream();
        }

        public MemoryStream StoreStream { get; private set; }

        /// <summary>
        /// Reads one store from the current position of <paramref name="source"/>.
        /// </summary>
        public void ReadFromStream(Stream source)
        {
            byte[] lengthBytes = ReadExactly(source, LengthSize);
            int length = BitConverter.ToInt32(lengthBytes, 0);
            if (length < LengthSize || (source.CanSeek && length - LengthSize > source.Length - source.Position))
                throw new InvalidFileFormatException("invalid store length");

            var stream = new MemoryStream(length);
            stream.Write(lengthBytes, 0, LengthSize);
            stream.Write(ReadExactly(source, length - LengthSize), 0, length - LengthSize);
            stream.Position = 0;
            StoreStream = stream;
        }

        /// <summary>
        /// Writes the store's part of <paramref name="design"/> into <see cref="StoreStream"/>.
        /// </summary>
        public void WriteToStream(Design design, UdfSerializationContext context)
        {
            var stream = new MemoryStream();
            var writer = new UdfBinaryWriter(stream);
            writer.Write(0);
            WriteStore(writer, design, context);
            writer.Flush();

            stream.Position = 0;
            writer.Write((int)stream.Length);
            writer.Flush();
            stream.Position = 0;
            StoreStream = stream;
        }

        /// <summary>
        /// Builds the store's part of <paramref name="design"/> from what ReadFromStream read.
        /// </summary>
        public void BuildFromStore(UdfSerializationContext context, Design design)
        {
            StoreStream.Position = LengthSize;
            ReadStore(new UdfBinaryReader(StoreStream), context, design);
        }

        protected abstract void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context);

        protected abstract void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design);

        private static byte[] ReadExactly(Stream source, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = source.Read(buffer, offset, count - offset);
                if (read <= 0)
                    throw new InvalidFileFormatException("the file ends inside a store");
                offset += read;
            }

            return buffer;
        }
    }
}
