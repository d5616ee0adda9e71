/*
 * Two keyed collections for grouped list binding: each copies its items once at construction and
 * exposes a Key that cannot be changed afterwards, so a list of them can show one header per
 * group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZENVIVIO.RetailPDA.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
            {
                // Adding through Items fills the underlying list without raising CollectionChanged
                // for each item.
                this.Items.Add(item);
            }

        }
    }

    public class ObservableGroupCollection<S, T> : ObservableCollection<T>
    {
        public ObservableGroupCollection(IGrouping<S, T> group) : base(group)
        {
            this._key = group.Key;
        }


        readonly S _key;
        public S Key
        {
            get
            {
                return _key;
            }
        }
    }

}
