/*
 * Presents the price-check menu, whose three command views are enabled from the global menu
 * options each time the page appears. A PriceCheckOptionViewModel is the binding context, and its
 * PropertyChanged event drives navigation: when the chosen option value changes, the matching page
 * is pushed.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceCheckOptionsMenu : ContentPage
    {
        public PriceCheckOptionsMenu()
        {
            InitializeComponent();
            // Assigned before BindingContext so that the field is already set when the
            // property-changed handler first reads it.
            priceCheckViewModel = new PriceCheckOptionViewModel();
            BindingContext = priceCheckViewModel;
        }

        private PriceCheckOptionViewModel priceCheckViewModel;
        /// <summary>
        /// Runs when the constructor assigns BindingContext, subscribing the handler to that view
        /// model's changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            (BindingContext as PriceCheckOptionViewModel).PropertyChanged +=
                  new PropertyChangedEventHandler(Vm_PropertyChanged);
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var listener = DependencyService.Get<IBarcodeStringResult>();
            // Clears the barcode listener each time this menu comes into view.
            listener.RemoveListener();

            var options = GlobalPrivileges.globalMenuOptions;
            // Disable all
            var cmdPriceCheck = this.FindByName<View>("cmdPriceCheck");
            var cmdLabelling = this.FindByName<View>("cmdLabelling");
            var cmdPriceReduction = this.FindByName<View>("cmdPriceReduction");

            // Every command starts disabled, so only options present in the global list end up
            // enabled.
            cmdLabelling.IsEnabled = cmdPriceReduction.IsEnabled = cmdPriceCheck.IsEnabled = false;
            // Enable All on Global List
            foreach (MenuOptions option in options)
            {
                // OptionID is used as an element name, so an option such as "cmdLabelling" enables
                // that view, while IDs naming no element on this page return null and are skipped.
                var item = this.FindByName<View>(option.OptionID);
                if (item != null)
                    item.IsEnabled = true;
            }
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the option value trigger navigation, and values other than the three
            // below push nothing.
            if (e.PropertyName == "PriceCheckOptionValue")
            {
                if (priceCheckViewModel.PriceCheckOptionValue == "PRICECHECK")
                {
                    await Navigation.PushAsync(new PriceCheckProto());
                }
                else
                if (priceCheckViewModel.PriceCheckOptionValue == "LABELLING")
                {
                    await Navigation.PushAsync(new ProductScanPage());
                }
                else
                if (priceCheckViewModel.PriceCheckOptionValue == "PRICEREDUCTION")
                {
                    await Navigation.PushAsync(new PriceReductionPage());
                }
            }
        }
    }
}
