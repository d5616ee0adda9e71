/*
 * Lists open stock sheets and opens the add or line-editing pages when the view model's
 * PageCommand changes. The page creates one StockSheetsViewModel and passes it to every page it
 * pushes. Each time the page appears it reloads the open sheets and subscribes to property
 * changes; it unsubscribes on leaving unless an add is under way.
 */
using System;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockSheetListPage : ContentPage, IDisplayActionSheet
    {
        StockSheetsViewModel stockVM;

        public StockSheetListPage()
        {
            InitializeComponent();
            this.BindingContext = new StockSheetsViewModel();
            stockVM = this.BindingContext as StockSheetsViewModel;
        }

        StockSheetAddPage addPage;
        protected async override void OnAppearing()
        {
            (this.BindingContext as ViewModel).ActionSheetDisplayer = this;
            base.OnAppearing();
            stockVM.IsBusy = true;
            // Removing the handler before adding it leaves exactly one attached, since OnAppearing
            // runs again each time a pushed page is popped.
            stockVM.PropertyChanged -= Vm_PropertyChanged;
            stockVM.PropertyChanged += Vm_PropertyChanged;
            await stockVM.GetOpenSheets();
            stockVM.canExecuteEditCommand();
            stockVM.IsBusy = false;
        }

        protected override void OnDisappearing()
        {
            if (stockVM != null)
            {
                // While the add page is open the handler stays attached, so the later ADDEDSHEET
                // command still reaches this page.
                if (stockVM.PageCommand != "AddSheet")
                {
                    stockVM.PropertyChanged -= Vm_PropertyChanged;
                }
            }
            
        }

        public void OnBackClicked(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        public void OnSelectedItem(object sender, EventArgs args)
        {
            ListView myListView = sender as ListView;
            if (myListView != null)
            {
                if (myListView.SelectedItem != null)
                {
                    // The selection becomes the sheet that the EditSheet command opens.
                    stockVM.CurrentSheetRecord = (myListView.SelectedItem as IStockSheet);
                }
            }
        }


        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PageCommand")
            {
                if (stockVM.PageCommand.Equals("AddSheet"))
                {
                    addPage = new StockSheetAddPage(stockVM);
                    await Navigation.PushAsync(addPage);
                }

                if (stockVM.PageCommand.Equals("EditSheet"))
                {
                    var curRecord = stockVM.CurrentSheetRecord;
                    var linesPage = new StockSheetLinesPage(stockVM);

                    // Reassigning the saved record means the lines page works on the sheet that
                    // was selected before it was constructed.
                    stockVM.CurrentSheetRecord = curRecord;
                    await Navigation.PushAsync(linesPage);
                }

                if (stockVM.PageCommand.Equals("ADDEDSHEET"))
                {
                    var linesPage = new StockSheetLinesPage(stockVM);

                    // Popping the add page first means Back on the lines page returns to this list
                    // rather than to the add form.
                    await Navigation.PopAsync();
                    await Navigation.PushAsync(linesPage);
                }


            }
        }

    }
}
