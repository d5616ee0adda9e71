/*
 * Gives ListView an attached bool, AutoSelectFirstItem. Setting it to true subscribes to the
 * view's PropertyChanged. Each later ItemsSource change hooks SelectFirst to the new source's
 * CollectionChanged, when the source has one, and queues one SelectFirst on the main thread.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    // a list with AutoSelectFirstItem selects its first row whenever its rows change and none is selected;
    // a newly bound list selects once the main thread is free, so the page that binds it has been built
    public static class ListViewBehaviour
    {
        public static readonly BindableProperty AutoSelectFirstItemProperty =
            BindableProperty.CreateAttached("AutoSelectFirstItem", typeof(bool), typeof(ListViewBehaviour), false, propertyChanged: OnAutoSelectFirstItemChanged);

        public static bool GetAutoSelectFirstItem(BindableObject view)
        {
            return (bool)view.GetValue(AutoSelectFirstItemProperty);
        }

        public static void SetAutoSelectFirstItem(BindableObject view, bool value)
        {
            view.SetValue(AutoSelectFirstItemProperty, value);
        }

        private static void OnAutoSelectFirstItemChanged(BindableObject view, object oldValue, object newValue)
        {
            // Setting the property back to false does not unsubscribe. An ItemsSource bound before
            // the property was set is not handled until ItemsSource changes again.
            if (!(view is ListView listView) || !(bool)newValue)
                return;
            listView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                {
                    if (listView.ItemsSource is INotifyCollectionChanged items)
                        items.CollectionChanged += (s, a) => SelectFirst(listView);
                    Device.BeginInvokeOnMainThread(() => SelectFirst(listView));
                }
            };
        }

        private static void SelectFirst(ListView listView)
        {
            var first = (listView.ItemsSource as IEnumerable)?.Cast<object>().FirstOrDefault();
            // With rows A and B, a selected B stays selected, while a selection of C or none
            // becomes A. An empty list leaves the selection as it is.
            if (first != null && (listView.SelectedItem == null || !(listView.ItemsSource as IEnumerable).Cast<object>().Contains(listView.SelectedItem)))
                listView.SelectedItem = first;
        }
    }
}
