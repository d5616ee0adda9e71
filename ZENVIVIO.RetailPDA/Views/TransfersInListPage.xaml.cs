/*
 * Shows the open incoming transfers through a TransfersViewModel that the page creates and binds
 * to itself. Each time the page appears, it registers itself as the view model's action sheet
 * displayer and reloads the list with "IN". Tapping a row sets the view model's current record.
 * Changes to PageCommand push an add page or a lines page, and each is handed this same view
 * model, so those pages share state with this list.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersInListPage : ContentPage, IDisplayActionSheet
    {
        TransfersViewModel transfersVM;

        public TransfersInListPage()
        {
            InitializeComponent();
            BindingContext = new TransfersViewModel();
            transfersVM = BindingContext as TransfersViewModel;
            // Subscribed once here, so the handler follows the view model created in this
            // constructor.
            transfersVM.PropertyChanged += Vm_PropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            transfersVM = BindingContext as TransfersViewModel;

            if(transfersVM != null)
            {
                transfersVM.ActionSheetDisplayer = this;
                // Runs on every appearance, including returning from pushed pages, so the list is
                // refreshed after adding or editing.
                await transfersVM.GetOpenTransfers("IN");
            }
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView lv = sender as ListView;
            if(lv != null)
            {
                // A cleared selection is ignored, keeping the previous current record.
                if(lv.SelectedItem != null)
                    transfersVM.CurrentTransfersRecord = lv.SelectedItem as Models.ITransfer;
            }
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "PageCommand")
            {
                // Comparisons are case-sensitive, and each command is tested separately.
                if(transfersVM.PageCommand.Equals("AddTransfer"))
                {
                    await Navigation.PushAsync(new TransfersOutAddPage(transfersVM));
                }
                // PageCommand to pass back from Lines that the record was selected correctly
                if(transfersVM.PageCommand.Equals("EditTransfer"))
                {
                    TransfersInLinesPage p = new TransfersInLinesPage(transfersVM);
                    // Relies on a row having been selected first, since the ID is read from the
                    // current record.
                    transfersVM.TransferID = transfersVM.CurrentTransfersRecord.TransferID;
                    await Navigation.PushAsync(p);
                }
                // PageCommand to pass back from Lines that the record was Added correctly
                if(transfersVM.PageCommand.Equals("ADDEDTRANSFER"))
                {
                    TransfersInLinesPage p = new TransfersInLinesPage(transfersVM);
                    await Navigation.PushAsync(p);
                }
            }
            
        }
    }
}
