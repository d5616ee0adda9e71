/*
 * Shows and edits one stock-sheet line, bound to a StockSheetsViewModel, and reacts to that view
 * model's property changes. OnAppearing registers the page as the action-sheet displayer, caches
 * the view model, subscribes to PropertyChanged and hides or disables controls from the privilege
 * list. For an EDITLINE command it then processes the selected line's PLUID as if it had been
 * scanned. The entry handlers check keyed barcodes and quantities, and may save the line as soon
 * as a quantity is completed. Vm_PropertyChanged handles scan results, including offering to set
 * up a product that is not on file, and acts on page commands. OnDisappearing removes the
 * PropertyChanged subscription.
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
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanEditStockItemPage : ScanCapableView, IDisplayActionSheet
	{
		/// <summary>
		/// Set in OnAppearing and used by the back-button, barcode and quantity handlers; only the
		/// back button checks it for null.
		/// </summary>
		StockSheetsViewModel _stockVM;

		public ScanEditStockItemPage(StockSheetsViewModel vm)
		{
			InitializeComponent();
			// Each privilege's MenuOptionID is compared with this value in OnAppearing, so only
			// privileges for this menu option change this page's controls.
			ControlName = "cmdStockSheet";
			BindingContext = vm;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var vm = BindingContext;
		}

		/// <summary>
		/// Selects all existing text, so a typed value replaces the old count. The work is queued
		/// on the main thread so it runs after the focus handling.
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

		protected override async void OnAppearing()
		{
			((ViewModel)this.BindingContext).ActionSheetDisplayer = this;
			_stockVM = (this.BindingContext as StockSheetsViewModel);
			_stockVM.PropertyChanged += Vm_PropertyChanged;

			// Privileges can only hide or disable a control here, never show or enable it again,
			// and names not found on the page are skipped.
			foreach(ControlPrivileges privs in GlobalPrivileges.globalPrivileges)
			{
				var ctrl = this.FindByName<View>(privs.ControlName);

				if(ctrl != null && !privs.IsVisible && privs.MenuOptionID.Equals(ControlName))
					ctrl.IsVisible = false;
				
				if(ctrl != null && !privs.IsEnabled && privs.MenuOptionID.Equals(ControlName))
					ctrl.IsEnabled = false;
				
			}

			StockSheetsViewModel vm = (this.BindingContext as StockSheetsViewModel);
			// Passing the PLUID with true starts the ScanningStatus changes that
			// Vm_PropertyChanged then handles.
			if(vm.PageCommand.Equals("EDITLINE"))
				await vm.processScanCode(vm.SelectedStockSheetLine.PLUID, true);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();


			var vm = base.BindingContext as StockSheetsViewModel;
			if (vm != null)
			{
				vm.PropertyChanged -= Vm_PropertyChanged;
			}
		}

		/// <summary>
		/// Empty input is ignored. Non-alphanumeric input raises an alert and is cleared. Anything
		/// else goes to KeyedBarcodeCompleteCmd if that command can run.
		/// </summary>
		async void OnPLUIDEntryCompleted(object sender, EventArgs e)
		{
			Entry entPLUID = this.FindByName<View>("entPLUID") as Entry;

			if (string.IsNullOrEmpty(entPLUID.Text))
				return;

			if (!Utilities.isAlphaNumeric(entPLUID.Text))
			{
				await DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");
				entPLUID.Text = "";
				return;
			}

			string barcode = entPLUID.Text;

			if (_stockVM.KeyedBarcodeCompleteCmd.CanExecute(null))
				_stockVM.KeyedBarcodeCompleteCmd.Execute(barcode);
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
			});
		}

		public void OnBackButtonPressed(object sender, EventArgs args)
		{
			// Drops the subscription that product setup may have made, so its callback cannot fire
			// after the page is left. The page does not navigate back while the view model is
			// busy.
			MessagingCenter.Unsubscribe<object>(this, "NewProductCreated");

			if (_stockVM != null && !_stockVM.IsBusy)
				Navigation.PopAsync();
		}

		public override ViewModel GetDefaultViewModel()
		{
			return this.BindingContext as StockSheetsViewModel;
		}

		/// <summary>
		/// Strips '.' and '-' so outers stay a whole unsigned number, for example "1.5" becomes
		/// "15". Setting Text raises this event again, but the second pass finds nothing to change.
		/// </summary>
		public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
        {
			Entry entry = sender as Entry;

			if (entry.Text.Contains("."))
				entry.Text = entry.Text.Replace(".", "");

			if (entry.Text.Contains("-"))
				entry.Text = entry.Text.Replace("-", "");

		}

		/// <summary>
		/// Outers must parse as an int from -9999 to 9999. For example "12000" fails, and the text
		/// is selected again for re-entry. Empty text also fails, but then nothing is selected.
		/// </summary>
		public async void OnCompletedEntOuters(object sender, EventArgs e)
		{
			int val;

			if (!int.TryParse((sender as Entry).Text, out val) || val > 9999 || val < -9999)
            {
				await DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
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

			// save count line to database
			if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
			{
				// When saving on completion is configured, the save button is disabled before
				// LineSaveCmd runs.
				_stockVM.EnableSaveButton = false;
				_stockVM.LineSaveCmd.Execute(null);
			}

		}

		/// <summary>
		/// Only '-' is stripped, so decimal units such as "2.5" stay valid for the decimal parse in
		/// OnCompletedEntUnits.
		/// </summary>
		public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
		{
			Entry entry = sender as Entry;

			if (entry.Text.Contains("-"))
				entry.Text = entry.Text.Replace("-", "");
		}

		public async void OnCompletedEntUnits(object sender, EventArgs e)
		{
			decimal val;

			if (!decimal.TryParse((sender as Entry).Text, out val) || val > 9999 || val < -9999)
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
				return;
			}

			// save count line to database
			if (GlobalData.SAVE_COUNTED_ITEMS_ONCLICK)
			{
				_stockVM.EnableSaveButton = false;
				_stockVM.LineSaveCmd.Execute(null);
			}
		}


        #region Private methods

        private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Vm_PropertyChanged(sender, e);

			if (e.PropertyName.StartsWith("ScanningStatus"))
			{
				if (_stockVM.ScanningStatus.StartsWith("ScanningComplete"))
				{

					if (_stockVM.ProductDescription != null && _stockVM.ProductDescription.StartsWith("NOT ON FILE"))
					{
						bool setupNewProduct = GlobalData.HH_ALLOW_PRODUCT_SETUP;

						if(setupNewProduct)
							setupNewProduct =! await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists.\nSetup a new product?", "NO", "YES");

						if (setupNewProduct)
						{
							// Unsubscribing first stops repeated not-on-file scans from stacking
							// callbacks. The callback reprocesses the PLUID left-padded with zeros
							// to 13 characters, for example "12345" becomes "0000000012345".
							MessagingCenter.Unsubscribe<object>(this, "NewProductCreated");
							MessagingCenter.Subscribe<object>(this, "NewProductCreated", (_sender) =>
							{
								if (_stockVM.KeyedBarcodeCompleteCmd.CanExecute(null))
									_stockVM.KeyedBarcodeCompleteCmd.Execute(_stockVM.SelectedStockSheetLine.PLUID.PadLeft(13, '0'));
							});

							// Opens product setup modally with the same 13-character padded code
							// that the callback above uses.
							await Navigation.PushModalAsync(new ProductSetupView(new ProductSetupViewModel(_stockVM.SelectedStockSheetLine.PLUID.PadLeft(13, '0'))));
						}
						else
						{
							await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to scan lists", "OK");
							// Declining setup, or setup not being allowed, resets the fields for
							// the current PLUID.
							_stockVM.clearDataFields(_stockVM.PLUID);
						}

						return;
					}

					var entUnits = this.FindByName<View>("entUnits") as Entry;
					var entOuters = this.FindByName<View>("entOuters") as Entry;

					if (_stockVM.ProductDescription != null && _stockVM.ProductDescription.StartsWith("NOT ON FILE"))
					{
						entUnits.IsEnabled = false;
						entOuters.IsEnabled = false;
						_stockVM.EnableSaveButton = false;
					}
				}

				if (_stockVM.ScanningStatus.StartsWith("ScanningProcessed"))
				{
					// Waits ENTRY_FOCUS_DELAY, enables both quantity entries and focuses one with
					// a numeric keyboard. The units entry is used when INITIAL_QTY_FOCUS_STOCKTAKE
					// is "U", and the outers entry otherwise.
					Device.BeginInvokeOnMainThread(async () => {
						await System.Threading.Tasks.Task.Delay(GlobalData.ENTRY_FOCUS_DELAY); 
						entUnits.IsEnabled = true;
						entOuters.IsEnabled = true;

						if (GlobalData.INITIAL_QTY_FOCUS_STOCKTAKE == "U")
						{
							entUnits.Keyboard = Keyboard.Numeric;
							entUnits.Unfocus();  // this is so where scanning a new product we can focus the units field
							entUnits.Focus();
						}
						else
						{
							entOuters.Keyboard = Keyboard.Numeric;
							entOuters.Unfocus();  // this is so where scanning a new product we can focus the outers field
							entOuters.Focus();
						}
					});

					// Runs straight away, so the save button is enabled before the delayed focus
					// work finishes.
					_stockVM.EnableSaveButton = true;
				}
			}

			if (e.PropertyName == "PageCommand")
			{
				if (_stockVM.PageCommand == "SCANEDITDONE")
				{
					await Navigation.PopAsync();               // go back
				}

				if (_stockVM.PageCommand == "SCANEDITPAUSE")
				{
					// SCANEDITPAUSE stops barcode results from reaching the page by removing the
					// listener.
					DependencyService.Get<IBarcodeStringResult>().RemoveListener();
				}
			}

			// Runs for every property change, after the handling above.
			HandleZXing(this, _stockVM, e);
        }

		#endregion
	}
}
