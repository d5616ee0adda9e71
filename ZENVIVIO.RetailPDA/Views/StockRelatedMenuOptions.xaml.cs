/*
 * Shows wastage, stock sheet and stock adjustment buttons according to the user's menu privileges,
 * and opens the matching page when the view model reports a choice. The constructor sets a
 * PriceCheckOptionViewModel as binding context, which makes OnBindingContextChanged subscribe to
 * its PropertyChanged. Button visibility is worked out again each time the page appears. A change
 * to PriceCheckOptionValue pushes one page, guarded by a shared busy flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockRelatedMenuOptions : ContentPage
    {
        PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Shared by all three branches, so only one push runs at a time; a choice made while a
        /// push is still awaited is dropped, not queued.
        /// </summary>
        bool busyLaunching = false;

        public StockRelatedMenuOptions()
        {
            InitializeComponent();
            priceCheckViewModel = new PriceCheckOptionViewModel();
            this.BindingContext = priceCheckViewModel;
        }

        /// <summary>
        /// The binding context must be a PriceCheckOptionViewModel here, and each change of context
        /// adds one more handler.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            (this.BindingContext as PriceCheckOptionViewModel).PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Hiding every button first means options the user no longer holds do not stay visible
            // from an earlier appearance.
            cmdStockWastage.IsVisible = cmdStockSheet.IsVisible = cmdStockAdjustment.IsVisible = false;

            if (!GlobalData.IsPhone)
            {
                // On non-phone devices the barcode listener is removed while this menu is shown.
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }

            List<IMenuOptions> options = GlobalPrivileges.globalMenuOptions;
            var stkWastage = this.FindByName<View>("cmdStockWastage");
            var stkSheets = this.FindByName<View>("cmdStockSheet");
            var stkAdjustment = this.FindByName("cmdStockAdjustment") as View;
            stkWastage.IsVisible = stkSheets.IsVisible = stkAdjustment.IsVisible = false;

            // Each option's OptionID is matched against an x:Name on this page, so an option with
            // ID "cmdStockSheet" reveals only that button; IDs with no match are skipped.
            foreach (MenuOptions option in options)
            {
                var foundControl = this.FindByName<View>(option.OptionID);
                if (foundControl != null)
                    foundControl.IsVisible = true;
            }

            // Superusers see all three buttons whatever the privilege list holds.
            if (GlobalData.ISSUPERUSER)
            {
                stkWastage.IsVisible = stkSheets.IsVisible = stkAdjustment.IsVisible = true;
            }
        }

        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property triggers navigation, and values other than the three codes below
            // do nothing.
            if (e.PropertyName == "PriceCheckOptionValue")
            {
                string option = priceCheckViewModel.PriceCheckOptionValue;
                if (option == "WASTAGE")
                {
                    if (!this.busyLaunching)
                    {
                        this.busyLaunching = true;

                        await Navigation.PushAsync(new StockWastagePage());

                        // Cleared only after PushAsync completes, which lets another choice open a
                        // page.
                        this.busyLaunching = false;
                    }

                }
                else if (option == "STOCKSHEETS")
                {
                    if (!this.busyLaunching)
                    {
                        this.busyLaunching = true;

                        await Navigation.PushAsync(new StockSheetListPage());

                        this.busyLaunching = false;
                    }
                }
                else if (option == "STOCKADJUST")
                {
                    if (!this.busyLaunching)
                    {
                        this.busyLaunching = true;

                        await Navigation.PushAsync(new StockAdjustmentPage());

                        this.busyLaunching = false;
                    }
                }
            }
        }
    }
}
