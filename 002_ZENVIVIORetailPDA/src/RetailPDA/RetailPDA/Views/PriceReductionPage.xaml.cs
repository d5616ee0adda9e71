using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceReductionPage : ContentPage
    {
        public PriceReductionPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Analytics.TrackEvent("userEnteredReductionPrinting");
        }
    }
}
