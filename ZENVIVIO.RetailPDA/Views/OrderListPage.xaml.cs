/*
 * Shows the open orders for a supplier type and turns view model signals into navigation and
 * alerts. The view model requests navigation by raising PropertyChanged for "PageCommand". The
 * page then pushes the order lines or add-order page, handing over the same OrdersViewModel
 * instance so all pages share its state. Each time the page appears it registers itself as the
 * action sheet displayer and reloads the open orders.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderListPage : ContentPage, IDisplayActionSheet
    {
        OrdersViewModel ordersVM;
        public OrderListPage()
        {
            InitializeComponent();

            BindingContext = new OrdersViewModel();
            // The field holds the same instance the XAML binds to, so the handlers below act on
            // the bound data.
            ordersVM = BindingContext as OrdersViewModel;

            ordersVM.PropertyChanged += Vm_PropertyChanged;
        }

        public OrderListPage(string supplierType)
        {
            InitializeComponent();

            BindingContext = new OrdersViewModel();
            ordersVM = BindingContext as OrdersViewModel;
            // OnAppearing later passes SupplierType to GetOpenOrders, so it must be set here
            // first.
            ordersVM.SupplierType = supplierType;

            ordersVM.PropertyChanged += Vm_PropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // If BindingContext is not an OrdersViewModel, the cast gives null and the page skips
            // loading.
            ordersVM = BindingContext as OrdersViewModel;
            if (ordersVM != null)
            {
                ordersVM.ActionSheetDisplayer = this;
                await ordersVM.GetOpenOrders(ordersVM.SupplierType);
            }
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            // A null SelectedItem is ignored, so CurrentOrderRecord keeps its last value.
            if (sender is ListView lv && lv.SelectedItem != null)
            {
                ordersVM.CurrentOrderRecord = lv.SelectedItem as IOrder;
            }
        }

        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The PageCommand checks are separate ifs, each an exact, case-sensitive string
            // comparison.
            if (e.PropertyName == "PageCommand")
            {
                if (ordersVM.PageCommand.Equals("EditOrder"))
                {
                    OrderLinesPage goToPage = new OrderLinesPage(ordersVM);
                    // This needs CurrentOrderRecord to be non-null, which OnSelectedItem normally
                    // ensures.
                    ordersVM.OrderID = ordersVM.CurrentOrderRecord.OrderID;
                    await Navigation.PushAsync(goToPage);
                }

                if (ordersVM.PageCommand.Equals("AddOrder"))
                {
                    await Navigation.PushAsync(new OrderAddPage(ordersVM));
                }

                if (ordersVM.PageCommand.Equals("ADDEDORDER"))
                {
                    OrderLinesPage goToPage = new OrderLinesPage(ordersVM);
                    ordersVM.CurrentOrderRecord.InvoiceRef = ordersVM.CurrentOrderRecord.InvoiceRef;
                    ordersVM.CurrentOrderRecord.OrderID = ordersVM.CurrentOrderRecord.OrderID;
                    await Navigation.PushAsync(goToPage);
                }
            }

            if (e.PropertyName == "AuthorizeSuccess")
            {
                if (ordersVM.AuthorizeSuccess == true)
                {
                    await DisplayAlert("Success", "Order successfully authorised", "OK");
                }
                else
                {
                    await DisplayAlert("Failed Authorize", "Order not successfully authorised", "OK");
                }
            }
        }
    }
}
