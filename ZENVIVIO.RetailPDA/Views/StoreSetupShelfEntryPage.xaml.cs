/*
 * Collects a shelf ID before store scanning by sharing one view model with the scan page created
 * here, so the ID typed on this page is the one the scan page sees. The ID is cleared each time
 * the page appears and must be non-empty before scanning.
 */
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StoreSetupShelfEntryPage : ContentPage
	{
        StoreSetupViewModel viewModel;
        StoreSetupScanPage scanPage;

        string _storeSetupMode;


        public StoreSetupShelfEntryPage(GlobalData.StoreSetupType storeSetupType)
        {
            
            InitializeComponent();

            scanPage = new StoreSetupScanPage();
            // The scan page supplies the view model, so binding this page to that same instance
            // writes the entered shelf ID straight into the scan state.
            viewModel = scanPage.GetScanPageViewModel();

            viewModel.CurrentShelfID = string.Empty;
            viewModel.SetupMode = storeSetupType;


            BindingContext = viewModel;

        }

        public string StoreSetupMode
        {
            get => _storeSetupMode;
            set
            {
                _storeSetupMode = value;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Because the ID is cleared here, returning from the scan page requires entering a new
            // shelf ID.
            viewModel.CurrentShelfID = "";

            (FindByName("entShelfID") as Entry).Focus();
        }
        async void OnClickedBack(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        async void OnClickedProceedToScanStore(object sender, EventArgs args)
        {
            // require only shelf ID (From scheme)
            if (!string.IsNullOrEmpty(viewModel.CurrentShelfID) )
            {
                // The scan page is reused on every push, so its state carries across visits.
                await Navigation.PushAsync(scanPage);
            }
            else
            {
                await DisplayAlert("Missing Shelf ID", "Shelf ID must be provided", "OK");

                return;
            }
        }


    }
}
