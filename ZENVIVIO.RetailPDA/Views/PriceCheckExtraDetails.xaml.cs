/*
 * A modal page shows extra price-check details bound to a view model supplied by its caller, and
 * removes itself from the modal stack when dismissed.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PriceCheckExtraDetails : ContentPage
	{

        public PriceCheckExtraDetails (PriceCheckViewModel vm)
        {
            InitializeComponent();
            // Bindings declared in the XAML read from the caller's view model instance.
            this.BindingContext = vm;
        }

        public async void OnDismissClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
	}
}
