/*
 * Drives a gap-check screen: a scanned or keyed product code is looked up through the data layer,
 * its price and shelf details are copied into bindable properties, and the user can then submit a
 * gap check or print a shelf label. Codes arrive from a ZXing camera result, a camera barcode
 * setter, or a device barcode listener that is re-armed while ScanningStatus reads
 * "ScanningCompleteDL". The lookup and the gap-check submission share IsBusy, both as a guard
 * against overlapping runs and as the loop condition for retrying after timeouts. ProductValidated
 * links the steps: it becomes true only after both lookups succeed, and it gates printing and the
 * gap check.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using System.Linq;
using ZENVIVIO.RetailPDA.Interfaces;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using ZXing;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Exceptions;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    /// <summary>
    /// Relies on IsBusy, SignalStrength, ScanningStatus, CameraScanner and StartBusyTimer from the
    /// ViewModel base class.
    /// </summary>
    public class GapCheckScanViewModel : ViewModel
    {
        /// <summary>
        /// Copied from the last mapped product and checked by execPrintLabel before printing; it is
        /// not updated for inactive products, but ProductValidated is false in that case.
        /// </summary>
        bool isCurrentPLUActive;
        /// <summary>
        /// Set true only when a submission fails with a non-timeout error, and reset once a
        /// submission gets past the busy check; GapCheckCmd reads it to decide whether to clear the
        /// fields.
        /// </summary>
        bool gapCheckFailed;

        /// <summary>
        /// StartScanning is async void, so the constructor returns before any device scan arrives.
        /// </summary>
        public GapCheckScanViewModel() : base()
        {
            ProductDescription = "";
            GapCheckSuccess = false;
            ProductValidated = false;
            LabelButtonVisibility = GlobalData.GAP_CHECK_LABEL;

            StartScanning();
        }

        #region Public Properties

        /// <summary>
        /// Not assigned in this class; processScanCode and processGapCheck declare locals of the
        /// same name from GlobalData.DAL, which hide this field.
        /// </summary>
        private IDataLayer DAL;
        private string _pluid { get; set; }
        public string PLUID
        {
            get => _pluid;
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }

        private string _pluoutersizeid { get; set; }
        public string PLUOuterSizeID
        {
            get => _pluoutersizeid;
            set
            {
                _pluoutersizeid = value;
                OnPropertyChanged("PLUOuterSizeID");
            }
        }

        private string _currentScanCode { get; set; }
        /// <summary>
        /// Holds the scan with CR and LF removed; unlike the other properties it raises no change
        /// notification.
        /// </summary>
        public string CurrentScanCode
        {
            get => _currentScanCode;
            set
            {
                _currentScanCode = value;
            }
        }

        private string _productDescription { get; set; }
        public string ProductDescription
        {
            get => _productDescription;
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }

        private string _groupDescription { get; set; }
        public string GroupDescription
        {
            get => _groupDescription;
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");
            }
        }

        private string _supplierID { get; set; }
        public string SupplierID
        {
            get => _supplierID;
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");
            }
        }

        private DateTime? _lastSold { get; set; }
        public DateTime? LastSold
        {
            get => _lastSold;
            set
            {
                _lastSold = value;
                OnPropertyChanged("LastSold");
            }
        }

        private decimal _unitCost { get; set; }
        public decimal Cost
        {
            get => _unitCost;
            set
            {
                _unitCost = value;
                OnPropertyChanged("Cost");
            }
        }

        private decimal _unitsInOuter { get; set; }
        public decimal UnitsInOuter
        {
            get => _unitsInOuter;
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }
        private decimal _unitsInStock { get; set; }
        public decimal UnitsInStock
        {
            get => _unitsInStock;
            set
            {
                _unitsInStock = value;
                OnPropertyChanged("UnitsInStock");
            }
        }
        private decimal _mainCodeUnitsInStock { get; set; }
        public decimal MainCodeUnitsInStock
        {
            get => _mainCodeUnitsInStock;
            set
            {
                _mainCodeUnitsInStock = value;
                OnPropertyChanged("MainCodeUnitsInStock");
            }
        }

        private string _mergedStockLevel;
        public string MergedStockLevel
        {
            // The getter ignores _mergedStockLevel and always formats both counts with no
            // decimals, e.g. UnitsInStock 12 and MainCodeUnitsInStock 48 give "12 / 48"; assigning
            // any value only stores it and raises the notification, so bindings read the getter
            // again.
            get => string.Format("{0:N0} / {1:N0}", UnitsInStock, MainCodeUnitsInStock);

            set
            {
                _mergedStockLevel = value;
                OnPropertyChanged("MergedStockLevel");
            }
        }

        private decimal _rrp { get; set; }
        public decimal RRP
        {
            get => _rrp;
            set
            {
                _rrp = value;
                OnPropertyChanged("RRP");
            }
        }

        private string _stockOnShelf;
        public string StockOnShelf
        {
            get => _stockOnShelf;
            set
            {
                // The notification is raised even when the value is unchanged, as in the other
                // setters built this way.
                if (_stockOnShelf != value)
                {
                    _stockOnShelf = value;
                }
                OnPropertyChanged("StockOnShelf");
            }
        }

        private bool _gapCheckSuccess { get; set; }
        public bool GapCheckSuccess
        {
            get => _gapCheckSuccess;
            set
            {
                _gapCheckSuccess = value;
                OnPropertyChanged("GapCheckSuccess");
            }
        }

        private string _mainCode;
        public string MainCode
        {
            get => _mainCode;
            set
            {
                if (_mainCode != value)
                {
                    _mainCode = value;
                }
                OnPropertyChanged("MainCode");
            }
        }

        private decimal _minStock;
        public decimal MinStock
        {
            get => _minStock;
            set
            {
                if (_minStock != value)
                {
                    _minStock = value;
                }
                OnPropertyChanged("MinStock");
            }
        }

        private string _exempt;
        public string Exempt
        {
            get => _exempt;
            set
            {
                if (_exempt != value)
                {
                    _exempt = value;
                }
                OnPropertyChanged("Exempt");
            }
        }

        private int _stockAdjustment;
        public int StockAdjustment
        {
            get => _stockAdjustment;
            set
            {
                if (_stockAdjustment != value)
                {
                    _stockAdjustment = value;
                }
                OnPropertyChanged("StockAdjustment");
            }
        }

        private bool _dismissScanner;
        public bool DismissScanner
        {
            get => _dismissScanner;
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        private ObservableRangeCollection<IReason> scanTypes;
        public ObservableRangeCollection<IReason> ScanTypes
        {
            get => scanTypes;
            set
            {
                scanTypes = value;
                OnPropertyChanged("ScanTypes");
            }
        }

        private string _scanType { get; set; }
        public string ScanType
        {
            get => _scanType;
            set
            {
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        private string _scanTypeDescription;

        public string ScanTypeDescription
        {
            get => _scanTypeDescription;
            set
            {
                _scanTypeDescription = value;
                OnPropertyChanged("ScanTypeDescription");
            }
        }

        private bool _productValidated { get; set; }
        /// <summary>
        /// The setter also re-evaluates PrintLabelCmd, whose CanExecute returns this value, so the
        /// print button follows validation; reading PrintLabelCmd creates the command on first use.
        /// </summary>
        public bool ProductValidated
        {
            get => _productValidated;
            set
            {
                _productValidated = value;
                OnPropertyChanged("ProductValidated");
                ((Command)PrintLabelCmd).ChangeCanExecute();
            }
        }

        private bool _labelPrintSuccess { get; set; }
        public bool LabelPrintSuccess
        {
            get => _labelPrintSuccess;
            set
            {
                _labelPrintSuccess = value;
                OnPropertyChanged("LabelPrintSuccess");
            }
        }

        private bool _labelButtonVisibility { get; set; }
        public bool LabelButtonVisibility
        {
            get => _labelButtonVisibility;
            set
            {
                _labelButtonVisibility = value;
                OnPropertyChanged("LabelButtonVisibility");
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns at once if another lookup or submission holds IsBusy. keyboardPLU only selects
        /// the final status: "ScanningProcessedK" for keyed entry, "ScanningProcessed" otherwise.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            var DAL = GlobalData.DAL;

            string strCR = "\r";
            string strLF = "\n";

            // The cleaned code is stored before the busy check, so it updates even when the lookup
            // is skipped.
            CurrentScanCode = scanCode.Replace(strCR, "").Replace(strLF, "");

            if (IsBusy)
                return;

            IsBusy = true;

            IPriceCheck pc = null;
            IGapCheck gc = null;

            // Cleared before the lookup so printing and the gap check stay disabled until this
            // code is validated.
            ProductValidated = false;
            // The finally block clears IsBusy unless a timeout asked for a retry, so a timeout
            // repeats the lookup after the user presses OK, while any other error ends the loop
            // with pc still null.
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    StartBusyTimer();
                    scanCode = scanCode.Replace(strCR, "").Replace(strLF, "");
                    // A 20-character code that begins with "94" is cut to the 13 characters at
                    // positions 7 to 19, e.g. "94", then 5 characters, then 13 digits keeps only
                    // those 13 digits; any other code is looked up as given.
                    if (scanCode.Length == 20 && scanCode.StartsWith("94"))
                    {
                        scanCode = scanCode.Substring(7, 13);
                    }

                    pc = await DAL.GetPluDetails(scanCode);
                    // Re-arms the device listener only while ScanningStatus is still
                    // "ScanningCompleteDL", as it is when execScanAcquiredCommandDL called this
                    // method; otherwise it does nothing.
                    ReEnableScan();
                }
                catch (DALTimeoutException ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                    await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    retry = true;
                }
                catch (Exception ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                    await ActionSheetDisplayer.DisplayAlert("Lookup failed", "The product could not be looked up. Please try again", "OK");
                }
                finally
                {
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        // Before a retry, a forced reconnect is tried only when the signal text
                        // parses as an integer at or above
                        // GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION; an unparsable reading
                        // skips it.
                        if (int.TryParse(SignalStrength, out int num) && num >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }

            // Inactive products are never validated: a description starting "NOT ON FILE" is shown
            // as it is, anything else raises an alert and blanks the fields, and in both cases the
            // method finishes here.
            if (pc != null && !pc.IsActiveProduct)
            {
                ProductValidated = false;

                if (pc.Description.StartsWith("NOT ON FILE"))
                {
                    ProductDescription = pc.Description;
                }
                else
                {
                    await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product before adding to Gap Check", "OK");
                    mapModelToViewModelBlank();
                }

                if (!keyboardPLU)
                    ScanningStatus = "ScanningProcessed";
                else
                    ScanningStatus = "ScanningProcessedK";
                IsBusy = false;
                return;
            }
            else if (pc != null)
            {
                try
                {
                    // Shelf details are keyed by site code and the PLUID returned by the lookup,
                    // not the scanned text. Validation is set only if this call succeeds, so on
                    // failure gc stays null and the product is shown with default shelf values
                    // while printing and the gap check stay disabled.
                    gc = await DAL.GetPluSLSDetails(GlobalData.SITECODE, pc.PLUID, "", "");
                    ProductValidated = true;
                }
                catch (Exception ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                }

                mapModelToViewModel(pc, gc);
            }

            // Also reached when the lookup failed with pc null; the fields keep what they held,
            // which on the device path is the cleared state with the scanned code as PLUID.
            if (!keyboardPLU)
                ScanningStatus = "ScanningProcessed";
            else
                ScanningStatus = "ScanningProcessedK";
            IsBusy = false;
        }

        /// <summary>
        /// The status is marked complete before processing, and a result with empty text is
        /// ignored.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            Result scanResult = obj as Result;

            ScanningStatus = "ScanningComplete";

            if (!string.IsNullOrEmpty(scanResult.Text))
            {
                await processScanCode(scanResult.Text);
            }
        }

        /// <summary>
        /// Serves the device listener and SetCameraBarcode: it sets the status to
        /// "ScanningCompleteDL", clears the fields while showing the code as PLUID, then looks the
        /// code up.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string scanResult = obj as string;

            ScanningStatus = "ScanningCompleteDL";

            if (!string.IsNullOrEmpty(scanResult))
            {
                clearDataFields(scanResult);
                await processScanCode(scanResult);
                // processScanCode replaces the status on its normal path, so this call re-arms the
                // listener only when processScanCode returned early because IsBusy was set,
                // leaving "ScanningCompleteDL" in place.
                ReEnableScan();
            }
        }

        /// <summary>
        /// Waits for the next device barcode and passes it back into execScanAcquiredCommandDL,
        /// which chains one listen after another for as long as the status reads
        /// "ScanningCompleteDL" when this runs; being async void, callers do not wait for that next
        /// scan.
        /// </summary>
        private async void ReEnableScan()
        {
            if (GlobalData.usesDLScanner && ScanningStatus == "ScanningCompleteDL")
            {
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
            }
        }

        public void RemoveScanListener()
        {
            DependencyService.Get<IBarcodeStringResult>().RemoveListener();
        }

        /// <summary>
        /// gc may be null when the shelf lookup failed; pc is expected to be non-null.
        /// </summary>
        private void mapModelToViewModel(IPriceCheck pc, IGapCheck gc)
        {
            isCurrentPLUActive = pc.IsActiveProduct;
            ProductDescription = pc.Description;
            GroupDescription = pc.GroupDesc;

            PLUID = pc.PLUID;
            Cost = pc.Cost;
            PLUOuterSizeID = pc.PLUOuterSizeID;
            UnitsInOuter = pc.UnitsInOuter;
            UnitsInStock = pc.UnitsInStock;
            MainCodeUnitsInStock = pc.MainCodeUnitsInStock;
            // Reading and re-assigning MergedStockLevel raises its notification after the two
            // stock counts change; the getter rebuilds the text.
            string _mergedStockLevel = MergedStockLevel;
            MergedStockLevel = _mergedStockLevel;

            MainCode = "";
            if (!string.IsNullOrEmpty(pc.MainCode))
            {
                MainCode = pc.MainCode;
            }

            if (gc != null)
            {
                MinStock = gc.MinStock;
                // A value whose text is "False" shows as "NO" and any other text as "YES"; empty
                // text leaves Exempt unchanged.
                if (!string.IsNullOrEmpty(gc.IgnoreInRecOrders.ToString()))
                {
                    string _exempt = gc.IgnoreInRecOrders.ToString() == "False" ? "NO" : "YES";
                    Exempt = _exempt;
                }
            }
            else
            {
                // Without shelf details the minimum is zero and the product shows as not exempt.
                MinStock = 0.0m;
                string _exempt = "NO";
                Exempt = _exempt;
            }
            StockAdjustment = 0;

        }

        /// <summary>
        /// Blanks the product fields after the inactive-product alert; StockOnShelf and
        /// ProductValidated are left as they are.
        /// </summary>
        private void mapModelToViewModelBlank()
        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = "";
            Cost = 0.0m;
            PLUOuterSizeID = "";
            UnitsInOuter = 0;
            UnitsInStock = 0;
            MainCodeUnitsInStock = 0;
            // The screen still shows "0 / 0", because the getter formats the zeroed counts
            // whatever is assigned here.
            MergedStockLevel = "";
            MainCode = "";
            MinStock = 0.0m;
            Exempt = "";

            StockAdjustment = 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// True when a PLUID is present.
        /// </summary>
        bool isGapCheckValid() => string.IsNullOrEmpty(_pluid) ? false : true;

        /// <summary>
        /// The argument becomes PLUID, so a scanned code stays visible during its lookup, while ""
        /// empties it. Clearing validation also disables printing.
        /// </summary>
        private void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
            MainCode = "";
            PLUID = scannedPLUCode;
            UnitsInOuter = 0;
            Cost = 0.0m;
            UnitsInStock = 0;
            Exempt = "";
            MinStock = 0;
            StockOnShelf = "0";
            MergedStockLevel = $"0 / 0";
            StockAdjustment = 0;

            ProductValidated = false;
        }

        /// <summary>
        /// Used by the Clear and gap-check commands. UnitsInStock is not reset here, so the merged
        /// stock text, which the getter builds from the counts, can still show the old figures.
        /// </summary>
        public void clearAllFields()
        {
            this.ProductDescription = "";
            this.PLUID = "";
            this.MainCode = "";
            this.MinStock = 0;
            this.StockOnShelf = "0";
            this.UnitsInOuter = 0;
            this.Cost = 0.0m;
            this.MergedStockLevel = "0 / 0";
            this.Exempt = "";
            this.StockAdjustment = 0;

            ProductValidated = false;
        }

        /// <summary>
        /// ScanType is used as a zero-based position in ScanTypes, not matched by value: "2"
        /// selects the third reason. Text that is not a number, or falls outside Int16 or the list
        /// length, throws.
        /// </summary>
        private void SetScanTypeDescription(string scanID)
        {
            var scans = ScanTypes.ToList<IReason>();
            int id = Convert.ToInt16(scanID);
            ScanTypeDescription = scans.ElementAt(id).ReasonName;
        }

        /// <summary>
        /// Retries timeouts with the same loop, alert and forced reconnect as processScanCode.
        /// </summary>
        private async Task processGapCheck()
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            var DAL = GlobalData.DAL;

            if (IsBusy)
                return;

            IsBusy = true;
            gapCheckFailed = false;

            // A PLUID and a completed validation are both required. gapCheckFailed stays false on
            // this path, so GapCheckCmd still clears the fields.
            if (string.IsNullOrEmpty(PLUID) || !ProductValidated)
            {
                await ActionSheetDisplayer.DisplayAlert("No Barcode", "Please scan a barcode before attempting to do Gap Check", "OK");
                IsBusy = false;
                return;
            }

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    StartBusyTimer();

                    // StockOnShelf is sent as typed text, the adjustment and system stock are
                    // converted to text, and the timestamp is the device's local time.
                    GapCheck gc = new GapCheck(PLUID, PLUOuterSizeID, DateTime.Now, StockOnShelf, MinStock, StockAdjustment.ToString(), UnitsInStock.ToString());
                    await DAL.GapCheckProcess(gc);
                    GapCheckSuccess = true;

                    // The success indicator stays on for 1.3 seconds; this wait runs inside the
                    // busy loop, so IsBusy stays set throughout it.
                    await WaitAndExecute(1300, () =>
                    {
                        this.GapCheckSuccess = false;
                    });
                }
                catch (DALTimeoutException ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                    await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    retry = true;
                }
                catch (Exception ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                    gapCheckFailed = true;
                    await ActionSheetDisplayer.DisplayAlert("Gap Check failed", "The Gap Check could not be submitted. Please try again", "OK");
                }
                finally
                {
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        if (int.TryParse(SignalStrength, out int num) && num >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }

            // Fields are cleared only on success; after a failure they stay as entered.
            if (!gapCheckFailed)
            {
                clearDataFields("");
                clearAllFields();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Callers await this, so the delay also holds back the rest of their method.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }
        #endregion

        #region Commands

        //Cam Scan
        private ICommand camScanCmd;
        /// <summary>
        /// The camera is switched on only when GlobalData.usesDLScanner is false.
        /// </summary>
        public ICommand CamScanCmd => camScanCmd ?? (camScanCmd = new Command(async () =>
        {
            if (!GlobalData.usesDLScanner)
                CameraScanner = "enableCamera";
        }));

        //Scan Type Changed
        private ICommand scanTypeChangedCmd;
        public ICommand ScanTypeChangedCmd => scanTypeChangedCmd ?? (scanTypeChangedCmd = new Command(async () =>
        {
            SetScanTypeDescription(ScanType);
        }));

        // Gap Check
        private ICommand gapCheckCmd;
        /// <summary>
        /// processGapCheck already clears the fields on success; this second clear also runs when
        /// the submission was refused for a missing barcode.
        /// </summary>
        public ICommand GapCheckCmd => gapCheckCmd ?? (gapCheckCmd = new Command(async () =>
        {
            await processGapCheck();
            if (!gapCheckFailed)
                clearAllFields();
        }));

        // Print Label
        private ICommand printLabelCmd;
        /// <summary>
        /// The command parameter is the code to print, and the command can run only while
        /// ProductValidated is true.
        /// </summary>
        public ICommand PrintLabelCmd => printLabelCmd ?? (printLabelCmd = new Command(obj => execPrintLabel(obj), obj => CanExecuteMyCommand()));

        //Keyed barcode Complete
        private ICommand keyedBarcodeCompleteCmd;
        /// <summary>
        /// The typed PLUID is handled as a scan; the true flag gives the keyed status
        /// "ScanningProcessedK".
        /// </summary>
        public ICommand KeyedBarcodeCompleteCmd => keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
        {
            if(PLUID != null && PLUID.Length > 0)
                await processScanCode(PLUID, true);
        }));

        //Clear
        private ICommand clearCmd;
        public ICommand ClearCmd => clearCmd ?? (clearCmd = new Command(() =>
        {
            clearAllFields();
        }));

        private bool CanExecuteMyCommand() => ProductValidated;

        /// <summary>
        /// Validation is dropped first, disabling this command until the next validated scan, even
        /// when the print is then refused or fails. Only active products print, and a null or empty
        /// parameter does nothing more. After a successful print the indicator shows for 1.3
        /// seconds, then the fields are cleared.
        /// </summary>
        private async void execPrintLabel(object obj)
        {
            string scanCode = obj as string;
            ProductValidated = false;
            if (!isCurrentPLUActive)
            {
                await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product before printing label", "OK");
                return;
            }

            if (!string.IsNullOrEmpty(scanCode))
            {
                try
                {
                    await GlobalData.DAL.PrintPLULabel(scanCode);
                }
                catch (Exception ex)
                {
                    WRCommunication.AnalyticsLogException(ex);
                    await ActionSheetDisplayer.DisplayAlert("Print failed", "The label could not be printed. Please try again", "OK");
                    return;
                }
                LabelPrintSuccess = true;

                await WaitAndExecute(1300, () =>
                {
                    this.LabelPrintSuccess = false;
                });

                clearDataFields("");
            }
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// On devices that are not phones, any earlier listener is removed and the first device
        /// scan is awaited, which starts the chain that ReEnableScan continues.
        /// </summary>
        private async void StartScanning()
        {
            if (!GlobalData.IsPhone)
            {
                RemoveScanListener();
                var zebraResult = await DependencyService.Get<IBarcodeStringResult>().GetResult();
                execScanAcquiredCommandDL(zebraResult);
            }
        }


        /// <summary>
        /// Camera barcodes from the view take the same path as device scans, including the
        /// "ScanningCompleteDL" status.
        /// </summary>
        public override async Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;
            execScanAcquiredCommandDL(code);
        }
        #endregion
    }
}
