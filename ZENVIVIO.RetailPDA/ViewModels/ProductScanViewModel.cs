/*
 * Looks up each scanned or keyed code through the data layer, shows the product it finds, and adds
 * that product with a quantity to PValues under the name of the current scan type. Codes arrive
 * three ways, and all of them go through processScanCode: the hardware scanner loop that the
 * constructor starts, the camera page's result through execScanAcquiredCommand, and
 * KeyedBarcodeCompleteCmd for a typed PLU. processScanCode keeps the product it found in
 * currentProduct. For a gap check it commits the product straight away; for the other types it
 * sets ScanningStatus to "ScanningProcessed" and waits for a CommitToList call, which takes
 * ScanQuantity as it stands at that moment.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using ZENVIVIO.RetailPDA.Helpers;
    using ZENVIVIO.RetailPDA.Interfaces;
    using ZENVIVIO.RetailPDA.Models;
    using ZENVIVIO.RetailPDA.Services.DataLayer;

    using Xamarin.Forms;

    // Scan export: scanned products with their quantities, by scan type
    public class ProductScanViewModel : ViewModel
    {
        /// <summary>
        /// ScanType indexes these names, from 0 (shelf edge label request) to 3 (gap check).
        /// CommitToList writes ScanTypeNames[ScanType] into each row, so a ScanType outside 0 to 3
        /// throws there.
        /// </summary>
        private static readonly string[] ScanTypeNames = { "Shelf Edge Label Request", "Meat Stock Take", "Extras Order", "Gap Check" };
        /// <summary>
        /// This is the index of "Gap Check" in ScanTypeNames. A product looked up under this type
        /// is committed at once with quantity 1.
        /// </summary>
        private const int GapCheckScanType = 3;

        /// <summary>
        /// Holds the product from the last successful lookup until CommitToList uses it. It is null
        /// when nothing is waiting or the code was not found, and CommitToList then does nothing.
        /// </summary>
        private IPriceCheck currentProduct;

        public ProductScanViewModel()
        {
            this.PValues = new ObservableRangeCollection<ICustomScan>();
            // StartScanning is async void and returns at its first await, so the constructor does
            // not block. Its loop runs only while GlobalData.usesDLScanner is true.
            this.StartScanning();
        }

        public ObservableRangeCollection<ICustomScan> PValues { get; }

        private string _pluid = "";

        public string PLUID
        {
            get { return _pluid; }
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }

        private string _productDescription;

        public string ProductDescription
        {
            get { return _productDescription; }
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }

        private decimal _retailPrice;

        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set
            {
                _retailPrice = value;
                OnPropertyChanged("RetailPrice");
            }
        }

        private int _scanQuantity;

        public int ScanQuantity
        {
            get { return _scanQuantity; }
            set
            {
                _scanQuantity = value;
                OnPropertyChanged("ScanQuantity");
            }
        }

        private int _scanType;

        public int ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        ICommand keyedBarcodeCompleteCmd;

        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {
                    // An empty PLUID is ignored. Passing true marks the code as typed rather than
                    // scanned.
                    if (!string.IsNullOrEmpty(PLUID))
                        await processScanCode(PLUID, true);
                }));
            }
        }

        // adds the scanned product with its quantity to the list
        public void CommitToList()
        {
            if (currentProduct == null)
                return;
            // The row copies the product's fields and ScanQuantity at commit time. For example, a
            // scan followed by setting ScanQuantity to 6 and then calling CommitToList gives a row
            // with quantity 6.
            PValues.Add(new CustomScan(ScanTypeNames[ScanType], currentProduct.PLUID, currentProduct.Description, currentProduct.MainCode, currentProduct.RetailPrice, ScanQuantity));
            // Cleared so that a second CommitToList without a new scan does not add the same
            // product twice.
            currentProduct = null;
        }

        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            // A code that arrives while a lookup is running is dropped, not queued.
            if (IsBusy)
                return;
            IsBusy = true;
            // The countdown keeps running only while IsBusy stays true.
            StartBusyTimer();
            IPriceCheck pc = null;
            try
            {
                // Carriage returns and line feeds are stripped, so a scanned "12345\r\n" is looked
                // up as "12345".
                pc = await GlobalData.DAL.GetPluDetails(scanCode.Replace("\r", "").Replace("\n", ""));
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and then treated like no result: pc stays null, so
                // after IsBusy is cleared the shown product and currentProduct are left as they
                // were.
                WRCommunication.AnalyticsLogException(ex);
            }
            IsBusy = false;
            if (pc == null)
                return;

            PLUID = pc.PLUID;
            ProductDescription = pc.Description;
            RetailPrice = pc.RetailPrice;
            // The product's fields are still shown for these not-found answers, but currentProduct
            // is cleared so that nothing can be committed.
            if (pc.Description.StartsWith("NOT ON FILE") || pc.Description.StartsWith("NO RESULT"))
            {
                currentProduct = null;
                return;
            }

            currentProduct = pc;
            // Each newly found product starts at quantity 1.
            ScanQuantity = 1;
            if (ScanType == GapCheckScanType)
                CommitToList();
            else
                ScanningStatus = "ScanningProcessed";
        }

        protected override async void execScanAcquiredCommand(object obj)
        {
            // Set before the result is checked, so the page leaves the camera state even when the
            // result is missing or has no text.
            ScanningStatus = "ScanningComplete";
            if (obj is ZXing.Result result && !string.IsNullOrEmpty(result.Text))
                await processScanCode(result.Text);
        }

        // the hardware scanner: each scan is processed, then the scanner waits for the next
        private async void StartScanning()
        {
            // The flag is read again before each wait, so the loop stops after the first scan that
            // completes once usesDLScanner turns false.
            while (GlobalData.usesDLScanner)
            {
                var codeScanned = await DependencyService.Get<IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance).GetResult();
                if (!string.IsNullOrEmpty(codeScanned))
                    await processScanCode(codeScanned);
            }
        }
    }
}
