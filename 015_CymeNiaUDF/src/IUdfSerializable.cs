namespace CymeNia.UDF
{
    /// <summary>
    /// This interface is used to provide custom serialization for each object in the object model.
    /// This can be used both where binary serialization is used, and also where XML serialization
    /// and custom serialization contexts are used to limit the serialized data to what is necessary
    /// or appropriate in the specific context.
    /// </summary>
    public interface IUdfSerializable
    {
        /// <summary>
        /// Call this to deserialize an instance of a class that implements the IUdfSerializable interface.
        /// </summary>
        /// <param name="reader">Data reader from which the object graph will be read.</param>
        /// <param name="context">Contextual information for the serialization.</param>
        void Deserialize(UdfBinaryReader reader, UdfSerializationContext context);

        /// <summary>
        /// Call this to serialize an instance of a class that implements the IUdfSerializable interface.
        /// </summary>
        /// <param name="writer">Data writer to write data out to.</param>
        /// <param name="context">Contextual information for the serialization.</param>
        void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);
    }
}
