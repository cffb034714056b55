using System.Collections.Generic;
using System.IO;
using BelneNor.Controls;
using CymeNia.UDF;

namespace BelneNor.Models.BreakerBox
{
    /// <summary>
    /// Application data class responsible for saving and loading breaker box information from the UDF.
    /// </summary>
    public class BreakerBoxModelAppData : ApplicationData
    {
        /// <summary>
        /// Stored as the first field of every saved block; the reader reads it but never branches
        /// on it.
        /// </summary>
        public const int AppDataSchemeVersion = 1;
        public static readonly Guid TypeId = new("2A0E8E0A-D6C3-4648-92BA-774A29292E7B");
        /// <summary>
        /// Order matters for callers that match entries to labels by position.
        /// </summary>
        public IList<BreakerBoxModel> BreakerBoxModels { get; } = new List<BreakerBoxModel>();

        public BreakerBoxModelAppData() : base(TypeId)
        {
        }

        /// <summary>
        /// Gets a design's breaker box app data.
        /// </summary>
        /// <param name="design">The design to get app data from.</param>
        /// <param name="createIfNotExists">Indicator that signals whether or not app data will be created if no app data exists.</param>
        public static BreakerBoxModelAppData GetAppDataInstance(Design design, bool createIfNotExists = false)
        {
            // Returns null when the key is absent or when the stored object is another type.
            BreakerBoxModelAppData appData = design.AppData.ContainsKey(TypeId) ? design.AppData[TypeId] as BreakerBoxModelAppData : null;

            if (appData == null && createIfNotExists)
            {
                appData = (BreakerBoxModelAppData)new BreakerBoxModelAppDataFactory().Create();

                // Registering in the design means the next call returns this same instance instead
                // of creating another.
                design.AppData.Add(TypeId, appData);
            }

            return appData;
        }

        /// <summary>
        /// Checks for changes that would invalidate exisiting label entity data.
        /// </summary>
        /// <param name="originalModel">The original model.</param>
        /// <param name="changedModel">The changed model to check against the original model.</param>
        public static bool AreBreakingChangesBeingMade(BreakerBoxModel originalModel, BreakerBoxModel changedModel)
        {
            // Only orientation counts as breaking; separator, width and pole changes keep label
            // entities valid.
            return originalModel.IsVertical != changedModel.IsVertical;
        }

        /// <summary>
        /// Field order must match InitializeFromStream: version, model count, then per model
        /// orientation, separator name, width, pole count and poles.
        /// </summary>
        protected override void SaveToStream(Stream stream, UdfSerializationContext context)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new UdfBinaryWriter(memoryStream))
            {
                writer.Write(AppDataSchemeVersion);

                writer.Write(BreakerBoxModels.Count);

                foreach (BreakerBoxModel model in BreakerBoxModels)
                {
                    writer.Write(model.IsVertical);
                    // The separator is written as its enum name, so renaming a member breaks
                    // loading of saved files.
                    writer.Write(model.Separator.ToString());
                    writer.Write(model.BreakerWidth);
                    writer.Write(model.PoleConfiguration.Count);

                    foreach (var kp in model.PoleConfiguration)
                    {
                        writer.Write(kp);
                    }
                }

                // Rewind before copying, otherwise CopyTo starts at the end and writes nothing.
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.CopyTo(stream);
            }
        }

        protected override void InitializeFromStream(Stream stream, UdfSerializationContext context)
        {
            using var memoryStream = new MemoryStream();
            using var reader = new UdfBinaryReader(memoryStream);
            // Copy data into a MemoryStream so that seek is supported by BinaryReader.
            stream.CopyTo(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);

                // Read version.
                reader.ReadInt32();

                // Read Breaker box models.
                var count = reader.ReadInt32();
                // Clearing first keeps a reload from appending onto models already held.
                BreakerBoxModels.Clear();

                for (var i = 0; i < count; i++)
                {
                    // Initializer order matches the write order, so the reads consume fields in
                    // the same sequence.
                    var model = new BreakerBoxModel()
                    {
                        IsVertical = reader.ReadBoolean(),
                        Separator = Enum.Parse<BreakerSeparatorType>(reader.ReadString()),
                        BreakerWidth = reader.ReadDouble()
                    };


                    var countOfPants = reader.ReadInt32();
                    // An unknown separator name makes Enum.Parse throw and stops the whole load.
                    model.PoleConfiguration = new List<double>(countOfPants);

                    for (var j = 0; j < countOfPants; j++)
                    {
                        model.PoleConfiguration.Add(reader.ReadDouble());
                    }

                    BreakerBoxModels.Add(model);
                }
        }
    }

}
