/*
 * Shows the lines of the current transfer and routes the user to add, edit or remove them through
 * a shared TransfersViewModel. OnAppearing takes the view model from the binding context into a
 * field, subscribes to its PropertyChanged event, drops stale add pages from the navigation stack
 * and reloads the lines. A change of the view model's PageCommand to SCANNEW or EDITLINE pushes an
 * item page that gets the same view model instance, chosen by whether the transfer type is OUT.
 * Row selection sets the view model's selected line, which the edit and remove actions then use.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersInLinesPage : ContentPage
    {

        /// <summary>
        /// Filled only by the parameterless constructor or by OnAppearing, so the event handlers
        /// rely on OnAppearing having run first.
        /// </summary>
        TransfersViewModel _transfersVM;

        /// <summary>
        /// Uses a view model handed in by the caller, so this page and the pages it pushes share
        /// one instance; the field is taken from the binding context later.
        /// </summary>
        public TransfersInLinesPage(TransfersViewModel transfersVM)
        {
            InitializeComponent();

            this.BindingContext = transfersVM;
            
        }

        //---------------------------------------------
        public TransfersInLinesPage()
        {
            InitializeComponent();

            // With no caller-supplied view model, the page creates and owns its own.
            _transfersVM = new TransfersViewModel();

            this.BindingContext = _transfersVM;
        }
        //---------------------------------------------
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();  
        }
        //---------------------------------------------
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Any exception, including a failed load of the lines, is swallowed so the page still
            // shows.
            try
            {
                _transfersVM = this.BindingContext as TransfersViewModel;
                // Removing before adding keeps exactly one handler when the page appears
                // repeatedly, so one PageCommand change cannot push two pages.
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
                _transfersVM.PropertyChanged += Vm_PropertyChanged;

                //Make sure that we remove any Add pages that are in the Navigation Stack (remove previous versions of popup)
                foreach (Page p in Navigation.NavigationStack)
                {
                    ContentPage cp = p as ContentPage;
                    // Pages without a title are left on the stack.
                    if (cp.Title != null)
                    {
                        if (cp.Title.StartsWith("Transfers - Add"))
                        {
                            Navigation.RemovePage(cp);
                        }
                    }
                }

                Button btnEditLine = this.FindByName("btnEditLine") as Button;
                // Editing stays off until a row is picked in OnSelectedItem.
                btnEditLine.IsEnabled = false;

                if (_transfersVM != null)
                {
                    // Lines are reloaded on every appearance, so changes made on a pushed item
                    // page show on return; the scan listener is then removed, and StartScanning is
                    // only called again when a new line is requested.
                    await _transfersVM.GetCurrentTranfersLines();

                    _transfersVM.RemoveScanListener();
                }
            }
            catch (Exception)
            { }
        }
        //---------------------------------------------
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //unsubscribe from the ViewModel event (if the ScanNewLine is involved, we leave the subscription alive)
            if (_transfersVM != null)                
                if (_transfersVM.PageCommand != "SCANNEW")
                {
                    _transfersVM.PropertyChanged -= Vm_PropertyChanged;
                }
        }
        //---------------------------------------------
        public void OnSelectedItem(object sender, EventArgs args)
        {
            if (sender is ListView lView)
            {
                if (lView.SelectedItem != null)
                {
                    // A selected item that is not an ITransferLine leaves the selection null.
                    _transfersVM.SelectedTransferLine = lView.SelectedItem as Models.ITransferLine;

                    Button btnEditLine = this.FindByName("btnEditLine") as Button;
                    btnEditLine.IsEnabled = true;

                    // Called after the assignment so the flags reflect the newly selected line.
                    _transfersVM.SetIsSelectedFlags();
                }
            }
        }
        //---------------------------------------------
        public async void OnTapTrashRemove(object sender, EventArgs args)
        {
            // The loop only finds the selected line to show its description in the prompt; with no
            // selection, or on NO, nothing is removed.
            foreach (var s in _transfersVM.CurrentTransferLines)
            {
                if (_transfersVM.SelectedTransferLine != null && _transfersVM.SelectedTransferLine.RecordID == s.RecordID)
                {
                    if (await DisplayAlert("Remove Item", "Are you sure you wish to remove this item -" + s.PLUDescription + "- ?", "YES", "NO"))
                    {
                        if (_transfersVM.RemoveLineCmd.CanExecute(null))
                        {
                            _transfersVM.RemoveLineCmd.Execute(null);
                            // Returning right after Execute stops the loop from going on over a
                            // collection the command may have changed.
                            return;
                        }
                    }
                }
            }
        }
        //---------------------------------------------
        public async void OnBackButtonPressed(object sender, EventArgs args)
        {
            //unsubscribe from the ViewModel event
            if (_transfersVM != null)
            {
                // The handler is dropped before the pop so the view model no longer drives
                // navigation from this page.
                _transfersVM.PropertyChanged -= Vm_PropertyChanged;
            }

            if (_transfersVM != null)
                if (!_transfersVM.IsBusy)
                {
                    // The page is only popped while the view model is not busy.
                    await Navigation.PopAsync();
                }
        }
        //---------------------------------------------    
        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only PageCommand changes drive navigation here; other property changes are ignored.
            if (e.PropertyName == "PageCommand")
            {
                if (_transfersVM.PageCommand == "SCANNEW")
                {
                    ScanEditTransferItemPage pageScanNewReturnsItem = null;
                    ScanEditTransferInItemPage pageTransferInScanNewItem = null;

                    // TransferType OUT uses ScanEditTransferItemPage; any other value, for example
                    // IN, uses ScanEditTransferInItemPage.
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")// do the common but different
                    {
                        pageScanNewReturnsItem = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        pageTransferInScanNewItem = new ScanEditTransferInItemPage(_transfersVM);
                    }

                    //provides recordID for the new record that we will create later
                    _transfersVM.SelectedTransferLine = new Models.TransferLine(_transfersVM.CurrentTransfersRecord.TransferID);

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")// do the common but different
                    {
                        await Navigation.PushAsync(pageScanNewReturnsItem);
                    }
                    else
                    {
                        await Navigation.PushAsync(pageTransferInScanNewItem);
                    }

                    // Scanning starts only after the item page has been pushed, pairing with
                    // RemoveScanListener in OnAppearing.
                    _transfersVM.StartScanning();
                }
                else if (_transfersVM.PageCommand == "EDITLINE")
                {
                    // Unlike SCANNEW, editing keeps the line already chosen in OnSelectedItem
                    // instead of creating a new one.
                    ScanEditTransferItemPage pageScanNewReturnsItem2 = null;
                    ScanEditTransferInItemPage pageTransferInScanNewItem = null;

                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")// do the common but different
                    {
                        pageScanNewReturnsItem2 = new ScanEditTransferItemPage(_transfersVM);
                    }
                    else
                    {
                        pageTransferInScanNewItem = new ScanEditTransferInItemPage(_transfersVM);
                    }

                    pageScanNewReturnsItem2 = new ScanEditTransferItemPage(_transfersVM);
                    // The push again depends on the transfer type, so OUT transfers open the
                    // returns-style page and others the transfer-in page.
                    if (_transfersVM.CurrentTransfersRecord.TransferType == "OUT")// do the common but different
                    {
                        await Navigation.PushAsync(pageScanNewReturnsItem2);
                    }
                    else
                    {
                        await Navigation.PushAsync(pageTransferInScanNewItem);
                    }
                }
            }
        }

    }
}
