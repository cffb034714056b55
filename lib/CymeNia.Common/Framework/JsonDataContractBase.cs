using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using CymeNia.Logging;

namespace CymeNia.Common.Framework;

/// <summary>
/// Base of the data contracts that travel as JSON (PICL messages, print job headers): turns a
/// contract into UTF-8 JSON bytes and back with the data contract JSON serializer, so the
/// [DataMember] attributes of the derived class decide what is written.
/// </summary>
[DataContract]
public abstract class JsonDataContractBase<T>
{
    /// <summary>
    /// A PICL packet starts with a 16-byte identifier and a 4-byte payload length.
    /// </summary>
    private const int PacketHeaderLength = 20;

    /// <summary>
    /// Writes <paramref name="contract"/> as JSON.
    /// </summary>
    public static byte[] SerializeToJson(T contract)
    {
        var serializer = new DataContractJsonSerializer(typeof(T));
        using (var stream = new MemoryStream())
        {
            serializer.WriteObject(stream, contract);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Reads a contract from JSON bytes. With <paramref name="stripHeader"/> the bytes are a whole
    /// packet and the JSON starts after its 20-byte header. Bytes that do not hold a readable
    /// contract give the default value (null), and the failure is logged.
    /// </summary>
    public static T DeserializeFromJson(byte[] bytes, bool stripHeader = false)
    {
        var offset = stripHeader ? PacketHeaderLength : 0;
        try
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Warn(typeof(JsonDataContractBase<T>), $"Could not read {typeof(T).Name} from JSON: {ex.Message}");
            return default(T);
        }
    }
}
