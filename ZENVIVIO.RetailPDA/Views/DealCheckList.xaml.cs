/*
 * Looks up deals for a scanned or keyed product code, then lets the user pick one and open a test
 * page for it. When the view model raises a ScanningStatus change that reports a processed scan,
 * the page fetches deals for the site, product code and filter mode. One deal is selected
 * directly, several show a list with a confirm button, and none asks the user to retry. On
 * appearing, the page hides or disables its controls according to the global privileges, attaches
 * its property-changed handler and removes the scan listener. On disappearing it detaches the
 * handler and re-enables scanning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.ViewModels;

using Xamarin.Forms.Xaml;


namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DealCheckList : ScanCapableView, IDisplayActionSheet
	{
        /// <summary>
        /// Refreshed from BindingContext in OnBindingContextChanged, and read by every handler
        /// below.
        /// </summary>
        private DealViewModel viewModel;

        private ZXing.Net.Mobile.Forms.ZXingScannerPage camScannerPage;
        /// <summary>
        /// Stops the description search from starting twice while its modal page is being pushed.
        /// </summary>
        private bool isViewBusy;

        /// <summary>
        /// The filter mode is stored on the view model and later passed to the deal lookup.
        /// </summary>
        public DealCheckList (string strFilerMode)
		{
			InitializeComponent ();
            this.ControlName = "cmdDealCheck";
            this.BindingContext = viewModel;
            viewModel.FilterMode = strFilerMode;
		}

        /// <summary>
        /// Falls back to a new DealViewModel when given null.
        /// </summary>
        public DealCheckList(ViewModel bindingContext) : base(bindingContext ?? new DealViewModel())
        {
            InitializeComponent();
            this.ControlName = "cmdDealCheck";
        }

        public override ViewModel GetDefaultViewModel()
        {
            return new DealViewModel();
        }

        void OnSelectionIndexChanged(object sender, EventArgs e)
        {
            Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;
            Device.BeginInvokeOnMainThread(() => { entPLUID.Focus(); entPLUID.Unfocus(); });
        }

        protected override void OnAppearing()
        {
            List<IControlPrivileges> lstcp = GlobalPrivileges.globalPrivileges;

            ((ViewModel)this.BindingContext).ActionSheetDisplayer = this;
            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            viewModel.PropertyChanged -= this.Vm_PropertyChanged;
            viewModel.PropertyChanged += this.Vm_PropertyChanged;

            // Only privileges whose MenuOptionID matches this page's ControlName apply, and they
            // can only turn a control off, never back on.
            foreach (ControlPrivileges cp in lstcp)
            {
                View visElem = this.FindByName<View>(cp.ControlName);
                if (visElem != null && cp.IsVisible == false && cp.MenuOptionID.Equals(this.ControlName)) { visElem.IsVisible = false; }
                if (visElem != null && cp.IsEnabled == false && cp.MenuOptionID.Equals(this.ControlName)) { visElem.IsEnabled = false; }
            }

            viewModel.RemoveScanListener();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.PropertyChanged -= this.Vm_PropertyChanged;
            viewModel.ReEnableScan();
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await this.Navigation.PopAsync();
        }

        public async void OnStoreClicked(object sender, EventArgs args)
        {
            StoreSetupViewModel ssVm = new StoreSetupViewModel();
            await ssVm.GetLastScannedLabelList("2");
        }

        private async void OnDescToolbarClicked(object sender, EventArgs args)
        {
            if (!isViewBusy)
            {
                isViewBusy = true;
                Button btnSearch = this.FindByName<Button>("btnPLUDesc");
                btnSearch.IsEnabled = false;

                ProductSearchViewModel pSearchVM = new ProductSearchViewModel();

                // Any earlier handler is dropped first so handlers don't stack. The handler copies
                // the chosen PLU into the view model, runs the keyed-barcode command if it can
                // execute, then unsubscribes itself so that it fires once.
                MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                MessagingCenter.Subscribe<object>(this, "ProductFromListSelected", (_sender) => {
                    viewModel.PLUID = pSearchVM.SelectedPLUEntry.PLUID;
                    if (viewModel.KeyedBarcodeCompleteCmd.CanExecute(null)) { viewModel.KeyedBarcodeCompleteCmd.Execute(null); }
                    MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                });

                // The await ends once the modal page has been pushed, not when it closes, so the
                // flag and button are reset straight away.
                await this.Navigation.PushModalAsync(new PLUDescriptionSearchPage(pSearchVM));

                isViewBusy = false;
                btnSearch.IsEnabled = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = this.BindingContext as DealViewModel;
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches any property name that begins with ScanningStatus.
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                // A description starting with NOT ON FILE ends handling before any deal lookup.
                if (!String.IsNullOrEmpty(viewModel.ProductDescription) && viewModel.ProductDescription.StartsWith("NOT ON FILE"))
                {
                    await DisplayAlert("Product Not on file", "This product isn't on file", "OK");
                    return;
                }

                if (viewModel.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    List<IDealCheck> deals = await viewModel.GetDealsByPLU(GlobalData.SITECODE, viewModel.PLUID, viewModel.FilterMode);
                    // A null result counts as zero, but each branch also requires a non-null list,
                    // so a null list leaves the page unchanged.
                    var dealsCount = deals?.Count ?? 0;
                    ListView listDeals = this.FindByName<View>("DealListView") as ListView;
                    Button btnSelectPLU = this.FindByName<View>("btnDealSelectConfirm") as Button;
                    // For example, three deals show the list and confirm button, zero deals raise
                    // an alert and clear the entry, and one deal is set as SelectedDealEntry
                    // without asking.
                    if (deals != null && dealsCount > 1)
                    {
                        listDeals.IsVisible = true;
                        btnSelectPLU.IsVisible = btnSelectPLU.IsEnabled = true;
                    }
                    else if (deals != null && dealsCount == 0)
                    {
                        await DisplayAlert("No Deals Found", "No matching deals. Please try again", "OK");

                        Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;

                        entPLUID.Text = "";

                        // The text is already empty, so the selection length is zero. Unfocusing
                        // and then focusing puts the cursor back in the empty entry, ready for a
                        // new code.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            entPLUID.Unfocus();
                            entPLUID.CursorPosition = 0;
                            entPLUID.SelectionLength = entPLUID.Text.Length;
                            entPLUID.Focus();
                        });
                    }
                    else if (deals != null && dealsCount == 1)
                    {
                        viewModel.SelectedDealEntry = new DealCheck(deals[0].InternalPromotionId, deals[0].PromotionId, deals[0].Description, deals[0].Price);
                    }
                }
            }
        }

        public async void OnSaveClicked(object sender, EventArgs args)
        {
            // Saving, like Back and item selection, only unsubscribes and pops this page.
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await this.Navigation.PopAsync();
        }

        public async void OnSelectedItem(object sender, EventArgs args)
        {
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await this.Navigation.PopAsync();
        }

        private async void OnSelectDealConfirm(object sender, EventArgs args)
        {
            ListView lstView = this.DealListView;
            // Needs both a list selection and an existing SelectedDealEntry; the entry is then
            // replaced by the selected list item.
            if (this.viewModel != null && lstView.SelectedItem != null && viewModel.SelectedDealEntry != null)
            {
                isViewBusy = true;
                viewModel.SelectedDealEntry = lstView.SelectedItem as IDealCheck;
                // Switching to TestMode and clearing TestPLUID and the previous test lines makes
                // the test page start empty.
                viewModel.Mode = "TestMode";
                if (viewModel.CurrentTestLines != null)
                {
                    viewModel.TestPLUID = "";
                    viewModel.CurrentTestLines.Clear();
                }
                DealCheckTestPage testPage = new DealCheckTestPage(viewModel);
                await this.Navigation.PushAsync(testPage);
                isViewBusy = false;
            }
        }

    }
}
