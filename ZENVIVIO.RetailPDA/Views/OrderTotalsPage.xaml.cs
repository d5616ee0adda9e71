/*
 * Displays order totals bound to the supplied orders view model, and closes itself as a modal page
 * when dismissed.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTotalsPage : ContentPage
    {
        public OrderTotalsPage(OrdersViewModel _ordersVM)
        {
            InitializeComponent();
            
            BindingContext = _ordersVM;
        }

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            // This removes the topmost modal page, so the page must have been shown modally.
            await Navigation.PopModalAsync();
        }
    }
}
