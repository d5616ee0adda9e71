/*
 * Drives a page for adding a stock sheet, bound to the StockSheetsViewModel passed to its
 * constructor. Setting the binding context caches that view model, which is then used to clear the
 * added sheet note each time the page appears. The buttons go back or open a group selection
 * modal.
 */
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockSheetAddPage : ContentPage
    {
        private StockSheetsViewModel _stockVM;

        public StockSheetAddPage (StockSheetsViewModel stockVM)
		{
			InitializeComponent();
            // Assigning this fires OnBindingContextChanged, which fills _stockVM before
            // OnAppearing reads it.
            BindingContext = stockVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _stockVM = BindingContext as StockSheetsViewModel;
        }

        protected override void OnAppearing()
        {
            if (_stockVM != null)
            {
                _stockVM.AddedSheetNote = "";
            }
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        async void OnGroupSelectBtnClicked(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new PLUGroupSelectionView(BindingContext as ProductSetupViewModel));
        }

    }
}
