/*
 * Shows a price-check summary as a scan-capable Xamarin.Forms page backed by a
 * PriceCheckViewModel, and detaches that view model's scan listener when the page disappears.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using Microsoft.AppCenter.Crashes;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PriceCheckSummaryPage : ScanCapableView
	{
        private MobileBarcodeScanningOptions scanPageOptions;

        public PriceCheckSummaryPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// A null view model is replaced with a new PriceCheckViewModel before it is passed to the
        /// base constructor.
        /// </summary>
        public PriceCheckSummaryPage(ViewModel bindingContext) : base(bindingContext ?? new PriceCheckViewModel())
        {
            InitializeComponent();
        }

        public override ViewModel GetDefaultViewModel()
        {
            return new PriceCheckViewModel();
            
        }

        /// <summary>
        /// Expects the binding context to be a PriceCheckViewModel, whose scan listener is removed
        /// once the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            (this.BindingContext as PriceCheckViewModel).RemoveScanListener();
        }

    }
}
