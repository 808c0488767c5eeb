/*
 * Drops elements whose selector id repeats an earlier element's id, either into a new list or in
 * place, keeping the first element with each id and the original order.
 */
using System;
using System.Collections.Generic;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Deduplicate <see cref="int"/> identifier collections without
    /// changing the order of surviving elements.
    /// </summary>
    public static class CollectionDedup
    {
        public static List<T>DistinctByIdKeepingOrder<T>(
            this IEnumerable<T> items,
            Func<T, int> idSelector)
        {
            var result = new List<T>();
            if (items == null)
                return result;
            var seen = new HashSet<int>();
            foreach (var item in items) {
                // Null elements are all kept and never passed to the selector.
                if (item == null) {
                    result.Add(item);
                    continue;
                }

                // HashSet.Add returns false for an id already seen, so for ids 5, 3, 5 only the
                // first two items survive.
                if (seen.Add(idSelector(item)))
                    result.Add(item);
            }

            return result;
        }

        public static bool RemoveDuplicatesByIdInPlace<T>(
            this IList<T> list,
            Func<T, int> idSelector)
        {
            if (list == null)
                return false;
            var seen = new HashSet<int>();
            var changed = false;
            var i = 0;
            while (i < list.Count) {
                var item = list[i];
                if (item == null || seen.Add(idSelector(item))) {
                    i++;
                    continue;
                }

                // The index is not advanced after a removal, because the next element shifts down
                // into slot i.
                list.RemoveAt(i);
                changed = true;
            }

            return changed;
        }
    }
}
