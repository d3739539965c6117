/*
 * LINQ-style helpers: a lazy filter that drops null items, and an AddRange for any ICollection.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sollavo
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(item => item != null);
        }

        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Items go in one at a time through Add, so the collection's own rules on
                // duplicates apply.
                target.Add(item);
            }
        }
    }
}
