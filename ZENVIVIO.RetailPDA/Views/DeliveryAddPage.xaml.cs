/*
 * Drives a Xamarin.Forms page where the user finds a supplier by typed text, picks one, then
 * enters a delivery reference. Named controls are fetched with FindByName and shown or hidden
 * according to how many suppliers the view model's lookup returns: several shows the list and
 * select button, none shows an alert and reselects the search text, one assigns that supplier
 * straight away. When the view model's PageCommand becomes "SELECTSUPP", the list's selected row
 * becomes the chosen supplier. The handler subscription is added when the binding context changes,
 * refreshed on appearing and removed on disappearing.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Services;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryAddPage : ContentPage
    {
        /// <summary>
        /// Set only in OnBindingContextChanged; every handler below reads it, so a
        /// DeliveryViewModel must be the binding context before the page appears.
        /// </summary>
        private DeliveryViewModel _deliveryVM;

        /// <summary>
        /// Leaves BindingContext unset, so _deliveryVM is assigned only once a DeliveryViewModel is
        /// set as the binding context.
        /// </summary>
        public DeliveryAddPage()
        {
            InitializeComponent();
        }

        public DeliveryAddPage(DeliveryViewModel deliveryVM)
        {
            InitializeComponent();

            // Setting BindingContext runs OnBindingContextChanged, which stores the view model and
            // subscribes to its changes.
            BindingContext = deliveryVM;
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        #region Set-up

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _deliveryVM = BindingContext as DeliveryViewModel;

            // OnAppearing removes and then re-adds this same handler, so after both run there is
            // one subscription rather than two.
            _deliveryVM.PropertyChanged += Vm_PropertyChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Enables the create button once any list row is selected; clearing the selection does not
        /// disable it again.
        /// </summary>
        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView suppressGoodsList = sender as ListView;
            if (suppressGoodsList != null)
            {
                if (suppressGoodsList.SelectedItem != null)
                {
                    //To show the Confirm button for selected Supplier.
                    Button cmdButton = this.FindByName<Button>("btnCreateDelivery");
                    cmdButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Searches with the entry's text and branches on the number of matches; a null result
        /// changes nothing on the page.
        /// </summary>
        public async void OnTextCompleted(object sender, EventArgs e)
        {

            Entry supplierLookupEntry = sender as Entry;

            var suppList = await _deliveryVM.GetSupplierList(supplierLookupEntry.Text);

            var supplierList = this.FindByName<ListView>("SupplierListView");
            var lblChosenSupplier = this.FindByName<Label>("lblChosenSupplier");
            var sepChosenSupplier = this.FindByName<BoxView>("dividerSuppList");

            var deliveryConfirmButton = this.FindByName<Button>("btnCreateDelivery");

            var selectSuppButton = this.FindByName<Button>("btnSupplierConfirm");

            var lblSuppAssignedVal = this.FindByName<Label>("lblSuppAssignedVal");

            // More than one match means the user must pick from the list, so the select button
            // replaces the create button.
            if ((suppList != null) && (suppList.Count() > 1))
            {
                supplierList.IsVisible = true;
                lblChosenSupplier.IsVisible = true;
                sepChosenSupplier.IsVisible = true;

                selectSuppButton.IsVisible = true;
                selectSuppButton.IsEnabled = true;

                deliveryConfirmButton.IsVisible = false;
                deliveryConfirmButton.IsEnabled = false;
            }
            else if ((suppList != null) && (suppList.Count() == 0))
            {
                // The alert is awaited, so the controls reset only after the user dismisses it.
                await DisplayAlert("No Supplier Found", "No matching suppliers. Please try again", "OK");

                lblSuppAssignedVal.Text = "";
                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;
                deliveryConfirmButton.IsEnabled = false;
                lblSuppAssignedVal.IsVisible = false;

                // Selecting from position 0 over the whole text length, for example 0 to 3 for
                // "abc", lets the next keystrokes replace the old search instead of appending to
                // it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    supplierLookupEntry.Unfocus();
                    supplierLookupEntry.CursorPosition = 0;
                    supplierLookupEntry.SelectionLength = supplierLookupEntry.Text.Length;
                    supplierLookupEntry.Focus();
                });
            }
            else if ((suppList != null) && (suppList.Count() == 1))
            {
                // A single match is taken directly, skipping both the list and the select button.
                _deliveryVM.SelectedSupplier = new SupplierLookup(suppList[0].SupplierID, suppList[0].SupplierName);

                lblSuppAssignedVal.IsVisible = true;

                var lblDeliveryRef = this.FindByName<Label>("lblDeliveryRef");
                var entDeliveryRef = this.FindByName<Entry>("entDeliveryRef");

                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;

                lblDeliveryRef.IsVisible = true;
                entDeliveryRef.IsVisible = true;

                // Focus and the button swap are queued on the main thread, after the visibility
                // changes above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    entDeliveryRef.Focus();

                    deliveryConfirmButton.IsVisible = true;
                    deliveryConfirmButton.IsEnabled = true;

                    selectSuppButton.IsVisible = false;
                    selectSuppButton.IsEnabled = false;

                });
            }

        }

        /// <summary>
        /// Called from OnAppearing without being awaited; loads all suppliers with an empty filter
        /// after clearing any earlier results. It shows the list only for more than one result and
        /// leaves the controls untouched for zero or one.
        /// </summary>
        private async void SetupSupplierList()
        {
            if (_deliveryVM.SupplierList != null && _deliveryVM.SupplierList.Count > 0)
                _deliveryVM.SupplierList.Clear();

            var lblSuppAssignedVal = this.FindByName<Label>("lblSuppAssignedVal");
            lblSuppAssignedVal.IsVisible = false;

            var selectSuppButton = this.FindByName<Button>("btnSupplierConfirm");

            var supplList = await _deliveryVM.GetSupplierList("");

            var supplierList = this.FindByName<ListView>("SupplierListView");

            var lblChosenSupplier = this.FindByName<Label>("lblChosenSupplier");
            var sepChosenSupplier = this.FindByName<BoxView>("dividerSuppList");

            var deliveryConfirmButton = this.FindByName<Button>("btnCreateDelivery");

            if ((supplList != null) && (supplList.Count() > 1))
            {
                supplierList.IsVisible = true;
                lblChosenSupplier.IsVisible = true;
                sepChosenSupplier.IsVisible = true;

                selectSuppButton.IsVisible = true;
                selectSuppButton.IsEnabled = true;

                deliveryConfirmButton.IsVisible = false;
                deliveryConfirmButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on every appearance: resets the delivery reference and the supplier text, focuses
        /// the search entry and reloads the supplier list.
        /// </summary>
        protected override void OnAppearing()
        {
            // Removing before adding keeps repeated appearances from stacking duplicate handlers.
            _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
            _deliveryVM.PropertyChanged += Vm_PropertyChanged;

            _deliveryVM.DeliveryRef = string.Empty;

            var entSupplier = this.FindByName<Entry>("entSupplier");
            entSupplier.Text = string.Empty;
            entSupplier.Focus();

            SetupSupplierList();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaches so view model changes no longer update this page while it is hidden.
            _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
        }
        #endregion

        #region View model Properties changed

        /// <summary>
        /// Acts only when PageCommand changes to "SELECTSUPP"; other property changes are ignored.
        /// </summary>
        void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_deliveryVM.PageCommand) && _deliveryVM.PageCommand == "SELECTSUPP")
            {
                var supplierList = this.FindByName<ListView>("SupplierListView");

                // A row that is not an ISupplierLookup, or no selection at all, sets
                // SelectedSupplier to null and nothing else happens.
                _deliveryVM.SelectedSupplier = supplierList.SelectedItem as ISupplierLookup;

                if (_deliveryVM.SelectedSupplier != null)
                {
                    // A supplier named "DEFAULT" is still stored as selected, but the page layout
                    // stays as it is.
                    if (_deliveryVM.SelectedSupplier.SupplierName != "DEFAULT")
                    {
                        var lblSuppAssignedVal = this.FindByName<Label>("lblSuppAssignedVal");
                        var lblChosenSupplier = this.FindByName<Label>("lblChosenSupplier");
                        var sepChosenSupplier = this.FindByName<BoxView>("dividerSuppList");
                        var entSupplier = this.FindByName<Entry>("entSupplier");

                        var lblDeliveryRef = this.FindByName<Label>("lblDeliveryRef");
                        var entDeliveryRef = this.FindByName<Entry>("entDeliveryRef");

                        var selectSuppButton = this.FindByName<Button>("btnSupplierConfirm");
                        var deliveryConfirmButton = this.FindByName<Button>("btnCreateDelivery");

                        selectSuppButton.IsVisible = false;
                        deliveryConfirmButton.IsVisible = true;

                        lblDeliveryRef.IsVisible = true;
                        entDeliveryRef.IsVisible = true;

                        lblSuppAssignedVal.IsVisible = true;
                        supplierList.IsVisible = false;
                        lblChosenSupplier.IsVisible = false;
                        sepChosenSupplier.IsVisible = false;

                        // The search entry shows the chosen supplier's ID, not its name.
                        entSupplier.Text = _deliveryVM.SelectedSupplier.SupplierID;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            entDeliveryRef.Focus();
                        });
                    }
                }
            }

        }

        #endregion



    }
}
