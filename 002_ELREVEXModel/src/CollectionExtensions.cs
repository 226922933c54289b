using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ELREVEX.Model
{
    /// <summary>
    /// AddRange for the model's observable collections (survey list, targets, series lists); items
    /// are added one by one, so each raises its own change notification.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
