/*
 * Lists open outgoing transfers and shares one TransfersViewModel with every page it opens. Each
 * time the page appears, it registers itself as the view model's action-sheet displayer and loads
 * open "OUT" transfers. Tapping a row sets the view model's current record. Navigation follows
 * changes to the view model's PageCommand: "AddTransfer" opens the add page, while "EditTransfer"
 * and "ADDEDTRANSFER" open the lines page.
 */
using System;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Views;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersOutListPage : IDisplayActionSheet
    {
        TransfersViewModel transfersVM;

        public TransfersOutListPage()
        {
            InitializeComponent();

            BindingContext = new TransfersViewModel();

            // The cast reads back the instance just assigned, so the field and BindingContext hold
            // the same view model.
            transfersVM = this.BindingContext as TransfersViewModel;

            // Subscribed only in the constructor, so showing the page again does not add a second
            // handler.
            transfersVM.PropertyChanged += Vm_PropertyChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            transfersVM = BindingContext as TransfersViewModel;

            if (transfersVM != null)
            {
                transfersVM.ActionSheetDisplayer = this;

                await transfersVM.GetOpenTransfers("OUT");

            }
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            var list = sender as Xamarin.Forms.ListView;
            if (list != null && list.SelectedItem != null)
            {
                transfersVM.CurrentTransfersRecord = list.SelectedItem as Models.ITransfer;
                // Stamps the selected record as outgoing on the shared view model.
                transfersVM.CurrentTransfersRecord.TransferType = "OUT";
            }
        }

        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "PageCommand")
            {
                if (transfersVM.PageCommand.Equals("AddTransfer"))
                {
                    await Navigation.PushAsync(new Views.TransfersOutAddPage(transfersVM));
                }

                if (transfersVM.PageCommand.Equals("EditTransfer"))
                {
                    var toPage = new Views.TransfersOutLinesPage(this.transfersVM);
                    // The selected record's ID is copied before the push so the lines page,
                    // sharing this view model, works on that transfer; a record must already be
                    // selected.
                    transfersVM.TransferID = transfersVM.CurrentTransfersRecord.TransferID;
                    await Navigation.PushAsync(toPage);
                }

                if (transfersVM.PageCommand.Equals("ADDEDTRANSFER"))
                {
                    // No ID is copied, so the lines page uses whatever TransferID the view model
                    // already holds.
                    var toPage = new Views.TransfersOutLinesPage(this.transfersVM);
                    await Navigation.PushAsync(toPage);
                }
            }
        }
    }
}
