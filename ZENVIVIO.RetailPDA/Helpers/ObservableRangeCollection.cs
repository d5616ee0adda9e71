/*
 * ReplaceRange refills the protected Items list directly, which raises no events, then raises
 * Count, the indexer change and a single Reset. A bound list therefore redraws once instead of
 * once per item. An empty collection leaves the list empty and raises the same three
 * notifications.
 */
namespace ZENVIVIO.RetailPDA.Helpers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    // an ObservableCollection whose whole content can be replaced with one change notification
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            this.Items.Clear();
            foreach (var item in collection)
                this.Items.Add(item);
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
