/*
 * Holds a ZXing barcode result for a scanning view. The ScanResult setter stores the incoming
 * value, replacing the old one only when it differs. Result is separate storage that nothing here
 * links to ScanResult.
 */
using ZXing;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class ScanningBarcodeViewModel : ViewModel
    {

        private Result _scanResult;
        public Result Result { get; set; }

        public Result ScanResult
        {
            get
            {
                return _scanResult;
            }
            set
            {
                if (_scanResult != value)
                {
                    _scanResult = value;
                }

                if (_scanResult != null && _scanResult.Text != null && _scanResult.Text.Length > 0)
                {
                }

            }
        }
    }
}
