/*
 * Drives a stock wastage screen. On construction it loads the wastage reasons into the picker and
 * loads today's wastage lines for the site. On devices with a DL scanner it also arms that scanner
 * for one barcode at a time. Each barcode, whether from the DL scanner, the camera or typed in,
 * goes through processScanCode, which looks up the product, decodes reduction labels and embedded
 * prices, and hands the product to mapModelToViewModel to fill the bound properties and prepare a
 * new wastage record. commitToList saves that record with the chosen reason and quantity and adds
 * it to the list. IsBusy is shared by the reason load and the product lookup, so a scan arriving
 * while either runs is dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class StockWastageViewModel : ViewModel
    {
        /// <summary>
        /// Holds the scan code as passed to processScanCode, before carriage returns and line feeds
        /// are stripped; mapModelToViewModel reads it to derive a quantity from embedded barcodes.
        /// It is separate from the CurrentScanCode backing value below.
        /// </summary>
        private string currentScanCode = string.Empty;

        /// <summary>
        /// Backs CurrentScanCode, which is set only for 20-character reduction labels, stored as
        /// the record's label barcode on save and cleared afterwards.
        /// </summary>
        private string _currentScanCode { get; set; } = string.Empty;

        /// <summary>
        /// Set from the last product mapped in mapModelToViewModel; false until then, so printing
        /// is refused before any product has been looked up.
        /// </summary>
        private bool isCurrentPLUActive;

        /// <summary>
        /// Reassigned from GlobalData.DAL at the start of each method that uses it.
        /// </summary>
        ZENVIVIO.RetailPDA.Services.DataLayer.IDataLayer DAL;

        private DateTime? _lastSold;
        /// <summary>
        /// Loading starts as a fire-and-forget call, so the collections are created first and the
        /// picker stays disabled until the reasons have arrived.
        /// </summary>
        public StockWastageViewModel()
        {
            ProductDescription = string.Empty;
            WastageLines = new ObservableRangeCollection<IWastage>();
            ScanTypes = new ObservableRangeCollection<IReason>();
            ScanQuantity = 0.0m;
            RequiresQuantity = true;
            PickerEnabled = false;
            StartScanning();
        }

        /// <summary>
        /// Runs as async void, so the constructor does not observe its exceptions. Reasons are
        /// loaded before the picker is enabled so a selection refers to a loaded reason, and
        /// today's wastage is started without being awaited.
        /// </summary>
        private async void StartScanning()
        {
            await processGetScanTypes();
            PickerEnabled = true;
            GetTodaysWastage();
            if (GlobalData.usesDLScanner)
            {
                // Waits for one barcode from the DL scanner; after each processed scan
                // ReEnableScan waits for the next, so this starts the chain.
                IBarcodeStringResult scanner = DependencyService.Get<IBarcodeStringResult>();
                string barcodeResult = await scanner.GetResult();
                execScanAcquiredCommandDL(barcodeResult);
            }
        }

        /// <summary>
        /// Errors while loading are swallowed, leaving the list as it was.
        /// </summary>
        async Task GetTodaysWastage()
        {
            List<IWastage> wastageLines = new List<IWastage>();
            DAL = GlobalData.DAL;

            try
            {
                wastageLines = await DAL.WastageGet(GlobalData.SITECODE);

                foreach (IWastage header in wastageLines)
                {
                    // Leading and trailing whitespace is removed from each reason before the lines
                    // are shown.
                    header.WastageReason = header.WastageReason.Trim();
                }

                // ReplaceRange swaps the contents of the existing collection, so bindings to
                // WastageLines keep the same instance.
                WastageLines.ReplaceRange(wastageLines);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when the record was saved; false when the user declines the prompt or
        /// the data layer throws.
        /// </summary>
        async Task<bool> UpdateWastageTrans()
        {
            string result = "";
            DAL = GlobalData.DAL;

            // When the outers/units prompt is on and the total exceeds ten, the user must confirm:
            // ScanQuantity 12 with WastageUnits 0 gives 12 > 10 and asks, while exactly 10 does
            // not. Any answer other than Yes, including dismissing the sheet, skips saving.
            if (GlobalData.HH_Outers_Units_Prompt && ScanQuantity + CurrentWastageRecord.WastageUnits > 10)
            {
                result = await ActionSheetDisplayer.DisplayActionSheet("Are You Sure?", null, null, "Yes", "No");
            }
            else
                result = "Yes";

            if (result == "Yes")
            {
                try
                {
                    // The record's units are overwritten with the scanned quantity, not added to.
                    CurrentWastageRecord.WastageUnits = Convert.ToDecimal(ScanQuantity);
                    // Shows the stock after this wastage, e.g. 20 in stock and quantity 3 gives
                    // 17; UnitsInStock itself is not changed.
                    AdjustedStock = UnitsInStock - Convert.ToDecimal(ScanQuantity);
                    CurrentWastageRecord.WastageReason = ScanTypeDescription;
                    // Empty unless the scan was a reduction label, since only that path sets
                    // CurrentScanCode.
                    CurrentWastageRecord.LabelBarcode = CurrentScanCode;
                    await DAL.WastageAdd(CurrentWastageRecord);
                    // Cleared after saving so the next record does not carry this label barcode.
                    CurrentScanCode = String.Empty;
                    return true;
                }
                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                    await ActionSheetDisplayer.DisplayAlert("Wastage not saved", "The wastage record could not be saved", "OK");
                }
            }
            return false;
        }

        /// <summary>
        /// The record is only added to the list after UpdateWastageTrans reports a successful save.
        /// </summary>
        public async Task commitToList()
        {
            if (!await UpdateWastageTrans())
                return;
            // Adds the same object held in CurrentWastageRecord; a new record is only created by
            // the next mapped scan.
            WastageLines.Add(CurrentWastageRecord);

            // Rebuilding the collection through the setter raises the WastageLines change and
            // lists the lines newest first by WastageDateTime.
            WastageLines = new ObservableRangeCollection<IWastage>(
                                WastageLines.OrderByDescending(i => i.WastageDateTime));
        }


        private bool _isScanning { get; set; }
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                _isScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }


        private bool _pickerEnabled { get; set; }
        public bool PickerEnabled
        {
            get { return _pickerEnabled; }
            set
            {
                _pickerEnabled = value;
                OnPropertyChanged("PickerEnabled");
            }
        }

        private string _pluid { get; set; }
        public string PLUID
        {
            get { return _pluid; }
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }

        private string _productDescription { get; set; }
        public string ProductDescription
        {
            get { return _productDescription; }
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }

        private string _groupDescription { get; set; }
        public string GroupDescription
        {
            get { return _groupDescription; }
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");
            }
        }

        private string _supplierID { get; set; }
        public string SupplierID
        {
            get { return _supplierID; }
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");
            }
        }

        /// <summary>
        /// Backed by _lastSold; null when the product has no last-sold date or after
        /// clearDataFields.
        /// </summary>
        public DateTime? LastSold
        {
            get { return _lastSold; }
            set
            {
                _lastSold = value;
                OnPropertyChanged("LastSold");
            }
        }

        private decimal _retailPrice { get; set; }
        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set
            {
                _retailPrice = value;
                OnPropertyChanged("RetailPrice");
            }
        }

        private decimal _unitCost { get; set; }
        public decimal Cost
        {
            get { return _unitCost; }
            set
            {
                _unitCost = value;
                OnPropertyChanged("Cost");
            }
        }

        private decimal _margin { get; set; }
        public decimal Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }

        private decimal _rrpMargin { get; set; }
        public decimal RRPMargin
        {
            get { return _rrpMargin; }
            set
            {
                _rrpMargin = value;
                OnPropertyChanged("RRPMargin");
            }
        }

        private decimal _vatRate { get; set; }
        public decimal VATRate
        {
            get { return _vatRate; }
            set
            {
                _vatRate = value;
                OnPropertyChanged("VATRate");
            }
        }

        private decimal _unitsInOuter { get; set; }
        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }

        private decimal _unitsInStock { get; set; }
        public decimal UnitsInStock
        {
            get { return _unitsInStock; }
            set
            {
                _unitsInStock = value;
                OnPropertyChanged("UnitsInStock");
            }
        }

        private decimal _mainCodeUnitsInStock { get; set; }
        public decimal MainCodeUnitsInStock
        {
            get { return _mainCodeUnitsInStock; }
            set
            {
                _mainCodeUnitsInStock = value;
                OnPropertyChanged("MainCodeUnitsInStock");
            }
        }

        string _mergedStockLevel;
        public string MergedStockLevel
        {
            get
            {
                // Always computed from the two stock values with no decimals, e.g. 12 and 340 give
                // "12 / 340"; group separators follow the current culture.
                return $"{UnitsInStock:N0} / {MainCodeUnitsInStock:N0}";
            }
            set
            {
                // The stored value is never read back; setting this property only raises the
                // change notification.
                _mergedStockLevel = value;
                OnPropertyChanged("MergedStockLevel");
            }
        }

        private decimal _adjustedStock { get; set; }
        public decimal AdjustedStock
        {
            get { return _adjustedStock; }
            set
            {
                _adjustedStock = value;
                OnPropertyChanged("AdjustedStock");
            }
        }

        private decimal _rrp { get; set; }
        public decimal RRP
        {
            get { return _rrp; }
            set
            {
                _rrp = value;
                OnPropertyChanged("RRP");
            }
        }

        private string _labelType { get; set; }
        public string LabelType
        {
            get { return _labelType; }
            set
            {
                _labelType = value;
                OnPropertyChanged("LabelType");
            }
        }

        bool _dismissScanner;
        public bool DismissScanner
        {
            get { return _dismissScanner; }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        ObservableRangeCollection<IReason> scanTypes;
        public ObservableRangeCollection<IReason> ScanTypes
        {
            get { return scanTypes; }
            set
            {
                scanTypes = value;
                OnPropertyChanged("ScanTypes");
            }
        }

        private string _scanType { get; set; }
        public string ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        string _scanTypeDescription;
        public string ScanTypeDescription
        {
            get { return _scanTypeDescription; }
            set
            {
                _scanTypeDescription = value;
                OnPropertyChanged("ScanTypeDescription");
            }
        }

        public string CurrentScanCode
        {
            get { return _currentScanCode; }
            set
            {
                _currentScanCode = value;
                OnPropertyChanged("CurrentScanCode");
            }
        }

        bool _requiresQuantity;
        public bool RequiresQuantity
        {
            get { return _requiresQuantity; }
            set
            {
                _requiresQuantity = value;
                OnPropertyChanged("RequiresQuantity");
            }
        }
        private decimal _scanQuantity { get; set; }
        public decimal ScanQuantity
        {
            get { return _scanQuantity; }
            set
            {
                // Rounds to two decimals with Math.Round's default banker's rounding: 1.005
                // becomes 1.00 and 1.015 becomes 1.02.
                _scanQuantity = Math.Round(value, 2);
                OnPropertyChanged("ScanQuantity");
            }
        }
        private int _prevScanQuantity { get; set; }
        public int PrevScanQuantity
        {
            get { return _prevScanQuantity; }
            set
            {
                _prevScanQuantity = value;
                OnPropertyChanged("PrevScanQuantity");
            }
        }

        // WASTAGE
        IWastage _currentWastageRecord;
        public IWastage CurrentWastageRecord
        {
            get { return _currentWastageRecord; }
            set
            {
                // Raises no change notification, unlike the other properties.
                _currentWastageRecord = value;
            }
        }

        ObservableRangeCollection<IWastage> wastageLines;
        public ObservableRangeCollection<IWastage> WastageLines
        {
            get { return wastageLines; }
            set
            {
                wastageLines = value;
                OnPropertyChanged("WastageLines");
            }
        }

        #region Command Initialisation

        /// <summary>
        /// Puts the scanned code in PLUID so it shows while the lookup runs, and zeroes the price,
        /// cost, margin and stock values shown for the previous product; LabelType becomes Unknown
        /// and ScanQuantity 0.
        /// </summary>
        public void clearDataFields(string scannedPLUCode)
        {
            this.ProductDescription = "";
            this.GroupDescription = "";
            PLUID = scannedPLUCode;
            this.RetailPrice = 0.0m;
            this.SupplierID = "";
            this.VATRate = 0.0m;
            this.UnitsInOuter = 0m;
            this.RRP = 0.0m;
            this.Cost = 0.0m;
            this.Margin = 0.0m;
            this.UnitsInStock = 0m;
            this.AdjustedStock = 0m;
            this.RRPMargin = 0.0m;
            this.LabelType = "Unknown";
            this.ScanQuantity = 0.0m;
            this.CurrentScanCode = String.Empty;
            this.LastSold = null;
        }


        System.Windows.Input.ICommand printLabelCmd;
        public ICommand PrintLabelCmd
        {
            get
            {
                // Created once on first access and cached; the command parameter is passed through
                // as the PLU code to print.
                return printLabelCmd ?? (printLabelCmd = new Command( (obj) => {
                    execPrintLabel(obj);
                                         }));
            }
        }

        System.Windows.Input.ICommand scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    // Only sets ScanningStatus; no scan is processed here.
                    ScanningStatus = "Scanning";
                }));
            }
        }

        ICommand scanTypeChangedCmd;
        public ICommand ScanTypeChangedCmd
        {
            get
            {
                return scanTypeChangedCmd ?? (scanTypeChangedCmd = new Command(async () =>
                {
                    // ScanType holds the picker's selected index as a string, which
                    // SetScanTypeDescription turns into the matching reason.
                    SetScanTypeDescription(ScanType);
                }));
            }
        }

        ICommand camScanCmd;
        public ICommand CamScanCmd
        {
            get
            {
                return camScanCmd ?? (camScanCmd = new Command(async () =>
                {
                    // The camera is only enabled when no DL scanner is present.
                    if (!GlobalData.usesDLScanner)
                        CameraScanner = "enableCamera";

                }));
            }
        }

        /// <summary>
        /// Camera barcodes go through the same path as DL scans, which clears the fields and
        /// disables the picker during the lookup.
        /// </summary>
        public async override Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;

            execScanAcquiredCommandDL(code);

        }



        System.Windows.Input.ICommand keyedBarcodeCompleteCmd;
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {
                    // Typed codes must be non-empty and alphanumeric; an invalid one clears the
                    // fields, including PLUID.
                    if (String.IsNullOrEmpty(PLUID))
                        return;

                    if (!Utilities.isAlphaNumeric(PLUID))
                    {
                        await ActionSheetDisplayer.DisplayAlert("Incorrect format", "You need to key in a valid barcode format", "OK");
                        clearDataFields("");
                        return;
                    }

                    if (PLUID != null)
                    {
                        // Unlike the scanner paths, fields are not cleared first, and keyboardPLU
                        // makes the final status ScanningProcessedK.
                        if (PLUID.Length > 0)
                            await processScanCode(PLUID, keyboardPLU: true);
                    }
                }));
            }
        }

        /// <summary>
        /// Handles a camera result object; its text is looked up without clearing the fields first.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            Result scanResult = obj as Result;
            ScanningStatus = "ScanningComplete";

            if (!String.IsNullOrEmpty(scanResult.Text))
                await processScanCode(scanResult.Text);
        }

        async void execScanAcquiredCommandDL(object obj)
        {
            // The picker is disabled so the reason cannot change during the lookup. It is
            // re-enabled only when a non-empty code was processed, so an empty result leaves it
            // disabled.
            PickerEnabled = false;
            string scanResult = obj as string;
            // ReEnableScan checks for this status to decide whether to arm the DL scanner again.
            ScanningStatus = "ScanningCompleteDL";

            if (!String.IsNullOrEmpty(scanResult))
            {
                clearDataFields(scanResult);
                await processScanCode(scanResult);
                PickerEnabled = true;
            }
        }

        /// <summary>
        /// Same as the DL path for typed codes, but leaves ScanningStatus and the picker untouched.
        /// </summary>
        async void execScanAcquiredCommandDLKey(object obj)
        {
            string scanResult = obj as string;
            if (!String.IsNullOrEmpty(scanResult))
            {
                clearDataFields(scanResult);
                await processScanCode(scanResult, keyboardPLU: true);
            }
        }

        async void execPrintLabel(object obj)
        {
            string plucode = obj as string;

            // Printing needs the last looked-up product to be active.
            if (!this.isCurrentPLUActive)
            {
                await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product before printing label", "OK");
                return;
            }

            // Nothing is printed when no code is passed.
            if (!String.IsNullOrEmpty(plucode))
                await GlobalData.DAL.PrintPLULabel(plucode);

        }

        /// <summary>
        /// Re-arms the DL scanner only while the status is still ScanningCompleteDL. The check runs
        /// before the first await, so callers must call this before changing ScanningStatus.
        /// </summary>
        async void ReEnableScan()
        {
            if (GlobalData.usesDLScanner && ScanningStatus == "ScanningCompleteDL")
            {
                IBarcodeStringResult scanner = DependencyService.Get<IBarcodeStringResult>();
                string barcodeResult = await scanner.GetResult();
                execScanAcquiredCommandDL(barcodeResult);
            }
        }

        #endregion

        #region command implementation

        /// <summary>
        /// Loads the wastage reasons into ScanTypes, retrying after each data layer timeout until
        /// it succeeds.
        /// </summary>
        private async Task processGetScanTypes()
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            DAL = GlobalData.DAL;
            IsBusy = true;
            List<IReason> reasons = null;
            // Loops while IsBusy; only the finally block clears it, and only when the pass ended
            // without a retry.
            while (IsBusy)
            {
                Exception t = null; //for retry
                bool retry = false;
                try
                {
                    try
                    {
                        //1.4.1, Added Timer. if timed out the exception is captured below.
                        StartBusyTimer();
                        // StartBusyTimer arms a timeout; if this call takes too long, a
                        // DALTimeoutException is caught below.
                        reasons = await DAL.WastageReasonsGet();

                        ScanTypes.ReplaceRange(reasons);
                    }

                    catch (DALTimeoutException dt)
                    {
                        t = dt;
                    }

                    if (t != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)t);

                        //ask the user whether they want to retry
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                        // continue still runs the finally block, which keeps IsBusy set and may
                        // force a reconnect before the next pass.
                        continue;
                    }
                    else
                    {
                        t = null;
                    }
                }
                finally
                {
                    // Any other exception also reaches here with retry false, so IsBusy is cleared
                    // and the exception leaves the method.
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        int n;
                        // Signal strength is a string; a value that does not parse as an integer,
                        // or is below the minimum, skips the forced reconnect and just retries.
                        if (int.TryParse(SignalStrength, out n))
                        {
                            if (n >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                                await DAL.ForceConnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the DL scanner listener.
        /// </summary>
        public void RemoveScanListener()
        {
            IBarcodeStringResult scanner = DependencyService.Get<IBarcodeStringResult>();
            scanner.RemoveListener();
        }

        private async Task mapModelToViewModel(IPriceCheck pc)
        {
            
                // Without a chosen reason the product is not mapped and no new record is created,
                // so CurrentWastageRecord keeps its previous value.
                if (ScanType == null)
                {
                    await ActionSheetDisplayer.DisplayAlert("You must choose a scan type for this batch before scanning items", "Ok", "OK");
                    this.ProductDescription = "";
                    this.PLUID = "";
                    return;
                }
            

            this.ProductDescription = pc.Description;
            this.GroupDescription = pc.GroupDesc;
            this.PLUID = pc.PLUID;
            this.RetailPrice = pc.RetailPrice;
            this.SupplierID = pc.SupplierID;
            this.VATRate = pc.VATRate;
            // A zero outer size is treated as 1 so the per-unit cost below never divides by zero.
            this.UnitsInOuter = (pc.UnitsInOuter == 0) ? 1 : pc.UnitsInOuter;
            this.RRP = pc.RRP;

            // Cost per unit: an outer costing 12.00 with 6 units gives 2.00.
            this.Cost = pc.Cost / UnitsInOuter;

            // Margin on cost, e.g. retail 3.00 and cost 2.00 gives 100 × 1.00 / 2.00 = 50. When
            // Cost is not positive, the previous Margin is kept.
            if (Cost > 0) this.Margin = 100.0m * ((RetailPrice - Cost) / Cost);

            this.UnitsInStock = pc.UnitsInStock;
            this.AdjustedStock = pc.UnitsInStock;

            this.MainCodeUnitsInStock = pc.MainCodeUnitsInStock;
            // Assigns the computed value to itself only to raise the change notification after the
            // stock values change.
            this.MergedStockLevel = MergedStockLevel;

            // Same calculation against RRP; also skipped when Cost is not positive.
            if (Cost > 0) this.RRPMargin = 100.0m * ((RRP - Cost) / Cost);

            this.LabelType = pc.LabelType;
            this.LastSold = pc.LastSold;

            isCurrentPLUActive = pc.IsActiveProduct;

            // A quantity is derived from the barcode only when exactly one of price embedding and
            // weight embedding is on, and only for non-PLU codes longer than 12 characters.
            if (GlobalData.SHOP_USES_PRICE_EMBEDDED && !GlobalData.SHOP_USES_WEIGHT_EMBEDDED)
            {
                decimal calculatedQuantity = 0.0m;
                if (Utilities.IsNonPLUBarcode(currentScanCode))
                {
                    if (currentScanCode.Length > 12)
                    {
                        // Embedded price divided by retail price gives the quantity, e.g. 4.50 /
                        // 1.50 = 3.
                        calculatedQuantity = Convert.ToDecimal(Utilities.GetNonPLUBarcodePrice(currentScanCode)) / pc.RetailPrice;
                        this.ScanQuantity = calculatedQuantity;
                    }
                }
            }
            else if (GlobalData.SHOP_USES_WEIGHT_EMBEDDED && !GlobalData.SHOP_USES_PRICE_EMBEDDED)
            {
                if (Utilities.IsNonPLUBarcode(currentScanCode))
                {
                    if (currentScanCode.Length > 12)
                    {
                        double wt = Utilities.GetNonPLUBarcodePrice(currentScanCode);
                        // For weight barcodes the embedded value is used directly as the quantity.
                        this.ScanQuantity = Convert.ToDecimal(wt);
                    }
                }
            }

            // The record starts with the product and chosen reason; its units, reason and label
            // barcode are filled in by UpdateWastageTrans when it is saved.
            CurrentWastageRecord = new Wastage(
                                                GlobalData.SITECODE,
                                                "LOC1",
                                                "BLOC1",
                                                PLUID,
                                                PLUID,
                                                ProductDescription,
                                                DateTime.Now,
                                                0.0m,
                                                ScanTypeDescription,
                                                GlobalData.USERID,
                                                GlobalData.UNITID );
        }


        /// <summary>
        /// Looks up the product for a scanned or typed code, retrying on timeouts, then maps it and
        /// re-arms the DL scanner.
        /// </summary>
        public async override Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            // Stored before the busy check, so a dropped scan still replaces the code used for
            // embedded quantities.
            currentScanCode = scanCode;
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            IDataLayer DAL = GlobalData.DAL;
            bool isReductionLabel = false;

            // A scan arriving while a lookup or the reason load holds IsBusy is dropped.
            if (IsBusy) return;

            IsBusy = true;
            IPriceCheck pc = null;
            while (IsBusy)
            {
                Exception t = null; //for retry
                bool retry = false;
                try
                {
                    try
                    {
                        //1.4.1, Added Timer. if timed out the exception is captured below.
                        StartBusyTimer();

                        string _chrFeed = "\r";
                        string _chrNewLine = "\n";
                        scanCode = scanCode.Replace(_chrFeed, "");
                        scanCode = scanCode.Replace(_chrNewLine, "");

                        string originalScanCode = scanCode;

                        // A reduction label is 20 characters starting with 94: the full code is
                        // kept as CurrentScanCode and the 13 characters from position 7 are used
                        // for the lookup.
                        if (scanCode.Length == 20 && scanCode.StartsWith("94"))
                        {
                            CurrentScanCode = scanCode;
                            scanCode = scanCode.Substring(7, 13);
                            isReductionLabel = true;
                        }


                        pc = await DAL.GetPluDetails(scanCode); //1.4.1, Timer will timeout if connection is bad. 

                        if (GlobalData.RECORD_PRICE_EMBEDDED && pc.IsNonPLUBarcode)
                        {
                            string strPLUID = pc.PLUID;

                            if (isReductionLabel)
                            {
                                // On a reduction label the five characters from position 2 are the
                                // price in thousandths, so 01250 gives 1.25.
                                pc.RetailPrice = Convert.ToDecimal(originalScanCode.Substring(2, 5)) / 1000.0m;

                                // Builds a 13-character PLUID from the seven characters at
                                // position 7, the five price characters and the last character.
                                // ScannedPLUCode keeps the PLUID the lookup returned.
                                pc.PLUID = originalScanCode.Substring(7, 7) +
                                          originalScanCode.Substring(2, 5) +
                                          originalScanCode[19];

                                pc.ScannedPLUCode = strPLUID;

                            }
                            else
                            {
                                // For other non-PLU barcodes the price comes from the data layer,
                                // and PLUID and ScannedPLUCode swap values.
                                pc.RetailPrice = await DAL.GetNonPLUBarcodePrice(pc.ScannedPLUCode);
                                pc.PLUID = pc.ScannedPLUCode;
                                pc.ScannedPLUCode = strPLUID;
                            }
                        }

                    }
                    catch (DALTimeoutException dt)
                    {
                        t = dt;
                    }
                    catch (Exception e)
                    {
                        /* log this first chance error */
                        WRCommunication.AnalyticsLogException(e);
                    }

                    // A non-timeout error has already been logged above and ends the loop without
                    // a retry; pc stays null if GetPluDetails itself threw.
                    if (t != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)t);

                        //ask the user whether they want to retry
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                        continue; // repeats connecting 
                    }
                    else
                    {
                        t = null;
                    }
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
                        int n;
                        if (int.TryParse(SignalStrength, out n))
                        {
                            if (n >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                                await DAL.ForceConnect();
                        }
                    }
                }
            }
            // Reached when no product was returned; the DL scanner is still re-armed so scanning
            // can continue.
            if (pc == null)
            {
                await ActionSheetDisplayer.DisplayAlert("Product not found", "The product details could not be retrieved", "OK");
                ReEnableScan();
                return;
            }
            await pc.GetPLUExtraDetails();
            await mapModelToViewModel(pc);

            // Must run before ScanningStatus changes, because ReEnableScan only re-arms while the
            // status is ScanningCompleteDL.
            ReEnableScan();
            if (!keyboardPLU)
                ScanningStatus = "ScanningProcessed";
            else
                ScanningStatus = "ScanningProcessedK";

            IsBusy = false;
        }

        private void SetScanTypeDescription(string scanID)
        {
            var reasons = ScanTypes.ToList();
            // The picker index arrives as a string, and -1 means nothing is selected, which is
            // ignored. For example, "2" selects the third reason, setting RequiresQuantity and the
            // description saved with the record.
            var index = Convert.ToInt16(scanID);
            if (index >= 0)
            {
                RequiresQuantity = reasons.ElementAt(index).RequestsQuantity;
                ScanTypeDescription = reasons.ElementAt(index).ReasonName;
            }
        }

        #endregion



    }
}
