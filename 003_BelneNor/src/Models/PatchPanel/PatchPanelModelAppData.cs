using System.Collections.Generic;
using System.IO;
using BelneNor.Controls;
using CymeNia.UDF;

namespace BelneNor.Models.PatchPanel
{
    /// <summary>
    /// Application data class responsible for saving and loading patch panel information from the UDF.
    /// </summary>
    public class PatchPanelModelAppData : ApplicationData
    {
        /// <summary>
        /// Stored as the first field of every saved block; the reader reads it but never branches
        /// on it.
        /// </summary>
        public const int AppDataSchemeVersion = 1;
        public static readonly Guid TypeId = new("48FAB1A6-A71D-4D56-B625-B05C43CC9661");

        /// <summary>
        /// Order matters: the delete undo item removes entries by list index, so an entry's
        /// position is tied to its label number.
        /// </summary>
        public IList<PatchPanelModel> PatchPanelModels { get; } = new List<PatchPanelModel>();

        public PatchPanelModelAppData() : base(TypeId)
        {
        }

        /// <summary>
        /// Gets a design's patch panel app data.
        /// </summary>
        /// <param name="design">The design to get app data from.</param>
        /// <param name="createIfNotExists">Indicator that signals whether or not app data will be created if no app data exists.</param>
        public static PatchPanelModelAppData GetAppDataInstance(Design design, bool createIfNotExists = false)
        {
            // Returns null when the key is absent or when the stored object is another type.
            PatchPanelModelAppData appData = design.AppData.ContainsKey(TypeId) ? design.AppData[TypeId] as PatchPanelModelAppData : null;

            if (appData == null && createIfNotExists)
            {
                // Goes through the factory so the new instance matches what loading would create
                // for this type ID.
                appData = (PatchPanelModelAppData)new PatchPanelModelAppDataFactory().Create();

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
        public static bool AreBreakingChangesBeingMade(PatchPanelModel originalModel, PatchPanelModel changedModel)
        {
            // Only orientation counts as breaking; separator, distance and port changes keep
            // existing label entities valid.
            return originalModel.IsVertical != changedModel.IsVertical;
        }

        /// <summary>
        /// Field order here must match InitializeFromStream exactly: version, model count, then per
        /// model orientation, separator name, distance, port count and ports.
        /// </summary>
        protected override void SaveToStream(Stream stream, UdfSerializationContext context)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new UdfBinaryWriter(memoryStream))
            {
                writer.Write(AppDataSchemeVersion);

                writer.Write(PatchPanelModels.Count);

                foreach (PatchPanelModel model in PatchPanelModels)
                {
                    writer.Write(model.IsVertical);
                    // The separator is written as its enum name, so renaming an enum member breaks
                    // loading of saved files.
                    writer.Write(model.Separator.ToString());
                    writer.Write(model.Distance);

                    writer.Write(model.PortConfiguration.Count);


                    foreach (var kp in model.PortConfiguration)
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
            using (var memoryStream = new MemoryStream())
            using (var reader = new UdfBinaryReader(memoryStream))
            {
                // Copy data into a MemoryStream so that seek is supported by BinaryReader.
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Read version.
                reader.ReadInt32();

                // Read Patch Panel models.
                var count = reader.ReadInt32();
                // Clearing first keeps a reload from appending onto models already held.
                PatchPanelModels.Clear();

                for (var i = 0; i < count; i++)
                {
                    // Initializer order matches the write order, so the reads consume fields in
                    // the same sequence they were saved.
                    var model = new PatchPanelModel()
                    {
                        IsVertical = reader.ReadBoolean(),
                        Separator = Enum.Parse<PatchPanelSeparatorType>(reader.ReadString()),
                        Distance = reader.ReadDouble()
                    };


                    // Example: two models with three ports each read 4 + 4 + 2 × (1 + separator
                    // string + 8 + 4 + 3 × 8) bytes after the version.
                    var countOfPants = reader.ReadInt32();
                    model.PortConfiguration = new List<double>(countOfPants);

                    for (var j = 0; j < countOfPants; j++)
                    {
                        model.PortConfiguration.Add(reader.ReadDouble());
                    }

                    PatchPanelModels.Add(model);
                }
            }
        }
    }

}
