/*
 * Lets the user key or scan a return line's barcode and edit its outers and units quantities,
 * working against a ReturnsViewModel that is the binding context. On appearing it applies the
 * global privileges for its control name and, in EDITLINE mode, reprocesses the selected line's
 * PLUID. Barcode and quantity input is checked here before any view model command runs, and with
 * SAVE_COUNTED_ITEMS_ONCLICK a valid quantity saves the line straight away through LineSaveCmd.
 * Results come back through PropertyChanged: ScanningStatus sets focus, entry enabling, the save
 * button and clearing after a failed scan, while a PageCommand of SCANEDITDONE closes the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;

using ZENVIVIO.RetailPDA.Helpers;

using System.ComponentModel;


namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanEditReturnItemPage : ScanCapableView, ZENVIVIO.RetailPDA.Interfaces.IDisplayActionSheet
	{
        /// <summary>
        /// Set in OnBindingContextChanged and read by the entry handlers and Vm_PropertyChanged, so
        /// those handlers depend on the binding context being a ReturnsViewModel.
        /// </summary>
        private ReturnsViewModel _returnsVM;


        /// <summary>
        /// ControlName is what OnAppearing matches against each privilege's MenuOptionID, and
        /// assigning BindingContext runs OnBindingContextChanged, which caches and subscribes to
        /// the view model.
        /// </summary>
        public ScanEditReturnItemPage(ReturnsViewModel vm)
		{
			InitializeComponent();
            ControlName = "cmdReturns";
            BindingContext = vm;
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _returnsVM = BindingContext as ReturnsViewModel;
            // This subscription is the only route by which scan status and page command changes
            // reach this page.
            _returnsVM.PropertyChanged += Vm_PropertyChanged;
        }

        // Override onAppearing to disable controls that have a disabled global privilege
        protected async override void OnAppearing()
        {
            // Attach the view to the viewmodel
            (this.BindingContext as ViewModel).ActionSheetDisplayer = this;

            // Only privileges whose MenuOptionID equals this page's ControlName ("cmdReturns")
            // apply, and names with no matching control are skipped; a matching privilege with
            // IsVisible false hides its control, and one with IsEnabled false disables it, and
            // both can apply to the same control.
            foreach (var privilege in GlobalPrivileges.globalPrivileges)
            {
                var control = this.FindByName<View>(privilege.ControlName);
                if ((control != null) && (privilege.IsVisible == false) && privilege.MenuOptionID.Equals(this.ControlName))
                {
                    control.IsVisible = false;
                }

                if ((control != null) && (privilege.IsEnabled == false) && privilege.MenuOptionID.Equals(this.ControlName))
                {
                    control.IsEnabled = false;
                }
            }

            // perform the action for the selected menu item
            var returnsViewModel = this.BindingContext as ReturnsViewModel;

            // In edit mode the selected line's PLUID is run back through processScanCode, so the
            // product lookup and the ScanningStatus handling below happen as if the code had been
            // scanned.
            if (returnsViewModel.PageCommand.Equals("EDITLINE"))
            {
                await returnsViewModel.processScanCode(returnsViewModel.SelectedReturnLine.PLUID, true);
            }
        }


        #region Event Handling
        // Completed event handlers:
        private async void OnPLUIDEntryCompleted(object sender, EventArgs e)
        {
            var entryControl = this.FindByName<View>("entPLUID") as Entry;
            // A null or empty entry does not reach the view model and only gets the "No Data
            // Entered" alert.
            if ((entryControl.Text != null) && (entryControl.Text.Length > 0))
            {
                // We don't want to accept non-alphanumeric values
                if (!Utilities.isAlphaNumeric(entryControl.Text))
                {
                    await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
                    // Clearing the text makes the user key the whole barcode again instead of
                    // correcting it.
                    entryControl.Text = "";
                    return;
                }

                var keyedbarcode = entryControl.Text;
                // The keyed text goes to the command as its parameter, and only when CanExecute
                // allows it.
                if (_returnsVM.KeyedBarcodeCompleteCmd.CanExecute(null))
                {
                    _returnsVM.KeyedBarcodeCompleteCmd.Execute(keyedbarcode);
                }

            }
            else
            {
                // If the text is null or empty, show user a message
                await DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
            }
        }

        private void OnFocussedOuters(object sender, System.EventArgs e)
        {
            Entry outersEntry = sender as Entry;
            // Queued on the main thread rather than run inside the focus event, then selects the
            // whole value so the next keystroke replaces it.
            Device.BeginInvokeOnMainThread(() =>
            {
                if ((outersEntry != null) && (outersEntry.Text != null) && (outersEntry.Text.Length > 0))
                {
                    //Move cursor to position 0
                    outersEntry.CursorPosition = 0;
                    outersEntry.SelectionLength = outersEntry.Text.Length;
                }
            });
        }

        private async void OnUnFocussedOuters(object sender, System.EventArgs e)
        {
            Entry outersEntry = sender as Entry;
            // An emptied outers box is refilled from the view model's Outers rather than left
            // blank.
            if (outersEntry.Text.Length == 0)
            {
                // If the text is empty, show user a message
                await DisplayAlert("No Data Entered", "Please enter actual desired outers", "OK");
                outersEntry.Text = _returnsVM.Outers.ToString();
            }
        }

        private void OnFocussedUnits(object sender, System.EventArgs e)
        {
            Entry unitsEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if ((unitsEntry != null) && (unitsEntry.Text != null) && (unitsEntry.Text.Length > 0))
                {
                    //Move cursor to position 0
                    unitsEntry.CursorPosition = 0;
                    unitsEntry.SelectionLength = unitsEntry.Text.Length;
                }
            });
        }
        private async void OnUnFocussedUnits(object sender, System.EventArgs e)
        {
            Entry unitsEntry = sender as Entry;
            if (unitsEntry.Text.Length == 0)
            {
                // If the text is empty, show user a message
                await DisplayAlert("No Data Entered", "Please enter actual desired units", "OK");
                // Convert.ToInt32 rounds a decimal to the nearest even integer on a tie, so Units
                // of 2.5 is shown as "2" and 3.5 as "4".
                unitsEntry.Text = Convert.ToInt32(_returnsVM.Units).ToString();
            }
        }

        public void OnBackButtonPressed(Object sender, EventArgs args)
        {
            // The page is not popped while the view model is busy.
            if (_returnsVM != null && !_returnsVM.IsBusy)
                Navigation.PopAsync();
        }

        public override ViewModel GetDefaultViewModel()
        {
            // Yields null when the binding context is some other type.
            return (BindingContext as ReturnsViewModel);
        }
        #endregion
        #region Validation Event Handling
        // The outers entry has the following validation rules:
        // 1) Value must be between -9999 & +9999
        // 2) Value is numeric only - no decimal values are allowed
        public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
        {
            Entry entity = (sender as Entry);
            if (entity != null)
            {
                // Removing "." and "-" as they are typed keeps outers to digits only, e.g. "1.5"
                // becomes "15". Setting Text raises TextChanged again, but that second pass finds
                // nothing left to remove.
                if (entity.Text != null && entity.Text.Contains("."))
                {
                    entity.Text = entity.Text.Replace(".", "");
                }
                if (entity.Text != null && entity.Text.Contains("-"))
                {
                    entity.Text = entity.Text.Replace("-", "");
                }
            }
        }

        public async void OnCompletedEntOuters(object sender, EventArgs e)
        {
            // An empty or non-integer text such as "12a" fails the parse and gets the "Invalid"
            // alert, while "10000" parses but is over 9999 and gets the "Exceeded" alert.
            var isValid = int.TryParse((sender as Entry).Text, out int number);
            if ((!isValid) || (number > 9999) || (number < -9999))
            {
                if (!isValid)
                {
                    await DisplayAlert("Outers Quantity Invalid", "Please use a valid number", "OK");
                }

                else
                {
                    await DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
                }

                Entry qtyEntry = sender as Entry;
                // The bad value is refocused and fully selected so the user can retype it; an
                // empty entry is not refocused.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if ((qtyEntry != null) && (qtyEntry.Text != null) && (qtyEntry.Text.Length > 0))
                    {
                        qtyEntry.Focus();

                        //Move cursor to position 0
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                });
                return;
            }
            else
            {
                // When this flag is off, a valid value only stays in the entry and the line is
                // saved from the save button; when it is on, the button is disabled first and the
                // line is saved now.
                if (ZENVIVIO.RetailPDA.Models.GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    // disable save button
                    View btnLineSave = this.FindByName<View>("btnSave");
                    (btnLineSave as Button).IsEnabled = false;

                    _returnsVM.LineSaveCmd.Execute(null);
                }
            }
        }

        // The units entry has the following validation rules:
        // 1) Value must be between -9999 & +9999
        // 2) Value can be numeric including decimal points
        public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
        {
            Entry entity = (sender as Entry);
            if (entity != null)
            {
                // Only "-" is stripped here, so decimal units such as "2.5" are kept.
                if (entity.Text != null && entity.Text.Contains("-"))
                {
                    entity.Text = entity.Text.Replace("-", "");
                }
            }
        }

        public async void OnCompletedEntUnits(object sender, EventArgs e)
        {
            // Units are parsed as decimal, so "12.5" is accepted and "10000.5" gets the "Exceeded"
            // alert.
            var isValid = decimal.TryParse((sender as Entry).Text, out decimal number);
            if ((!isValid) || (number > 9999) || (number < -9999))
            {
                if (!isValid)
                {
                    await DisplayAlert("Units Quantity Invalid", "Please use a valid number", "OK");
                }

                else
                {
                    await DisplayAlert("Units Quantity Exceeded", "Please use a lower value", "OK");
                }


                Entry qtyEntry = sender as Entry;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if ((qtyEntry != null) && (qtyEntry.Text != null) && (qtyEntry.Text.Length > 0))
                    {
                        qtyEntry.Focus();

                        //Move cursor to position 0
                        qtyEntry.CursorPosition = 0;
                        qtyEntry.SelectionLength = qtyEntry.Text.Length;
                    }
                }
                );
                return;
            }
            else
            {
                // disable save button
                if (ZENVIVIO.RetailPDA.Models.GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
                {
                    View btnLineSave = this.FindByName<View>("btnSave");
                    (btnLineSave as Button).IsEnabled = false;

                    _returnsVM.LineSaveCmd.Execute(null);

                }
            }
        }
        #endregion


        // This method monitors the property changed events emitted from the 
        // returns view model - in the case of the scanning status, we need
        // to update the UI to make sure they keyboard 
        // is appearing and disappearing
        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matching is done by prefix on both the property name and the status text, not by
            // exact equality.
            if (e.PropertyName.StartsWith("ScanningStatus"))
            {
                if (_returnsVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    var outersEntry = this.FindByName<View>("entOuters") as Entry;
                    var unitsEntry = this.FindByName<View>("entUnits") as Entry;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Outers is always unfocused and refocused first, then
                        // INITIAL_QTY_FOCUS_RETURNS of "U" moves focus to units, and any other
                        // value focuses outers again. The keyboard is set to Numeric before each
                        // focus.
                        outersEntry.Keyboard = Keyboard.Numeric;
                        outersEntry.Unfocus();
                        outersEntry.Focus();

                        if (ZENVIVIO.RetailPDA.Models.GlobalData.INITIAL_QTY_FOCUS_RETURNS == "U")
                        {
                            unitsEntry.Keyboard = Keyboard.Numeric;
                            unitsEntry.Unfocus();
                            unitsEntry.Focus();
                        }
                        else
                        {
                            outersEntry.Keyboard = Keyboard.Numeric;
                            outersEntry.Unfocus();
                            outersEntry.Focus();
                        }

                    });

                    // disable save button
                    View btnLineSave = this.FindByName<View>("btnSave");
                    (btnLineSave as Button).IsEnabled = false;

                    // Also we've had a PLUID > Re-enable the entry for editing
                    (this.FindByName<View>("entOuters") as Entry).IsEnabled = true;
                    (this.FindByName<View>("entUnits") as Entry).IsEnabled = true;
                }

                // This test repeats the one above and runs after it, so after a processed scan the
                // save button ends up enabled and both quantity entries are enabled.
                if (_returnsVM.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    // Enable the Save Line button
                    View btnLineSave = this.FindByName<View>("btnSave");
                    (btnLineSave as Button).IsEnabled = true;
                }

                // Clear all the data from the screen if the product scan failed
                if ((_returnsVM.ScanningStatus.Equals("ScanProductFail")) &&
                    (_returnsVM.SelectedReturnLine != null))
                {
                    // On a failed product scan the selected line's product and quantity fields are
                    // reset, and the barcode entry is emptied for the next scan; nothing is
                    // cleared when no line is selected.
                    _returnsVM.SelectedReturnLine.PLUID = "";
                    _returnsVM.SelectedReturnLine.PLUDescription = "";
                    _returnsVM.SelectedReturnLine.Units = 0.0M;
                    _returnsVM.SelectedReturnLine.Outers = 0.0M;
                    _returnsVM.SelectedReturnLine.UnitsInOuter = 0.0M;
                    _returnsVM.SelectedReturnLine.SellPrice = 0.0M;
                    _returnsVM.SelectedReturnLine.GroupName = "";
                    _returnsVM.SelectedReturnLine.BinLocationID = "";
                    _returnsVM.SelectedReturnLine.LocationID = "";


                    (this.FindByName<View>("entPLUID") as Entry).Text = "";
                }
            }


            // The view model signals that the scan edit is finished through PageCommand, and the
            // page pops itself in response.
            if (e.PropertyName == "PageCommand" && _returnsVM.PageCommand == "SCANEDITDONE")
            {
                await Navigation.PopAsync();
            }
        }

        private void EntOuters_Unfocused(object sender, FocusEventArgs e)
        {
        }
    }
}
