/*
 * A Xamarin.Forms page for a gap-check scan screen. It cleans numeric text in its stock and
 * adjustment entries, selects an entry's contents on focus, and warns when stock values exceed
 * 9999. On appearing, it registers itself with the bound view model as the action-sheet displayer,
 * listens for the model's property changes and hides or disables views according to the global
 * privilege list. When the model reports a scanning status, the page either offers product setup
 * for an unknown product or moves focus to the stock entry. Product lookup by description and
 * product setup open as modal pages that report back through MessagingCenter messages, after which
 * the view model's keyed-barcode command is run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GapCheckScanPage : ScanCapableView, Interfaces.IDisplayActionSheet
    {
        /// <summary>
        /// Cached from BindingContext in OnBindingContextChanged; OnAppearing and OnDisappearing
        /// use it to attach and detach the property-changed handler, so it must be set before the
        /// page appears.
        /// </summary>
        private GapCheckScanViewModel viewModel;
        private ZXingScannerPage camScannerPage;
        // To prevent mutliple clicks on search button
        private bool isViewBusy = false;

        public GapCheckScanPage()
        {
            InitializeComponent();
            // OnAppearing compares each privilege's MenuOptionID with this name to decide which
            // restrictions apply to this page.
            ControlName = "cmdGapCheck";
        }

        /// <summary>
        /// A null context falls back to a new GapCheckScanViewModel, so the base constructor always
        /// receives a model.
        /// </summary>
        public GapCheckScanPage(ViewModel bindingContext) : base(bindingContext ?? new GapCheckScanViewModel())
        {
            InitializeComponent();
            ControlName = "cmdGapCheck";
        }
        public override ViewModel GetDefaultViewModel()
        {
            return new GapCheckScanViewModel();
        }

        void OnAdjTextChanged(object sender, TextChangedEventArgs e)
        {
            var adjEntry = sender as Entry;

            // Strips decimal points so the adjustment stays a whole number, e.g. "1.5" becomes
            // "15"; setting Text raises TextChanged again, but that pass finds no dot and changes
            // nothing.
            if (adjEntry.Text.Contains("."))
            {
                adjEntry.Text = adjEntry.Text.Replace(".", "");
            }
        }

        void OnStockTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            
            // Minus signs and points are removed, so the stock entry keeps only digits; e.g.
            // "-0.7" becomes "07".
            if (entry != null && entry.Text != null && entry.Text.Contains("-")) entry.Text = entry.Text.Replace("-", "");
            if (entry != null && entry.Text != null && entry.Text.Contains(".")) entry.Text = entry.Text.Replace(".", "");

            int intFromEntryText;
            // Re-formatting the parsed int drops leading zeros, so "07" becomes "7"; text that
            // doesn't parse, such as an empty string, is left as it is.
            if (int.TryParse(entry.Text, out intFromEntryText)) entry.Text = intFromEntryText.ToString();

        }

        void OnSelectionIndexChanged(object sender, EventArgs e)
        {
            var entPLUID = this.FindByName("entPLUID") as Entry;
            // Posted to the main thread, so the focus and unfocus on the PLU entry run after the
            // selection change has been handled.
            Device.BeginInvokeOnMainThread(() =>
            {
                entPLUID.Focus();
                entPLUID.Unfocus();
            });
        }

        void OnAdjComplete(object sender, EventArgs e)
        {

        }

        void OnStockComplete(object sender, EventArgs e)
        {

        }

        void OnMinStockComplete(object sender, EventArgs e)
        {

        }

        void UnFocussedAdj(object sender, EventArgs e)
        {
        }

        void OnFocussedAdj(object sender, EventArgs e)
        {
            var lblAdj = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Selecting the whole text on focus lets the next keystroke replace the old value
                // instead of adding to it.
                if (lblAdj != null && lblAdj.Text != null && lblAdj.Text.Length > 0)
                {
                    lblAdj.CursorPosition = 0;
                    lblAdj.SelectionLength = lblAdj.Text.Length;
                }
            });
        }

        void OnFocussedStock(object sender, EventArgs e)
        {
            GapCheckScanViewModel vm = (GapCheckScanViewModel)this.BindingContext;

            var stockEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (stockEntry != null && stockEntry.Text != null && stockEntry.Text.Length > 0)
                {
                    stockEntry.CursorPosition = 0;
                    stockEntry.SelectionLength = stockEntry.Text.Length;
                }
            });
        }

        async void UnFocussedStock(object sender, EventArgs e)
        {
            GapCheckScanViewModel vm = (GapCheckScanViewModel)this.BindingContext;

            decimal _stockEntry;
            // A failed parse leaves the value at zero, so empty or non-numeric text raises no
            // alert; 10000 triggers the warning, 9999 does not, and the value stays in the entry
            // either way.
            decimal.TryParse((sender as Entry).Text, out _stockEntry);
            if (_stockEntry > 9999.0m)
            {
                await DisplayAlert("Stock Level Exceeded", "Please try a lower value", "OK");
            }
        }

        void OnFocussedMinStock(object sender, FocusEventArgs e)
        {
            GapCheckScanViewModel vm = (GapCheckScanViewModel)this.BindingContext;

            var minStockEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (minStockEntry != null && minStockEntry.Text != null && minStockEntry.Text.Length > 0)
                {
                    minStockEntry.CursorPosition = 0;
                    minStockEntry.SelectionLength = minStockEntry.Text.Length;
                }
            });
        }

        async void UnFocussedMinStock(object sender, FocusEventArgs e)
        {
            GapCheckScanViewModel vm = (GapCheckScanViewModel)this.BindingContext;

            decimal _minStockEntry;
            // Same rule as the stock entry: only a parsed value above 9999 shows the alert, and
            // nothing is reset.
            decimal.TryParse((sender as Entry).Text, out _minStockEntry);
            if (_minStockEntry > 9999.0m)
            {
                await DisplayAlert("Minimum Stock Level Exceeded", "Please try a lower value", "OK");
            }
        }

        void OnMinStockTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            decimal _tmp;

            // Digits are read as cents: the point is removed, the number divided by 100 and shown
            // with two decimals. Typing 5 after "12.34" gives "12.345", then 12345, then "123.45";
            // the re-raised event reads "123.45" as 12345 again, so the text settles.
            if (decimal.TryParse(entry.Text.Replace(".", ""), out _tmp))
            {
                _tmp = _tmp / 100;
                entry.Text = _tmp.ToString("f2");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            List<IControlPrivileges> userPrivileges = GlobalPrivileges.globalPrivileges;
            (this.BindingContext as ViewModel).ActionSheetDisplayer = this;

            // Removing before adding keeps exactly one subscription even when the page appears
            // repeatedly.
            viewModel.PropertyChanged -= Vm_PropertyChanged;
            viewModel.PropertyChanged += Vm_PropertyChanged;

           
            foreach (ControlPrivileges uPriv in userPrivileges)
            {
                var v = this.FindByName<View>(uPriv.ControlName);

                if (v != null)
                {
                    // A privilege takes effect only when its control name is found on this page
                    // and its MenuOptionID equals this page's ControlName; entries for other pages
                    // are skipped.
                    if (!uPriv.IsVisible && uPriv.MenuOptionID.Equals(this.ControlName)) v.IsVisible = false;
                    if (!uPriv.IsEnabled && uPriv.MenuOptionID.Equals(this.ControlName)) v.IsEnabled = false;
                }
            }

            // Re-enabled on each appearance because OnDisappearing and the description search both
            // disable it.
            this.FindByName<Button>("btnPLUDesc").IsEnabled = true;

            GapCheckScanViewModel vm = this.BindingContext as GapCheckScanViewModel;
            (this.FindByName("overlayPrint") as ContentView).BindingContext = vm;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.FindByName<Button>("btnPLUDesc").IsEnabled = false;
            viewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            // Drops this page's NewGapCheckCreated subscription before leaving.
            MessagingCenter.Unsubscribe<object>(this, "NewGapCheckCreated");

            await Navigation.PopAsync();
        }

        public async void OnStoreClicked(object sender, EventArgs args)
        {
            StoreSetupViewModel storeSetupViewModel = new StoreSetupViewModel();
            await storeSetupViewModel.GetLastScannedLabelList("2");

        }

        async void OnDescToolbarClicked(object sender, EventArgs args)
        {
            if (!isViewBusy)
            {
                // The flag and the disabled button block a second tap. The flag is cleared once
                // the modal has been pushed, while the button stays disabled until OnAppearing
                // runs again.
                isViewBusy = true;

                this.FindByName<Button>("btnPLUDesc").IsEnabled = false;

                ProductSearchViewModel pSearchVM = new ProductSearchViewModel();

                // Unsubscribing first leaves at most one ProductFromListSelected handler per open
                // search.
                MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");

                MessagingCenter.Subscribe<object>(this, "ProductFromListSelected", (_sender) =>
                {
                    // The captured search view model supplies the chosen PLU, which is then looked
                    // up as if it had been keyed in; the handler unsubscribes itself, so it runs
                    // once per search.
                    viewModel.PLUID = pSearchVM.SelectedPLUEntry.PLUID;

                    if (viewModel.KeyedBarcodeCompleteCmd.CanExecute(null)) viewModel.KeyedBarcodeCompleteCmd.Execute(null);

                    MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                });

                await Navigation.PushModalAsync(new PLUDescriptionSearchPage(pSearchVM));
                isViewBusy = false;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other context type leaves viewModel null.
            viewModel = this.BindingContext as GapCheckScanViewModel;
        }

        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches any property name that begins with "ScanningStatus".
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                if (!string.IsNullOrEmpty(viewModel.ProductDescription) && viewModel.ProductDescription.StartsWith("NOT ON FILE"))
                {
                    var bRes = GlobalData.HH_ALLOW_PRODUCT_SETUP;
                    // The alert's accept button is "NO", so its result is negated: bRes ends true
                    // only when setup is allowed and the user taps YES.
                    if (bRes) bRes = !await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists.\nSetup a new product?", "NO", "YES");

                    if (bRes)
                    {
                        // The PLU is padded with leading zeros to 13 characters, e.g. "12345"
                        // becomes "0000000012345".
                        ProductSetupView productSetupPage = new ProductSetupView(new ProductSetupViewModel(viewModel.PLUID.PadLeft(13, '0')));

                        MessagingCenter.Unsubscribe<object>(this, "NewProductCreated");

                        // When setup reports a new product, the barcode is looked up again, the
                        // setup modal is closed and the subscription is dropped; if the command
                        // can't execute, the subscription remains.
                        MessagingCenter.Subscribe<object>(this, "NewProductCreated", async (_sender) =>
                        {
                            if (viewModel.KeyedBarcodeCompleteCmd.CanExecute(null))
                            {
                                viewModel.KeyedBarcodeCompleteCmd.Execute(null);

                                // close the product setup modal since product creation is success and it's no longer needed
                                await productSetupPage.Navigation.PopModalAsync();

                                MessagingCenter.Unsubscribe<object>(this, "NewProductCreated");

                            }
                        });

                        await Navigation.PushModalAsync(productSetupPage);
                    }

                    else
                    {
                        // This alert appears only when setup isn't allowed, so a user who declined
                        // setup sees no second message; fields are cleared in both cases.
                        if (!GlobalData.HH_ALLOW_PRODUCT_SETUP) await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists", "OK");
                        viewModel.clearAllFields();
                    }

                    // Returning here skips the stock-entry focus step for products that are not on
                    // file.
                    return;
                }

                else if (viewModel.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // After ENTRY_FOCUS_DELAY, the unfocus and focus pair moves the cursor to
                        // the stock entry, where OnFocussedStock selects its text.
                        await Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);
                        entStock.Unfocus(); entStock.Focus();
                    });
                }
            }
        }

        public async void OnSaveClicked(object sender, EventArgs args)
        {
            // Save only unsubscribes and pops the page; nothing is written here.
            MessagingCenter.Unsubscribe<object>(this, "NewGapCheckCreated");

            await Navigation.PopAsync();
        }

    }
}
