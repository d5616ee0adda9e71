/*
 * Shows a compiled XAML page bound to a caller-supplied DeliveryViewModel, and closes itself from
 * the modal stack when dismissed.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryTotalsPage : ContentPage
    {
        public DeliveryTotalsPage(DeliveryViewModel _deliveryVM)
        {
            InitializeComponent();

            BindingContext = _deliveryVM;
        }

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            // Pops the topmost modal page, so this page must have been pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
