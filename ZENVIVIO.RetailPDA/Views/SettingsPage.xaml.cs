/*
 * Code-behind for the settings page. It builds the XAML, binds a new SettingsViewModel, subscribes
 * to its property changes, and sends a "userEnteredSettings" analytics event each time the page
 * appears.
 */
namespace ZENVIVIO.RetailPDA.Views
{
    using ZENVIVIO.RetailPDA.ViewModels;

    using Microsoft.AppCenter.Analytics;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            this.InitializeComponent();
            // This assignment triggers OnBindingContextChanged, which is where the subscription
            // happens.
            this.BindingContext = new SettingsViewModel();
        }

        protected override void OnBindingContextChanged()
        {
            (this.BindingContext as SettingsViewModel).PropertyChanged += this.Vm_PropertyChanged;

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Runs on every appearance, so the event counts visits rather than page constructions.
        /// </summary>
        protected override void OnAppearing()
        {
            Analytics.TrackEvent("userEnteredSettings");
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SettingsViewModel viewModel = this.BindingContext as SettingsViewModel;
        }
    }
}
