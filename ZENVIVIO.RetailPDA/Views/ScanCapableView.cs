/*
 * Base page for screens that scan barcodes with the ZXing camera page. Subclasses provide a
 * default view model, and the page subscribes to that model's PropertyChanged. For page types
 * whose name does not contain "Labelling", a ScanningStatus of "Scanning" pushes a scanner page
 * bound to the model's ScanAcquiredCommand, and "ScanningComplete" pops it. ScanBarcode and
 * HandleZXing open the camera on demand and send the first result to an Entry or to the view
 * model's SetCameraBarcode.
 */
namespace ZENVIVIO.RetailPDA.Views
{
    using System;
    using ZENVIVIO.RetailPDA.Services.DataLayer;
    using ZENVIVIO.RetailPDA.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing.Net.Mobile.Forms;

    /// <summary>
    /// The XAML compilation attribute only affects subclasses' XAML; this class has none itself.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract class ScanCapableView : ContentPage
    {
        /// <summary>
        /// Static, so a single data layer reference is shared by every scan-capable page.
        /// </summary>
        public static IDataLayer DAL;

        // the menu option whose control privileges apply to this page's controls
        public string ControlName { get; set; }
        private ZXing.Mobile.MobileBarcodeScanningOptions scanPageOptions;

        /// <summary>
        /// GetDefaultViewModel is called from the base constructor, so a subclass override runs
        /// before that subclass's own constructor body and field initialisers. Assigning
        /// BindingContext triggers OnBindingContextChanged, which subscribes to the model.
        /// </summary>
        public ScanCapableView()
        {
            this.BindingContext = this.GetDefaultViewModel();
            this.LoadScanSettings();
        }

        /// <summary>
        /// The supplied BindingContext goes through the same subscription in
        /// OnBindingContextChanged.
        /// </summary>
        public ScanCapableView(ViewModel bindingContext)
        {
            this.BindingContext = bindingContext;
        }

        public abstract ViewModel GetDefaultViewModel();

        /// <summary>
        /// The BindingContext must be a non-null ViewModel, or the `as` cast yields null and
        /// subscribing throws. Every change adds a handler to the new context. Page types
        /// containing "Labelling" are treated differently only inside Vm_PropertyChanged.
        /// </summary>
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

        protected async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var BaseType = this.GetType().ToString();

            if (!BaseType.Contains("Labelling"))
            {
                ViewModel viewModel = this.BindingContext as ViewModel;
                
                if (e.PropertyName == "ScanningStatus")
                {
                    if (viewModel.ScanningStatus == "Scanning")
                    {
                        // The explicit binding source makes the scanner page call the view model's
                        // ScanAcquiredCommand, whatever the scanner page's own BindingContext is.
                        ZXingScannerPage scanPage = new ZXingScannerPage(null, null);

                        scanPage.SetBinding(Behaviours.ZXingScanBehaviour.CommandProperty, new Binding("ScanAcquiredCommand", BindingMode.Default, null, null, null, this.BindingContext));

                        await this.Navigation.PushAsync(scanPage);
                    }
                    else if (viewModel.ScanningStatus == "ScanningComplete")
                    {
                        // The pop is queued on the UI thread, whichever thread raised the status
                        // change.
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

        // the module whose privileges apply to this page
        public string ModuleOptionName { get; set; }

        // the SCAN button (phones): the camera page's code goes into the entry, as if keyed and completed
        protected async void ScanBarcode(Entry entry)
        {
            ZXingScannerPage scanPage = new ZXingScannerPage(null, null);
            // OnScanResult can fire again for later frames before scanning stops. Because each
            // check of this flag runs on the UI thread, only the first result pops the page and
            // fills the entry.
            bool handled = false;
            scanPage.OnScanResult += (result) => Device.BeginInvokeOnMainThread(async () =>
            {
                if (handled)
                    return;
                handled = true;
                scanPage.IsScanning = false;
                await this.Navigation.PopAsync();
                // After the page is popped, the code is written into the entry, and SendCompleted
                // raises Completed as if the user had pressed Enter.
                entry.Text = result.Text;
                entry.SendCompleted();
            });
            await this.Navigation.PushAsync(scanPage);
        }

        // a view model asks for the camera (CameraScanner "enableCamera"): the camera page's code goes to its SetCameraBarcode
        protected async void HandleZXing(ScanCapableView page, ViewModel vm, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only when CameraScanner has just changed to "enableCamera". Every other
            // property change is ignored.
            if (e.PropertyName != "CameraScanner" || vm.CameraScanner != "enableCamera")
                return;
            // The request is reset before the camera opens, so a later "enableCamera" is a new
            // value. If the reset raises a change itself, the check above returns early.
            vm.CameraScanner = "";
            ZXingScannerPage scanPage = new ZXingScannerPage(null, null);
            bool handled = false;
            scanPage.OnScanResult += (result) => Device.BeginInvokeOnMainThread(async () =>
            {
                if (handled)
                    return;
                handled = true;
                scanPage.IsScanning = false;
                await page.Navigation.PopAsync();
                // The view model gets the code only after the scanner page has been popped.
                await vm.SetCameraBarcode(result.Text);
            });
            await page.Navigation.PushAsync(scanPage);
        }
    }
}
