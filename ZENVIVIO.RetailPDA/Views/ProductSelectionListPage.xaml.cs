/*
 * A modal page lets the user pick a product from a list and hands the choice back to whichever of
 * four view models opened it. Each constructor binds the page to its view model and stores it in a
 * matching field, leaving the other three null. Selecting an item enables the confirm button.
 * Confirming writes the selected entry to that view model's SelectedProduct and closes the modal,
 * while Back closes it without writing anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Models;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSelectionListPage : ContentPage
    {
        /// <summary>
        /// Only the field matching the constructor used is set, and the others stay null for the
        /// page's lifetime, so confirm routes the selection by checking which field is non-null.
        /// </summary>
        private PriceCheckViewModel pcVM;
        private DeliveryViewModel delivVM;
        private PriceReductionsViewModel reductionVM;
        private OrdersViewModel ordersVM;

        public ProductSelectionListPage(PriceCheckViewModel priceCheckViewModel)
        {
            InitializeComponent();

            BindingContext = priceCheckViewModel;
            pcVM = priceCheckViewModel;
        }

        public ProductSelectionListPage(DeliveryViewModel deliveryViewModel)
        {
            InitializeComponent();

            BindingContext = deliveryViewModel;
            delivVM = deliveryViewModel;
        }

        public ProductSelectionListPage(PriceReductionsViewModel reductionsViewModel)
        {
            InitializeComponent();

            BindingContext = reductionsViewModel;
            reductionVM = reductionsViewModel;
        }

        public ProductSelectionListPage(OrdersViewModel ordersViewModel)
        {
            InitializeComponent();

            BindingContext = ordersViewModel;
            ordersVM = ordersViewModel;
        }

        /// <summary>
        /// The confirm button becomes usable once an item is selected, and no code here disables it
        /// again.
        /// </summary>
        public void OnSelectedItem(object sender, EventArgs args)
        {
            btnProductSelectionConfirm.IsEnabled = true;
        }

        async void OnSelectProductConfirm(object sender, EventArgs args)
        {
            var productList = this.FindByName<View>("ProductSelectionListView") as ListView;

            // Price Check ViewModel and Page
            if (pcVM != null && productList.SelectedItem != null)
            {
                // The cast uses as, so a selected item that is not an IPLULookupEntry sets
                // SelectedProduct to null. With only one field non-null, at most one of these
                // blocks runs and the modal is popped at most once.
                pcVM.SelectedProduct = productList.SelectedItem as IPLULookupEntry;
                await Navigation.PopModalAsync();
            }

            // Delivery ViewModel and Page
            if (delivVM != null && productList.SelectedItem != null)
            {
                delivVM.SelectedProduct = productList.SelectedItem as IPLULookupEntry;
                await Navigation.PopModalAsync();
            }

            // Price Reductions ViewModel and Page
            if (reductionVM != null && productList.SelectedItem != null)
            {
                reductionVM.SelectedProduct = productList.SelectedItem as IPLULookupEntry;
                await Navigation.PopModalAsync();
            }

            // Orders ViewModel and Page
            if (ordersVM != null && productList.SelectedItem != null)
            {
                ordersVM.SelectedProduct = productList.SelectedItem as IPLULookupEntry;
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// The modal closes without touching SelectedProduct, so the view model keeps whatever
        /// value it already held.
        /// </summary>
        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
