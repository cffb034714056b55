using System.Collections.Generic;

namespace Sharpen
{
    public static class Collections
    {
        /// <summary>Adds every element of <paramref name="elements"/> to <paramref name="target"/>.
        ///     </summary>
        /// <returns>True when the target changed.</returns>
        public static bool AddAll<T>(ICollection<T> target, IEnumerable<T> elements)
        {
            bool changed = false;
            foreach (T element in elements)
            {
                target.Add(element);
                changed = true;
            }
            return changed;
        }

        /// <summary>Copies the elements into <paramref name="array"/>, which must be large enough, and
        ///     returns it.
        ///     </summary>
        public static T[] ToArray<T>(ICollection<T> collection, T[] array)
        {
            collection.CopyTo(array, 0);
            return array;
        }
    }
}
