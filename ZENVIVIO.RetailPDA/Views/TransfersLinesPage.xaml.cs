/*
 * Shows the lines of the current transfer and sends the user to a scan or edit item page, all
 * through one shared TransfersViewModel that the item pages also receive. OnAppearing subscribes
 * to the view model's PropertyChanged, loads the lines and removes the scan listener.
 * Vm_PropertyChanged reacts when PageCommand becomes "SCANNEW" or "EDITLINE" and pushes the out or
 * in item page, depending on whether TransferType is "OUT". The subscription is dropped on back
 * navigation and on disappearing, except while PageCommand is "SCANNEW".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.ComponentModel;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersLinesPage : ContentPage
    {
        /// <summary>
        /// Set in the parameterless constructor, otherwise only in OnAppearing from BindingContext,
        /// so handlers that use it assume the page has appeared.
        /// </summary>
        TransfersViewModel _transfersVM;

        public TransfersLinesPage(TransfersViewModel transfersVM)
        {

            InitializeComponent();
            // _transfersVM stays null here and is filled from BindingContext in OnAppearing.
            BindingContext = transfersVM;
        }

        public TransfersLinesPage()
        {
            InitializeComponent();
            _transfersVM = new TransfersViewModel();
            BindingContext = _transfersVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _transfersVM = this.BindingContext as TransfersViewModel;
                // Removing before adding keeps a single subscription when the page appears
                // repeatedly, e.g. after returning from an item page.
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
                _transfersVM.PropertyChanged += Vm_PropertyChanged;

                // Quick workaround to prevent double calls to ScanNew
                foreach (Page p in Navigation.NavigationStack)
                {
                    ContentPage cp = p as ContentPage;
                    if (cp.Title != null && cp.Title.StartsWith("Transfers - Add"))
                    {
                        Navigation.RemovePage(cp);
                    }
                }

                // The edit button starts disabled on every appearance and is only enabled by
                // OnSelectedItem once a line is picked.
                Button btnEdit = FindByName<View>("btnEditLine") as Button;
                btnEdit.IsEnabled = false;

                if (_transfersVM != null)
                {
                    // Load Lines
                    await _transfersVM.GetCurrentTranfersLines();
                    // Called only after the lines have finished loading; the SCANNEW branch calls
                    // StartScanning again after pushing an item page.
                    _transfersVM.RemoveScanListener();
                }
            }
            catch (Exception ex)
            {
                // For debug purposes
                var msg = ex.Message;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_transfersVM != null)
            {
                // With "SCANNEW" the push of the item page triggers this method, and keeping the
                // handler lets PageCommand changes made while that page is on top still reach this
                // page.
                if (_transfersVM.PageCommand != "SCANNEW")
                {
                    _transfersVM.PropertyChanged -= Vm_PropertyChanged;
                }
            }
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            var lvItem = sender as ListView;
            if (lvItem != null && lvItem.SelectedItem != null)
            {
                _transfersVM.SelectedTransferLine = lvItem.SelectedItem as ITransferLine;

                Button btnEdit = FindByName<View>("btnEditLine") as Button;
                btnEdit.IsEnabled = true;

                // Runs after SelectedTransferLine is updated so the flags reflect the new
                // selection.
                _transfersVM.SetIsSelectedFlags();
            }
        }

        /// <summary>
        /// Matches lines to the selection by RecordID and prompts with that line's description; on
        /// YES the command runs with a null parameter and the method returns, while NO lets the
        /// loop go on to any further line with the same RecordID.
        /// </summary>
        public async void OnTapTrashRemove(object sender, EventArgs args)
        {
            // Get tapped line data
            foreach (ITransferLine tline in _transfersVM.CurrentTransferLines)
            {
                if (_transfersVM.SelectedTransferLine != null && _transfersVM.SelectedTransferLine.RecordID == tline.RecordID)
                {
                    // Prompt for remove
                    var answer = await DisplayAlert("Remove Item", "Are you sure you wish to remove this item -" + tline.PLUDescription + "- ?", "YES", "NO");
                    if (answer)
                    {
                        // Call cmmand to delete request
                        if (_transfersVM.RemoveLineCmd.CanExecute(null))
                        {
                            _transfersVM.RemoveLineCmd.Execute(null);
                            return;
                        }

                    }

                }
            }

        }

        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            if (_transfersVM != null)
            {
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
            }

            // The handler is already detached above, but the pop only happens when the view model
            // is not busy.
            if (_transfersVM != null && !_transfersVM.IsBusy)
            {
                await Navigation.PopAsync();
            }
        }

        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (_transfersVM.PageCommand == "SCANNEW")
                {
                    ScanEditTransferItemPage itemPage = null;
                    ScanEditTransferInItemPage transferInItemPage = null;

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        itemPage = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        transferInItemPage = new ScanEditTransferInItemPage(_transfersVM);
                    }

                    // A new TransferLine bound to the current TransferID becomes the selection, so
                    // the pushed page works on a fresh line rather than the one chosen in the
                    // list.
                    _transfersVM.SelectedTransferLine = new TransferLine(_transfersVM.CurrentTransfersRecord.TransferID);

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        await Navigation.PushAsync(itemPage);
                    }
                    else
                    {
                        await Navigation.PushAsync(transferInItemPage);
                    }


                    // Runs only after the push has completed.
                    _transfersVM.StartScanning();
                }
                else if (_transfersVM.PageCommand == "EDITLINE")
                {
                    ScanEditTransferItemPage itemPage = null;
                    ScanEditTransferInItemPage transferInItemPage = null;

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        itemPage = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        transferInItemPage = new ScanEditTransferInItemPage(_transfersVM);
                    }

                    itemPage = new ScanEditTransferItemPage(_transfersVM);

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        await Navigation.PushAsync(itemPage);
                    }
                    else
                    {
                        await Navigation.PushAsync(transferInItemPage);
                    }
                }
            }
        }
    }
}
