/*
 * Lets the user pick a supplier for a new order and then enter an order reference, by showing,
 * hiding, enabling and focusing named controls looked up with FindByName. The page and its
 * controls share one OrdersViewModel, taken from the BindingContext, whose PropertyChanged events
 * are handled while the page is shown. A typed lookup goes through OnTextCompleted, which branches
 * on how many suppliers match. A pick from the list arrives either through OnSelectedItem or
 * through a "SELECTSUPP" PageCommand change. When SupplierType starts with "W", OnAppearing skips
 * the lookup and fixes the supplier to the site default.
 */
using System;
using System.Linq;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ZENVIVIO.RetailPDA.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class OrderAddPage : ContentPage
    {
        /// <summary>
        /// Set only in OnBindingContextChanged, not by the constructors; every handler dereferences
        /// it, so the parameterless constructor leaves it null until a BindingContext is assigned.
        /// </summary>
        OrdersViewModel _ordersVM;

        public OrderAddPage()
        {
            InitializeComponent();
        }

        public OrderAddPage(OrdersViewModel ordersVM)
        {
            InitializeComponent();

            // Assigning the BindingContext raises OnBindingContextChanged, which fills _ordersVM
            // and subscribes to its events.
            BindingContext = ordersVM;

        }
        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // If the BindingContext is not an OrdersViewModel, the as-cast yields null and the
            // next line throws.
            _ordersVM = BindingContext as OrdersViewModel;
            // This subscription is matched by the -= in OnAppearing, so after OnAppearing's -=
            // then += exactly one handler stays attached.
            _ordersVM.PropertyChanged += Vm_PropertyChanged;
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView selectSupplier = sender as ListView;
            // Enables order creation as soon as a row is selected, even if the item is not an
            // ISupplierLookup and SelectedSupplier becomes null.
            if (selectSupplier != null && selectSupplier.SelectedItem != null)
            {
                _ordersVM.SelectedSupplier = selectSupplier.SelectedItem as ISupplierLookup;
                var btnCreateOrder = this.FindByName<View>("btnCreateOrder") as Button;
                btnCreateOrder.IsEnabled = true;

            }
        }


        public async void OnTextCompleted(object sender, EventArgs e)
        {
            var supplierLookupEntry = sender as Entry;
            // The result is indexed with [0] below, so it is expected to be a list; a null result
            // matches none of the branches and leaves the page unchanged.
            var matchingSuppliers = await _ordersVM.GetSupplierList(supplierLookupEntry.Text);

            ListView supplierList = this.FindByName<View>("SupplierListView") as ListView;
            Label lblChosenSupplier = this.FindByName<View>("lblChosenSupplier") as Label;
            BoxView sepChosenSupplier = this.FindByName<View>("dividerSuppList") as BoxView;
            Button orderConfirmButton = this.FindByName<View>("btnCreateOrder") as Button;
            Button selectSuppButton = this.FindByName<View>("btnSupplierConfirm") as Button;
            Label lblSuppAssignedVal = this.FindByName<View>("lblSuppAssignedVal") as Label;

            // With several matches, say 3, the list is shown and the confirm button is made
            // visible and enabled, while the create button is hidden and disabled until a row is
            // chosen.
            if (matchingSuppliers != null && matchingSuppliers.Count() > 1)
            {
                supplierList.IsVisible = true;
                lblChosenSupplier.IsVisible = true;
                sepChosenSupplier.IsVisible = true;
                selectSuppButton.IsVisible = selectSuppButton.IsEnabled = true;
                orderConfirmButton.IsVisible = orderConfirmButton.IsEnabled = false;

            }
            else if (matchingSuppliers != null && matchingSuppliers.Count() == 0)
            {
                // The alert is awaited first, so the controls are reset only after the user
                // dismisses it.
                await DisplayAlert("No Supplier Found", "No matching suppliers. Please try again", "OK");
                lblSuppAssignedVal.Text = "";
                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;
                orderConfirmButton.IsEnabled = false;
                lblSuppAssignedVal.IsVisible = false;
                // No suppliers matching the lookup criteria
                Device.BeginInvokeOnMainThread(() =>
               {
                   // Runs on the main thread after the reset; unfocusing, selecting the whole text
                   // and refocusing leave the entry ready to be retyped.
                   supplierLookupEntry.Unfocus();
                   supplierLookupEntry.CursorPosition = 0;
                   supplierLookupEntry.SelectionLength = supplierLookupEntry.Text.Length; // selects all text
                   supplierLookupEntry.Focus();
               });
            }
            else if (matchingSuppliers != null && matchingSuppliers.Count() == 1)
            {
                // Builds a new SupplierLookup from the single match's ID and name rather than
                // assigning the returned item itself.
                _ordersVM.SelectedSupplier = new SupplierLookup(matchingSuppliers[0].SupplierID, matchingSuppliers[0].SupplierName);
                lblSuppAssignedVal.IsVisible = true;

                Label lblOrderRef = this.FindByName<View>("lblOrderRef") as Label;
                Entry entOrderRef = this.FindByName<View>("entOrderRef") as Entry;

                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;
                lblOrderRef.IsVisible = entOrderRef.IsVisible = true;

                // Focus and the button swap are posted to the main thread, so the order reference
                // entry gets focus once the layout changes above are applied.
                Device.BeginInvokeOnMainThread(() =>
                {
                    entOrderRef.Focus();
                    orderConfirmButton.IsVisible = orderConfirmButton.IsEnabled = true;
                    selectSuppButton.IsVisible = selectSuppButton.IsEnabled = false;
                });
            }
        }

        protected override async void OnAppearing()
        {
            _ordersVM.PropertyChanged -= Vm_PropertyChanged;
            _ordersVM.PropertyChanged += Vm_PropertyChanged;
            // The order reference is cleared each time the page appears, so a previous value is
            // never carried over.
            _ordersVM.OrderRef = "";
            Label lblOrderRef = this.FindByName<View>("lblOrderRef") as Label;
            Entry entOrderRef = this.FindByName<View>("entOrderRef") as Entry;
            ListView _supplierList = this.FindByName<View>("SupplierListView") as ListView;
            Label _lblChosenSupplier = this.FindByName<View>("lblChosenSupplier") as Label;

            // Any type starting with "W" takes this branch, while Vm_PropertyChanged ignores
            // SELECTSUPP only for the exact value "W".
            if (_ordersVM.SupplierType.StartsWith("W"))
            {
                _ordersVM.SupplierID = GlobalData.SITEDEFSUPPLIERID;
                if (_ordersVM.CurrentOrderRecord != null)
                {
                    _ordersVM.CurrentOrderRecord.SupplierID = GlobalData.SITEDEFSUPPLIERID;
                }
                // An empty lookup string is passed here; the first supplier returned becomes the
                // selected one, and the supplier entry is locked to the site default ID.
                var suppAssigned = await _ordersVM.GetSupplierList("");
                this.FindByName<View>("entSupplier").IsEnabled = false;
                var gc = this.FindByName<View>("entSupplier") as Entry;
                gc.Text = GlobalData.SITEDEFSUPPLIERID;

                // If nothing is returned, SelectedSupplier stays unset and the order reference
                // controls keep their previous visibility.
                if (suppAssigned != null && suppAssigned.Count > 0)
                {
                    _ordersVM.SelectedSupplier = suppAssigned[0];
                    entOrderRef.IsVisible = lblOrderRef.IsVisible = true;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        entOrderRef.Focus();
                    });

                    var btnSupplierConfirm = this.FindByName<View>("btnSupplierConfirm") as Button;
                    var btnCreateOrder = this.FindByName<View>("btnCreateOrder") as Button;
                    _supplierList.IsVisible = true;
                    _lblChosenSupplier.IsVisible = true;
                    btnSupplierConfirm.IsVisible = false;
                    btnCreateOrder.IsVisible = true;
                }

            }
            else
            {
                // For other supplier types the lookup is reset: the entry is emptied and focused,
                // the assigned label is hidden and earlier results are cleared.
                var gc = this.FindByName<View>("entSupplier") as Entry;
                gc.Text = "";
                gc.Focus();
                var lblSuppAssignedVal = this.FindByName<View>("lblSuppAssignedVal") as Label;
                lblSuppAssignedVal.IsVisible = false;
                // The clear is skipped when the list is null or already empty.
                if (_ordersVM.SupplierList != null && _ordersVM.SupplierList.Count > 0)
                {
                    _ordersVM.SupplierList.Clear();
                }

                var supplierList = this.FindByName<View>("SupplierListView") as ListView;
                var divider = this.FindByName<View>("dividerSuppList") as BoxView;
                var chosenSupp = this.FindByName<View>("lblChosenSupplier") as Label;

                supplierList.IsVisible = false;
                divider.IsVisible = false;
                chosenSupp.IsVisible = false;
            }
        }
            

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _ordersVM.PropertyChanged -= Vm_PropertyChanged;

        }

        /// <summary>
        /// Only changes to PageCommand are handled; every other property change is ignored.
        /// </summary>
        void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (_ordersVM.PageCommand == "SELECTSUPP" && _ordersVM.SupplierType != "W")
                {
                    ListView selectSupplier = this.FindByName<View>("SupplierListView") as ListView;
                    // The selection is read back from the list control, so it is null if no row is
                    // selected.
                    _ordersVM.SelectedSupplier = selectSupplier.SelectedItem as ISupplierLookup;
                    
                    // A real selection moves to the order reference step; a null selection or one
                    // named "DEFAULT" goes to the else branch instead.
                    if (_ordersVM.SelectedSupplier != null && _ordersVM.SelectedSupplier.SupplierName != "DEFAULT")
                    {
                        var lblSuppAssignedVal = this.FindByName<View>("lblSuppAssignedVal") as Label;
                        var chosenSupp = this.FindByName<View>("lblChosenSupplier") as Label;
                        var divider = this.FindByName<View>("dividerSuppList") as BoxView;

                        var entSupplier = this.FindByName<View>("entSupplier") as Entry;

                        var lblOrderRef = this.FindByName<View>("lblOrderRef") as Label;
                        var entOrderRef = this.FindByName<View>("entOrderRef") as Entry;

                        var btnSupplierConfirm = this.FindByName<View>("btnSupplierConfirm") as Button;
                        var btnCreateOrder = this.FindByName<View>("btnCreateOrder") as Button;

                        btnSupplierConfirm.IsVisible = false;
                        btnCreateOrder.IsVisible = true;

                        lblOrderRef.IsVisible = true;
                        entOrderRef.IsVisible = true;

                        lblSuppAssignedVal.IsVisible = true;

                        selectSupplier.IsVisible = false;
                        chosenSupp.IsVisible = false;
                        divider.IsVisible = false;

                        // The supplier entry shows the chosen supplier's ID, not its name.
                        entSupplier.Text = _ordersVM.SelectedSupplier.SupplierID;

                        Device.BeginInvokeOnMainThread(() =>
                       {
                           entOrderRef.Focus();
                       });
                    }
                    else
                    {
                        // Hides the list but still shows the create button, without revealing the
                        // order reference fields.
                        var btnSupplierConfirm = this.FindByName<View>("btnSupplierConfirm") as Button;
                        var btnCreateOrder = this.FindByName<View>("btnCreateOrder") as Button;
                        var supplierList = this.FindByName<View>("SupplierListView") as ListView;
                        supplierList.IsVisible = false;

                        var chosenSupp = this.FindByName<View>("lblChosenSupplier") as Label;
                        chosenSupp.IsVisible = false;
                        btnSupplierConfirm.IsVisible = false;
                        btnCreateOrder.IsVisible = true;
                    }
                }
            }
        }
    }
}
