/*
 * A Xamarin.Forms page for testing a deal against a keyed or scanned barcode, backed by a
 * DealViewModel. While the page is visible it listens to the view model's PropertyChanged: it
 * subscribes in OnAppearing and unsubscribes in OnDisappearing. Keyed barcodes are validated and
 * passed to KeyedBarcodeTestCompleteCmd. Later ScanningStatus changes either raise a not-on-file
 * alert or enable the test button. Both back paths clear the view model's Mode.
 */
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXingScannerPage = ZXing.Net.Mobile.Forms.ZXingScannerPage;
using System.Timers;


namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealCheckTestPage : ScanCapableView, IDisplayActionSheet
    {
        DealViewModel viewModel;
        ZXingScannerPage camScannerPage = null;
        private bool isViewBusy;

        public DealCheckTestPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null binding context is replaced by a new DealViewModel before it reaches the base
        /// view, so this page always starts with a deal view model.
        /// </summary>
        public DealCheckTestPage(ViewModel bindingContext) : base(bindingContext ?? new DealViewModel())
        {
            InitializeComponent();
            ControlName = "cmdDealCheck";
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The rest of the page assumes the binding context is a DealViewModel.
            viewModel = BindingContext as DealViewModel;
            viewModel.PropertyChanged += Vm_PropertyChanged;
        }

        protected async override void OnAppearing()
        {
            // Registers this page so the view model can show action sheets through it.
            viewModel.ActionSheetDisplayer = this;
            // Removing before adding keeps a single subscription even though
            // OnBindingContextChanged also subscribes; removing an absent handler does nothing.
            viewModel.PropertyChanged -= Vm_PropertyChanged;
            viewModel.PropertyChanged += Vm_PropertyChanged;
            entPLUID.Focus();
        }
        public async void OnBackClicked(object sender, EventArgs args)
        {
            // Mode is cleared on both the toolbar back button and the hardware back button.
            viewModel.Mode = "";
            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.Mode = "";
            return base.OnBackButtonPressed();
        }


        public override ViewModel GetDefaultViewModel()
        {
            return new DealViewModel();
        }

       
        /// <summary>
        /// Works only when a deal entry is selected, and opens the lines page with the same view
        /// model. PushAsync completes once the page is shown, so the entry is cleared then, not
        /// when the user returns.
        /// </summary>
        public async void OnAllClicked(object sender, EventArgs args)
        {
            if (viewModel != null && viewModel.SelectedDealEntry != null)
            {
                isViewBusy = true;

                var listPage = new DealTestLinesPage(viewModel);
                await Navigation.PushAsync(listPage);

                isViewBusy = false;
                entPLUID.Text = "";

                return;
            }

        }

        private void OnClickedScan(object sender, EventArgs e)
        {
            viewModel.CamScanCmd.Execute(null);
        }

        public async void OnScanClicked(object sender, EventArgs args)
        {
            if (viewModel != null && viewModel.SelectedDealEntry != null)
            {
                // This local lookup shadows the XAML-generated field of the same name.
                Entry entPLUID = FindByName<View>("entPLUID") as Entry;
                entPLUID.Text = "";

                // Text was just emptied. Re-focusing on the main thread leaves the blank entry
                // ready for the next scan or keyed input.
                Device.BeginInvokeOnMainThread(() =>
                {
                    entPLUID.Unfocus();
                    entPLUID.CursorPosition = 0;
                    entPLUID.SelectionLength = entPLUID.Text.Length;
                    entPLUID.Focus();
                });
            }

        }

        private async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {

            Entry entPLUID = FindByName<View>("entPLUID") as Entry;

            if (entPLUID.Text != null && entPLUID.Text.Length > 0)
            {
                bool vldBrcd = Utilities.isAlphaNumeric(entPLUID.Text);

                // Input that fails the alphanumeric check is cleared and never reaches the view
                // model.
                if (!vldBrcd)
                {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    entPLUID.Text = "";
                    return;
                }

                string PLUID = entPLUID.Text;

                // The test button is enabled only when the command accepted the barcode.
                if (viewModel.KeyedBarcodeTestCompleteCmd.CanExecute(null))
                {
                    viewModel.KeyedBarcodeTestCompleteCmd.Execute(PLUID);

                    Button btnTest = FindByName<View>("btnTest") as Button;
                    btnTest.IsEnabled = true;
                }
            }
            else
            {
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here stops a hidden page from showing alerts.
            viewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                if (!string.IsNullOrEmpty(viewModel.ProductDescription))
                {
                    // A not-on-file result resets the barcode and description, then returns before
                    // the button check.
                    if (viewModel.ProductDescription.StartsWith("NOT ON FILE"))
                    {
                        await DisplayAlert("Product Not on file", "This product isn't on file.", "OK");

                        viewModel.TestPLUID = "";
                        viewModel.ProductDescription = "";

                        return;
                    }
                }

                if (viewModel.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    btnTest.IsEnabled = true;
                }
            }

        }

    }

}
