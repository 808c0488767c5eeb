/*
 * Sorts an ObservableCollection in place through Move calls, so observers see moves rather than a
 * rebuilt list.
 */
namespace Seltezo.DataSource.LiveDesign
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public static class ObservableCollectionExtensions
    {

        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> collection, Func<TSource, TKey> keySelector)
        {
            var sortedItemsArray = collection.OrderBy(keySelector).ToArray();

            for (int i = 0; i < sortedItemsArray.Length; i++)
            {
                var item = sortedItemsArray[i];
                // Items before index i are already in sorted order, so each step moves the next
                // item into place.
                collection.Move(collection.IndexOf(item), i);
            }
        }
    }
}
