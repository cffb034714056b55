using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// The design's own data: the schema version the file was written in (the first field, which
    /// the readers of the other stores go by) and the thumbnail.
    /// </summary>
    public class DesignStore : StoreBase
    {
        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            context.UdfSchemaVersion = Design.UdfSchemaVersion;
            writer.Write(Design.UdfSchemaVersion);
            writer.Write(design.ThumbnailView ?? new MemoryStream());
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            context.UdfSchemaVersion = reader.ReadInt32();
            MemoryStream thumbnail = reader.ReadMemoryStream();
            design.ThumbnailView = thumbnail.Length > 0 ? thumbnail : null;
        }
    }
}
