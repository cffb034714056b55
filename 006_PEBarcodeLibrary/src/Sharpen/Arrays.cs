using System.Collections.Generic;

namespace Sharpen
{
    public static class Arrays
    {
        /// <summary>A list holding the given elements, in their order.
        ///     </summary>
        public static IList<T> AsList<T>(params T[] array)
        {
            return new AList<T>(array);
        }
    }
}
