/*
 * Hosts a ZXing camera scanner that accepts one barcode, stops the camera, vibrates, pops the page
 * and hands the result to the view model passed in. On iOS the constructor limits decoding to 1D
 * formats and picks a camera resolution; other platforms keep the view's default options. Each
 * OnAppearing re-arms the one-shot guard and turns analysis back on. The scan callback may run off
 * the UI thread, so view changes and navigation are queued to the main thread.
 */
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using ZXing;
using ZXing.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanningView : ContentPage
    {
        private ViewModel _scanVM;
        /// <summary>
        /// 0 means ready for a result and 1 means one has been taken; it is an int so Interlocked
        /// can swap it atomically.
        /// </summary>
        private int _resultHandled;
        public BarcodeScanningView(ViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            _scanVM = vm;

            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                scanView.Options = new MobileBarcodeScanningOptions()
                {
                    UseFrontCameraIfAvailable = false,
                    PossibleFormats = new List<BarcodeFormat>(){
                        ZXing.BarcodeFormat.All_1D
                    },
                    TryHarder = true,
                    UseNativeScanning = false,
                    DisableAutofocus = false,
                    AutoRotate = false,
                    TryInverted = true,
                    CameraResolutionSelector = HandleCameraResolutionSelectorDelegate
                };
            }

            // The camera starts here, but frames are only decoded once OnAppearing sets
            // IsAnalyzing.
            scanView.IsScanning = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Interlocked.Exchange(ref _resultHandled, 0);
            scanView.IsAnalyzing = true;

            scanBarcodePage.Title = "Scan Barcode";
        }

        private void Zxing_OnScanResult(ZXing.Result result)
        {
            // Exchange returns the old value, so only the first callback after re-arming sees 0;
            // repeat reads of later frames are dropped.
            if (Interlocked.Exchange(ref _resultHandled, 1) == 1)
                return;

            var barcodeResult = result.Text;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                scanView.IsAnalyzing = false;

                // Stop scanning
                scanView.IsScanning = false;
            });

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Vibrate, using default vibration length
                Vibration.Vibrate();

                //go back
                await Navigation.PopAsync();
            });
            // This is assigned on the callback's thread, not inside the queued main-thread work.
            _scanVM.ScanResult = result;

        }

        CameraResolution HandleCameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions)
        {
            // With no resolutions offered, it falls back to 800x600; otherwise it takes the last
            // entry in the list.
            if (availableResolutions == null || availableResolutions.Count < 1)
            {
                return new CameraResolution() { Width = 800, Height = 600 };
            }
            CameraResolution r = availableResolutions[availableResolutions.Count - 1];
            return r;
        }


        async void OnClickedBack(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
