/*
 * Code-behind of the price check page. It reads its view model from BindingContext after
 * InitializeComponent and listens to its property changes. Whenever the view model reports several
 * products matching a code, it opens a modal list page for choosing one. The back button pops this
 * page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.ViewModels;

namespace ZENVIVIO.RetailPDA.Views
{
	// the price check page's code-behind; its layout is built in PriceCheckProto.xaml.cs
	public partial class PriceCheckProto
	{
		private Grid controlGrid;
		private Label lblDescription, lblPrice, lblMargin, lblRRPLabel, lblRRPValue, lblRRPMgnLabel, lblRRPMgnValue;
		private Label lblGroupLabel, lblGroupValue, lblLabelType, lblVATLabel, lblVATValue, lblCostLabel, lblCostValue;
		private Label lblUIOLabel, lblUIOValue, lblStockLabel, lblStockValue, lblLastSoldLabel, lblLastSoldValue, lblSuppLabel, lblSuppValue;
		private Entry entPrice, entMargin;
		private Picker pckLabelType;
		private Button btnBack, btnLabel, btnModify;
		private ContentView overlay;
		private PriceCheckViewModel _priceCheckVM;

		public PriceCheckProto()
		{
			InitializeComponent();

			_priceCheckVM = BindingContext as PriceCheckViewModel;
			// Removing the handler before adding it keeps it attached at most once.
			_priceCheckVM.PropertyChanged -= Vm_PropertyChanged;
			_priceCheckVM.PropertyChanged += Vm_PropertyChanged;
		}

		/// <summary>
		/// Each call returns a new PriceCheckViewModel.
		/// </summary>
		public override ViewModel GetDefaultViewModel()
		{
			return new PriceCheckViewModel();
		}

		private async void OnBackClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The view model raises this on every set, so each time it is set to true the list
			// opens again; false opens nothing.
			if (e.PropertyName == "FoundMultipleMatchingProducts")
			{
				if (_priceCheckVM.FoundMultipleMatchingProducts)
				{
					await Navigation.PushModalAsync(new ProductSelectionListPage(_priceCheckVM));
				}
			}
		}
	}
}
