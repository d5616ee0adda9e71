/*
 * Looks up a product by code and shows its details, prices and margins. Codes arrive three ways:
 * the StartScanning loop and ScanCommandDL wait on the hardware scanner, ScanCommandDL2 takes a
 * keyed code, and execScanAcquiredCommand takes a camera result. Each goes through checkCode,
 * which cleans the code and, when PLUSearchAndConfirm returns true, calls processScanCode. That
 * fetches an IPriceCheck from GlobalData.DAL and copies it in through mapModelToViewModel, and
 * ScanningStatus is set at each stage.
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

    // Price check: a scanned or keyed product's prices, stock and details
    public class PriceCheckViewModel : ViewModel
    {
        public PriceCheckViewModel()
        {
            // The loop is not awaited, so construction returns at once; it keeps running only
            // while GlobalData.usesDLScanner is true.
            this.StartScanning();
        }

        #region Properties

        private string _pluid;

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

        private decimal _cost;

        public decimal Cost
        {
            get { return _cost; }
            set
            {
                _cost = value;
                OnPropertyChanged("Cost");
            }
        }

        private decimal _margin;

        public decimal Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }

        private decimal _rrp;

        public decimal RRP
        {
            get { return _rrp; }
            set
            {
                _rrp = value;
                OnPropertyChanged("RRP");
            }
        }

        private decimal _rrpMargin;

        public decimal RRPMargin
        {
            get { return _rrpMargin; }
            set
            {
                _rrpMargin = value;
                OnPropertyChanged("RRPMargin");
            }
        }

        private decimal _vatRate;

        public decimal VATRate
        {
            get { return _vatRate; }
            set
            {
                _vatRate = value;
                OnPropertyChanged("VATRate");
            }
        }

        private string _groupDescription;

        public string GroupDescription
        {
            get { return _groupDescription; }
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");
            }
        }

        private decimal _unitsInOuter;

        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }

        private decimal _unitsInStock;

        public decimal UnitsInStock
        {
            get { return _unitsInStock; }
            set
            {
                _unitsInStock = value;
                OnPropertyChanged("UnitsInStock");
            }
        }

        private DateTime? _lastSold;

        public DateTime? LastSold
        {
            get { return _lastSold; }
            set
            {
                _lastSold = value;
                OnPropertyChanged("LastSold");
            }
        }

        private string _supplierID;

        public string SupplierID
        {
            get { return _supplierID; }
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");
            }
        }

        private string _labelType;

        public string LabelType
        {
            get { return _labelType; }
            set
            {
                _labelType = value;
                OnPropertyChanged("LabelType");
            }
        }

        private GroupDeparmentEntry _selectedGroupDept;

        public GroupDeparmentEntry SelectedGroupDept
        {
            get { return _selectedGroupDept; }
            set
            {
                _selectedGroupDept = value;
                OnPropertyChanged("SelectedGroupDept");
            }
        }

        #endregion

        #region Commands

        ICommand scanCommand;

        // the camera page
        public ICommand ScanCommand
        {
            get
            {
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    // Only sets ScanningStatus; nothing is scanned here.
                    ScanningStatus = "Scanning";
                }));
            }
        }

        ICommand scanCommandDL;

        // the hardware scanner: the next scan is checked
        public ICommand ScanCommandDL
        {
            get
            {
                return scanCommandDL ?? (scanCommandDL = new Command(async () =>
                {
                    // GetResult drops any receiver still waiting on the shared scanner instance,
                    // including the StartScanning loop's. This command then takes the next scan,
                    // and the loop's pending wait never completes.
                    var codeScanned = await DependencyService.Get<IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance).GetResult();
                    await checkCode(codeScanned, false);
                }));
            }
        }

        ICommand scanCommandDL2;

        // a keyed code
        public ICommand ScanCommandDL2
        {
            get
            {
                return scanCommandDL2 ?? (scanCommandDL2 = new Command(async (code) =>
                {
                    // A keyed code goes through the same checks as a scanned one but is flagged as
                    // keyed, which changes how it is recorded and which status is set.
                    await checkCode(code as string, true);
                }));
            }
        }

        #endregion

        public void RemoveScanListener()
        {
            // Dropping the listener leaves any pending GetResult, such as the StartScanning
            // loop's, waiting for good, so that loop handles no further scans.
            DependencyService.Get<IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance).RemoveListener();
        }

        private async Task checkCode(string code, bool keyed)
        {
            if (string.IsNullOrEmpty(code))
                return;
            // Carriage returns and line feeds are removed anywhere in the code, e.g.
            // "5012345678900\r\n" becomes "5012345678900".
            code = code.Replace("\r", "").Replace("\n", "");
            try
            {
                if (await PLUSearchAndConfirm(code))
                {
                    await processScanCode(code, keyed);
                }
                else
                {
                    // When PLUSearchAndConfirm returns false, the code is not looked up here. It
                    // is kept in PLUID along with how it arrived, and
                    // FoundMultipleMatchingProducts is set.
                    LastBarcodeProcessed = keyed ? BarcodeProcessed.KeyedBarcode : BarcodeProcessed.ScannedBarcode;
                    PLUID = code;
                    FoundMultipleMatchingProducts = true;
                }
            }
            catch (Exception ex)
            {
                // Failures inside the try are logged and swallowed, so they never end the
                // StartScanning loop.
                WRCommunication.AnalyticsLogException(ex);
            }
        }

        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            // This is read before the busy check, so the signal strength updates even for a scan
            // that is then ignored.
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();
            // A code arriving while a lookup runs is dropped, not queued, and no status is set for
            // it.
            if (IsBusy)
                return;
            IsBusy = true;
            StartBusyTimer();
            IPriceCheck pc = null;
            try
            {
                pc = await GlobalData.DAL.GetPluDetails(scanCode);
            }
            catch (Exception ex)
            {
                WRCommunication.AnalyticsLogException(ex);
            }
            // Cleared whether the lookup succeeded or failed, because the catch lets the method go
            // on. When pc is null, the previous product's fields stay as they were, but
            // ScanningStatus is still set.
            IsBusy = false;
            if (pc != null)
                mapModelToViewModel(pc);
            ScanningStatus = keyboardPLU ? "ScanningProcessedK" : "ScanningProcessed";
        }

        void mapModelToViewModel(IPriceCheck pc)
        {
            PLUID = pc.PLUID;
            ProductDescription = pc.Description;
            GroupDescription = pc.GroupDesc;
            RetailPrice = pc.RetailPrice;
            Cost = pc.Cost;
            VATRate = pc.VATRate;
            RRP = pc.RRP;
            SupplierID = pc.SupplierID;
            UnitsInOuter = pc.UnitsInOuter;
            UnitsInStock = pc.UnitsInStock;
            LabelType = pc.LabelType;
            // A description starting "NOT ON FILE" or "NO RESULT" marks a product as not found:
            // the other fields are still copied, but LastSold is cleared.
            bool found = !pc.Description.StartsWith("NOT ON FILE") && !pc.Description.StartsWith("NO RESULT");
            LastSold = found ? pc.LastSold : (DateTime?)null;
            decimal netPrice = pc.RetailPrice - Utilities.GetVATAdded(pc.VATRate, pc.RetailPrice);
            // Margin is taken on the VAT-free price. Retail 12.00 at VAT 20 holds 12*20/120 = 2.00
            // VAT, so net is 10.00, and with cost 6.00 the margin is 100*(10-6)/10 = 40. A net
            // price of 0 or less gives 0 instead of a division by it.
            Margin = netPrice > 0 ? 100 * ((netPrice - pc.Cost) / netPrice) : 0;
            // RRPMargin is the mark-up of RRP over cost with no VAT removed: RRP 15.00 and cost
            // 6.00 give 100*(15-6)/6 = 150. A cost of 0 or less gives 0.
            RRPMargin = pc.Cost > 0 ? 100 * ((pc.RRP - pc.Cost) / pc.Cost) : 0;
        }

        protected override async void execScanAcquiredCommand(object obj)
        {
            ScanningStatus = "ScanningComplete";
            // ScanningStatus is set for any argument, but only a ZXing.Result is checked.
            if (obj is ZXing.Result result)
                await checkCode(result.Text, false);
        }

        // the hardware scanner: each scan is checked, then the scanner waits for the next
        private async void StartScanning()
        {
            // The flag is read before each wait, so clearing it stops the loop only after the
            // current wait returns a scan.
            while (GlobalData.usesDLScanner)
            {
                var codeScanned = await DependencyService.Get<IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance).GetResult();
                await checkCode(codeScanned, false);
            }
        }
    }
}
