/*
 * Shows the deal-check menu page, limited to the options the user's privileges allow, and opens a
 * scan page for the chosen deal status. The constructor sets a PriceCheckOptionViewModel as the
 * binding context. That change triggers OnBindingContextChanged, which subscribes
 * Vm_PropertyChanged. Each time the page appears, the four option views are hidden and then only
 * those matching a privileged menu option ID are shown again. When the view model's
 * PriceCheckOptionValue changes, the handler maps it to a status string and pushes a
 * DealCheckScanPage with that status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealCheckOptions : ContentPage
    {
        /// <summary>
        /// The view model whose PriceCheckOptionValue changes decide which scan page to open.
        /// </summary>
        PriceCheckOptionViewModel priceCheckViewModel;

        /// <summary>
        /// Set while a push is being awaited, so a further option change arriving before navigation
        /// finishes does not push a second page.
        /// </summary>
        bool busyLaunching = false;
        public DealCheckOptions()
        {
            InitializeComponent();
            priceCheckViewModel = new PriceCheckOptionViewModel();
            // Assigning the context runs OnBindingContextChanged, which attaches
            // Vm_PropertyChanged to this view model.
            BindingContext = priceCheckViewModel;


        }

        protected override void OnBindingContextChanged()
        {

    
            var priceCheckOptionViewModel = BindingContext as PriceCheckOptionViewModel;
            priceCheckOptionViewModel.PropertyChanged += Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On devices that are not phones, the barcode result listener is removed whenever this
            // page appears.
            if (!GlobalData.IsPhone)
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }

            //Show only menu options in allowed list
            //Filter MenuOptions List based on user privileges
            List<IMenuOptions> menuOptions = GlobalPrivileges.globalMenuOptions;
            var cmdCurrentDeals = this.FindByName("cmdCurrentDeals") as View;
            var cmdFutureDeals = this.FindByName("cmdFutureDeals") as View;
            var cmdExpiredDeals = this.FindByName("cmdExpiredDeals") as View;
            var cmdInactiveDeals = this.FindByName("cmdInactiveDeals") as View;

            // All four are hidden first so only privileged ones reappear; for example, if the only
            // option ID is "cmdFutureDeals", only that view is shown.
            cmdCurrentDeals.IsVisible = cmdFutureDeals.IsVisible = cmdExpiredDeals.IsVisible = cmdInactiveDeals.IsVisible = false;

            StringBuilder sb1 = new StringBuilder("");
            foreach (MenuOptions mu in menuOptions)
            {
                sb1.Append(mu.OptionID + ":");
            }

            foreach (MenuOptions menuOption in menuOptions)
            {
                // An option ID must equal an element's x:Name; IDs with no matching element are
                // skipped by the null check.
                var menuItem = this.FindByName<View>(menuOption.OptionID);
                if (menuItem != null)
                {
                    menuItem.IsVisible = true;
                }
            }
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            // Pops this page off the navigation stack.
            this.Navigation.PopAsync();
        }



        //Launch into the proper page
        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == "PriceCheckOptionValue")
            {

                // Each option value maps to a status passed to the scan page: CURRENTDEALS becomes
                // ACTIVE, INACTIVEDEALS becomes INACTIVE, FUTUREDEALS becomes FUTURE and
                // EXPIREDDEALS becomes EXPIRED.
                if (priceCheckViewModel.PriceCheckOptionValue == "CURRENTDEALS" && busyLaunching == false)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DealCheckScanPage("ACTIVE"));
                        busyLaunching = false;
                    }

                if (priceCheckViewModel.PriceCheckOptionValue == "INACTIVEDEALS" && busyLaunching == false)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DealCheckScanPage("INACTIVE"));
                        busyLaunching = false;
                    }

                if (priceCheckViewModel.PriceCheckOptionValue == "FUTUREDEALS" && busyLaunching == false)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DealCheckScanPage("FUTURE"));
                        busyLaunching = false;
                    }

                if (priceCheckViewModel.PriceCheckOptionValue == "EXPIREDDEALS" && busyLaunching == false)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new DealCheckScanPage("EXPIRED"));
                        busyLaunching = false;
                    }
           }
           
        }

    }
}
