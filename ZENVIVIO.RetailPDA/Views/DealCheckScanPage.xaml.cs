/*
 * Runs a deal-check screen in which a product PLU, typed or picked through a description search,
 * is looked up for deals at the current site under the page's filter mode. The page keeps its
 * binding context as viewModel and listens to its PropertyChanged only between OnAppearing and
 * OnDisappearing, so it acts on scan results only while it is visible. When a scan is processed,
 * the first matching deal is selected and the confirm button is shown; when no deal matches, the
 * fields are reset. On appearing, privilege rules tied to this screen hide or disable named
 * controls. Leaving the page drops the NewDealCheckCreated subscription, and Continue pushes a
 * list page that gets the same view model.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Microsoft.AppCenter.Analytics;
using SocketLite.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealCheckScanPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Typed copy of BindingContext, refreshed in OnBindingContextChanged; it is null when the
        /// context is not a DealViewModel, and every handler below reads the view model through it.
        /// </summary>
        DealViewModel viewModel;
        ZXingScannerPage camScannerPage;

        /// <summary>
        /// Set while a navigation push is in progress; OnDescToolbarClicked ignores clicks while it
        /// is true, so a double tap cannot open two search pages.
        /// </summary>
        bool isViewBusy = false;

        public DealCheckScanPage(string dealCheckType) : base()
        {
            InitializeComponent();
            // OnAppearing matches this against each privilege's MenuOptionID, so changing it
            // changes which privilege rules apply to this page.
            this.ControlName = "cmdDealCheck";
            this.BindingContext = viewModel;
            // FilterMode is passed to GetDealsByPLU and shown in the no-deals alert.
            this.viewModel.FilterMode = dealCheckType;
        }

        /// <summary>
        /// A null context falls back to a new DealViewModel.
        /// </summary>
        public DealCheckScanPage(ViewModel bindingContext) : base(bindingContext ?? new DealViewModel())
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
            Entry entitemID = this.FindByName<View>("entPLUID") as Entry;

            Device.BeginInvokeOnMainThread(() =>
            {
                entitemID.Focus();
                entitemID.Unfocus();
            });
        }

        protected override void OnAppearing()
        {
            List<IControlPrivileges> controlAuthList = GlobalPrivileges.globalPrivileges;
            (BindingContext as ViewModel).ActionSheetDisplayer = this;

            // Removing the handler before adding it keeps one subscription when the page appears
            // more than once; OnDisappearing removes it again.
            viewModel.PropertyChanged -= Vm_PropertyChanged;
            viewModel.PropertyChanged += Vm_PropertyChanged;
            // Enables the description search button again after OnDescToolbarClicked disabled it.
            this.FindByName<Button>("btnPLUDesc").IsEnabled = true;

            // Only rules whose MenuOptionID equals this page's ControlName apply, and these loops
            // only hide or disable a control; they never show or enable one.
            foreach (ControlPrivileges item in controlAuthList)
            {
                View control = this.FindByName<View>(item.ControlName);
                if ((control != null) && (!item.IsVisible))
                {
                    if (item.MenuOptionID.Equals(this.ControlName))
                    {
                        control.IsVisible = false;
                    }
                }
            }
            foreach (ControlPrivileges item in controlAuthList)
            {
                View control = this.FindByName<View>(item.ControlName);
                if ((control != null) && (!item.IsEnabled))
                {
                    if (item.MenuOptionID.Equals(this.ControlName))
                    {
                        control.IsEnabled = false;
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here stops scan results from raising alerts or deal lookups while the page
            // is hidden.
            viewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        public async void OnBackClicked(object sender, EventArgs args)
        {
            // Drops this page's NewDealCheckCreated subscription before leaving; Save and item
            // selection do the same.
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await Navigation.PopAsync();
        }

        public async void OnStoreClicked(object sender, EventArgs args)
        {
            StoreSetupViewModel storeSetupVM = new StoreSetupViewModel();
            // The returned list is awaited but not used here.
            await storeSetupVM.GetLastScannedLabelList("2");

        }

        private async void OnDescToolbarClicked(object sender, EventArgs args)
        {
            if (isViewBusy == false)
            {
                isViewBusy = true;
                Button descInputButton = this.FindByName<Button>("btnPLUDesc");
                descInputButton.IsEnabled = false;

                ProductSearchViewModel pSearchVM = new ProductSearchViewModel();
                // Dropping any earlier subscription first means a single selection runs the
                // handler only once.
                MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                MessagingCenter.Subscribe<object>(this, "ProductFromListSelected",
                                                  _sender =>
                                                  {
                                                      // Copies the chosen product's PLU into the view
                                                      // model and runs the same completion command that a
                                                      // keyed barcode uses.
                                                      viewModel.PLUID = pSearchVM.SelectedPLUEntry.PLUID;

                                                      if (viewModel.KeyedBarcodeCompleteCmd.CanExecute(null))
                                                      {
                                                          viewModel.KeyedBarcodeCompleteCmd.Execute(null);
                                                      }
                                                      // Unsubscribing inside the handler makes it run only
                                                      // once.
                                                      MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                                                  });

                await Navigation.PushModalAsync(new PLUDescriptionSearchPage(pSearchVM));
                // PushModalAsync completes once the modal page is shown, not when it closes, so
                // the busy flag covers only the push; the button stays disabled until OnAppearing
                // enables it.
                isViewBusy = false;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = this.BindingContext as DealViewModel;
        }

        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Handles every property whose name begins with ScanningStatus.
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                // A description that begins with NOT ON FILE takes priority over the scan status:
                // the user is alerted and all fields are cleared.
                if (! String.IsNullOrEmpty(viewModel.ProductDescription) && viewModel.ProductDescription.StartsWith("NOT ON FILE"))
                {
                    await DisplayAlert("Product Not on file", "This product isn't on file.", "OK");
                    viewModel.clearAllFields();
                }
                else if (viewModel.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    List<IDealCheck> dealCheckList = await viewModel.GetDealsByPLU(GlobalData.SITECODE,
                                                                                        viewModel.PLUID,
                                                                                        viewModel.FilterMode);
                    // A null list counts as 0 here, but it matches neither branch below, so
                    // nothing happens; only an empty list shows the no-deals alert.
                    int count = dealCheckList?.Count ?? 0;

                    Button dealSelectConfirmButton = this.FindByName<View>("btnDealSelectConfirm") as Button;
                   
                    if((dealCheckList != null) && (count >= 1))
                    {
                        // Only the first deal is used; for example, if three deals come back,
                        // entry 0's ids, description and price become SelectedDealEntry.
                        viewModel.SelectedDealEntry = new DealCheck(dealCheckList[0].InternalPromotionId,
                                                                        dealCheckList[0].PromotionId,
                                                                        dealCheckList[0].Description,
                                                                        dealCheckList[0].Price);
                        dealSelectConfirmButton.IsVisible = dealSelectConfirmButton.IsEnabled = true;
                    }
                    else if ((dealCheckList != null) && (count == 0))
                    {
                        await DisplayAlert("No Deals Found", "No matching (" + viewModel.FilterMode + ") deals. Please try again", "OK");
                        viewModel.clearAllFields();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Unfocusing and refocusing with the whole text selected lets the next
                            // input replace the old PLU at once.
                            entPLUID.Unfocus();
                            entPLUID.CursorPosition = 0;
                            entPLUID.SelectionLength = entPLUID.Text.Length;
                            entPLUID.Focus();
                        });
                    }
                }

            }

        }

        public async void OnSaveClicked(object sender, EventArgs args)
        {
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await Navigation.PopAsync();
        }

        public async void OnSelectedItem(object sender, EventArgs args)
        {
            MessagingCenter.Unsubscribe<object>(this, "NewDealCheckCreated");
            await Navigation.PopAsync();
        }

        public void OnResetSearchFilter(object sender, EventArgs args)
        {
            // Runs the same reset as the no-deals path in Vm_PropertyChanged.
            viewModel.clearAllFields();
            Device.BeginInvokeOnMainThread(() =>
            {
                entPLUID.Unfocus();
                entPLUID.CursorPosition = 0;
                entPLUID.SelectionLength = entPLUID.Text.Length;
                entPLUID.Focus();
            });
        }

        private async void OnContinue(Object sender, EventArgs args)
        {
            ListView dealListView = this.FindByName<View>("DealListView") as ListView;

            if (viewModel != null)
            {
                // The busy flag blocks the description search while the list page is being pushed.
                isViewBusy = true;
                // The list page receives this same view model instance.
                DealCheckList dealCheckListPg = new DealCheckList(viewModel);
                await Navigation.PushAsync(dealCheckListPg);
                isViewBusy = false;
            }
        }
    }
}
