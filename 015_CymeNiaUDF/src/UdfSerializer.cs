/*
 * Reads and writes a design as a binary file: a header, then a file index and a run of stores. The
 * header is a marker string, an Int32 entry count and that many key/value string pairs. Writing
 * emits the design, region, label, page-properties, object and app-data stores. Reading also
 * accepts group, wiremark, label-info and data stores that are never written. Reading parses every
 * store's bytes first and builds the Design afterwards, all through one UdfSerializationContext.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using SharedCommonUtilities;
using CymeNia.UDF.Obsolete;
using CymeNia.UDF.Obsolete.DataStore;

namespace CymeNia.UDF
{
    public class UdfSerializer : IUdfSerializer
    {
        /// <summary>
        /// These are static, so every instance shares them. The first two must be set before
        /// reading any file whose index lists a label-info or data store, or Deserialize throws.
        /// </summary>
        public static IDataStoreFactory ObsoleteDataStoreFactory { get; set; }
        public static ISubWizardStoreFactory ObsoleteSubWizardStoreFactory { get; set; }
        public static IDataStoreLegacyConverter DataStoreLegacyConverter { get; set; }

        private const string MARKER_STRING = "brcudf2bin";

		/// <summary>
		/// Starts reading at the stream's current position, which must be just past the header, as
		/// GetHeaderData or the overload taking headerData leaves it.
		/// </summary>
		public Design Deserialize(Stream serializationStream)
		{
            UdfBinaryReader reader = new UdfBinaryReader(serializationStream);

            UdfSerializationContext context = new UdfSerializationContext();

            // The index is built using the stream position right after it. A zero GroupStore,
            // WiremarkStore, LabelInfoFor110BlockStore or DataStore entry later means that store
            // is absent and is not read.
            context.FileIndex.ReadFromStream(serializationStream);
            context.FileIndex.BuildFromStore((uint)serializationStream.Position);

            Design design = new Design();

            // The design store is built immediately, before any other store is read; the remaining
            // stores are only read here and are built once all their bytes are in.
            context.DesignStore.ReadFromStream(serializationStream);
            context.DesignStore.BuildFromStore(context, design);
            context.RegionStore.ReadFromStream(serializationStream);
            context.LabelStore.ReadFromStream(serializationStream);

            GroupStore groupStore = null;
            // The stores are read back to back from the current position with no seek between
            // them, so this order must match the order in which the stores appear in the file.
            if (context.FileIndex.GroupStore != 0)
            {
                groupStore = new GroupStore();
                groupStore.ReadFromStream(serializationStream);
            }
            WiremarkStore wiremarkStore = null;
            if (context.FileIndex.WiremarkStore != 0)
            {
                wiremarkStore = new WiremarkStore();
                wiremarkStore.ReadFromStream(serializationStream);
            }

            context.PagePropertiesStore.ReadFromStream(serializationStream);

            StoreBase labelInfoStore = null;
            if (context.FileIndex.LabelInfoFor110BlockStore != 0)
            {
                if (ObsoleteSubWizardStoreFactory == null)
                    throw new Exception("You must initialize the property ObsoleteSubWizardStoreFactory before deserializing a file with legacy data.");

                labelInfoStore = ObsoleteSubWizardStoreFactory.Create();
                labelInfoStore.ReadFromStream(serializationStream);
            }

            context.ObjectStore.ReadFromStream(serializationStream);

            StoreBase dataStore = null;
            if (context.FileIndex.DataStore != 0)
            {
                if (ObsoleteDataStoreFactory == null)
                    throw new Exception("You must initialize the property ObsoleteDataStoreFactory before deserializing a file with legacy data.");

                dataStore = ObsoleteDataStoreFactory.Create();
                dataStore.ReadFromStream(serializationStream);
            }

            // The app-data store is read, and later built, only when the context's schema version
            // is at least 38.
            if (context.UdfSchemaVersion >= 38)
            {
                context.AppDataStore.ReadFromStream(serializationStream);
            }

            context.RegionStore.BuildFromStore(context, design);
            context.LabelStore.BuildFromStore(context, design);
            context.ObjectStore.BuildFromStore(context, design);

            if (context.UdfSchemaVersion >= 38)
                context.AppDataStore.BuildFromStore(context, design);

            // Group and wiremark data from the file are converted per region by GroupHelper, after
            // the region, label and object stores have been built.
            if (groupStore != null)
            {
                groupStore.BuildFromStore(context, design);
                foreach (KeyValuePair<Region, List<Group>> kvp in groupStore.RegionToGroupMap)
                {
                    Region region = kvp.Key;
                    GroupHelper.ConvertGroups(kvp.Value, region);
                }
            }

            if (wiremarkStore != null)
            {
                wiremarkStore.BuildFromStore(context, design);
                foreach (KeyValuePair<Region, Dictionary<int, WiremarkInfoCollection>> kvp1 in wiremarkStore.RegionToWiremarkInfoMap)
                {
                    Region region = kvp1.Key;
                    foreach (KeyValuePair<int, WiremarkInfoCollection> kvp2 in kvp1.Value)
                    {
                        GroupHelper.ConvertWiremarkInfo(kvp2.Value, region, kvp2.Key);
                    }
                }
            }

            context.PagePropertiesStore.BuildFromStore(context, design);

            if (labelInfoStore != null)
            {
                labelInfoStore.BuildFromStore(context, design);
            }

            if (dataStore != null)
            {
                dataStore.BuildFromStore(context, design);
                DataStoreLegacyConverter.Convert(dataStore, design);
            }
            
            // If any callback is still waiting for an entity ID that never arrived, the file is
            // rejected before PostLoad runs.
            if (!context.AreAllCallbacksHandled) throw new InvalidFileFormatException();

            design.PostLoad();
            
			return design;
		}

		/// <summary>
		/// GetHeaderData rewinds to offset zero and leaves the stream just past the header, which
		/// is where the other overload expects to begin.
		/// </summary>
		public Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData)
		{
			headerData = this.GetHeaderData(serializationStream);
			return this.Deserialize(serializationStream);
		}

		/// <summary>
		/// Writes only the body, starting at the stream's current position. Each store first fills
		/// its own stream, and the file index is written last, given that starting position and the
		/// context holding the filled stores. The streams are then rewound and copied out index
		/// first, in the order Deserialize reads them, so any change to this list must match the
		/// read sequence.
		/// </summary>
		public void Serialize(Stream serializationStream, Design design)
		{
            UdfSerializationContext context = new UdfSerializationContext();

            context.DesignStore.WriteToStream(design, context);
            context.RegionStore.WriteToStream(design, context);
            context.LabelStore.WriteToStream(design, context);
            context.ObjectStore.WriteToStream(design, context);
            context.PagePropertiesStore.WriteToStream(design, context);
            context.AppDataStore.WriteToStream(design, context);
            context.FileIndex.WriteToStream(serializationStream.Position, context);

            Stream[] streams = new Stream[7] {
                context.FileIndex.StoreStream, 
                context.DesignStore.StoreStream,  
                context.RegionStore.StoreStream, 
                context.LabelStore.StoreStream,
                context.PagePropertiesStore.StoreStream,
                context.ObjectStore.StoreStream,
                context.AppDataStore.StoreStream};

            foreach (Stream s in streams)
            {
                s.Seek(0, SeekOrigin.Begin);
                s.CopyTo(serializationStream);
            }
		}

		/// <summary>
		/// Serializes to the given stream with the specified header.
		/// </summary>
		public void Serialize(Stream serializationStream, Design design, Dictionary<string, string> headerData)
		{
			// The header always starts at offset zero. The inner Serialize call then begins right
			// after the header, so the position it hands to the file index already accounts for
			// the header.
			UdfBinaryWriter writer = new UdfBinaryWriter(serializationStream);
			writer.Seek(0, SeekOrigin.Begin);
			writer.Write(MARKER_STRING);
			SaveHeader(writer, headerData);

			Serialize(serializationStream, design);
		}

		/// <summary>
		/// Skips the header, reads the file index, seeks to the design store's offset taken from
		/// the index, and builds a Design from that store alone; regions, labels and objects are
		/// not loaded.
		/// </summary>
		public Design GetDesignThumbnail(Stream serializationStream)
		{
			serializationStream.Seek(0, SeekOrigin.Begin);

			GetHeaderData(serializationStream);

			UdfBinaryReader reader = new UdfBinaryReader(serializationStream);

			UdfSerializationContext context = new UdfSerializationContext();

			context.FileIndex.ReadFromStream(serializationStream);
			context.FileIndex.BuildFromStore((uint)serializationStream.Position);

			serializationStream.Position = context.FileIndex.DesignStore;
			context.DesignStore.ReadFromStream(serializationStream);

			Design design = new Design();
			context.DesignStore.BuildFromStore(context, design);

			return design;
		}

        /// <summary>
        /// Writes an Int32 count, then each key and value as length-prefixed strings. A null
        /// dictionary writes a count of 0, and a null or empty value is written as an empty string,
        /// so {Title: ""} writes 1, "Title", "".
        /// </summary>
        private void SaveHeader(BinaryWriter writer, Dictionary<string, string> headerData)
        {
            if (headerData == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(headerData.Count);

                foreach (KeyValuePair<string, string> item in headerData)
                {
                    writer.Write(item.Key);
                    if (!String.IsNullOrEmpty(item.Value))
                        writer.Write(item.Value);
                    else
                        writer.Write(String.Empty);
                }
            }
        }

		/// <summary>
		/// Always rewinds to offset zero and throws InvalidFileFormatException when the first
		/// string is not the marker. A count of zero or less gives an empty dictionary, and a
		/// repeated key throws from Dictionary.Add.
		/// </summary>
		public Dictionary<string, string> GetHeaderData(Stream serializationStream)
		{
			serializationStream.Seek(0, SeekOrigin.Begin);

			BinaryReader reader = new BinaryReader(serializationStream);
			string UDFSign = reader.ReadString();
			if (string.CompareOrdinal(UDFSign, MARKER_STRING) != 0)
			{
				throw new InvalidFileFormatException();
			}

			Dictionary<string, string> AllHeaderData = new Dictionary<string, string>();

			int itemCount = reader.ReadInt32();
			if (itemCount > 0)
			{
				for (int i = 0; i < itemCount; i++)
				{
					string keyValue = reader.ReadString();
					string itmeValue = reader.ReadString();
					AllHeaderData.Add(keyValue, itmeValue);
				}

			}

			return AllHeaderData;
		}


        /// <summary>
        /// Reads past the header and the file index and loads the raw design store without building
        /// a design. It then returns the Int32 stored at byte 4 of that store's stream as the
        /// schema version.
        /// </summary>
        public int GetFileUDFSchemaVersion(Stream source)
        {
            Dictionary<string, string> headerData = this.GetHeaderData(source);

            UdfSerializationContext context = new UdfSerializationContext();

            context.FileIndex.ReadFromStream(source);
            context.FileIndex.BuildFromStore((uint)source.Position);

            context.DesignStore.ReadFromStream(source);
            
            UdfBinaryReader reader = new UdfBinaryReader(context.DesignStore.StoreStream);

            context.DesignStore.StoreStream.Seek(4, SeekOrigin.Begin);
            int versionNumber = reader.ReadInt32();
            
            return versionNumber;
        }

		/// <summary>
		/// Merges updateItems into the existing header, adding new keys and replacing the values of
		/// existing ones, then writes the marker and the merged header into a new MemoryStream. The
		/// rest of source, from just past the old header, is copied after it. The returned stream
		/// is left positioned at its end, so callers must rewind it before reading.
		/// </summary>
		public System.IO.Stream UpdateHeaderData(Stream source, Dictionary<string, string> updateItems)
		{
			var allHeaderData = this.GetHeaderData(source);

			foreach (KeyValuePair<string, string> item in updateItems)
			{
				if (allHeaderData.ContainsKey(item.Key))
				{
					allHeaderData[item.Key] = item.Value;
				}
				else
				{
					allHeaderData.Add(item.Key, item.Value);
				}
			}

			MemoryStream memoryStreamWithHeaderData = new MemoryStream();
			UdfBinaryWriter writer = new UdfBinaryWriter(memoryStreamWithHeaderData);
			writer.Seek(0, SeekOrigin.Begin);
			writer.Write(MARKER_STRING);
			SaveHeader(writer, allHeaderData);
			source.CopyTo(memoryStreamWithHeaderData);

			return memoryStreamWithHeaderData;
		}
        
    }
}
