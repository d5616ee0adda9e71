/*
 * Runs a modal page where the user types part of a product description, looks up matching PLU
 * entries through the shared product search view model, and then shows a pick list, assigns the
 * single match, or asks the user to retry. Controls are looked up by name from the XAML in each
 * handler rather than held in fields. Confirming a list choice writes SelectedPLUEntry on the view
 * model, sends "ProductFromListSelected" through MessagingCenter and then closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PLUDescriptionSearchPage : ContentPage
	{
		ProductSearchViewModel _productSearchVM = null;

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// If the new binding context is not a ProductSearchViewModel, the field becomes null,
			// and the confirm handler then does nothing.
			_productSearchVM = BindingContext as ProductSearchViewModel;
		}


		public PLUDescriptionSearchPage(ProductSearchViewModel productSearchVM)
		{
			InitializeComponent();

			_productSearchVM = productSearchVM;

			this.BindingContext = _productSearchVM;
		}

		public async void OnTextCompleted(object sender, EventArgs e)
		{
			Entry entPLUDesc = sender as Entry;

			// Searches of fewer than three characters are refused before any lookup; for example,
			// "ab" only shows the alert.
			if (entPLUDesc.Text.Length < 3)
			{
				await DisplayAlert("Search too short", "Too general a search", "OK");
				return;
			}

			List<IPLULookupEntry> pluEntries = await _productSearchVM.GetProductsByDescription(entPLUDesc.Text);

			var countValues = pluEntries?.Count ?? 0;

			ListView pluListView = this.FindByName<View>("PLUListView") as ListView;
			Label lblChosenPLU = this.FindByName<View>("lblChosenPLU") as Label;
			Button btnPLUSelectConfirm = this.FindByName<View>("btnPLUSelectConfirm") as Button;
			Label lblPLUAssignedVal = this.FindByName<View>("lblPLUAssigned") as Label;

			// With two or more matches, the list and the confirm button are shown so the user can
			// pick one.
			if (pluEntries != null && pluEntries.Count() > 1)
			{
				pluListView.IsVisible = true;
				lblChosenPLU.IsVisible = true;
				btnPLUSelectConfirm.IsVisible = btnPLUSelectConfirm.IsEnabled = true;
			}
			else if (pluEntries != null && pluEntries.Count() == 0)
			{
				await DisplayAlert("No PLUs Found", "No matching products. Please try again", "OK");

				lblPLUAssignedVal.Text = "";

				pluListView.IsVisible = false;
				lblChosenPLU.IsVisible = false;
				lblPLUAssignedVal.IsVisible = false;

				// Queued on the main thread: focus is dropped and then restored with the whole
				// text selected, so new typing replaces the failed search.
				Device.BeginInvokeOnMainThread(() =>
				{
					entPLUDesc.Unfocus();
					entPLUDesc.CursorPosition = 0;
					entPLUDesc.SelectionLength = entPLUDesc.Text.Length;
					entPLUDesc.Focus();
				});
			}
			else if (pluEntries != null && pluEntries.Count() == 1)
			{
				// A single match is assigned straight to the view model without showing the list.
				// A null result matches no branch and leaves the page unchanged.
				_productSearchVM.SelectedPLUEntry = new PLULookupEntry(pluEntries[0].PLUID, pluEntries[0].Description);
				lblPLUAssignedVal.IsVisible = true;
				pluListView.IsVisible = false;
				lblChosenPLU.IsVisible = false;
			}
		}

		public void OnSelectedItem(object sender, EventArgs args)
		{

		}

		public void OnResetSearchFilter(object sender, EventArgs args)
		{
			Entry entPLUDesc = this.FindByName<View>("entPLUDesc") as Entry;

			entPLUDesc.Text = "";

			Label lblPLUAssignedVal = this.FindByName<View>("lblPLUAssigned") as Label;
			ListView pluListView = this.FindByName<View>("PLUListView") as ListView;
			Label lblChosenPLU = this.FindByName<View>("lblChosenPLU") as Label;
			lblPLUAssignedVal.Text = ""; //only needs to be reset in reset icon action (not for every search text char complete)

			pluListView.IsVisible = false;
			lblChosenPLU.IsVisible = false;
			lblPLUAssignedVal.IsVisible = false;

			// Reselects the now empty entry the same way as after a search with no results.
			Device.BeginInvokeOnMainThread(() =>
			{
				entPLUDesc.Unfocus();
				entPLUDesc.CursorPosition = 0;
				entPLUDesc.SelectionLength = entPLUDesc.Text.Length;
				entPLUDesc.Focus();
			});
		}

		async void OnSelectPLUConfirm(object sender, EventArgs args)
		{
			ListView pluListView = this.FindByName<View>("PLUListView") as ListView;

			// Proceeds only when a row is selected and the view model already holds a
			// SelectedPLUEntry; otherwise the tap does nothing.
			if (_productSearchVM != null && pluListView.SelectedItem != null && _productSearchVM.SelectedPLUEntry != null)
			{
				_productSearchVM.SelectedPLUEntry = pluListView.SelectedItem as PLULookupEntry;

				// The message is sent before the modal is popped, while the view model already
				// holds the newly chosen entry.
				MessagingCenter.Send(this as object, "ProductFromListSelected");

				await Navigation.PopModalAsync();
			}
		}

		public async void OnBackClicked(object sender, EventArgs args)
		{
			// Closes the modal without sending the selection message.
			await Navigation.PopModalAsync();
		}
	}
}
