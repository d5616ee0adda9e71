/*
 * Shows a menu page whose transfer buttons appear only for the menu options the current user
 * holds. Every superuser sees both. A selection is written into the bound view model's
 * PriceCheckOptionValue. The page listens for that change and pushes the matching transfers-out or
 * transfers-in list page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOptionsMenu : ContentPage
    {
        ZENVIVIO.RetailPDA.ViewModels.PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Set while a list page is being pushed, so a second change during the push does not open
        /// another page.
        /// </summary>
        private bool busyLaunching;

        public TransferOptionsMenu()
        {
            InitializeComponent();

            priceCheckViewModel = new ZENVIVIO.RetailPDA.ViewModels.PriceCheckOptionViewModel();
            // Setting the binding context here triggers OnBindingContextChanged, which subscribes
            // to this view model's changes.
            BindingContext = priceCheckViewModel;
        }

        protected override void OnBindingContextChanged()
        {

            (BindingContext as ZENVIVIO.RetailPDA.ViewModels.PriceCheckOptionViewModel).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!GlobalData.IsPhone)
            {
                // Off phones, the barcode listener is removed each time this menu appears.
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }


            List<IMenuOptions> menuList = GlobalPrivileges.globalMenuOptions;

            var tfrOut = FindByName("cmdTransfersOut") as View;
            var tfrIn = FindByName("cmdTransfersIn") as View;
            // Both buttons start hidden so that only privileged options become visible below.
            tfrOut.IsVisible = tfrIn.IsVisible = false;
            // debug
            var strid = new System.Text.StringBuilder("");
            foreach (MenuOptions mo in menuList)
            {
                strid.Append(mo.OptionID + ":");
            }

            foreach (MenuOptions menuOptions in (menuList))
            {
                // Each option ID is looked up as an element name; IDs with no matching element
                // return null and are skipped.
                var v = this.FindByName<View>(menuOptions.OptionID);
                if (v != null)
                {
                    v.IsVisible = true;
                }
            }

            // Superusers see both transfer buttons whatever their menu options.
            if (GlobalData.ISSUPERUSER)
            {
                tfrOut.IsVisible = tfrIn.IsVisible = true;
            }
        }

        public void OnBackButtonPressed(Object sender, EventArgs args) => Navigation.PopAsync();

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PriceCheckOptionValue")
            {
                if (priceCheckViewModel.PriceCheckOptionValue == "TRANSFERSOUT")
                {
                    // The flag is cleared only after the push completes.
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new TransfersOutListPage());
                        busyLaunching = false;
                    }
                }
                else if (priceCheckViewModel.PriceCheckOptionValue == "TRANSFERSIN")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new TransfersInListPage());
                        busyLaunching = false;
                    }
                }
            }
        }
    }
}
