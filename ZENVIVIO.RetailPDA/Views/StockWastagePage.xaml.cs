using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
	/// <summary>
	/// Stock Wastage page - record stock being removedoff-file
	/// </summary>
	public partial class StockWastagePage : ScanCapableView, IDisplayActionSheet
	{
		private StockWastageViewModel viewModel;
		// Initialize the component (control file) from XAML
		public StockWastagePage()
		{
			InitializeComponent();
			ModuleOptionName = "Stock Wastage";
		}

		/// <summary>
		/// A null context falls back to a new StockWastageViewModel, so the base class always
		/// receives a view model.
		/// </summary>
		public StockWastagePage(ViewModel bindingContext) : base(bindingContext ?? new StockWastageViewModel())
		{
			InitializeComponent(); // Initialize the component (control file)

			ModuleOptionName = "Stock Wastage"; // MUST match the last part of the ViewModel name for Module Protection to work (etc.)
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// This runs on every binding context change and adds another handler each time. The
			// handler enables and focuses the quantity entry after a scan.
			this.viewModel = base.BindingContext as StockWastageViewModel;
			this.viewModel.PropertyChanged += Vm_PropertyChanged;

		}

		public override ViewModel GetDefaultViewModel()
		{
			return new StockWastageViewModel(); //Define which ViewModel to use if the Page is accessed via Navigate (as opposed to via the Module menu)
		}
		/// <summary>
		/// When wastage quantity changes, update the New Stock Field with the prospective reduced stock levels (NewVal/CurrentVal)
		/// </summary>
		public void OnWasteQtyChanged(object sender, TextChangedEventArgs e)
		{
			this.viewModel = base.BindingContext as StockWastageViewModel;

			decimal wqty;
			// When parsing fails, wqty stays 0, so empty or non-numeric text shows "N/A" just like
			// a zero quantity.
			decimal.TryParse((sender as Entry).Text, out wqty);

			if(wqty == 0)
			{
				entNewStockVal.Text = "N/A";
				return;
			}

			// The result shows the scanned code's stock and then the main code's stock. With
			// UnitsInStock 12, MainCodeUnitsInStock 40 and wqty 2.5 it shows "9.5 / 37.5". The
			// "0.##" format drops trailing zeros, so 10.00 becomes "10".
			decimal newStockSingle = viewModel.UnitsInStock - wqty;
			decimal newStockCombined = viewModel.MainCodeUnitsInStock - wqty;

			string newCodeStock = newStockSingle.ToString("0.##");
			string newMainCodeStock = newStockCombined.ToString("0.##");

			string combinedStockLevels = String.Format("{0} / {1}", newCodeStock, newMainCodeStock);

			entNewStockVal.Text = combinedStockLevels;
		}

		private void OnSelectionIndexChanged(object sender, EventArgs e) { }

		private void OnFocussedPercentReduction(object sender, EventArgs e)
		{
			Entry percentEntry = sender as Entry;
			percentEntry.Focus();
			// The selection is posted to the main thread after the focus call so it runs once
			// focus has been handled. Typing then replaces the whole value.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (percentEntry != null && percentEntry.Text != null && percentEntry.Text.Length > 0)
				{
					percentEntry.CursorPosition = 0;
					percentEntry.SelectionLength = percentEntry.Text.Length;
				}
			});
		}

		private void OnFocussedEntryPrice(object sender, EventArgs e)
		{
			Entry priceEntry = sender as Entry;
			Device.BeginInvokeOnMainThread(() =>
			{
				if (priceEntry != null && priceEntry.Text != null && priceEntry.Text.Length > 0)
				{
					priceEntry.CursorPosition = 0;
					priceEntry.SelectionLength = priceEntry.Text.Length;
				}
			});
		}

		private void OnFocussedLblsToPrint(object sender, EventArgs e)
		{
			Entry lblQtyEntry = sender as Entry;
			Device.BeginInvokeOnMainThread(() =>
			{
				if (lblQtyEntry != null && lblQtyEntry.Text != null && lblQtyEntry.Text.Length > 0)
				{
					lblQtyEntry.CursorPosition = 0;
					lblQtyEntry.SelectionLength = lblQtyEntry.Text.Length;
				}
			});
		}

		private void OnMoreClicked(object sender, EventArgs e)
		{
			ScrollView moreScrollView = FindByName("moreScrollView") as ScrollView;
			moreScrollView.IsVisible = !moreScrollView.IsVisible;
		}

		/// <summary>
		/// The quantity is disabled and the fields are cleared in both outcomes, so the next scan
		/// starts empty. Unparsable text becomes 0 and passes the 9999 limit.
		/// </summary>
		private async Task handleCompletedScan(string qtyMsg)
		{
			Entry qtyEntry = entQuantity;
			decimal qtyValue;
			decimal.TryParse(qtyEntry.Text, out qtyValue);
			if(qtyValue > 9999)
			{
				await DisplayAlert("Wastage qty exceeded", "Please try a lower value", "OK");
			}
			else
			{
				await viewModel.commitToList();
			}

			qtyEntry.IsEnabled = false;
			// The entry stays disabled until the next processed scan enables it again from
			// Vm_PropertyChanged.
			viewModel.clearDataFields(""); // Pass in "" so that the pckScanType picker isn't changed
		}
		private async void Entry_Completed(object sender, EventArgs e)
		{
			string sQty = (sender as Entry).Text;
			decimal dQty;

			// The accepted range is -9999 to 9999 inclusive. Unparsable text gets the same alert.
			if (decimal.TryParse(sQty, out dQty) == false || dQty > 9999 || dQty < -9999)
			{
				await DisplayAlert("Wastage Quantity Exceeded", "Please use a lower value", "OK");

				Entry qtyEntry = sender as Entry;

				// The text is reselected after the alert so the user can type over it. The delay
				// lets focus settle before the selection is set.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (qtyEntry != null && qtyEntry.Text != null && qtyEntry.Text.Length > 0)
					{
						qtyEntry.Focus();
						await Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);
						qtyEntry.CursorPosition = 0;
						qtyEntry.SelectionLength = qtyEntry.Text.Length;
					}
				});
        // An invalid quantity leaves here, so nothing is committed.
        return;
      }

			string qtyMsg = String.Format("\nQuantity was : {0} \n\nNewly Entered Quantity : {1}\n\n", viewModel.PrevScanQuantity, sQty);

			await handleCompletedScan(qtyMsg);
		}

		private void PLUCompleted(object sender, EventArgs e)
		{
		}

		protected override void OnAppearing()
		{
			List<IControlPrivileges> privs = GlobalPrivileges.globalPrivileges;
			
			(base.BindingContext as ViewModel).ActionSheetDisplayer = this;

			bool bIsSuperUser = GlobalData.ISSUPERUSER;

			// Privileges can only hide or disable controls and never make them visible again.
			// Names that this page does not have are skipped.
			foreach (ControlPrivileges priv in privs)
			{
				View ctl = FindByName<View>(priv.ControlName);
				
				if ((ctl != null) && (priv.IsVisible == false))
					ctl.IsVisible = false;

				if ((ctl != null) && (priv.IsEnabled == false))
						ctl.IsEnabled = false;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		private void OnQtyFocussed(object sender, EventArgs e)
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
		/// Each tap hides the tapped list and shows the other one, so the two lists take turns.
		/// </summary>
		private void OnTapGestureRecognizerTappedL1(object sender, EventArgs args)
		{
			(sender as ListView).IsVisible = false;
			MainListView2.IsVisible = true; // This is the second listview - which should be visible by default on a first tap
		}

		private void OnTapGestureRecognizerTappedL2(object sender, EventArgs args)
		{
			(sender as ListView).IsVisible = false;
			MainListView.IsVisible = true;
		}

		/// <summary>
		/// Both selections are cleared so the same row raises ItemSelected again on its next tap.
		/// Xamarin only raises it when the selection changes.
		/// </summary>
		public void OnItemSelectedL1(object sender, EventArgs e)
		{
			ListView l1 = MainListView;
			ListView l2 = MainListView2;
			l1.IsVisible = false; // The first one cannot be interacted with, so this Tap-event is ignored, and the second one becomes visible
			l2.IsVisible = true;
			l1.SelectedItem = null;
			l2.SelectedItem = null;
		}

		public void OnItemSelectedL2(object sender, EventArgs e)
		{
			ListView l1 = MainListView2;
			ListView l2 = MainListView;
			l1.IsVisible = false; // The first one cannot be interacted with, so this Tap-event is ignored, and the second one becomes visible
			l2.IsVisible = true;
			l1.SelectedItem = null;
			l2.SelectedItem = null;
		}
		public void OnBackButtonPressed(object sender, EventArgs args)
		{
			Navigation.PopAsync();
		}

		public void OnBackClicked(object sender, EventArgs args)
		{
			var vm = base.BindingContext;
			Navigation.PopAsync();
		}

		private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if( e.PropertyName == "ScanningStatus")
			{
				if(viewModel.ScanningStatus == "ScanningProcessed"
					 || viewModel.ScanningStatus == "ScanningProcessedK")
				{
					// "NOT ON FILE" does not start with "NOT FOU", so those results get past this
					// check and are handled by the check below.
					if( viewModel.ProductDescription == null || viewModel.ProductDescription.StartsWith("NOT FOU") == false  )
					{
						var x = entPLUID; // Force a repaint? (Otherwise text will be pasted into the next rendered Entry)
						if(viewModel.ProductDescription != null && viewModel.ProductDescription.StartsWith("NOT ON FILE")) // There IS already a return after DisplayAlert()
						{
							await DisplayAlert("Product Not on file", "This product isn't on file and so cannot be added to wasted items.\n", "OK");
							viewModel.clearDataFields("");
							Entry qtyEntry = entQuantity;
							qtyEntry.IsEnabled = false;
						return;
						}

						// With no scan type chosen, the quantity entry stays disabled and no
						// quantity can be entered.
						if (pckScanType.SelectedIndex == -1)
						{   // Make selection of the Scan Type combo mandatory
							return;
						}

						// After the delay, the entry is unfocused and then focused again so it
						// really takes keyboard focus once it is enabled.
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Task.Delay(GlobalData.ENTRY_FOCUS_DELAY);
							entQuantity.IsEnabled = true;
							entQuantity.Unfocus();
							entQuantity.Focus();
						});
					}
				}
			}
		}
	}
}
