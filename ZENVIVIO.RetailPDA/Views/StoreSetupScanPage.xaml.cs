/*
 * Binds a scan page to a StoreSetupViewModel and reacts to its property changes. On appearing, it
 * registers itself as the view model's action-sheet displayer and loads the last scanned labels
 * for the current shelf. A new ScanResult is processed on the main thread, after which the
 * keyed-barcode-complete command runs if allowed. When ReadyForPriceEntry turns true, a modal
 * price-entry page opens that shares the same view model.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Helpers;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreSetupScanPage : ScanCapableView, IDisplayActionSheet
    {
        StoreSetupViewModel viewModel;

        public StoreSetupScanPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // OnAppearing and every handler below read this field, so it must be set before the
            // page appears.
            viewModel = BindingContext as StoreSetupViewModel;
            viewModel.PropertyChanged += Vm_PropertyChanged;
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            viewModel.ActionSheetDisplayer = this;
            await viewModel.GetLastScannedLabelList(viewModel.CurrentShelfID);
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public override ViewModel GetDefaultViewModel()
        {
            return new StoreSetupViewModel();
        }

        public StoreSetupViewModel GetScanPageViewModel()
        {
            return viewModel;
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScanResult")
            {
                // The result is read now, so the queued work processes the value from this
                // notification.
                var result = (this.BindingContext as ViewModel).ScanResult;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await (BindingContext as ViewModel).processScanCode(result.Text, false);

                    if (viewModel.KeyedBarcodeCompleteCmd.CanExecute(null))
                    {
                        viewModel.KeyedBarcodeCompleteCmd.Execute(null);
                    }
                });

            }

            // Any property whose name starts with this prefix triggers the check, but the page
            // opens only while the flag is true.
            if (e.PropertyName.StartsWith("ReadyForPriceEntry"))
            {
                if (viewModel.ReadyForPriceEntry)
                {
                    await Navigation.PushModalAsync(new StoreSetupEnterPrice(viewModel));
                }
            }
        }

        private void OnClickedScan(object sender, EventArgs e)
        {
            viewModel.ScanCommand.Execute(null);
        }

        private async void OnPLUIDEntryCompleted(Object sender, EventArgs e)
        {
            Entry entPLUID = this.FindByName("entPLUID") as Entry;
            if (entPLUID.Text != null && entPLUID.Text.Length > 0)
            {
                // Non-alphanumeric text is cleared so the user can key it again; null or empty
                // text gets a separate alert.
                if (!Utilities.isAlphaNumeric(entPLUID.Text))
                {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    entPLUID.Text = "";
                }
            }
            else
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
        }
    }
}
