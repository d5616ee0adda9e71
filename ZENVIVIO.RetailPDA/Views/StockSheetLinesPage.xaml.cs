/*
 * Shows the lines of a stock sheet held in a shared StockSheetsViewModel and opens
 * ScanEditStockItemPage when that view model's PageCommand changes. The view model arrives as the
 * binding context, and OnBindingContextChanged caches it in _stockVM, which every handler then
 * uses. On appearing, the page subscribes to PropertyChanged, disables the edit button and reloads
 * lines using the current unit filter.
 */
using System;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class StockSheetLinesPage : ContentPage
    {
        /// <summary>
        /// Assigned in OnBindingContextChanged; it is null when the binding context is not a
        /// StockSheetsViewModel.
        /// </summary>
        StockSheetsViewModel _stockVM;
        public StockSheetLinesPage(StockSheetsViewModel stockVM)
        {
            InitializeComponent();

            this.BindingContext = stockVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _stockVM = this.BindingContext as StockSheetsViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Removing before adding keeps a single subscription, since OnDisappearing can leave
            // the handler attached.
            _stockVM.PropertyChanged -= Vm_PropertyChanged;
            _stockVM.PropertyChanged += Vm_PropertyChanged;

            // Assume it is disabled until item chosen to edit
            var btnEditLine = this.FindByName("btnEditLine") as Button;
            btnEditLine.IsEnabled = false;

            _stockVM.IsStockSheetAddEnabled = true;

            await _stockVM.GetCurrentSheetLines(_stockVM.ThisUnitOnly);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // While PageCommand is "SCANNEW" the handler stays attached, so the page still reacts
            // during the pushed scan page.
            if (this._stockVM != null && this._stockVM.PageCommand != "SCANNEW")
            {
                this._stockVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            var myListView = sender as ListView;

            if (myListView != null && myListView.SelectedItem != null)
            {
                this._stockVM.SelectedStockSheetLine = myListView.SelectedItem as IStockSheetLine;
                var btnEditLine = this.FindByName("btnEditLine") as Button;
                btnEditLine.IsEnabled = true;

                // Runs after the selection is stored, so the flags reflect the newly chosen line.
                _stockVM.SetIsSelectedFlags();
            }
        }


        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            this.Navigation.PopAsync();
        }


        public async void StockLineFilterCheckChanged(object sender, EventArgs e)
        {
            // The flag is flipped before reloading so the query uses the new filter value.
            _stockVM.ThisUnitOnly = !_stockVM.ThisUnitOnly;    // Toggle it

            await _stockVM.GetCurrentSheetLines(_stockVM.ThisUnitOnly);
        }

        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (this._stockVM.PageCommand == "SCANNEW")
                {
                    var scanPage = new ScanEditStockItemPage(this._stockVM);

                    // Clear PLU Details
                    if (_stockVM.SelectedStockSheetLine != null && _stockVM.SelectedStockSheetLine.PLUID.Length > 0)
                    {
                        // A line that already has a PLUID is replaced with an empty line for the
                        // current sheet, so the scan page starts blank.
                        _stockVM.SelectedStockSheetLine = new StockSheetLine(_stockVM.CurrentSheetRecord.StockSheetID);
                    }

                    await this.Navigation.PushAsync(scanPage);
                    // Scanning starts only after the scan page has been pushed.
                    _stockVM.StartScanning();
                }

                else if (this._stockVM.PageCommand == "EDITLINE")
                {
                    var scanEditPage = new ScanEditStockItemPage(this._stockVM);

                    await this.Navigation.PushAsync(scanEditPage);
                }
            }
        }
    }
}
