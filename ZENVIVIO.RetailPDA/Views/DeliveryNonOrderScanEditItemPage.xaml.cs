/*
 * Drives the screen where a delivery line is scanned or keyed and its outers, units and cost are
 * edited, with a DeliveryViewModel as the shared state behind every handler. A barcode entered
 * here goes to the view model's KeyedBarcodeCompleteCmd, and the page reacts to the view model's
 * PropertyChanged notifications. Those notifications offer product setup for unknown items, move
 * focus to the quantity fields once a scan is processed, clear the line when a scan fails, open a
 * product picker for multiple matches and leave the page on SCANEDITDONE. Quantity entries are
 * filtered as they are typed and range-checked on completion, and a save can follow straight away.
 * The page subscribes to the view model in OnAppearing and unsubscribes in OnDisappearing.
 */
using System;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Helpers;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using static Microsoft.AppCenter.Analytics.Analytics;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNonOrderScanEditItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Filled by OnBindingContextChanged and read by almost every handler; a binding context of
        /// any other type leaves it null.
        /// </summary>
        DeliveryViewModel _deliveryVM;

        /// <summary>
        /// Assigning BindingContext here runs OnBindingContextChanged, so _deliveryVM is set before
        /// the page first appears.
        /// </summary>
        public DeliveryNonOrderScanEditItemPage(DeliveryViewModel vm)
        {
            InitializeComponent();
            // OnAppearing applies a privilege record only when its MenuOptionID equals this value.
            ControlName = "cmdDelsCentralBilling";
            BindingContext = vm;
        }

        /// <summary>
        /// called when we assign a view model instance to the view
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _deliveryVM = BindingContext as DeliveryViewModel;
        }

        #region event handlers

        /// <summary>
        /// Selects the whole text when the units entry gains focus, so typing replaces the old
        /// value; null or empty text leaves the cursor alone.
        /// </summary>
        void OnFocussedUnits(object sender, EventArgs e)
        {
            var unitsEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (unitsEntry != null && unitsEntry.Text != null && unitsEntry.Text.Length > 0)
                {
                    unitsEntry.CursorPosition = 0;
                    unitsEntry.SelectionLength = unitsEntry.Text.Length;
                }
            });
        }

        /// <summary>
        /// Registers the page as the action sheet displayer, applies privileges, subscribes to the
        /// view model, shows order-related controls and, when editing a line, reloads its product
        /// data.
        /// </summary>
        protected override async void OnAppearing()
        {
            ((BindingContext as ViewModel).ActionSheetDisplayer) = this;
            // A privilege record only hides or disables a control found by name on this page, and
            // only when its menu option matches ControlName; nothing here turns a control back on.
            foreach (ZENVIVIO.RetailPDA.Models.ControlPrivileges _cp in ZENVIVIO.RetailPDA.Models.GlobalPrivileges.globalPrivileges)
            {
                View control = this.FindByName<View>(_cp.ControlName);
                if (control != null)
                {
                    if (!_cp.IsVisible && _cp.MenuOptionID.Equals(ControlName))
                    {
                        control.IsVisible = false;
                    }
                    if (!_cp.IsEnabled && _cp.MenuOptionID.Equals(ControlName))
                    {
                        control.IsEnabled = false;
                    }
                }
            }
            
            var vm = BindingContext as DeliveryViewModel;
            // Removing the handler before adding it keeps repeated appearances from subscribing
            // twice, since removing a handler that is not attached does nothing.
            _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
            _deliveryVM.PropertyChanged += Vm_PropertyChanged;
            vm.ActionSheetDisplayer = this;
            // For order-based suppliers the ordered-quantity heading is shown; the order filters
            // appear only for a new scan.
            if (vm.SupplierType != "NONORDER")
            {
                if (vm.PageCommand.Equals("SCANNEW"))
                {
                    var DeliveryOrderFilters = this.FindByName<View>("DeliveryOrderFilters") as StackLayout;
                    DeliveryOrderFilters.IsVisible = true;
                }
                var lblHeadingOrderedQties = this.FindByName<View>("lblHeadingOrderedQties") as Label;
                lblHeadingOrderedQties.IsVisible = true;
            }
           
            // For an existing line, the scan lookup is rerun with the line's PLUID so the fields
            // repopulate from it.
            if (vm.PageCommand.Equals("EDITLINE"))
            {
                await vm.processScanCode(vm.SelectedDeliveryLine.PLUID,true);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription made in OnAppearing, so a hidden page no longer reacts
            // to view model changes.
            _deliveryVM.PropertyChanged -= Vm_PropertyChanged;
        }

        /// <summary>
        /// Handles completion of the barcode entry: a non-alphanumeric code is rejected and
        /// cleared, a valid one goes to KeyedBarcodeCompleteCmd when it can run, and empty text
        /// gives an alert and clears the fields.
        /// </summary>
        async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {
            var entPLUID = this.FindByName<View>("entPLUID") as Entry;
            if (entPLUID.Text != null && entPLUID.Text.Length > 0) {
                var result = Utilities.isAlphaNumeric(entPLUID.Text);
                if (!result) {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    entPLUID.Text = "";
                    _deliveryVM.clearDataFields("");
                    _deliveryVM.clearDeliveryDetailFields();
                    return;
                }
                var plcode = entPLUID.Text;
                if (_deliveryVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                    _deliveryVM.KeyedBarcodeCompleteCmd.Execute(plcode); 
            } else {
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
                _deliveryVM.clearDataFields("");
                _deliveryVM.clearDeliveryDetailFields();
            }
        }

        void OnFocussedOuters(object sender, EventArgs e)
        {
            var outersEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (outersEntry != null && outersEntry.Text != null && outersEntry.Text.Length > 0)
                {
                    outersEntry.CursorPosition = 0;
                    outersEntry.SelectionLength = outersEntry.Text.Length;
                }
            }
            );
        }

        /// <summary>
        /// On leaving outers, empty text is refilled from the view model's Outers, then
        /// OuterQtyChanged records whether the value differs from OutersPrevious.
        /// </summary>
        async void OnUnFocussedOuters(object sender, EventArgs e)
        {
            var outersEntry = sender as Entry;
            if (outersEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired outers", "OK");
                outersEntry.Text = _deliveryVM.Outers.ToString();
            }
            int pendingOuterValue;
            // Unparsable text leaves pendingOuterValue at 0; with OutersPrevious 3, text "5" sets
            // the flag true and "3" sets it false.
            int.TryParse(outersEntry.Text, out pendingOuterValue);
            if (Convert.ToInt32(_deliveryVM.OutersPrevious) != pendingOuterValue)
            {
                _deliveryVM.OuterQtyChanged = true;
            }
            else
            {
                _deliveryVM.OuterQtyChanged = false;
            }
        }

        /// <summary>
        /// On leaving units, empty text is refilled from the view model's Units, converted to a
        /// whole number with Convert.ToInt32.
        /// </summary>
        async void OnUnFocussedUnits(object sender, EventArgs e)
        {
            var unitsEntry = sender as Entry;
            if (unitsEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired units", "OK");
                unitsEntry.Text = Convert.ToInt32(_deliveryVM.Units).ToString();
            }
        }

        /// <summary>
        /// Selects the whole cost text on focus so a new amount replaces the old one.
        /// </summary>
        void OnCostFocussed(object sender, EventArgs args)
        {
            var entCost = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (entCost != null && entCost.Text != null && entCost.Text.Length > 0)
                {
                    entCost.CursorPosition = 0;
                    entCost.SelectionLength = entCost.Text.Length;
                }
            }
            );
        }

        /// <summary>
        /// required because the decimal point has been inserted and any subsequent calculations will have these values mis-used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnCostTextChanged(object sender, EventArgs args)
        {

            var deliveryCost = sender as Entry;
            decimal value;
            // Every point is removed and the digits are divided by 100, so the amount fills from
            // the cents end: "12.34" plus a typed "5" becomes "12345" and then "123.45". Setting
            // Text raises this event again, but "123.45" maps to itself, so it stops. Text that
            // does not parse, such as empty text, is left unchanged.
            if (decimal.TryParse(deliveryCost.Text?.Replace(".", ""), out value))
            {
                var correctedValue = value / 100.0M;
                deliveryCost.Text = correctedValue.ToString("f2");
            }
        }


        void OnCostCompleted(object sender, EventArgs args)
        {
            // Margin is recalculated only when cost entry completes, not on each keystroke.
            _deliveryVM.CalculateMargin();
        }

        public async void OnClickedSummary1(object sender, EventArgs args)
        {
            _deliveryVM.CurrentDeliveryRecord.OrderID = _deliveryVM.CurrentOrderForDelivery.OrderID;  // just in case this delivery was started by scanning OrderList not OrderDetail 
            // Opens the order match list modally, sharing the same view model.
            await this.Navigation.PushModalAsync(new DeliveryFromOrderMatchList(_deliveryVM));
        }
       
        public async void OnClickedSummary2(object sender, EventArgs args)
        {
            // Opens the quantity comparison list modally on the same view model.
            await this.Navigation.PushModalAsync(new DeliveryFromOrderQtyComparisonList(_deliveryVM));
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            // The product-created subscription is dropped before the busy check, so it is removed
            // even when the page does not pop.
            MessagingCenter.Unsubscribe<Object>(this, "NewProductCreated");

            // While the view model is busy or missing, the back press is ignored.
            if (_deliveryVM == null || _deliveryVM.IsBusy) return;
        
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Returns null when the binding context is not a DeliveryViewModel.
        /// </summary>
        public override ViewModel GetDefaultViewModel()
        {
            return BindingContext as DeliveryViewModel;
        }



        #endregion

        #region new allocated event handlers

        /// <summary>
        /// Outers are kept as whole, non-negative text by stripping points and minus signs, so
        /// "1.5" becomes "15"; the change re-raises this event, which then finds nothing to strip.
        /// </summary>
        public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
        {
            var tb = sender as Entry;
            if (tb != null && tb.Text != null && tb.Text.Contains("."))
            {
                tb.Text = tb.Text.Replace(".", "");
            }
            if (tb != null && tb.Text != null && tb.Text.Contains("-"))
            {
                tb.Text = tb.Text.Replace("-", "");
            }
            return;
        }

        /// <summary>
        /// On completion, outers must parse as an int within -9999 to 9999; otherwise the alert
        /// shows and the entry is refocused with its text selected, and nothing is saved. Empty or
        /// non-numeric text also takes this path.
        /// </summary>
        public async void OnCompletedEntOuters(object sender, EventArgs e)
        {
            int outersCount;
            if (!int.TryParse((sender as Entry).Text, out outersCount) || outersCount > 9999 || outersCount < -9999)
            {
                await DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
                //return and leave user to edit it
                var qtyEntry = sender as Entry;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Length > 0)
                    {
                        qtyEntry.Focus();
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                });
                return;
            }

            // This only sets the flag to true; OnUnFocussedOuters is where it can be reset to
            // false.
            if (Convert.ToInt32(_deliveryVM.OutersPrevious) != outersCount)
            {
                _deliveryVM.OuterQtyChanged = true;
            }

            // With this setting on, the save button is disabled and LineSaveCmd runs at once,
            // without a CanExecute check.
            if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
            {
                var btnSave = this.FindByName<View>("btnSave") as Button;
                btnSave.IsEnabled = false;
                _deliveryVM.LineSaveCmd.Execute(null);
            }
        }

        /// <summary>
        /// Units may keep a decimal point, unlike outers, but minus signs are stripped.
        /// </summary>
        public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
        {
            var tb = sender as Entry;
            if (tb != null && tb.Text != null && tb.Text.Contains("-"))
            {
                tb.Text = tb.Text.Replace("-", "");
            }
            return;
        }

        /// <summary>
        /// Units must parse as a decimal within -9999 to 9999, so "12.5" passes while "10000" or
        /// empty text shows the alert and refocuses the entry.
        /// </summary>
        public async void OnCompletedEntUnits(object sender, EventArgs e)
        {
            decimal units;
            if (!decimal.TryParse((sender as Entry).Text, out units) || units > 9999 || units < -9999)
            {
                await DisplayAlert("Units Quantity Exceeded", "Please use a lower value", "OK");
                //return and leave user to edit it
                var qtyEntry = sender as Entry;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Length > 0)
                    {
                        qtyEntry.Focus();
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                });
                return;
            }
            if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
            {
                var btnSave = this.FindByName<View>("btnSave") as Button;
                btnSave.IsEnabled = false;
                btnSave.IsEnabled = false;
                _deliveryVM.LineSaveCmd.Execute(null);
            }
        }

        #endregion

        #region view model property change listener

        /// <summary>
        /// Property names are matched by prefix, and a single notification can pass through several
        /// of the checks below.
        /// </summary>
        async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName.StartsWith("ProductDescription"))
            {
                // A description starting with "NOT ON FILE" marks a barcode the lookup did not
                // find.
                if (_deliveryVM.ProductDescription != null && _deliveryVM.ProductDescription.StartsWith("NOT ON FILE"))
                {
                    bool createProduct = GlobalData.HH_ALLOW_PRODUCT_SETUP;
                    if (createProduct)
                    {
                        // DisplayAlert returns true for its accept button, here labelled "NO", so
                        // the negation leaves createProduct true only when the user picks "YES".
                        createProduct = !await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists.\nSetup a new product?", "NO", "YES");
                    }
                    if (createProduct)
                    {
                        // The PLUID is left-padded with zeros to 13 characters, so "12345" becomes
                        // "0000000012345"; longer codes are unchanged.
                        var productSetupPage = new ProductSetupView(new ProductSetupViewModel(_deliveryVM.SelectedDeliveryLine.PLUID.PadLeft(13, '0')));
                        // Unsubscribing first leaves at most one NewProductCreated handler for
                        // this page. When the product is created, the callback reruns the barcode
                        // lookup, closes the setup page and unsubscribes, but only if the command
                        // can execute.
                        MessagingCenter.Unsubscribe<Object>(this, "NewProductCreated");
                        MessagingCenter.Subscribe<Object>(this, "NewProductCreated", async (_sender) =>
                        {
                            if (_deliveryVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                            {
                                _deliveryVM.KeyedBarcodeCompleteCmd.Execute(_deliveryVM.SelectedDeliveryLine.PLUID.PadLeft(13, '0'));
                                await productSetupPage.Navigation.PopModalAsync();
                                MessagingCenter.Unsubscribe<Object>(this, "NewProductCreated");
                            }
                        });
                        await Navigation.PushModalAsync(productSetupPage);
                    }
                    else
                    {
                        // The not-on-file message shows only when product setup is disallowed; a
                        // user who declined setup gets no further alert before the fields are
                        // cleared.
                        if (!GlobalData.HH_ALLOW_PRODUCT_SETUP)
                        {
                            await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists", "OK");
                        }
                        _deliveryVM.clearDataFields(_deliveryVM.PLUID);
                        _deliveryVM.clearDeliveryDetailFields();
                    }
                    // Returning here skips the status, match and page command checks for this
                    // notification.
                    return;
                }
            }

            // Once a scan is processed, focus moves to a quantity entry and the save button ends
            // up enabled, since the disable below is followed by an enable.
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                if (_deliveryVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    Entry entOuters = this.FindByName<View>("entOuters") as Entry;
                   Entry entUnits = this.FindByName<View>("entUnits") as Entry;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        entOuters.Keyboard = Keyboard.Numeric;
                        entOuters.Unfocus();
                        entOuters.Focus();


                        // A setting of "U" moves focus on to units; any other value returns it to
                        // outers. Each Unfocus and Focus pair moves focus away and back.
                        if (GlobalData.INITIAL_QTY_FOCUS_DELIVERIES == "U")
                        {
                            entUnits.Keyboard = Keyboard.Numeric;
                            entUnits.Unfocus();
                            entUnits.Focus();
                        }
                        else
                        {
                            entOuters.Keyboard = Keyboard.Numeric;
                            entOuters.Unfocus();
                            entOuters.Focus();
                        }
                    });
                    var btnSave = this.FindByName<View>("btnSave") as Button;
                    btnSave.IsEnabled = false;
                }
                if (_deliveryVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    var btnSave = this.FindByName<View>("btnSave") as Button;
                    btnSave.IsEnabled = true;
                }
                // A failed product scan blanks the selected line's product, quantity, price and
                // location fields and the barcode entry; with no selected line, nothing changes.
                if (_deliveryVM.ScanningStatus.Equals("ScanProductFail"))
                {
                    if (_deliveryVM.SelectedDeliveryLine != null)
                    {
                        _deliveryVM.SelectedDeliveryLine.PLUID = "";
                        _deliveryVM.SelectedDeliveryLine.PLUDescription = "";
                        _deliveryVM.SelectedDeliveryLine.Units = 0.0M;
                        _deliveryVM.SelectedDeliveryLine.Outers = 0.0M;
                        _deliveryVM.SelectedDeliveryLine.UnitsInOuter = 0.0M;
                        _deliveryVM.SelectedDeliveryLine.SellPrice = 0.0M;
                        _deliveryVM.SelectedDeliveryLine.GroupName = "";
                        _deliveryVM.SelectedDeliveryLine.BinLocationID = "";
                        _deliveryVM.SelectedDeliveryLine.LocationID = "";
                        Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;
                        entPLUID.Text = "";
                    }
                }
            }

            if (e.PropertyName == "FoundMultipleMatchingProducts" && _deliveryVM.FoundMultipleMatchingProducts)
            {
                // Several products matched the barcode, so the user picks one from a modal list
                // bound to this view model.
                await Navigation.PushModalAsync(new ProductSelectionListPage(_deliveryVM));
            }
            if (e.PropertyName == "PageCommand" && _deliveryVM.PageCommand == "SCANEDITDONE")
            {
                // SCANEDITDONE from the view model closes this page.
                await Navigation.PopAsync();
            }
        }

        #endregion
    }
}
