using System.Collections.Generic;
using System.IO;

namespace CymeNia.UDF
{
    /// <summary>
    /// This interface defines a common manners of usage for serializer classes.
    /// </summary>
    public interface IUdfSerializer
    {
        /// <summary>
        /// Call this to read the header data from a serialized design. If the serialized data isn't a
        /// design, null will be returned. This is useful for plugins that want to be able to load files
        /// and verify that they are designs to use them.
        /// </summary>
        /// <param name="serializationStream">Stream to read from</param>
        Dictionary<string, string> GetHeaderData(Stream serializationStream);

        /// <summary>
        /// Call this to deserialize a design from a stream.
        /// </summary>
        /// <param name="serializationStream">Stream to read from</param>
        /// <param name="headerData">Outputs the design header</param>
        Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData);
    }
}
