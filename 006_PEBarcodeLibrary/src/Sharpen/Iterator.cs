using System.Linq;

namespace Sharpen
{
    /// <summary>Iterates over a sequence of elements.
    ///     </summary>
    public interface Iterator
    {
        /// <returns>
        /// 
        /// <see langword="true"/>
        /// 
        /// if and only if this iterator has at least one more
        /// element to provide
        /// </returns>
        bool HasNext();

        /// <returns>
        /// the next element in this iterator
        /// </returns>
        object Next();

        /// <summary>Removes the last element that has been returned by <code>Next()</code> from this iterator.
        ///     </summary>
        void Remove();
    }
}
