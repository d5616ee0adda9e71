/*
 * Order menu page that shows a button for each order type the user may open, and pushes an order
 * list page when the view model reports a chosen option. The constructor creates its own
 * OrdersViewModel and sets it as binding context, which wires the PropertyChanged handler. Each
 * time the page appears it refreshes order counts and recomputes which buttons are visible. Option
 * changes arrive through Vm_PropertyChanged and are mapped to a one-letter list type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderOptionsMenu : ContentPage
	{
        private OrdersViewModel orderViewModel;
        /// <summary>
        /// Held true while a push is awaited, so option changes during navigation do not stack
        /// duplicate list pages.
        /// </summary>
        private bool busyLaunching = false;
        public OrderOptionsMenu()
		{
			InitializeComponent ();
            orderViewModel = new OrdersViewModel();

            this.BindingContext = orderViewModel;
   
		}

       protected override void OnBindingContextChanged()
        {
            var vm = this.BindingContext as OrdersViewModel;
            // Runs on every binding-context change, including the assignment in the constructor,
            // so the handler is attached to the page's own view model.
            vm.PropertyChanged += Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // On devices other than phones, the barcode listener is removed while this menu is
            // shown.
            if (!GlobalData.IsPhone)
            {
                var zebraScanner = DependencyService.Get<IBarcodeStringResult>();
                zebraScanner.RemoveListener();
            }
            await orderViewModel.GetOrderCounts();
            // All three order buttons are hidden first; a button is shown again only when a
            // granted option's OptionID matches its name. IDs with no matching element are
            // skipped.
            List<IMenuOptions> fo = GlobalPrivileges.globalMenuOptions;
            ((View)FindByName("cmdOrdWholesaler")).IsVisible = ((View)FindByName("cmdOrdCentralBilling")).IsVisible = ((View)FindByName("cmdOrdLocal")).IsVisible = false;
            foreach (MenuOptions item in fo)
            {
                View view = (View)FindByName(item.OptionID);
                if (view != null)
                {
                    view.IsVisible = true;
                }
            }

            // Super users see all three buttons whatever their privileges.
            if (GlobalData.ISSUPERUSER)
                ((View)FindByName("cmdOrdWholesaler")).IsVisible = ((View)FindByName("cmdOrdCentralBilling")).IsVisible = ((View)FindByName("cmdOrdLocal")).IsVisible = true;
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }
        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to OrderMenuOptionValue navigate. ORDERSWS, ORDERSCENTRAL and
            // ORDERSLOCAL open list types W, C and L, and any other value does nothing.
            if (e.PropertyName == "OrderMenuOptionValue")
            {
                if (orderViewModel.OrderMenuOptionValue == "ORDERSWS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrderListPage("W"));
                        busyLaunching = false;
                    }
                    
                       
                }
                else if (orderViewModel.OrderMenuOptionValue == "ORDERSCENTRAL")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                       await Navigation.PushAsync(new OrderListPage("C"));
                        busyLaunching = false;
                    }
                }
                else if (orderViewModel.OrderMenuOptionValue == "ORDERSLOCAL")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrderListPage("L"));
                        busyLaunching = false;
                    }
                    
                }
            }
        }
    }
}
