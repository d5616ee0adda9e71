/*
 * Runs a modal price-entry page bound to a StoreSetupViewModel. Assigning the binding context
 * caches the view model, and appearing registers the page as its action-sheet displayer and
 * selects the price. Each edit reformats the price to two decimals, and completing closes the page
 * unless the field is empty.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreSetupEnterPrice : ContentPage, IDisplayActionSheet
    {
        private StoreSetupViewModel viewModel;
        public StoreSetupEnterPrice(StoreSetupViewModel sViewModel)
        {
            BindingContext = sViewModel;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Lets the view model show action sheets through this page.
            viewModel.ActionSheetDisplayer = this;
            Entry entPrice = this.FindByName<View>("entPrice") as Entry;
            entPrice.Focus();
            // Queued so the selection applies after the focus request, letting the next keystroke
            // replace the whole price.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (entPrice == null || entPrice.Text == null || entPrice.Text.Length <= 0)
                    return; //empty string - nothing to do!
                entPrice.CursorPosition = 0; //reset cursor
                entPrice.SelectionLength = entPrice.Text.Length; //select the contents
            });

        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = BindingContext as StoreSetupViewModel;
        }
        /// <summary>
        /// Treats every typed digit as cents: for "12.345" the dot is removed, 12345 is divided by
        /// 100, and the text becomes "123.45", which parses back to the same value.
        /// </summary>
        void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entPrice = sender as Entry;
            decimal Value;
            if (decimal.TryParse(entPrice.Text.Replace(".", ""), out Value))
            {
                Value = Value / (decimal)100.0;
                entPrice.Text = Value.ToString("f2");
            }
        }
        async void OnPriceEntryCompleteClicked(object source, EventArgs args)
        {
            Entry entPrice = this.FindByName<View>("entPrice") as Entry;
            // An empty price keeps the modal open and returns focus to the field.
            if (entPrice.Text == null || entPrice.Text.Length <= 0)
            {
                await DisplayAlert("Empty Price", "Price field cannot be empty", "OK");
                entPrice.Focus();
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
            await Navigation.PopModalAsync();
            });
        }
    }
}
