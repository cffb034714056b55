/*
 * List<T> under Java's ArrayList name, built empty, with a capacity, or copied from a collection.
 */
using System.Collections.Generic;

namespace Sharpen
{
    /// <summary>A resizable list (Java's ArrayList).
    ///     </summary>
    public class AList<T> : List<T>
    {
        public AList()
        {
        }

        public AList(int capacity) : base(capacity)
        {
        }

        public AList(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
