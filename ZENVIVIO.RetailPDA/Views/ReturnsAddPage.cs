/*
 * Drives a Xamarin.Forms page where the user looks up a supplier and then enters a return
 * reference. Entry text goes to the ReturnsViewModel, and the number of matches decides which of
 * the supplier list, return-reference entry and two buttons are shown. The view model comes from
 * the binding context and is reset each time the page appears. The page listens to its
 * PropertyChanged while shown, and a "PageCommand" of "SELECTSUPP" copies the list selection into
 * the view model. Controls are looked up by name at each use rather than held in fields.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsAddPage : ContentPage, IDisplayActionSheet
    {
        /// <summary>
        /// Set only in OnBindingContextChanged; OnAppearing and the handlers use it unchecked, so a
        /// ReturnsViewModel binding context must exist before the page appears.
        /// </summary>
        private ReturnsViewModel _returnVM;
        public ReturnsAddPage()
        {
            InitializeComponent();
        }

        public ReturnsAddPage(ReturnsViewModel returnsVM)
        {
            InitializeComponent();
            // Assigning BindingContext runs OnBindingContextChanged, which stores the view model
            // and subscribes to it.
            BindingContext = returnsVM;
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
           await Navigation.PopAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _returnVM = BindingContext as ReturnsViewModel;

            // OnAppearing removes one handler before adding one, so this subscription plus each
            // appearance still leaves a single handler attached.
            _returnVM.PropertyChanged += Vm_PropertyChanged;
        }

        /// <summary>
        /// Enables the create button once a row is selected; nothing here disables it again.
        /// </summary>
        public void OnSelectedItem(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                if (listView.SelectedItem != null)
                {
                    var btn = (Button)FindByName("btnCreateReturn");
                    btn.IsEnabled = true;
                }
            }
        }
        public async void OnTextCompleted(object sender, EventArgs e)
        {
            var supplierLookupEntry = sender as Entry;
            // The match count picks one of the three branches below; a null result matches none,
            // leaving the page unchanged.
            var makeList = await _returnVM.GetSupplierList(supplierLookupEntry.Text);
            var supplierList = FindByName("SupplierListView") as ListView;
            var lblChosenSupplier = FindByName("lblChosenSupplier") as Label;
            var sepChosenSupplier = FindByName("dividerSuppList") as BoxView;
            var returnsConfirmButton = FindByName("btnCreateReturn") as Button;
            var selectSuppButton = FindByName("btnSupplierConfirm") as Button;
            var lblSuppAssignedVal = FindByName("lblSuppAssignedVal") as Label;

            // Several matches: show the list and the supplier-confirm button, and hide the create
            // button until a choice arrives through the SELECTSUPP command.
            if (makeList != null && makeList.Count > 1)
            {
                supplierList.IsVisible = true;
                lblChosenSupplier.IsVisible = true;
                sepChosenSupplier.IsVisible = true;
                selectSuppButton.IsVisible = selectSuppButton.IsEnabled = true;
                returnsConfirmButton.IsVisible = returnsConfirmButton.IsEnabled = false;
            }
            else if (makeList != null && makeList.Count == 0)
            {
                // No matches: the alert is awaited before the controls are hidden and the
                // assigned-supplier label is blanked.
                await DisplayAlert("No Supplier Found", "No matching suppliers. Please try again", "OK");
                lblSuppAssignedVal.Text = "";
                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;
                returnsConfirmButton.IsEnabled = false;
                lblSuppAssignedVal.IsVisible = false;
                // Refocusing with the cursor at 0 and a selection as long as the text selects it
                // all; for "ABC" the selection covers 0 to 3, so new typing replaces it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    supplierLookupEntry.Unfocus();
                    supplierLookupEntry.CursorPosition = 0;
                    supplierLookupEntry.SelectionLength = supplierLookupEntry.Text.Length;
                    supplierLookupEntry.Focus();
                });
            }
            else if (makeList != null && makeList.Count == 1)
            {
                // A single match is assigned directly, skipping the list and the confirm button.
                _returnVM.SelectedSupplier = new SupplierLookup(makeList[0].SupplierID, makeList[0].SupplierName);
                lblSuppAssignedVal.IsVisible = true;
                
               
                var lblRtnsRef =  FindByName("lblReturnRef") as Label;
                var entryReturnRef = FindByName("entReturnRef") as Entry;
                supplierList.IsVisible = false;
                lblChosenSupplier.IsVisible = false;
                sepChosenSupplier.IsVisible = false;
                lblRtnsRef.IsVisible = entryReturnRef.IsVisible = true;
                // Focus and the button swap are queued to the main thread so they run after the
                // visibility changes above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    entryReturnRef.Focus();
                    returnsConfirmButton.IsVisible = returnsConfirmButton.IsEnabled = true;
                    selectSuppButton.IsVisible = selectSuppButton.IsEnabled = false;
                }
                );
            }
        }


        protected override void OnAppearing()
        {
            // Clears the reference and registers this page as the view model's action sheet
            // displayer on every appearance.
            _returnVM.ReturnsRef = "";
            _returnVM.ActionSheetDisplayer = this;
            _returnVM.PropertyChanged -= Vm_PropertyChanged;
            _returnVM.PropertyChanged += Vm_PropertyChanged;
            var supplierLookupEntry = FindByName("entSupplier") as Entry;
            supplierLookupEntry.Text = "";
            supplierLookupEntry.Focus();
            var lblSupp = FindByName("lblSuppAssignedVal") as Label;
            lblSupp.IsVisible = false;

            if (_returnVM.SupplierList != null && _returnVM.SupplierList.Count > 0)
            {
                // Clearing leftover results keeps an earlier search from showing when the page
                // returns.
                _returnVM.SupplierList.Clear();
            }
            var supplierList = FindByName("SupplierListView") as ListView;
            supplierList.IsVisible = false;
            var sepChosenSupplier = FindByName("dividerSuppList") as BoxView;
            sepChosenSupplier.IsVisible = false;
            var lblChosenSupplier = FindByName("lblChosenSupplier") as Label;
            lblChosenSupplier.IsVisible = false;
        }

        public async void OnReturnConfirmedClicked(object sender, EventArgs args)
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here stops the page from reacting to commands while it is off screen.
            _returnVM.PropertyChanged -= Vm_PropertyChanged;
        }
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes of PageCommand are handled; other property changes are ignored.
            if (e.PropertyName == "PageCommand")
            {
                if (_returnVM.PageCommand == "SELECTSUPP")
                {
                    var supplierList = FindByName("SupplierListView") as ListView;
                    // SelectedSupplier is overwritten before the check, so it becomes null when no
                    // row is selected.
                    _returnVM.SelectedSupplier = supplierList.SelectedItem as ISupplierLookup;
                    // A supplier named "DEFAULT" is kept as the selection but leaves the layout
                    // unchanged.
                    if (_returnVM.SelectedSupplier != null && (_returnVM.SelectedSupplier.SupplierName != "DEFAULT"))
                    {
                        var lblAssignedSupp = FindByName("lblSuppAssignedVal") as Label;
                        var lblChosenSupplier = FindByName("lblChosenSupplier") as Label;
                        var sepChosenSupplier = FindByName("dividerSuppList") as BoxView;
                        var supplierLookupEntry = FindByName("entSupplier") as Entry;
                        var lblRtnsRef = FindByName("lblReturnRef") as Label;
                        var entryReturnRef = FindByName("entReturnRef") as Entry;
                        var selectSuppButton = FindByName("btnSupplierConfirm") as Button;
                        var returnsConfirmButton = FindByName("btnCreateReturn") as Button;

                        selectSuppButton.IsVisible = false;
                        returnsConfirmButton.IsVisible = true;
                        lblRtnsRef.IsVisible = entryReturnRef.IsVisible = true;
                        lblAssignedSupp.IsVisible = true;
                        supplierList.IsVisible = false;
                        lblChosenSupplier.IsVisible = false;
                        sepChosenSupplier.IsVisible = false;
                        // Replaces the lookup text with the chosen supplier's ID, e.g. a search
                        // fragment becomes the full ID.
                        supplierLookupEntry.Text = _returnVM.SelectedSupplier.SupplierID;


                        Device.BeginInvokeOnMainThread(() =>
                        {
                            entryReturnRef.Focus();
                        }
                            );
                    }
                }
            }
        }
    }
}
