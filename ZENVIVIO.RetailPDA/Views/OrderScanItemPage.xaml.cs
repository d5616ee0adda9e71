/*
 * A Xamarin.Forms page where a handheld user scans or keys a product code for an order line and
 * then enters outers and units quantities. It works through the OrdersViewModel it is given. On
 * appearing it registers itself as the action-sheet displayer, subscribes to PropertyChanged and
 * hides or disables controls per privilege. For EDITLINE it re-runs the scan path for the selected
 * line. Keyed codes and product-search picks go through KeyedBarcodeCompleteCmd. The view model
 * answers through ScanningStatus, PageCommand and FoundMultipleMatchingProducts, which
 * Vm_PropertyChanged turns into focus moves, field resets and navigation.
 */
using System;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{

    //Xaml Syntax Checker
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderScanItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Filled from BindingContext in OnBindingContextChanged and used by nearly every handler
        /// below, so the page expects an OrdersViewModel as its binding context.
        /// </summary>
        private OrdersViewModel _ordersVM;
        /// <summary>
        /// Guards OnDescToolbarClicked so a second tap while the search page is being pushed does
        /// nothing.
        /// </summary>
        private bool isViewBusy;

        public OrderScanItemPage(OrdersViewModel vm)
        {
            InitializeComponent();
            // Compared with each privilege's MenuOptionID in OnAppearing, so only privileges filed
            // under this value change controls on this page.
            this.ControlName = "cmdOrdersCentral";

            // Setting BindingContext raises OnBindingContextChanged, which fills _ordersVM before
            // any handler can run.
            BindingContext = vm;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _ordersVM = BindingContext as OrdersViewModel;
        }

        private void OnFocussedUnits(object sender, EventArgs e)
        {
            Entry unitsEntry = sender as Entry;
            // The selection is posted to the main thread rather than set inside the Focused event;
            // selecting all the text lets the next keystrokes replace the old value.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (unitsEntry != null && unitsEntry.Text != null && unitsEntry.Text.Length > 0)
                {
                    unitsEntry.CursorPosition = 0;
                    unitsEntry.SelectionLength = unitsEntry.Text.Length;
                }
            });
        }

        protected override async void OnAppearing()
        {
            (BindingContext as ViewModel).ActionSheetDisplayer = this;

            // Removing before adding keeps a single subscription when the page appears more than
            // once.
            _ordersVM.PropertyChanged -= Vm_PropertyChanged;
            _ordersVM.PropertyChanged += Vm_PropertyChanged;

            //CHECK CONTROLS PRIVILAGES
            foreach (ControlPrivileges controlData in GlobalPrivileges.globalPrivileges)
            {

                // Looks up an x:Name from the XAML; privileges naming controls that are not on
                // this page return null and are skipped.
                View v = this.FindByName<View>(controlData.ControlName);

                if (v != null)
                {
                    // A control is changed only when the flag is false and the privilege belongs
                    // to this page's menu option; nothing here makes a control visible or enabled
                    // again.
                    if (!controlData.IsVisible && controlData.MenuOptionID.Equals(this.ControlName))
                        v.IsVisible = false;

                    if (!controlData.IsEnabled && controlData.MenuOptionID.Equals(this.ControlName))
                        v.IsEnabled = false;
                }

            }
            //END CHECK CONTROLS PRIVILAGES

            Button btnDesc = this.FindByName<Button>("btnPLUDesc");
            // Re-enabled on every appearance because OnDisappearing and OnDescToolbarClicked
            // disable it.
            btnDesc.IsEnabled = true;

            OrdersViewModel vm = BindingContext as OrdersViewModel;
            vm.ActionSheetDisplayer = this;

            string pCmd = vm.PageCommand;
            // When an existing line is opened for editing, its PLUID is fed through the same scan
            // processing, so the fields are filled as if it had been scanned.
            if (pCmd.Equals("EDITLINE"))
            {
                await _ordersVM.processScanCode(vm.SelectedOrderLine.PLUID, true);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Button btnDesc = this.FindByName<Button>("btnPLUDesc");
            btnDesc.IsEnabled = false;
            // From here on, view model changes are not handled until OnAppearing subscribes again.
            _ordersVM.PropertyChanged -= Vm_PropertyChanged;
        }

        private async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {
            Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;
            if (entPLUID.Text != null && entPLUID.Text.Length > 0)
            {
                // Input that fails the alphanumeric check gets an alert, then the entry and the
                // view model fields are cleared and no command runs.
                if (!Utilities.isAlphaNumeric(entPLUID.Text))
                {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    entPLUID.Text = "";
                    _ordersVM.clearDataFields("");
                    _ordersVM.clearOrderDetailsFields();
                    return;
                }

                string plu = entPLUID.Text;
                // If CanExecute(null) is false, the keyed code is dropped without a message.
                if (_ordersVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                {
                    _ordersVM.KeyedBarcodeCompleteCmd.Execute(plu);
                }
            }
            else
            {
                // Completing an empty entry clears the same fields, with no alert.
                _ordersVM.clearDataFields("");
                _ordersVM.clearOrderDetailsFields();
            }
        }

        private void OnFocussedOuters(object sender, EventArgs e)
        {
            var outersEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (outersEntry != null && outersEntry.Text != null && outersEntry.Text.Length > 0)
                {
                    outersEntry.CursorPosition = 0;
                    outersEntry.SelectionLength = outersEntry.Text.Length;
                }
            });
        }

        private async void OnUnFocussedOuters(object sender, EventArgs e)
        {
            var outersEntry = sender as Entry;

            Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;
            // Leaving the outers entry always sends focus back to the code entry.
            entPLUID.Focus();

            // With no code keyed, outers is forced to "0". With a code but an empty outers entry,
            // the user is alerted and the view model's Outers is written back.
            if (entPLUID.Text == null || entPLUID.Text.Length == 0)
            {
                outersEntry.Text = "0";
            }
            else if (outersEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired outers", "OK");
                outersEntry.Text = _ordersVM.Outers.ToString();
            }
        }

        private async void OnUnFocussedUnits(object sender, EventArgs e)
        {
            var unitsEntry = sender as Entry;
            if (unitsEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired units", "OK");
                // Restores the view model's Units as whole-number text, for example 12 becomes
                // "12".
                unitsEntry.Text = Convert.ToInt32(_ordersVM.Units).ToString();
            }
        }

        private async void OnDescToolbarClicked(object sender, EventArgs args)
        {
            if (!isViewBusy)
            {
                isViewBusy = true;
                Button btnPLUDesc = this.FindByName<Button>("btnPLUDesc");
                btnPLUDesc.IsEnabled = false;

                // One search view model is shared by the search page and the message handler,
                // which reads SelectedPLUEntry from it once a product is picked.
                ProductSearchViewModel pSearchVM = new ProductSearchViewModel();
                // Unsubscribing first stops handlers piling up over repeated taps. The handler
                // also unsubscribes itself, so each pick is handled once.
                MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                MessagingCenter.Subscribe<object>(this, "ProductFromListSelected", _sender =>
                {
                    //path back from prod search
                    _ordersVM.PLUID = pSearchVM.SelectedPLUEntry.PLUID;
                    if (_ordersVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                    {
                        _ordersVM.KeyedBarcodeCompleteCmd.Execute(_ordersVM.PLUID);
                    }

                    MessagingCenter.Unsubscribe<object>(this, "ProductFromListSelected");
                });
                // PushModalAsync completes once the page is shown, not when it closes, so
                // isViewBusy clears while the search page is still open and the result arrives
                // later by message.
                await this.Navigation.PushModalAsync(new PLUDescriptionSearchPage(pSearchVM));

                isViewBusy = false;
            }
        }

        void OnToggleClicked(object sender, EventArgs args)
        {
            // Flips UnitsActivated and the button label together; Vm_PropertyChanged sets the same
            // labels after each processed scan.
            if (!_ordersVM.UnitsActivated)
            {
                btnToggle.Text = "Units";
                _ordersVM.UnitsActivated = true;
            }
            else
            {
                btnToggle.Text = "OUTS";
                _ordersVM.UnitsActivated = false;
            }
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            // Back presses are ignored while the view model reports it is busy.
            if (_ordersVM != null && !_ordersVM.IsBusy)
            {
                Navigation.PopAsync();
                return;
            }
        }

        public override ViewModel GetDefaultViewModel()
        {
            // Returns the same object that is bound to the page.
            return BindingContext as OrdersViewModel;
        }

        public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
        {
            Entry qtyEntry = sender as Entry;
            // Setting Text raises TextChanged again, so the handler re-enters until nothing is
            // left to strip. For example "-1.5" becomes "-15" and then "15".
            if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Contains("."))
            {
                qtyEntry.Text = qtyEntry.Text.Replace(".", "");
            }
            if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Contains("-"))
            {
                qtyEntry.Text = qtyEntry.Text.Replace("-", "");
            }
        }

        public async void OnCompletedEntOuters(object sender, EventArgs e)
        {
            int result;

            // Empty or unparsable text fails TryParse and gets the same alert as an out-of-range
            // value. For example "10000" is over 9999 and is rejected. Negatives rarely arrive
            // here, because '-' is stripped while typing.
            if (!int.TryParse((sender as Entry).Text, out result) || result > 9999 || result < -9999)
            {
                await DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
                var qtyEntry = sender as Entry;
                // Refocuses and selects all so the user can type over the rejected value; empty
                // text only gets the alert.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Length > 0)
                    {
                        qtyEntry.Focus();
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                });
            }
            else
            {
                //AUTO-SAVE
                if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    _ordersVM.LineSaveCmd.Execute(null);
                }
            }
        }
        public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
        {
            Entry qtyEntry = sender as Entry;
            if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Contains("-"))
            {
                qtyEntry.Text = qtyEntry.Text.Replace("-", "");
            }
            if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Contains("."))
            {
                qtyEntry.Text = qtyEntry.Text.Replace(".", "");
            }
        }

        public async void OnCompletedEntUnits(object sender, EventArgs e)
        {
            int result;

            // Units has only an upper limit of 9999, compared as a decimal.
            if (!int.TryParse((sender as Entry).Text, out result) || Convert.ToDecimal(result) > 9999.0m)
            {
                await DisplayAlert("Units Quantity Exceeded", "Please use a lower value", "OK");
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
            }
            else
            {
                //AUTO-SAVE
                if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    _ordersVM.LineSaveCmd.Execute(null);
                }
            }
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // StartsWith matches property names that carry a suffix after "ScanningStatus".
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                // After a processed scan, the posted block waits ENTRY_FOCUS_DELAY, focuses
                // outers, then moves focus to units when INITIAL_QTY_FOCUS_DELIVERIES is "U", or
                // refocuses outers otherwise.
                if (_ordersVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    var outersEntry = this.FindByName<View>("entOuters") as Entry;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await System.Threading.Tasks.Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);
                        outersEntry.Keyboard = Keyboard.Numeric;
                        outersEntry.Unfocus();
                        outersEntry.Focus();

                        if (GlobalData.INITIAL_QTY_FOCUS_DELIVERIES == "U")
                        {
                            entUnits.Keyboard = Keyboard.Numeric;
                            entUnits.Unfocus();
                            entUnits.Focus();
                        }
                        else
                        {
                            outersEntry.Keyboard = Keyboard.Numeric;
                            outersEntry.Unfocus();
                            outersEntry.Focus();
                        }
                    });
                    // These run at once, ahead of the delayed focus block, so both entries are
                    // enabled by the time focus reaches them.
                    outersEntry.IsEnabled = true;
                    entUnits.IsEnabled = true;

                    if (_ordersVM.UnitsActivated)
                    {
                        btnToggle.Text = "Units";
                    }
                    else
                    {
                        btnToggle.Text = "OUTS";
                    }
                }

                // A failed product lookup blanks the selected line's fields and the code entry,
                // leaving nothing from the previous product on screen.
                if (_ordersVM.ScanningStatus.Equals("ScanProductFail"))
                {
                    if (_ordersVM.SelectedOrderLine != null)
                    {
                        _ordersVM.SelectedOrderLine.PLUID = "";
                        _ordersVM.SelectedOrderLine.PLUDescription = "";
                        _ordersVM.SelectedOrderLine.Units = 0.0m;
                        _ordersVM.SelectedOrderLine.Outers = 0.0m;
                        _ordersVM.SelectedOrderLine.UnitsInOuter = 0.0m;
                        _ordersVM.SelectedOrderLine.SellPrice = 0.0m;
                        _ordersVM.SelectedOrderLine.GroupName = "";
                        var plu = this.FindByName<View>("entPLUID") as Entry;
                        plu.Text = "";
                    }
                }
            }
            // The view model drives navigation through PageCommand: SCANEDITDONE pops this page,
            // and SHOWORDERITEMMORE opens the extra-details page modally on the same view model.
            if (e.PropertyName == "PageCommand")
            {
                if (_ordersVM.PageCommand == "SCANEDITDONE")
                {
                    await Navigation.PopAsync();
                }
                else if (_ordersVM.PageCommand == "SHOWORDERITEMMORE")
                {
                    await Navigation.PushModalAsync(new OrderItemExtraDetailsPage(_ordersVM));
                }
            }

            if (e.PropertyName == "FoundMultipleMatchingProducts")
            {
                // Only a change to true opens the selection list; setting it back to false does
                // not navigate.
                if (_ordersVM.FoundMultipleMatchingProducts)
                {
                    await Navigation.PushModalAsync(new ProductSelectionListPage(_ordersVM));
                }
            }
        }
    }
}
