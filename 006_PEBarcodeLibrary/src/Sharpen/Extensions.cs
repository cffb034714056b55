using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sharpen
{
    /// <summary>Java collection and string methods on their .NET counterparts.
    ///     </summary>
    public static class Extensions
    {
        public static bool AddItem<T>(this ICollection<T> collection, T item)
        {
            collection.Add(item);
            return true;
        }

        /// <summary>Inserts the item at the index (Java's List.add(index, element)).
        ///     </summary>
        public static void Add<T>(this IList<T> list, int index, T item)
        {
            list.Insert(index, item);
        }

        public static ICollection<KeyValuePair<TKey, TValue>> EntrySet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return dictionary;
        }

        /// <summary>True when the whole string matches the regular expression.
        ///     </summary>
        public static bool Matches(this string text, string regex)
        {
            return Pattern.Matches(regex, text);
        }

        /// <summary>Copies the elements into <paramref name="array"/> and returns it.
        ///     </summary>
        public static T[] ToArray<T>(this ICollection<T> collection, T[] array)
        {
            return Collections.ToArray(collection, array);
        }
    }
}
