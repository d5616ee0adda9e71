// Stand-in for ZXing.Net.Mobile(.Forms): the camera scanner page and view. The handheld's camera is not rebuilt:
// the device hands a camera frame to ProcessFrame, which the real ZXing.Net decoder reads.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public bool UseFrontCameraIfAvailable { get; set; }

        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool TryHarder { get; set; }

        public bool UseNativeScanning { get; set; }

        public bool DisableAutofocus { get; set; }

        public bool AutoRotate { get; set; }

        public bool TryInverted { get; set; }

        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }

        /// <summary>
        /// Only TryHarder, TryInverted and PossibleFormats reach the reader in this stub;
        /// AutoRotate, which the real ZXing.Net.Mobile passes to its barcode reader, is ignored,
        /// and the camera options (front camera, autofocus, native scanning, resolution selector)
        /// have no effect. An empty PossibleFormats leaves the reader's own format list in place.
        /// </summary>
        internal Result Decode(byte[] bgra32, int width, int height)
        {
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = TryHarder;
            reader.Options.TryInverted = TryInverted;
            if (PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = PossibleFormats;
            return reader.Decode(new RGBLuminanceSource(bgra32, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
        }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    using ZXing.Mobile;

    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }

        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }

        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }

        // a frame from the camera (BGRA32 pixels); a barcode found in it is the scan's result
        public Result ProcessFrame(byte[] bgra32, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing)
                return null;
            var result = Options.Decode(bgra32, width, height);
            if (result != null)
            {
                Result = result;
                OnScanResult?.Invoke(result);
            }
            return result;
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        private readonly ZXingScannerView _scanner;

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _scanner = new ZXingScannerView { Options = options ?? new MobileBarcodeScanningOptions(), IsScanning = true };
            _scanner.OnScanResult += result => OnScanResult?.Invoke(result);
            Content = customOverlay == null ? (View)_scanner : new Grid { Children = { _scanner, customOverlay } };
        }

        public bool IsScanning { get => _scanner.IsScanning; set => _scanner.IsScanning = value; }

        public bool IsAnalyzing { get => _scanner.IsAnalyzing; set => _scanner.IsAnalyzing = value; }

        public Result ProcessFrame(byte[] bgra32, int width, int height) => _scanner.ProcessFrame(bgra32, width, height);
    }
}
