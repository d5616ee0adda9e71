/*
 * Code-behind for a stock adjustment page that applies global control privileges, previews the
 * resulting stock as an adjustment is typed, keeps the minimum stock entry to whole non-negative
 * digits, swaps between two list views and validates quantities before committing. Scan results
 * arrive through the view model's PropertyChanged: a processed scan of a known product enables and
 * focuses the quantity entry, and anything else clears the fields. A commit runs CommitClicked,
 * then handleCompletedScan, then viewModel.commitToList, and clears the fields afterwards. Every
 * handler relies on viewModel, which is set when the binding context changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.Helpers;
using ZXing;
using ZXing.Net.Mobile.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdjustmentPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Cached binding context as a StockAdjustViewModel; the PropertyChanged subscription is
        /// attached to this instance.
        /// </summary>
        private StockAdjustViewModel viewModel;

        public StockAdjustmentPage()
        {
            InitializeComponent();
            ControlName = "cmdStockAdjustments";
        }

        /// <summary>
        /// Supplies a new StockAdjustViewModel as the page's default view model.
        /// </summary>
        public override ViewModel GetDefaultViewModel()
        {
            return new StockAdjustViewModel();
        }

        protected override void OnAppearing()
        {
            List<IControlPrivileges> pageControlsSettings = GlobalPrivileges.globalPrivileges;
            (BindingContext as ViewModel).ActionSheetDisplayer = this;
            // Each privilege entry is cast to ControlPrivileges, and names with no matching
            // control on this page are skipped; privileges here can only hide or disable a
            // control, never show or enable it again.
            foreach(ControlPrivileges cp in pageControlsSettings)
            {
                View foundObj = this.FindByName<View>(cp.ControlName);
                if((foundObj != null) && (!cp.IsVisible))
                {
                    foundObj.IsVisible = false;
                }
                if ((foundObj != null) && (!cp.IsEnabled))
                {
                    foundObj.IsEnabled = false;
                }

            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The binding context must be a StockAdjustViewModel, because the next line
            // dereferences the cast result; each context change adds one more subscription.
            viewModel = BindingContext as StockAdjustViewModel;
            viewModel.PropertyChanged += Vm_PropertyChanged;
        }

        void OnSelectionIndexChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Shows the stock after adjustment for both the scanned code and its main code, formatted
        /// to at most two decimal places; with UnitsInStock 10 and MainCodeUnitsInStock 24, typing
        /// "-3" shows "7 / 21" and "2.5" shows "12.5 / 26.5".
        /// </summary>
        public void OnAdjustQtyChanged(object sender, TextChangedEventArgs e)
        {
            viewModel = BindingContext as StockAdjustViewModel;
            Decimal adjustStockVal = 0;
            Decimal.TryParse((sender as Entry).Text, out adjustStockVal);
            // Text that is empty, unparseable or zero leaves the value at 0, so no preview is
            // shown.
            if (adjustStockVal == 0)
            {
                entNewStockVal.Text = "N/A";
            }
            else
            {
                Decimal newPLUStockVal = viewModel.UnitsInStock + adjustStockVal;
                Decimal newMCStockVal = viewModel.MainCodeUnitsInStock + adjustStockVal;
                string newPLUqty = newPLUStockVal.ToString("0.##");
                string newMCqty = newMCStockVal.ToString("0.##");

                string totalString = string.Format("{0} / {1}", newPLUqty, newMCqty);
                entNewStockVal.Text = totalString;
            }
        }

        /// <summary>
        /// Assigning Text raises TextChanged again, so the handler re-enters with cleaned text;
        /// "-1.5" first becomes "1.5" and then "15", leaving a non-negative whole number.
        /// </summary>
        public void OnMinStockChanged(object sender, TextChangedEventArgs e)
        {
            Entry minStockEntry = (sender as Entry);
            if (minStockEntry != null && minStockEntry.Text != null && minStockEntry.Text.Contains("-"))
                minStockEntry.Text = minStockEntry.Text.Replace("-", "");
            if (minStockEntry != null && minStockEntry.Text != null && minStockEntry.Text.Contains("."))
                minStockEntry.Text = minStockEntry.Text.Replace(".", "");
        }

        /// <summary>
        /// Tapping either list hides it and shows the other, so exactly one of MainListView and
        /// MainListView2 is visible after each tap.
        /// </summary>
        void OnTapGestureRecognizerTappedL1(object sender, EventArgs args)
        {
            (sender as ListView).IsVisible = false;
            View uiObj = this.FindByName<View>("MainListView2");
            ListView listView2 = uiObj as ListView;
            listView2.IsVisible = true;
        }

        void OnTapGestureRecognizerTappedL2(object sender, EventArgs args)
        {
            (sender as ListView).IsVisible = false;
            View uiObj = this.FindByName<View>("MainListView");
            ListView listView1 = uiObj as ListView;
            listView1.IsVisible = true;
        }

        /// <summary>
        /// Clearing SelectedItem on both lists means picking the same row again counts as a new
        /// selection.
        /// </summary>
        public void OnItemSelectedL1(object sender, EventArgs e)
        {
            View uiObj = this.FindByName<View>("MainListView");
            View uiObj2 = this.FindByName<View>("MainListView2");
            ListView listView1 = uiObj as ListView;
            ListView listView2 = uiObj2 as ListView;
            listView1.IsVisible = false;
            listView2.IsVisible = true;
            listView1.SelectedItem = null;
            listView2.SelectedItem = null;
        }

        public void OnItemSelectedL2(object sender, EventArgs e)
        {
            View uiObj = this.FindByName<View>("MainListView2");
            View uiObj2 = this.FindByName<View>("MainListView");
            ListView listView2 = uiObj as ListView;
            ListView listView1 = uiObj2 as ListView;
            listView1.IsVisible = true;
            listView2.IsVisible = false;
            listView1.SelectedItem = null;
            listView2.SelectedItem = null;
        }

        public void OnBackButtonPressed(Object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        public void OnBackClicked(Object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Selection is queued on the main thread instead of being set inside the focus event, so
        /// the whole existing text ends up selected and typing replaces it.
        /// </summary>
        void OnMinStockFocussed(object sender, EventArgs e)
        {
            Entry minStockEntry = sender as Entry;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (minStockEntry != null && minStockEntry.Text != null && minStockEntry.Text.Length > 0)
                {
                    minStockEntry.CursorPosition = 0;
                    minStockEntry.SelectionLength = minStockEntry.Text.Length;
                }
            });
        }

        void OnFocussedUnits(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (entQuantity != null && entQuantity.Text != null && entQuantity.Text.Length > 0)
                {
                    entQuantity.CursorPosition = 0;
                    entQuantity.SelectionLength = entQuantity.Text.Length;
                }
            });
        }

        /// <summary>
        /// Quantities that cannot be parsed count as 0 in the 9999 limit check; exceeding the limit
        /// only shows an alert, after which the entry is still disabled and the fields cleared.
        /// </summary>
        private async Task handleCompletedScan(string qtyMsg)
        {
            // Check if we have more than 4 digits for any entry fields. If so we need to 
            // warn the user. Ideally this check should occur on the entries themselves.
            Entry qtyEntry = this.FindByName<View>("entQuantity") as Entry;
            Entry minStockEntry = this.FindByName<View>("entMinStock") as Entry;
            Decimal adj_qty;
            Decimal.TryParse(qtyEntry.Text, out adj_qty);
            Decimal minStockQty;
            Decimal.TryParse(minStockEntry.Text, out minStockQty);

            if ((adj_qty > 9999) || (minStockQty > 9999))
            {
                await this.DisplayAlert("Adjust qty exceeded", "Please try a lower value", "OK");
            }
            else
            {
                // A reason is required only for a nonzero quantity; returning here keeps the entry
                // enabled and the fields filled so the user can pick a reason and commit again.
                if ( (viewModel.ScanType.Length == 0) && (viewModel.ScanQuantity != 0.0M) )
                {
                    await this.DisplayAlert("Cannot commit", "You need to choose an adjustment reason before committing", "OK");
                    return;
                }
                await viewModel.commitToList();
            }
            qtyEntry.IsEnabled = false;
            viewModel.clearDataFields("");
        }

        /// <summary>
        /// Blank text counts as "0"; text that fails to parse gets the same alert as a value
        /// outside -9999 to 9999, so "12000" is rejected and "-50" is accepted.
        /// </summary>
        async void CommitClicked(object sender, EventArgs e)
        {
            // Check if we have more than 4 digits for the quantity entry. If so we need to 
            // warn the user.
            Entry qtyEntry = this.FindByName<View>("entQuantity") as Entry;

            string qtyText = String.Empty;
            if (qtyEntry.Text.Trim() == "")
                qtyText = "0";
            else qtyText = qtyEntry.Text;

            Decimal qty;
            if (!Decimal.TryParse(qtyText, out qty) || (qty > 9999) || (qty < -9999))
            {
                await this.DisplayAlert("Wastage Quantity Exceeded", "Please use a lower value", "OK");
                // Runs after the alert has been closed and puts focus back on the quantity with
                // all its text selected for correction.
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

                string qtyMsg = String.Format("\nQuantity was : {0} \n\nNewly Entered Quantity : {1}\n\n", viewModel.PrevScanQuantity, qtyText);
                // Committing needs a scanned product, recognised by a non-blank description;
                // otherwise the fields are cleared.
                if (viewModel.ProductDescription.Trim().Length > 0)
                {
                    await handleCompletedScan(qtyMsg);
                }
                else
                {
                    await this.DisplayAlert("Product not scanned", "Please scan or enter a valid product barcode or main code", "OK");
                    viewModel.clearDataFields("");
                }
            }
        }

        async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only on ScanningStatus changes whose value starts with "ScanningProcessed";
            // other property changes are ignored.
            if (e.PropertyName == "ScanningStatus")
            {
                if (viewModel.ScanningStatus.StartsWith("ScanningProcessed"))
                {
                    // Products flagged "NOT ON FILE" are rejected and the fields cleared, so they
                    // never reach the commit path.
                    if (viewModel.ProductDescription != null && viewModel.ProductDescription.StartsWith("NOT ON FILE"))
                    {
                        await this.DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists.\n", "OK");
                        viewModel.clearDataFields("");
                    }
                    else
                    {
                        if (viewModel.ProductDescription != "")
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // The configured delay runs before focusing, and calling Unfocus
                                // first makes the quantity entry gain focus afresh even if it
                                // already had focus.
                                await Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);

                                entQuantity.IsEnabled = true;
                                entQuantity.Unfocus();

                                entQuantity.Focus();
                            });
                        }
                        else
                        {
                            viewModel.clearDataFields("");
                        }
                    }
                }
            }
        }

    }
}
