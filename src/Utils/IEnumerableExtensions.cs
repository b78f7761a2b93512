/*
 * Returns the first element whose selector value equals the maximum, which is recomputed for each
 * element tested; an empty sequence throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeZo.Utils
{
    public static class IEnumerableExtensions
    {
        public static TSource FindMax<TSource, TResult>(this IEnumerable<TSource> self, Func<TSource, TResult> selector)
        {
            return self.First(c => selector(c).Equals(self.Max(selector)));
        }
    }
}
