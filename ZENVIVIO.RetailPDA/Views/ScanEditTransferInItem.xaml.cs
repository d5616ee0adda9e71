/*
 * Xamarin.Forms page where one transfer-in line is scanned or keyed by barcode and its outers and
 * units quantities are edited, bound to a TransfersViewModel. Setting the binding context in the
 * constructor makes OnBindingContextChanged cache the view model and subscribe to its
 * PropertyChanged, so Vm_PropertyChanged can move focus, switch the Save button and close the page
 * as the view model's ScanningStatus and PageCommand change. OnAppearing applies per-control
 * privileges and, for an EDITLINE command, re-runs scan processing on the selected line's PLUID.
 * The quantity entry handlers strip unwanted characters while typing, check the completed value
 * against a ±9999 range, and may save the line at once depending on a global setting.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanEditTransferInItemPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Cached view model, set in OnBindingContextChanged and read by the entry, back-button and
        /// property-change handlers.
        /// </summary>
        TransfersViewModel _transfersVM;
        public ScanEditTransferInItemPage(TransfersViewModel vm)
        {
            InitializeComponent();

            // OnAppearing compares this value with each privilege's MenuOptionID, so only
            // privileges for this menu option change controls on this page.
            ControlName = "cmdTransfers";
            
            // Assigning BindingContext raises OnBindingContextChanged, which caches the view model
            // and subscribes to its property changes.
            BindingContext = vm;
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _transfersVM = BindingContext as TransfersViewModel;
            // The subscription is what lets Vm_PropertyChanged react to scan status and page
            // command changes.
            _transfersVM.PropertyChanged += Vm_PropertyChanged;
        }
        private void OnFocussedUnits(object sender, EventArgs e)
        {
            var unitsEntry = sender as Entry;
            // Selecting the whole text is posted to the main thread so it runs after focus
            // handling; with Text "12", the cursor goes to 0 and the selection length becomes 2,
            // so typing replaces the value.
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
            base.OnAppearing();
            (BindingContext as ViewModel).ActionSheetDisplayer = this;
            // Both quantity entries start unfocused; focus is given later by Vm_PropertyChanged
            // once a scan has been processed.
            entOuters.Unfocus();
            entUnits.Unfocus();
            

            //Set status of controls based on privileges set by user
            foreach (ControlPrivileges cp in GlobalPrivileges.globalPrivileges)
            {
                // Privileges that name a control not on this page give null and are skipped.
                View v = this.FindByName<View>(cp.ControlName);
                // A control is only ever hidden or disabled here. A privilege with IsVisible or
                // IsEnabled set to true leaves the control as it is.
                if (v!= null && cp.IsVisible == false && cp.MenuOptionID.Equals(ControlName))
                {
                    v.IsVisible = false;
                }
                if (v != null && cp.IsEnabled == false && cp.MenuOptionID.Equals(ControlName))
                {
                    v.IsEnabled = false;
                }
            }

            var vm = this.BindingContext as TransfersViewModel;
            // For EDITLINE, the selected line's PLUID is processed again as if it had been
            // scanned. Any ScanningStatus change this makes reaches Vm_PropertyChanged.
            if(vm.PageCommand.Equals("EDITLINE"))
            {
                await vm.processScanCode(vm.SelectedTransferLine.PLUID, true);
            }
        }

        private async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {
            var entPLUID = this.FindByName<View>("entPLUID") as Entry;
            // Empty input only raises an alert. Non-alphanumeric input is cleared after an alert.
            // Any other text is passed to KeyedBarcodeCompleteCmd, but only if the command can
            // execute.
            if(entPLUID.Text != null && entPLUID.Text.Length > 0)
            {
                if(!Utilities.isAlphaNumeric(entPLUID.Text))
                {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    entPLUID.Text = "";
                    return;
                }
                string key = entPLUID.Text;
                if(_transfersVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                {
                    _transfersVM.KeyedBarcodeCompleteCmd.Execute(key);
                }
            }
            else
            {
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
            }
        }

        private void OnFocussedOuters(object sender, EventArgs e)
        {
            var outersEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(async() =>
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
            // Leaving outers empty restores the view model's Outers value after the alert, so the
            // field is not left blank.
            if (outersEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired outers", "OK");
                outersEntry.Text = _transfersVM.Outers.ToString();
            }
        }

        private async void OnUnFocussedUnits(object sender, EventArgs e)
        {
            var unitsEntry = sender as Entry;
            if (unitsEntry.Text.Length == 0)
            {
                await DisplayAlert("No Data Entered", "Please enter actual desired units", "OK");
                // Units is converted to a whole number for display; Convert.ToInt32 rounds a
                // decimal to the nearest even integer, so 2.5 shows as "2".
                unitsEntry.Text = Convert.ToInt32(_transfersVM.Units).ToString();
            }
        }

        public void OnBackButtonPressed(object sender, EventArgs args)
        {
            if(_transfersVM != null)
            {
                // Back navigation is ignored while the view model is busy or when there is no view
                // model.
                if(!_transfersVM.IsBusy)
                {
                    Navigation.PopAsync();
                }
            }
        }

        public override ViewModel GetDefaultViewModel()
        {
            return this.BindingContext as TransfersViewModel;
        }

        public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            // Removing '.' and '-' keeps outers a whole, unsigned number: "1.5" becomes "15".
            // Setting Text raises this handler again, but the second pass finds nothing to strip.
            if(entry.Text.Contains("."))
            {
                entry.Text = entry.Text.Replace(".", "");
            }
            if(entry.Text.Contains("-"))
            {
                entry.Text = entry.Text.Replace("-", "");
            }
        }

        public async void OnCompletedEntOuters(object sender, EventArgs e)
        {
            // Outers must parse as an int within ±9999; "12345" parses but gives the "Exceeded"
            // alert, and "abc" gives the "Invalid" alert.
            bool isOk = int.TryParse(((Entry)sender).Text, out int outers);
            if(!isOk || outers > 9999 || outers < -9999)
            {
                if(!isOk)
                {
                    await DisplayAlert("Outers Quantity Invalid", "Please use a valid number", "OK");
                }
                else
                {
                    await DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
                }
                var qtyEntry = sender as Entry;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The entry is refocused with its text selected only when it has text, so the
                    // user can overwrite the bad value.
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
                if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    var btn = this.FindByName<View>("btnSave") as Button;
                    // Save is disabled before LineSaveCmd runs. Vm_PropertyChanged enables it
                    // again when ScanningStatus next starts with "ScanningProcessed".
                    btn.IsEnabled = false;
                    _transfersVM.LineSaveCmd.Execute(null);
                }
            }
        }

        public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            // Only '-' is stripped here; the decimal point is kept because units are parsed as a
            // decimal, so "-2.5" becomes "2.5".
            if (entry.Text.Contains("-"))
            {
                entry.Text = entry.Text.Replace("-", "");
            }
        }

        public async void OnCompletedEntUnits(object sender, EventArgs e)
        {
            // Units must parse as a decimal within ±9999. Failure is handled the same way as for
            // outers.
            bool isOk = decimal.TryParse(((Entry)sender).Text, out decimal units);
            if (!isOk || units > 9999 || units < -9999)
            {
                if (!isOk)
                {
                    await DisplayAlert("Units Quantity Invalid", "Please use a valid number", "OK");
                }
                else
                {
                    await DisplayAlert("Units Quantity Exceeded", "Please use a lower value", "OK");
                }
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
                if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    var btn = this.FindByName<View>("btnSave") as Button;
                    btn.IsEnabled = false;
                    _transfersVM.LineSaveCmd.Execute(null);
                }
            }
        }

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is matched by prefix, so any property whose name starts with
            // "ScanningStatus" triggers these checks.
            if(e.PropertyName.StartsWith("ScanningStatus"))
            {
                if (_transfersVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    // After ENTRY_FOCUS_DELAY, focus goes to units when
                    // INITIAL_QTY_FOCUS_TRANSFERS is "U", and to outers otherwise. Calling Unfocus
                    // before Focus lets the Focused handler run again and select the text.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await System.Threading.Tasks.Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);
                        if (GlobalData.INITIAL_QTY_FOCUS_TRANSFERS == "U")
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
                    var btn = this.FindByName<View>("btnSave");
                    btn.IsEnabled = false;
                }

                // This repeats the condition above, so once a scan is processed the Save button
                // ends up enabled.
                if (_transfersVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    var btn = this.FindByName<View>("btnSave");
                    btn.IsEnabled = true;
                }

                if (_transfersVM.ScanningStatus.Equals("ScanProductFail"))
                {
                    // On a failed product scan, the selected line's product, quantity, price and
                    // location fields are reset and the barcode entry is cleared, ready for the
                    // next scan.
                    if(_transfersVM.SelectedTransferLine != null)
                    {
                        _transfersVM.SelectedTransferLine.PLUID = "";
                        _transfersVM.SelectedTransferLine.PLUDescription = "";
                        _transfersVM.SelectedTransferLine.Units = 0.0M;
                        _transfersVM.SelectedTransferLine.Outers = 0.0M;
                        _transfersVM.SelectedTransferLine.UnitsInOuter = 0.0M;
                        _transfersVM.SelectedTransferLine.SellPrice = 0.0M;
                        _transfersVM.SelectedTransferLine.GroupName = "";
                        _transfersVM.SelectedTransferLine.BinLocationID = "";
                        _transfersVM.SelectedTransferLine.LocationID = "";
                        var e2 = this.FindByName<View>("entPLUID") as Entry;
                        e2.Text = "";
                    }
                }
            }
            // SCANEDITDONE from the view model closes this page.
            if (e.PropertyName == "PageCommand" && _transfersVM.PageCommand == "SCANEDITDONE")
            {
                await this.Navigation.PopAsync();    
            }
        }

        private void EntOuters_Unfocused(object sender, FocusEventArgs e)
        {
            
        }
    }
}
