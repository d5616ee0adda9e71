/*
 * A Xamarin.Forms menu page that offers the delivery-from-order options and opens the matching
 * order list. The page creates its own DeliveryViewModel as binding context and listens for that
 * model's property changes. Each time the page appears it refreshes the delivery counts and shows
 * the option views whose names appear in the user's menu privileges, or all three for a super
 * user. A change of DeliveryMenuOptionValue pushes an OrdersForDeliveriesListPage with a
 * one-letter code for the chosen option.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesFromOrderOptionsMenu : ContentPage
    {
        /// <summary>
        /// Shared by OnAppearing, which refreshes counts on it, and by the change handler, which
        /// reads the selected option from it.
        /// </summary>
        DeliveryViewModel deliveryViewModel;
        /// <summary>
        /// Set while a page push is awaited, so that a second option change in that time does not
        /// push another page.
        /// </summary>
        bool busyLaunching;

        public DeliveriesFromOrderOptionsMenu()
        {
            InitializeComponent();
            // Initialize View model
            deliveryViewModel = new DeliveryViewModel();
            // set the binding context to the View model instance
            this.BindingContext = deliveryViewModel;
        }
        protected override void OnBindingContextChanged()
        {
            // check it exists and subscribe
            (this.BindingContext as DeliveryViewModel).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!GlobalData.IsPhone)
            {   // needed in case has jumped from data capture 'keypad' screen
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }

            deliveryViewModel.GetDeliveryCounts();

            // check for super user & menu option privileges
            List<IMenuOptions> currMenuOpts = GlobalPrivileges.globalMenuOptions;
            View cdWS = FindByName("cmdDelsWholesaler") as View;
            View cdCB = FindByName("cmdDelsCentralBilling") as View;
            View cdL = FindByName("cmdDelsLocal") as View;
            // The three views are hidden first, so only a matching privilege or super-user status
            // shows them again.
            cdWS.IsVisible = cdCB.IsVisible = cdL.IsVisible = false;
            foreach (MenuOptions mo in currMenuOpts)
            {
                // Option IDs are looked up as element names, and an ID with no matching element is
                // skipped.
                View view = this.FindByName(mo.OptionID) as View;
                if (view != null)
                {
                    view.IsVisible = true;
                }
            }
            if (GlobalData.ISSUPERUSER)
            {
                // Super users see all three delivery options whatever their menu privileges.
                cdWS.IsVisible = cdCB.IsVisible = cdL.IsVisible = true;
            }

        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == "DeliveryMenuOptionValue")
            {
                // launch new view depending on value of binding variable
                if (deliveryViewModel.DeliveryMenuOptionValue == "DELIVERYORDERWS")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrdersForDeliveriesListPage("W"));
                        // The flag is cleared only after the pushed page has been shown.
                        busyLaunching = false;
                    }
                }
                else if (deliveryViewModel.DeliveryMenuOptionValue == "DELIVERYORDERCENTRAL")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrdersForDeliveriesListPage("C"));
                        busyLaunching = false;
                    }
                }
                else if (deliveryViewModel.DeliveryMenuOptionValue == "DELIVERYORDERLOCAL")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new OrdersForDeliveriesListPage("L"));
                        busyLaunching = false;
                    }
                }
            }
        }

    }
}
