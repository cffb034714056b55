using System;
using System.Collections.Generic;
namespace Pipemarkers.ClpStandard
{
    /// <summary>
    /// A helper class for Linq operations not yet present in .Net 3.0 ( like Max / Min based on selector ) 
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns the maximum value in a generic sequence. 
        /// </summary>
        public static TSource MaxBy<TSource, TKey>( this IEnumerable<TSource> source, Func<TSource, TKey> selector )
        {
            return MaxBy( source, selector, Comparer<TKey>.Default );
        }

        /// <summary>
        /// Returns the maximum value in a generic sequence. 
        /// </summary>
        public static TSource MaxBy<TSource, TKey>( this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer )
        {
            // Arguments are checked before the sequence is enumerated.
            if ( source == null ) throw new ArgumentNullException( "source" );
            if ( selector == null ) throw new ArgumentNullException( "selector" );
            if ( comparer == null ) throw new ArgumentNullException( "comparer" );
            using ( var sourceIterator = source.GetEnumerator() )
            {
                // An empty sequence throws instead of returning default(TSource).
                if ( !sourceIterator.MoveNext() )
                {
                    throw new InvalidOperationException( "Sequence contains no elements" );
                }
                var max = sourceIterator.Current;
                var maxKey = selector( max );
                while ( sourceIterator.MoveNext() )
                {
                    var candidate = sourceIterator.Current;
                    var candidateProjected = selector( candidate );
                    // A strict greater-than means that among equal maximum keys the first one
                    // encountered is returned. The selector is called exactly once per element.
                    if ( comparer.Compare( candidateProjected, maxKey ) > 0 )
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
