/*
 * Holds the counters in an ordered collection and copies or streams them one at a time. Clone
 * gives each counter its own memberwise copy. The stream form is a count followed by each
 * counter's fields, so Deserialize must read exactly what Serialize wrote, in the same order.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace CymeNia.UDF.Databinding.SerializedData
{
    /// <summary>
    /// The counters of a sequence, in the order their values are joined.
    /// </summary>
    public class SerializedCounters : Collection<SerializedCounter>, IUdfSerializable
    {
        public SerializedCounters Clone()
        {
            var clone = new SerializedCounters();
            foreach (SerializedCounter counter in this)
                clone.Add(counter.Clone());
            return clone;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Clearing first means a read replaces the counters rather than appending to those
            // already held.
            Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var counter = new SerializedCounter();
                counter.Deserialize(reader, context);
                Add(counter);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Count);
            foreach (SerializedCounter counter in this.ToList())
                counter.Serialize(writer, context);
        }
    }
}
