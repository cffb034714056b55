/*
 * Provides a MaxBy extension that returns the element with the largest projected key in a single
 * pass, comparing keys with a supplied comparer or with the default comparer for the key type.
 */
using System;
using System.Collections.Generic;

namespace Pipemarkers
{
    public static class Utilities
    {
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            // Uses Comparer<TKey>.Default, so TKey must be comparable or the comparison throws.
            return MaxBy(source, selector, Comparer<TKey>.Default);
        }

        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (selector == null) throw new ArgumentNullException("selector");
            if (comparer == null) throw new ArgumentNullException("comparer");
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                {
                    // An empty sequence has no maximum, so this throws instead of returning a
                    // default element.
                    throw new InvalidOperationException("Sequence contains no elements");
                }
                TSource max = sourceIterator.Current;
                TKey maxKey = selector(max);
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    // The strict > 0 keeps the earliest element on ties: keys 3, 5, 5 return the
                    // first element with key 5. The selector runs exactly once per element.
                    if (comparer.Compare(candidateProjected, maxKey) > 0)
                    {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }
                return max;
            }
        }
    }
}
