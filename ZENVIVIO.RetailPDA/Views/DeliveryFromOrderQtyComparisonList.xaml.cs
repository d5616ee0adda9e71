/*
 * A modal page holds two list views, looked up by name, and shows one at a time. Tapping or
 * selecting in one hides it and shows the other. When a view model is passed in, it becomes the
 * page's binding context.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views { 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryFromOrderQtyComparisonList : ContentPage {
        /// <summary>
        /// Stays null with the parameterless constructor, which also leaves BindingContext unset
        /// here.
        /// </summary>
        DeliveryViewModel deliveryVM;

        public DeliveryFromOrderQtyComparisonList() { // define how the page looks
            InitializeComponent();
        }

        public DeliveryFromOrderQtyComparisonList(DeliveryViewModel vm) { // allows data to be sent when called
            InitializeComponent();

            this.deliveryVM = vm;
            BindingContext = deliveryVM;
        }

        public async void OnDismissClicked(object sender, EventArgs args) { // go back to the last screen
            await Navigation.PopModalAsync();
        }

        #region // update the list between preferring Invoice or Order Qty
        /// <summary>
        /// The sender is cast to ListView, so a different sender leaves taps null.
        /// </summary>
        void OnTapGestureRecognizerTappedL1(object sender, EventArgs args) {
            ListView taps = sender as ListView;

            taps.IsVisible = false;

            ListView toShowItems = this.FindByName("MainListViewAlt") as ListView;
            toShowItems.IsVisible = true;
        }
        /// <summary>
        /// Mirror of the handler above, switching from MainListViewAlt back to MainListView.
        /// </summary>
        void OnTapGestureRecognizerTappedL2(object sender, EventArgs args) {
            ListView taps = sender as ListView;

            taps.IsVisible = false;

            ListView toShowItems = this.FindByName("MainListView") as ListView;
            toShowItems.IsVisible = true;
        }
        #endregion

        // deselect the item
        public void OnItemSelectedL1(object sender, EventArgs e) {
            ListView Lv = this.FindByName("MainListView") as ListView;
            ListView LvAlt = this.FindByName("MainListViewAlt") as ListView;

            Lv.IsVisible = false;
            LvAlt.IsVisible = true;

            // Clearing both selections lets the same row raise ItemSelected again the next time it
            // is picked.
            Lv.SelectedItem = null;
            LvAlt.SelectedItem = null;
        }
        public void OnItemSelectedL2(object sender, EventArgs e) {
            ListView Lv = this.FindByName("MainListViewAlt") as ListView;
            ListView LvAlt = this.FindByName("MainListView") as ListView;

            Lv.IsVisible = false;
            LvAlt.IsVisible = true;

            // Same clearing as in OnItemSelectedL1, with the two lists swapped.
            Lv.SelectedItem = null;
            LvAlt.SelectedItem = null;
        }
    }
}
