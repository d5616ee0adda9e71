/*
 * Shows the price-reduction screen: the constructor creates its view model, gives it this page for
 * action sheets and binds it, then watches its property changes so a multiple-match result opens a
 * modal product selection list sharing the same view model.
 */
using System.ComponentModel;
using Microsoft.AppCenter.Analytics;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceReductionPage : ContentPage, Interfaces.IDisplayActionSheet
    {
        PriceReductionsViewModel viewModel;

        public PriceReductionPage()
        {
            InitializeComponent();
            viewModel = new PriceReductionsViewModel { ActionSheetDisplayer = this };
            viewModel.PropertyChanged += Vm_PropertyChanged;
            BindingContext = viewModel;
        }

        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Opens the list only when the flag changes to true; a change back to false does
            // nothing.
            if (e.PropertyName == "FoundMultipleMatchingProducts" && viewModel.FoundMultipleMatchingProducts)
                await Navigation.PushModalAsync(new ProductSelectionListPage(viewModel));
        }

        protected override void OnAppearing()
        {
            Analytics.TrackEvent("userEnteredReductionPrinting");
        }
    }
}
