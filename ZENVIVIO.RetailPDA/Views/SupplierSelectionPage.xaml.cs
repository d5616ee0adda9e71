/*
 * A modal page where the user types a supplier search term, looks it up through the shared
 * ProductSetupViewModel, and then either picks from a list or gets the only match assigned at
 * once. OnAppearing resets the search, and OnTextCompleted runs the lookup and shows or hides
 * controls by how many suppliers match. OnSelectedItem enables the confirm button, and
 * OnSelectSupplierConfirm writes the chosen item to SelectedSupplier and closes the modal.
 * Controls are found by name in each handler rather than held in fields. The view model comes from
 * the caller, so a SelectedSupplier set here is still readable after the page closes.
 */
using System;
using System.Linq;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierSelectionPage : ContentPage
    {
        /// <summary>
        /// Kept in step with BindingContext, so the handlers act on whatever the page is currently
        /// bound to.
        /// </summary>
        private ProductSetupViewModel _productSetupVM;
        public SupplierSelectionPage(ProductSetupViewModel productSetupVM)
        {
            InitializeComponent();
            _productSetupVM = productSetupVM;
            // Setting BindingContext raises OnBindingContextChanged, which reassigns the same
            // field from the context.
            BindingContext = _productSetupVM;

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // If the new context is not a ProductSetupViewModel, the field becomes null, and the
            // handlers that use it without a check would then fail.
            _productSetupVM = this.BindingContext as ProductSetupViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var supplierEntry = this.FindByName<View>("entSupplier");
            var entrySupplier = supplierEntry as Entry;
            // Each appearance starts a fresh search: the entry is emptied and focused, and the
            // assigned-supplier label is hidden.
            entrySupplier.Text = "";
            entrySupplier.Focus();
            var lblSuppAssignedVal = this.FindByName<View>("lblSuppAssignedVal");
            var label = lblSuppAssignedVal as Label;
            label.IsVisible = false;
            // Emptying AvailableSuppliers stops results from an earlier search showing before a
            // new lookup runs.
            if (_productSetupVM.AvailableSuppliers != null && _productSetupVM.AvailableSuppliers.Count > 0)
            {
                _productSetupVM.AvailableSuppliers.Clear();
            }
        }
        public async void OnTextCompleted(object sender, EventArgs e)
        {
            var supplierLookupEntry = sender as Entry;
            var supplierList = await _productSetupVM.GetSupplierList(supplierLookupEntry.Text, false);
            var lstSuppView = this.FindByName<View>("SupplierListView");
            var supplierListView = (lstSuppView as ListView);
            var chosenSupp = this.FindByName<View>("lblChosenSupplier");
            var lblChosenSupplier = chosenSupp as Label;
            var suppButton = this.FindByName<View>("btnSupplierConfirm");
            var selectSuppButton = suppButton as Button;
            var suppValLbl = this.FindByName<View>("lblSuppAssignedVal");
            var lblSuppAssignedVal = suppValLbl as Label;
            // The branches split on match count, for example three matches show the list and
            // confirm button, none shows an alert, and one is assigned directly. A null result
            // runs no branch.
            if (supplierList != null && supplierList.Count() > 1)
            {
                supplierListView.IsVisible = true;
                lblChosenSupplier.IsVisible = true;
                selectSuppButton.IsVisible = selectSuppButton.IsEnabled = true;
            }
            else if (supplierList != null && supplierList.Count() == 0)
            {
                await DisplayAlert("No Supplier Found", "No matching suppliers. Please try again", "OK");
                lblSuppAssignedVal.Text = "";
                supplierListView.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                lblSuppAssignedVal.IsVisible = false;
                // After the alert, the text is selected from position 0 to its full length on the
                // main thread, so the next typed term replaces it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    supplierLookupEntry.Unfocus();
                    supplierLookupEntry.CursorPosition = 0;
                    supplierLookupEntry.SelectionLength = supplierLookupEntry.Text.Length;
                    supplierLookupEntry.Focus();
                });
                
            }
            else if (supplierList != null && supplierList.Count() == 1)
            {
                // A single match becomes SelectedSupplier without any list choice, rebuilt as a
                // new SupplierLookup from its ID and name.
                _productSetupVM.SelectedSupplier = new SupplierLookup(supplierList[0].SupplierID, supplierList[0].SupplierName);
                lblSuppAssignedVal.IsVisible = true;
                var deliveryRefCtrl = this.FindByName<View>("lblDeliveryRef");
                var lblDeliveryRef = deliveryRefCtrl as Label;
                var deliveryRefEnt = this.FindByName<View>("entDeliveryRef");
                var entDeliveryRef = deliveryRefEnt as Entry;
                supplierListView.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                // The delivery reference controls are shown only when both are found.
                if (lblDeliveryRef != null && entDeliveryRef != null)
                {
                    lblDeliveryRef.IsVisible = entDeliveryRef.IsVisible = true;
                }
                // Focus moves to the delivery reference entry, and the confirm button is hidden
                // and disabled because no list choice is needed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    entDeliveryRef?.Focus();
                    selectSuppButton.IsVisible = selectSuppButton.IsEnabled = false;
                });
                
            }


        }
        /// <summary>
        /// When the list selection becomes null, the confirm button is left as it was.
        /// </summary>
        public void OnSelectedItem(object sender, EventArgs args)
        {
            var selectedSupplier = sender as ListView;
            if (selectedSupplier != null && selectedSupplier.SelectedItem != null)
            {
                var suppButton = this.FindByName<View>("btnSupplierConfirm");
                var selectSuppButton = suppButton as Button;
                selectSuppButton.IsEnabled = true;
            }
        }

        private async void OnSelectSupplierConfirm(object sender, EventArgs args)
        {
            var lstSuppView = this.FindByName<View>("SupplierListView");
            var supplierListView = (lstSuppView as ListView);
            // With no selected item the page stays open and nothing changes.
            if (_productSetupVM != null && supplierListView.SelectedItem != null)
            {
                _productSetupVM.SelectedSupplier = (supplierListView.SelectedItem as SupplierLookup);
                await Navigation.PopModalAsync();
            }

        }
        /// <summary>
        /// This handler closes the modal without setting SelectedSupplier.
        /// </summary>
        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
        
    }
           
}
