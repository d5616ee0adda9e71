namespace ZENVIVIO.RetailPDA.Views
{
    using System;
    using ZENVIVIO.RetailPDA.Services.DataLayer;
    using ZENVIVIO.RetailPDA.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing.Net.Mobile.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract class ScanCapableView : ContentPage
    {
        public static IDataLayer DAL;

        // the menu option whose control privileges apply to this page's controls
        public string ControlName { get; set; }
        private ZXing.Mobile.MobileBarcodeScanningOptions scanPageOptions;

        public ScanCapableView()
        {
            this.BindingContext = this.GetDefaultViewModel();
            this.LoadScanSettings();
        }

        public ScanCapableView(ViewModel bindingContext)
        {
            this.BindingContext = bindingContext;
        }

        public abstract ViewModel GetDefaultViewModel();

        protected override void OnBindingContextChanged()
        {
            var BaseType = this.GetType().ToString();

            if (!BaseType.Contains("Labelling"))
            {
                (this.BindingContext as ViewModel).PropertyChanged += this.Vm_PropertyChanged;
            }
            else
            {
                (this.BindingContext as ViewModel).PropertyChanged += this.Vm_PropertyChanged;
            }

            base.OnBindingContextChanged();
        }

        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var BaseType = this.GetType().ToString();

            if (!BaseType.Contains("Labelling"))
            {
                ViewModel viewModel = this.BindingContext as ViewModel;
                
                if (e.PropertyName == "ScanningStatus")
                {
                    if (viewModel.ScanningStatus == "Scanning")
                    {
                        ZXingScannerPage scanPage = new ZXingScannerPage(null, null);

                        scanPage.SetBinding(Behaviours.ZXingScanBehaviour.CommandProperty, new Binding("ScanAcquiredCommand", BindingMode.Default, null, null, null, this.BindingContext));

                        await this.Navigation.PushAsync(scanPage);
                    }
                    else if (viewModel.ScanningStatus == "ScanningComplete")
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await this.Navigation.PopAsync(); 
                        });        
                    }
                }
            }
        }

        private void LoadScanSettings()
        {
        }
    }
}
