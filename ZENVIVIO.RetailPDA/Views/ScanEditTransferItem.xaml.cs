/*
 * Provides the page for scanning or keying a product and editing the outers and units quantities
 * of a transfer line. Setting the binding context subscribes the page to the view model's property
 * changes. When the page appears, it applies control privileges, and for an edit it reprocesses
 * the selected line's PLUID. The entry handlers validate the keyed barcode and the quantities
 * before running the view model's commands. Vm_PropertyChanged reacts to ScanningStatus by
 * focusing a quantity entry, enabling save or clearing the line, and pops the page when
 * PageCommand becomes SCANEDITDONE.
 */
using System;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.ViewModels;
using ZXing.Net.Mobile.Forms;

using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Models;
using Xamarin.Forms;
using System.Linq;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.Interfaces;
using System.Runtime.CompilerServices;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScanEditTransferItemPage : ScanCapableView, IDisplayActionSheet
	{
		/// <summary>
		/// Set in OnBindingContextChanged and null until then, so every handler that uses it relies
		/// on the binding context already being assigned.
		/// </summary>
		TransfersViewModel _transfersVM;

		public ScanEditTransferItemPage(TransfersViewModel vm)
		{
			InitializeComponent();
			// OnAppearing applies only privileges whose MenuOptionID equals this value.
			ControlName = "cmdTransfers";
			// Assigning BindingContext raises OnBindingContextChanged, which caches the view model
			// and subscribes Vm_PropertyChanged.
			BindingContext = vm;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			_transfersVM = BindingContext as TransfersViewModel;
			// The handler runs for every property change raised by the view model bound at this
			// point.
			_transfersVM.PropertyChanged += Vm_PropertyChanged;
		}

		void OnFocussedUnits(Object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var unitsEntry = entUnits;

				// Selecting the whole text lets the next keypress replace it; for "12" the
				// selection starts at 0 and spans 2 characters.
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

			// A control is hidden or disabled only when its privilege's MenuOptionID matches this
			// page's ControlName and its ControlName finds an element on the page; this loop never
			// shows or re-enables anything.
			foreach (ControlPrivileges controlPriv in GlobalPrivileges.globalPrivileges)
			{
				View subView = this.FindByName<View>(controlPriv.ControlName);

				if (subView != null && !controlPriv.IsVisible && controlPriv.MenuOptionID.Equals(ControlName))
				{
					subView.IsVisible = false;
				}

				if (subView != null && !controlPriv.IsEnabled && controlPriv.MenuOptionID.Equals(ControlName))
				{
					subView.IsEnabled = false;
				}
			}


			var vm = BindingContext as TransfersViewModel;
			// For an edit, the selected line's PLUID is run through the same scan processing as a
			// new scan so the page fills in from it.
			if (vm.PageCommand.Equals("EDITLINE"))
			{
				await vm.processScanCode(vm.SelectedTransferLine.PLUID, true);
			}
		}

		async void OnPLUIDEntryCompleted(Object sender, EventArgs e)
		{
			var entPLUID = this.FindByName<View>("entPLUID") as Entry;

			if (entPLUID.Text != null && entPLUID.Text.Length > 0)
			{
				// A non-alphanumeric barcode is rejected and the entry cleared before any command
				// runs.
				if (!ZENVIVIO.RetailPDA.Helpers.Utilities.isAlphaNumeric(entPLUID.Text))
				{
					await this.DisplayAlert("Invalid Barcode format", "Format incorrect, please key again", "OK");

					entPLUID.Text = "";

					return;
				}
				var pluid = entPLUID.Text;

				if (_transfersVM.KeyedBarcodeCompleteCmd.CanExecute(null))
				{
					_transfersVM.KeyedBarcodeCompleteCmd.Execute(pluid);
				}
			}
			else
			{
				await this.DisplayAlert("No Data Entered", "Please enter or scan a valid barcode", "OK");
			}
		}

		void OnFocussedOuters(Object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var outersEntry = entOuters;

				if (outersEntry != null && outersEntry.Text != null && outersEntry.Text.Length > 0)
				{
					outersEntry.CursorPosition = 0;
					outersEntry.SelectionLength = outersEntry.Text.Length;
				}
			});
		}

		async void OnUnFocussedOuters(Object sender, EventArgs e)
		{
			var outersEntry = sender as Entry;

			// An emptied entry is refilled from the view model's Outers after the alert.
			if (outersEntry.Text.Length == 0)
			{
				await this.DisplayAlert("No Data Entered", "Please enter actual desired outers", "OK");
				outersEntry.Text = _transfersVM.Outers.ToString();
			}
		}

		async void OnUnFocussedUnits(Object sender, EventArgs e)
		{
			var unitsEntry = sender as Entry;

			if (unitsEntry.Text.Length == 0)
			{
				await this.DisplayAlert("No Data Entered", "Please enter actual desired units", "OK");
				// Units is converted to an int for display, so a stored 3.0 shows as "3".
				unitsEntry.Text = Convert.ToInt32(_transfersVM.Units).ToString();
			}
		}

		public void OnBackButtonPressed(object sender, EventArgs args)
		{
			// Back navigation is ignored while the view model is busy or not yet set.
			if (_transfersVM != null && !_transfersVM.IsBusy)
			{
				Navigation.PopAsync();
			}
		}

		public override ViewModel GetDefaultViewModel()
		{
			return BindingContext as TransfersViewModel;
		}

		public void OnTextChangedEntOuters(object sender, TextChangedEventArgs e)
		{
			var entOuter = sender as Entry;

			//don't accept decimal points in the text, i.e. a decimal point cannot be entered
			if (entOuter.Text.Contains("."))
			{
				// For example, "12.5" becomes "125"; setting Text raises this handler again, and
				// that second pass finds nothing left to strip.
				entOuter.Text = entOuter.Text.Replace(".", "");
			}

			//don't accept negative numbers, i.e. minus signs cannot be entered at any position
			if (entOuter.Text.Contains("-"))
			{
				entOuter.Text = entOuter.Text.Replace("-", "");
			}
		}

		public async void OnCompletedEntOuters(object sender, EventArgs e)
		{
			var entOuter = sender as Entry;

			int qty = 0;
			// Outers must be a whole number; anything int.TryParse rejects, such as an empty
			// string, counts as invalid.
			var isValidNumber = int.TryParse(entOuter.Text, out qty);

			//validate against max quantity allowed
			if (isValidNumber == false || qty > 9999 || qty < -9999)
			{
				if (isValidNumber == false)
				{
					await this.DisplayAlert("Outers Quantity Invalid", "Please use a valid number", "OK");
				}
				else
				{
					await this.DisplayAlert("Outers Quantity Exceeded", "Please use a lower value", "OK");
				}

				var qtyEntry = sender as Entry;

				// Refocuses the entry with all its text selected so the user can retype the value,
				// but only when the entry still holds text.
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

			//disable the save button for this page to stop another save taking place.
			var btnSaveItem = this.FindByName<View>("btnSave") as Button;
			// Save stays disabled until ScanningStatus next starts with "ScanningProcessed".
			btnSaveItem.IsEnabled = false;

			_transfersVM.LineSaveCmd.Execute(null);
		}

		public void OnTextChangedEntUnits(object sender, TextChangedEventArgs e)
		{
			var entUnit = sender as Entry;

			//don't accept negative numbers, i.e. minus signs cannot be entered at any position
			if (entUnit.Text.Contains("-"))
			{
				entUnit.Text = entUnit.Text.Replace("-", "");
			}
		}

		public async void OnCompletedEntUnits(object sender, EventArgs e)
		{
			var entUnit = sender as Entry;

			decimal qty = 0;
			// Units may be fractional, since only minus signs are stripped, so "2.5" parses and
			// passes the same range check as outers.
			var isValidNumber = decimal.TryParse(entUnit.Text, out qty);

			//validate against max quantity allowed
			if (isValidNumber == false || qty > 9999 || qty < -9999)
			{
				if (isValidNumber == false)
				{
					await this.DisplayAlert("Units Quantity Invalid", "Please use a valid number", "OK");
				}
				else
				{
					await this.DisplayAlert("Units Quantity Exceeded", "Please use a lower value", "OK");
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

				return;
			}

			//disable the save button for this page to stop another save taking place.
			var btnSaveItem = this.FindByName<View>("btnSave") as Button;
			btnSaveItem.IsEnabled = false;

			_transfersVM.LineSaveCmd.Execute(null);
		}

		async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// StartsWith is used, so any property name or status that begins with these prefixes
			// matches.
			if (e.PropertyName.StartsWith("ScanningStatus"))
			{
				if (_transfersVM.ScanningStatus.StartsWith("ScanningProcessed"))
				{
					// After ENTRY_FOCUS_DELAY, a numeric keyboard is set and focus goes to units
					// when INITIAL_QTY_FOCUS_TRANSFERS is "U", and to outers for any other value;
					// calling Unfocus before Focus forces a fresh focus even if the entry already
					// had it.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);

						//set keyboard type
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

					// The next block tests the same condition, so after a processed scan the save
					// button ends up enabled.
					var btnSaveItem = this.FindByName<View>("btnSave") as Button;
					btnSaveItem.IsEnabled = false;
				}

				if (_transfersVM.ScanningStatus.StartsWith("ScanningProcessed"))
				{
					var btnSaveItem = this.FindByName<View>("btnSave") as Button;
					btnSaveItem.IsEnabled = true;
				}

				// A failed product scan clears the selected line's product, quantity, price and
				// location fields, and empties the PLUID entry for a new barcode.
				if (_transfersVM.ScanningStatus.Equals("ScanProductFail") && _transfersVM.SelectedTransferLine != null)
				{
					_transfersVM.SelectedTransferLine.PLUID = "";
					_transfersVM.SelectedTransferLine.PLUDescription = "";
					_transfersVM.SelectedTransferLine.Units = (decimal)0.0;
					_transfersVM.SelectedTransferLine.Outers = (decimal)0.0;
					_transfersVM.SelectedTransferLine.UnitsInOuter = (decimal)0.0;
					_transfersVM.SelectedTransferLine.SellPrice = (decimal)0.0;
					_transfersVM.SelectedTransferLine.GroupName = "";
					_transfersVM.SelectedTransferLine.BinLocationID = "";
					_transfersVM.SelectedTransferLine.LocationID = "";

					var entPLUID = this.FindByName<View>("entPLUID") as Entry;
					entPLUID.Text = "";
				}
			}

			// SCANEDITDONE signals that the line edit is finished, so the page removes itself from
			// the navigation stack.
			if (e.PropertyName == "PageCommand" && _transfersVM.PageCommand == "SCANEDITDONE")
			{
				await Navigation.PopAsync();
			}
		}

		void EntOuters_Unfocused(object sender, FocusEventArgs e)
		{

		}
	}
}
