/*
 * A XAML page that shows details bound to an orders view model supplied by its caller, and closes
 * itself from the modal stack when dismissed.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderItemExtraDetailsPage : ContentPage
	{
        public OrderItemExtraDetailsPage(OrdersViewModel _ordersVM)
        {
            InitializeComponent();
            BindingContext = _ordersVM;
        }

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            // Closes whichever page is on top of the modal stack, so this page must be shown
            // modally.
            await Navigation.PopModalAsync();
        }
    }
}
