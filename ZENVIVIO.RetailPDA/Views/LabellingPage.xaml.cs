/*
 * Label printing screen as a scan-capable page backed by a LabellingViewModel, logging an
 * analytics event when shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZENVIVIO.RetailPDA.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabellingPage : ScanCapableView
    {
        public LabellingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null argument becomes a new LabellingViewModel before reaching the base constructor.
        /// </summary>
        public LabellingPage(ViewModel bindingContext)
            : base(bindingContext ?? new LabellingViewModel())
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Fires on every appearance, so each return to this page logs again.
            Analytics.TrackEvent("userEnteredLabelPrinting");
        }

        public override ViewModel GetDefaultViewModel()
        {
            return new LabellingViewModel();
        }
    }
}
