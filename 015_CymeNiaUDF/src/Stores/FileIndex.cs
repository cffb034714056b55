using System;
using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// The table at the start of a UDF file (after the header) that tells where each store begins.
    /// It holds a count and one offset per store, counted from the start of the index, so the file
    /// still reads when the header in front of it changes size. A store that is not in the file has
    /// offset 0. After BuildFromStore the offsets are positions in the stream.
    /// </summary>
    public class FileIndex
    {
        private const int EntryCount = 10;
        private const uint Size = sizeof(int) + EntryCount * sizeof(uint);

        public FileIndex()
        {
            StoreStream = new MemoryStream();
        }

        public MemoryStream StoreStream { get; private set; }

        public uint DesignStore { get; private set; }
        public uint RegionStore { get; private set; }
        public uint LabelStore { get; private set; }
        public uint GroupStore { get; private set; }
        public uint WiremarkStore { get; private set; }
        public uint PagePropertiesStore { get; private set; }
        public uint LabelInfoFor110BlockStore { get; private set; }
        public uint ObjectStore { get; private set; }
        public uint DataStore { get; private set; }
        public uint AppDataStore { get; private set; }

        public void ReadFromStream(Stream source)
        {
            var reader = new BinaryReader(source);
            int count = reader.ReadInt32();
            if (count != EntryCount)
                throw new InvalidFileFormatException("invalid file index");

            uint[] offsets = new uint[EntryCount];
            for (int i = 0; i < EntryCount; i++)
                offsets[i] = reader.ReadUInt32();
            SetOffsets(offsets);

            StoreStream = new MemoryStream();
            var writer = new BinaryWriter(StoreStream);
            writer.Write(count);
            foreach (uint offset in offsets)
                writer.Write(offset);
            writer.Flush();
            StoreStream.Position = 0;
        }

        /// <summary>
        /// Turns the offsets into stream positions, given the position just after the index.
        /// </summary>
        public void BuildFromStore(uint positionAfterIndex)
        {
            uint indexStart = positionAfterIndex - Size;
            uint[] offsets = GetOffsets();
            for (int i = 0; i < EntryCount; i++)
            {
                if (offsets[i] != 0)
                    offsets[i] += indexStart;
            }
            SetOffsets(offsets);
        }

        /// <summary>
        /// Writes the index for the stores of <paramref name="context"/>, which follow it in the
        /// order design, region, label, page properties, object, app data. The offsets are kept as
        /// positions in the stream the index is written to at <paramref name="indexPosition"/>.
        /// </summary>
        public void WriteToStream(long indexPosition, UdfSerializationContext context)
        {
            uint offset = Size;
            uint Next(StoreBase store)
            {
                uint start = offset;
                offset += (uint)store.StoreStream.Length;
                return start;
            }

            uint[] offsets = new uint[EntryCount];
            offsets[0] = Next(context.DesignStore);
            offsets[1] = Next(context.RegionStore);
            offsets[2] = Next(context.LabelStore);
            offsets[5] = Next(context.PagePropertiesStore);
            offsets[7] = Next(context.ObjectStore);
            offsets[9] = Next(context.AppDataStore);

            StoreStream = new MemoryStream();
            var writer = new BinaryWriter(StoreStream);
            writer.Write(EntryCount);
            foreach (uint entry in offsets)
                writer.Write(entry);
            writer.Flush();
            StoreStream.Position = 0;

            SetOffsets(offsets);
            BuildFromStore((uint)indexPosition + Size);
        }

        private uint[] GetOffsets()
        {
            return new[] { DesignStore, RegionStore, LabelStore, GroupStore, WiremarkStore, PagePropertiesStore,
                           LabelInfoFor110BlockStore, ObjectStore, DataStore, AppDataStore };
        }

        private void SetOffsets(uint[] offsets)
        {
            DesignStore = offsets[0];
            RegionStore = offsets[1];
            LabelStore = offsets[2];
            GroupStore = offsets[3];
            WiremarkStore = offsets[4];
            PagePropertiesStore = offsets[5];
            LabelInfoFor110BlockStore = offsets[6];
            ObjectStore = offsets[7];
            DataStore = offsets[8];
            AppDataStore = offsets[9];
        }
    }
}
