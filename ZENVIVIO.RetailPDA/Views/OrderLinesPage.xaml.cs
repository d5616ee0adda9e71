/*
 * Shows the current order's lines from an OrdersViewModel and turns that view model's PageCommand
 * changes into navigation. OnAppearing re-subscribes to PropertyChanged, removes the order-add
 * page from the navigation stack, disables the edit button, reloads the lines and removes the scan
 * listener; OnDisappearing unsubscribes again. Selecting a row or tapping its trash icon sets
 * SelectedOrderLine before an edit or removal. The "SCANNEW", "EDITLINE" and "SHOWTOTALS" commands
 * open the scan item page or the totals page, each given this same view model.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderLinesPage : ContentPage
    {
        /// <summary>
        /// Set by the parameterless constructor; the other constructor leaves it null until
        /// OnAppearing reads it back from BindingContext.
        /// </summary>
        private OrdersViewModel _ordersVM;

        public OrderLinesPage(OrdersViewModel ordersVM)
        {
            InitializeComponent();

            // Only the BindingContext is set here; _ordersVM is filled in when the page appears.
            BindingContext = ordersVM;
        }

        public OrderLinesPage()
        {
            InitializeComponent();

            _ordersVM = new OrdersViewModel();
            BindingContext = _ordersVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _ordersVM = BindingContext as OrdersViewModel;
                // Removing the handler before adding it keeps it attached once when the page
                // appears repeatedly; a BindingContext that is not an OrdersViewModel makes this
                // throw into the empty catch below.
                _ordersVM.PropertyChanged -= Vm_PropertyChanged;
                _ordersVM.PropertyChanged += Vm_PropertyChanged;

                //Remove Page from Stack where applicable
                foreach (var navigationStackPage in Navigation.NavigationStack)
                {
                    // Skips non-ContentPage entries and pages without an AutomationId, so Equals
                    // is never called on null.
                    if(!(navigationStackPage is ContentPage contentPage) || contentPage.AutomationId == null) continue;
                    
                    if (contentPage.AutomationId.Equals("ContentPageOrderAdd"))
                    {
                        Navigation.RemovePage(contentPage);
                        // Only the first matching page is removed.
                        break;
                    }
                }
                
                // The edit button stays disabled until OnSelectedItem enables it for a chosen
                // line.
                if (FindByName("btnEditLine") is Button btnEditLine) btnEditLine.IsEnabled = false;

                if (_ordersVM != null)
                {
                    // Awaited so the lines finish loading before the scan listener is removed.
                    await _ordersVM.GetCurrentOrderLines();
                    _ordersVM.RemoveScanListener();
                }
            }
            catch (Exception e)
            {
                
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_ordersVM != null)
            {
                // Pairs with the subscription in OnAppearing so a hidden page no longer reacts to
                // PageCommand changes.
                _ordersVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            if (sender is ListView listView && listView.SelectedItem != null)
            {
                // The "as" cast yields null when the selected item is not an IOrderLine.
                _ordersVM.SelectedOrderLine = listView.SelectedItem as IOrderLine;
                if (FindByName("btnEditLine") is Button btnEditLine) btnEditLine.IsEnabled = true;
                _ordersVM.SetIsSelectedFlags();
            }
        }

        public async void OnTapTrashRemove(object sender, EventArgs args)
        {
            // Makes the tapped row the selected line; without a bound line the earlier selection
            // is kept.
            if ((sender as View)?.BindingContext is IOrderLine tappedLine) _ordersVM.SelectedOrderLine = tappedLine;
            foreach (var olLine in _ordersVM.CurrentOrderLines)
            {
                // Lines are matched by RecordID, and each matching line raises its own
                // confirmation prompt.
                if (_ordersVM.SelectedOrderLine.RecordID == olLine.RecordID)
                {
                    if (await DisplayAlert("Remove Item",
                        "Are you sure you wish to remove this item -" + olLine.PLUDescription + "- ?", "YES", "NO"))
                    {
                        // The command runs only when CanExecute allows it.
                        if (_ordersVM.RemoveLineCmd.CanExecute(null))
                        {        
                            _ordersVM.RemoveLineCmd.Execute(null);
                        }
                    }
                }
            }
        }

        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            // Back navigation is ignored while the view model is busy.
            if (_ordersVM != null && !_ordersVM.IsBusy)
            {
                await Navigation.PopAsync();
            }
        }

        private async void Vm_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (_ordersVM.PageCommand == "SCANNEW") //SCAN Command
                {
                    OrderScanItemPage popupForm = new OrderScanItemPage(_ordersVM);
                    // A new line carrying the current OrderID is set before the push so the scan
                    // page starts from it, and scanning starts only after the push completes.
                    _ordersVM.SelectedOrderLine = new OrderLine(_ordersVM.CurrentOrderRecord.OrderID); // Create New IOrderLine
                    await Navigation.PushAsync(popupForm);

                    _ordersVM.StartScanning();
                }
                else if (_ordersVM.PageCommand == "EDITLINE") //EDIT Command
                {
                    // An edit request with no selected line does nothing.
                    if (_ordersVM.SelectedOrderLine != null)
                    {
                        OrderScanItemPage popupForm = new OrderScanItemPage(_ordersVM);
                        await Navigation.PushAsync(popupForm);
                    }
                }
                else if (_ordersVM.PageCommand == "SHOWTOTALS") //SHOW totals Command
                {
                    OrderTotalsPage popupForm = new OrderTotalsPage(_ordersVM);
                    // The totals page is pushed modally, unlike the scan page.
                    await Navigation.PushModalAsync(popupForm);
                }
            }
        }
    }
}
