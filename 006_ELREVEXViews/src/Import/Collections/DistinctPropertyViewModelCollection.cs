/*
 * Keeps a bindable list of property entries where AddDistinct and InsertDistinct drop any item
 * that PropertyInfoViewModelComparer finds already present; plain Add, Insert and collection
 * initialisers skip that check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELREVEX.Views.Import.Properties;

namespace ELREVEX.Views.Import.Collections
{
    public class DistinctPropertyViewModelCollection : ObservableCollection<PropInfoVM>
    {
        public DistinctPropertyViewModelCollection() { }

        /// <summary>
        /// Copies the given entries into a new list and throws on a null sequence.
        /// </summary>
        public DistinctPropertyViewModelCollection(IEnumerable<PropInfoVM> collection)
                : base(new List<PropInfoVM>(collection ?? throw new ArgumentNullException(nameof(collection))))
        { }

        public void AddDistinct(PropInfoVM item)
        {
            if (item == null)
            {
                return;
            }

            // Each call scans the whole list with a fresh comparer, so every add is linear in the
            // list's length.
            if (this.Contains(item, new PropertyInfoViewModelComparer()))
            {
                return;
            }

            Add(item);
        }

        public void InsertDistinct(int index, PropInfoVM item)
        {
            if (this.Contains(item, new PropertyInfoViewModelComparer()))
            {
                return;
            }

            Insert(index, item);
        }
    }
}
