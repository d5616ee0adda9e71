/*
 * Shows the lines of an outbound stock transfer and routes the user to scan or edit pages, all
 * sharing one TransfersViewModel held as the binding context. Each time the page appears it
 * re-subscribes to the view model's PropertyChanged, removes earlier add-transfer pages from the
 * navigation stack, reloads the lines and stops the scan listener. Picking a row stores it as the
 * view model's selection and enables the edit button. The trash tap confirms, then runs
 * RemoveLineCmd. Setting PageCommand to "SCANNEW" or "EDITLINE" pushes an OUT or IN item page,
 * chosen by the transfer's TransferType.
 */
using System;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class TransfersOutLinesPage : ContentPage
    {
        TransfersViewModel _transfersVM;

        /// <summary>
        /// Only the binding context is set here; _transfersVM is filled from BindingContext in
        /// OnAppearing.
        /// </summary>
        public TransfersOutLinesPage(TransfersViewModel transfersVM)
        {
            InitializeComponent();
            BindingContext = transfersVM;
        }

        public TransfersOutLinesPage()
        {
            InitializeComponent();
            _transfersVM = new TransfersViewModel();
            BindingContext = _transfersVM;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                _transfersVM = BindingContext as TransfersViewModel;
                // Removing before adding keeps this page to one subscription, because OnAppearing
                // runs again whenever the page returns to the top of the stack.
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
                _transfersVM.PropertyChanged += Vm_PropertyChanged;
                // Pages titled "Transfers - Add…" are taken out of the stack, so going back from
                // here skips the add step.
                foreach (Page p in Navigation.NavigationStack)
                {
                    ContentPage cp = p as ContentPage;
                    if (cp.Title != null && cp.Title.StartsWith("Transfers - Add"))
                    {
                        Navigation.RemovePage(cp);
                    }
                }
                (this.FindByName<Button>("btnEditLine") as Button).IsEnabled = false;
                if (_transfersVM != null)
                {
                    // The lines are reloaded and the scan listener removed while the list is
                    // showing. Any exception in this method is swallowed, leaving the page as it
                    // stands.
                    await _transfersVM.GetCurrentTranfersLines();
                    _transfersVM.RemoveScanListener();
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // When SCANNEW has pushed a scan page, the subscription is kept so this page still
            // reacts to PageCommand changes made from it. Otherwise it is dropped, and OnAppearing
            // adds it back.
            if (_transfersVM != null && _transfersVM.PageCommand != "SCANNEW")
            {
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
            }
        }
        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView myListView = sender as ListView;
            if (myListView != null && myListView.SelectedItem != null)
            {
                _transfersVM.SelectedTransferLine = myListView.SelectedItem as ITransferLine;
                // TransferType is forced to "OUT" here. Vm_PropertyChanged uses this value to pick
                // the OUT edit page.
                _transfersVM.CurrentTransfersRecord.TransferType = "OUT";
                (this.FindByName<Button>("btnEditLine") as Button).IsEnabled = true;
                _transfersVM.SetIsSelectedFlags();
            }
        }

        public async void OnTapTrashRemove(object sender, EventArgs args)
        {
            // The loop only finds the selected line by RecordID so its description can appear in
            // the prompt. RemoveLineCmd takes no argument and acts on the view model's selection.
            // It stops after the first confirmed removal.
            foreach (ITransferLine transferLine in _transfersVM.CurrentTransferLines)
            {
                if (_transfersVM.SelectedTransferLine != null && _transfersVM.SelectedTransferLine.RecordID == transferLine.RecordID)
                {
                    if (await DisplayAlert("Remove Item", "Are you sure you wish to remove this item -" + transferLine.PLUDescription + "- ?", "YES", "NO")
                        && _transfersVM.RemoveLineCmd.CanExecute(null))
                    {
                        _transfersVM.RemoveLineCmd.Execute(null);
                        return;
                    }
                }
            }
        }

        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            // While the view model is busy, both steps are skipped, so the back button does
            // nothing.
            if (_transfersVM != null && !_transfersVM.IsBusy)
            {
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
            }
            if (_transfersVM != null && !_transfersVM.IsBusy)
            {
                await Navigation.PopAsync();
            }
        }
        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (_transfersVM.PageCommand == "SCANNEW")
                {
                    // Only one of the two pages is built: "OUT" gives the OUT page, and any other
                    // type gives the IN page.
                    ScanEditTransferItemPage sp = null;
                    ScanEditTransferInItemPage spin = null;
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        sp = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        spin = new ScanEditTransferInItemPage(_transfersVM);
                    }
                    // A new TransferLine for the current TransferID replaces the selection before
                    // the page opens. The scan page therefore starts on a fresh line, not the one
                    // picked in the list.
                    _transfersVM.SelectedTransferLine = new TransferLine(_transfersVM.CurrentTransfersRecord.TransferID);
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        await Navigation.PushAsync(sp);
                    }
                    else
                    {
                        await Navigation.PushAsync(spin);
                    }
                    // Scanning starts only after the push has finished.
                    _transfersVM.StartScanning();
                }
                else if (_transfersVM.PageCommand == "EDITLINE")
                {
                    // EDITLINE keeps the SelectedTransferLine chosen in the list, so the pushed
                    // page edits that line.
                    ScanEditTransferItemPage sp = null;
                    ScanEditTransferInItemPage spin = null;
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        sp = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        spin = new ScanEditTransferInItemPage(_transfersVM);
                    }
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        await Navigation.PushAsync(sp);
                    }
                    else
                    {
                        await Navigation.PushAsync(spin);
                    }
                }
            }
        }
    }
}
