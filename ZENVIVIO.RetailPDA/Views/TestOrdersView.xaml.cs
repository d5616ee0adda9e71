/*
 * Handles a keyed or scanned barcode on an orders page. The entry's completion handler checks the
 * text, clears the view model's fields on bad or empty input, and otherwise hands the barcode to
 * the view model's keyed-barcode command. The page also lets its view model show dialogs, through
 * explicit interface methods. _ordersVM follows BindingContext, and OnAppearing registers the page
 * with the view model.
 */
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestOrdersView : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Reset from BindingContext in OnBindingContextChanged; it is null if the context is not
        /// an OrdersViewModel.
        /// </summary>
        OrdersViewModel _ordersVM;

        public TestOrdersView()
        {
            InitializeComponent();
            _ordersVM = new ZENVIVIO.RetailPDA.ViewModels.OrdersViewModel();
            BindingContext = _ordersVM;
        }

        public TestOrdersView(OrdersViewModel vm)
        {
            InitializeComponent();
            // Setting BindingContext raises OnBindingContextChanged, which fills _ordersVM, so
            // this constructor needs no separate assignment.
            BindingContext = vm;
        }

        public override ViewModel GetDefaultViewModel()
        {
            return this.BindingContext as OrdersViewModel;
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _ordersVM = this.BindingContext as OrdersViewModel;
        }

        /// <summary>
        /// Runs on every appearance, so the view model's prompts go through this page's interface
        /// methods below.
        /// </summary>
        protected override async void OnAppearing()
        {
            (this.BindingContext as ViewModel).ActionSheetDisplayer = this;
        }

        async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {
            
            Entry entPLUID = this.FindByName("entPLUID") as Entry;

            // Null or empty text leads to the "No Data Entered" alert; other text goes on to the
            // alphanumeric check.
            if (entPLUID.Text != null && entPLUID.Text.Length > 0)
            {
                if (!Utilities.isAlphaNumeric(entPLUID.Text))
                {


                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    //Clear text
                    entPLUID.Text = "";

                    _ordersVM.clearDataFields(""); //Clears the displayed data
                    _ordersVM.clearOrderDetailsFields();

                    return;
                }



                string barCodeEntered = entPLUID.Text;

                // If CanExecute returns false, the barcode is dropped without any message.
                if (this._ordersVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                {
                    this._ordersVM.KeyedBarcodeCompleteCmd.Execute(barCodeEntered);

                }
            }
            else
            {
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
                _ordersVM.clearDataFields(""); //Clears the displayed data
            }

        }


        /// <summary>
        /// These explicit implementations forward to the Page's own dialog methods.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }

    }
}
