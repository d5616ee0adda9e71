/*
 * A Xamarin.Forms page that launches the store-setup shelf entry page in one of two modes. The
 * constructor makes a PriceCheckOptionViewModel the binding context, which hooks this page to the
 * view model's PropertyChanged. Each time the page appears, both scan buttons are hidden, then
 * re-shown if their names match an OptionID in the global menu options or the user is a superuser.
 * A change of PriceCheckOptionValue to either mode code pushes StoreSetupShelfEntryPage with the
 * matching setup type.
 */
using System;
using System.Collections.Generic;
using ZENVIVIO.RetailPDA.Models;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreSetupOptionsMenu : ContentPage
    {
        PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Set while a push is awaited, so further value changes during that navigation open no
        /// second page.
        /// </summary>
        bool busyLaunching;

        public StoreSetupOptionsMenu()
        {
            InitializeComponent();

            priceCheckViewModel = new PriceCheckOptionViewModel();

            BindingContext = priceCheckViewModel;
        }

        protected override void OnBindingContextChanged()
        {
            ((PriceCheckOptionViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!GlobalData.IsPhone)
            {
                DependencyService.Get<ZENVIVIO.RetailPDA.Interfaces.IBarcodeStringResult>().RemoveListener();
            }

            List<IMenuOptions> filteredMenu = GlobalPrivileges.globalMenuOptions;

            View startScan = FindByName("cmdStoreSetupScanOnly") as View;
            View scanAndPrice = FindByName("cmdStoreSetupScanAndPrice") as View;

            // Hidden first so only a matching privilege entry or the superuser flag makes them
            // visible.
            startScan.IsVisible = scanAndPrice.IsVisible = false;

            foreach (MenuOptions menu in filteredMenu)
            {
                // Null for option IDs with no named element on this page; those entries are
                // skipped.
                View foundMenuOption = FindByName<View>(menu.OptionID);
                if (foundMenuOption != null)
                {
                    foundMenuOption.IsVisible = true;
                }
            }

            if (GlobalData.ISSUPERUSER)
            {
                startScan.IsVisible = scanAndPrice.IsVisible = true;
            }
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PriceCheckOptionValue")
            {
                if (priceCheckViewModel.PriceCheckOptionValue == "STORESETUPSCANONLY")
                {
                    // A change arriving mid-navigation is dropped, not queued.
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new StoreSetupShelfEntryPage(GlobalData.StoreSetupType.Scan));
                        busyLaunching = false;
                    }
                }
                else if (priceCheckViewModel.PriceCheckOptionValue == "STORESETUPSCANANDPRICE")
                {
                    if (!busyLaunching)
                    {
                        busyLaunching = true;
                        await Navigation.PushAsync(new StoreSetupShelfEntryPage(GlobalData.StoreSetupType.ScanAndEnterPrice));
                        busyLaunching = false;
                    }
                }
            }
        }
    }
}
