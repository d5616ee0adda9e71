using System;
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

		public PriceCheckProto()
		{
			InitializeComponent();
		}

		public override ViewModel GetDefaultViewModel()
		{
			return new PriceCheckViewModel();
		}

		private async void OnBackClicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}
	}
}
