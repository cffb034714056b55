using System;

namespace CymeNia.UDF
{
    /// <summary>
    /// The data other modules keep with the design, each item made by the factory registered for
    /// its id.
    /// </summary>
    public class AppDataStore : StoreBase
    {
        protected override void WriteStore(UdfBinaryWriter writer, Design design, UdfSerializationContext context)
        {
            writer.Write(design.AppData.Count);
            foreach (ApplicationData data in design.AppData.Values)
            {
                writer.Write(data.ID);
                data.Serialize(writer, context);
            }
        }

        protected override void ReadStore(UdfBinaryReader reader, UdfSerializationContext context, Design design)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ApplicationData data = ApplicationData.CreateInstance(reader.ReadGuid());
                data.Deserialize(reader, context);
                design.AppData[data.ID] = data;
            }
        }
    }
}
