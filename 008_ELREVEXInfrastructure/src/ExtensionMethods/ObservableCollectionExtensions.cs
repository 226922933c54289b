/*
 * Bulk-edit helpers for ObservableCollection: predicate removal, removal of every copy of an item,
 * and add-if-absent. Each removal goes through coll.Remove, so every removed element raises its
 * own CollectionChanged notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVEX.Infrastructure.ExtensionMethods
{
    public static class ObservableCollectionExtensions
    {
        public static int Remove<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            // Materialised with ToList first, because removing while enumerating the live
            // collection would throw. Duplicate matches are each removed once, e.g. {1,2,2,3} with
            // x == 2 removes two items and returns 2.
            var itemsToRemove = coll.Where(condition).ToList();
            foreach (var itemToRemove in itemsToRemove)
            {
                coll.Remove(itemToRemove);
            }
            return itemsToRemove.Count();
        }

        public static int RemoveAll<T>(this ObservableCollection<T> coll, T item)
        {
            int deleteCounter = 0;
            // Each pass removes only the first equal element, so the loop runs until Contains is
            // false. The count of removals is returned, 0 when absent.
            while (coll.Contains(item))
            {
                coll.Remove(item);
                ++deleteCounter;
            }
            return deleteCounter;
        }

        public static void AddDistinct<T>(this ObservableCollection<T> coll, T item)
        {
            if (!coll.Contains(item))
                coll.Add(item);
        }
    }
}
