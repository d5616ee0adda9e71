/*
 * Drives a stock-adjustment screen. A barcode from the camera, a hardware scanner or the keyboard
 * goes to processScanCode, which fetches product details in a loop that retries on timeout.
 * MapModelToViewModel then copies those details into bindable properties and builds
 * CurrentAdjustmentRecord. commitToList writes that record through UpdateAdjustmentTrans and adds
 * it to AdjustmentLines. The constructor starts an async chain that loads adjustment reasons into
 * ScanTypes, then the site's existing adjustments, and on non-phone devices waits for a scanner
 * barcode. IsBusy stops lookups from overlapping, and ScanningStatus strings mark each stage of a
 * scan for the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZENVIVIO.RetailPDA;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZXing;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class StockAdjustViewModel : ZENVIVIO.RetailPDA.ViewModels.ViewModel
    {
        /// <summary>
        /// Copied from the last looked-up product's IsActiveProduct flag; execPrintLabel refuses to
        /// print while it is false.
        /// </summary>
        private bool isCurrentPLUActive;
        /// <summary>
        /// Each method below that uses this field first reassigns it from GlobalData.DAL, so it
        /// reflects the global data layer at the time of the call.
        /// </summary>
        Services.DataLayer.IDataLayer DAL;
        /// <summary>
        /// Raw scanned text, kept by processScanCode so that MapModelToViewModel can read an
        /// embedded price or weight from it after the lookup returns.
        /// </summary>
        private string currentScanCode = string.Empty;
        #region Viewmodel Properties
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

        private DateTime? _lastSold = null;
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

        private decimal _minStockLevel = 0.0M;
        public decimal MinStockLevel
        {
            get { return _minStockLevel; }
            set
            {
                _minStockLevel = value;
                OnPropertyChanged("MinStockLevel");
            }
        }

        private string _mergedStockLevel = null;
        /// <summary>
        /// The getter ignores the backing field and formats both stock figures with N0, e.g. 12 and
        /// 140 give "12 / 140". The setter only raises the change notification, so assigning any
        /// value refreshes the view.
        /// </summary>
        public string MergedStockLevel
        {
            get
            {
                return string.Format("{0:N0} / {1:N0}", UnitsInStock, MainCodeUnitsInStock);
            }
            set
            {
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
        #endregion
        #region Viewmodel Properties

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

        private bool _dismissScanner = false;
        public bool DismissScanner
        {
            get { return _dismissScanner; }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        private bool _isBusyAdjusting = false;
        public bool IsBusyAdjusting
        {
            get { return _isBusyAdjusting; }
            set
            {
                _isBusyAdjusting = value;
                OnPropertyChanged("IsBusyAdjusting");
            }
        }

        private ObservableRangeCollection<IReason> scanTypes;
        /// <summary>
        /// Adjustment reasons loaded by processGetScanTypes; the index held in ScanType is a
        /// position in this list.
        /// </summary>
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
        /// <summary>
        /// Holds the picker selection as an index string, which SetScanTypeDescription converts to
        /// a position in ScanTypes.
        /// </summary>
        public string ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        private string _scanTypeDescription = null;
        public string ScanTypeDescription
        {
            get { return _scanTypeDescription; }
            set
            {
                _scanTypeDescription = value;
                OnPropertyChanged("ScanTypeDescription");
            }
        }

        private bool _requiresQuantity = false;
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
                // Rounded to two decimals on every set, e.g. an embedded-price quotient of 0.3333
                // is stored as 0.33.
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

        private IStockAdjustment _currentAdjustmentRecord = null;
        /// <summary>
        /// Created by MapModelToViewModel only for a product found on file and active. commitToList
        /// returns early while this is null and sets it back to null after committing. No change
        /// notification is raised.
        /// </summary>
        public IStockAdjustment CurrentAdjustmentRecord
        {
            get { return _currentAdjustmentRecord; }
            set
            {
                _currentAdjustmentRecord = value;
            }
        }

        private ObservableRangeCollection<IStockAdjustment> adjustmentLines;
        public ObservableRangeCollection<IStockAdjustment> AdjustmentLines
        {
            get { return adjustmentLines; }
            set
            {
                adjustmentLines = value;
                OnPropertyChanged("AdjustmentLines");
            }
        }

        /// <summary>
        /// Blanks the product display but sets PLUID to the argument, so a scanned code stays
        /// visible while its lookup runs; pass "" to clear it as well. It leaves ScanType,
        /// CurrentAdjustmentRecord and AdjustmentLines untouched.
        /// </summary>
        public void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = scannedPLUCode;
            RetailPrice = 0.0M;
            SupplierID = "";
            VATRate = 0.0M;
            UnitsInOuter = 0M;
            RRP = 0.0M;
            Cost = 0.0M;
            Margin = 0.0M;
            UnitsInStock = 0M;
            AdjustedStock = 0M;
            RRPMargin = 0.0M;
            LabelType = "Unknown";
            ScanQuantity = 0M;
            UnitsInStock = 0M;
            MainCodeUnitsInStock = 0M;
            // The assigned text is discarded; this only triggers a refresh of the "0 / 0"
            // recomputed from the stock values zeroed above.
            MergedStockLevel = "";
            LastSold = null;
            MinStockLevel = 0.0M;
        }

        /// <summary>
        /// Camera path: unlike the scanner handlers, it does not clear the fields before the
        /// lookup.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            Result res = obj as Result;
            ScanningStatus = "ScanningComplete";
            if (!string.IsNullOrEmpty(res.Text))
            {
                await processScanCode(res.Text);
            }
        }

        private async void execScanAcquiredCommandDL(object obj)
        {
            // The reason picker is disabled while the lookup runs and re-enabled afterwards; for a
            // null or empty barcode it stays disabled.
            PickerEnabled = false;
            string res = obj as string;
            ScanningStatus = "ScanningCompleteDL";
            if (!string.IsNullOrEmpty(res))
            {
                clearDataFields(res);
                await processScanCode(res);
                PickerEnabled = true;
            }

        }

        /// <summary>
        /// Keyboard-entry path: it passes keyboardPLU so the scan ends as "ScanningProcessedK", and
        /// it sets neither PickerEnabled nor ScanningStatus beforehand.
        /// </summary>
        private async void execScanAcquiredCommandDLKey(object obj)
        {
            string res = obj as string;
            if (!string.IsNullOrEmpty(res))
            {
                clearDataFields(res);
                await processScanCode(res, true);
            }
        }

        private async void execPrintLabel(object obj)
        {
            // This local hides the PLUID property, so the label printed is the code passed as the
            // command parameter.
            string PLUID = obj as string;
            if(!isCurrentPLUActive)
            {

                await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product before printing label", "OK");
                return;
            }
            if (!string.IsNullOrEmpty(PLUID))
            {

                await GlobalData.DAL.PrintPLULabel(PLUID);
            }
        }

        /// <summary>
        /// Together with execScanAcquiredCommandDL and processScanCode, this forms a loop: each
        /// processed scanner barcode waits for the next one and feeds it back into the scanner
        /// handler.
        /// </summary>
        private async void ReEnableScan()
        {
            // The check only passes when the scanner handler set the status; processScanCode calls
            // this method before overwriting ScanningStatus, so the check still sees
            // "ScanningCompleteDL".
            if (GlobalData.usesDLScanner == true && ScanningStatus == "ScanningCompleteDL")
            {
                var service = DependencyService.Get<IBarcodeStringResult>();
                string result = await service.GetResult();
                execScanAcquiredCommandDL(result);
            }
        }
        #endregion

        public StockAdjustViewModel()
        {
            ProductDescription = string.Empty;
            AdjustmentLines = new ObservableRangeCollection<IStockAdjustment>();
            ScanTypes = new ObservableRangeCollection<IReason>();
            // Starting quantity before any scan; clearDataFields later resets it to 0.
            ScanQuantity = 0.1M;
            RequiresQuantity = true;
            PickerEnabled = false;
            // Runs as async void, so the constructor returns before the reasons are loaded, and no
            // exception from it reaches the constructor.
            StartScanning();
        }

        private async void StartScanning()
        {
            await processGetScanTypes();

            // The picker is enabled only after processGetScanTypes has filled ScanTypes, so a
            // selection always indexes a loaded list.
            PickerEnabled = true;
            // Not awaited, so the adjustment list loads while the device is already waiting for a
            // barcode.
            GetTodaysAdjustments();

            // On non-phone devices, the first hardware barcode enters the scanner handler; later
            // barcodes arrive through ReEnableScan.
            if (GlobalData.IsPhone == false)
            {
                var service = DependencyService.Get<IBarcodeStringResult>();
                string barcode = await service.GetResult();
                execScanAcquiredCommandDL(barcode);
            }
        }

        private async Task GetTodaysAdjustments()
        {
            List<IStockAdjustment> stockAdjustments = new List<IStockAdjustment>();
            DAL = GlobalData.DAL;
            try
            {
                stockAdjustments = await DAL.StockAdjustmentGet(GlobalData.SITECODE);
                foreach (IStockAdjustment sa in stockAdjustments)
                {
                    // Surrounding whitespace is stripped from each reason before display.
                    sa.AdjustReason = sa.AdjustReason.Trim();
                }
                // ReplaceRange swaps the whole contents at once instead of adding items one by
                // one.
                AdjustmentLines.ReplaceRange(stockAdjustments);
            }
            catch (Exception ex)
            {
                // On failure, AdjustmentLines keeps its previous contents.
                WRCommunication.AnalyticsLogException(ex);
            }
        }

        private async Task UpdateAdjustmentTrans()
        {
            DAL = GlobalData.DAL;
            IsBusyAdjusting = true;
            string result = "";
            // With the prompt setting on, a confirmation is shown when quantity plus the record's
            // minimum stock level exceeds 10, or the record already holds more than 10 units. For
            // example, quantity 8 with minimum level 3 gives 11 and prompts.
            if (GlobalData.HH_Outers_Units_Prompt == true
                && (ScanQuantity + CurrentAdjustmentRecord.MinStockLevel> 10.0M || CurrentAdjustmentRecord.AdjustUnits > 10.0M))
            {
                result = await ActionSheetDisplayer.DisplayActionSheet("Are You Sure?", null, null, "Yes", "No");
            }
            else
            {
                // Without a prompt, the adjustment goes ahead as if confirmed.
                result = "Yes";
            }
            if (result == "Yes")
            {
                try
                {
                    CurrentAdjustmentRecord.AdjustUnits = Convert.ToDecimal(ScanQuantity);
                    // Shows the stock left after the adjustment, e.g. 20 in stock minus a quantity
                    // of 3 shows 17.
                    AdjustedStock = UnitsInStock - Convert.ToDecimal(ScanQuantity);
                    // The reason text comes from the current picker selection and the minimum
                    // level from the bound MinStockLevel, so edits on screen are written with the
                    // record.
                    CurrentAdjustmentRecord.AdjustReason = ScanTypeDescription;
                    CurrentAdjustmentRecord.MinStockLevel = MinStockLevel;
                    await DAL.StockAdjustmentAdd(CurrentAdjustmentRecord);
                }
                catch (Exception ex)
                {
                    // A zero unit count marks a failed write, so commitToList will not add the
                    // record to the list.
                    CurrentAdjustmentRecord.AdjustUnits = 0.0M;
                    WRCommunication.AnalyticsLogException(ex);
                }
            }
            // Cleared on every path, including when the user answers No, which leaves the record
            // unwritten and unchanged.
            IsBusyAdjusting = false;
        }

        public async Task commitToList()
        {
            // An empty PLUID means the last lookup found nothing, because MapModelToViewModel
            // clears the fields when no product comes back.
            if (PLUID == null || PLUID.Length == 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Product Not on file",
                    "This product isn't on file and so cannot be added to scan lists.",
                    "OK");
                return;
            }

            if (!Utilities.isAlphaNumeric(PLUID))
            {
                clearDataFields("");
                return;
            }

            // Null when the product was inactive or not found, so there is nothing to write.
            if (CurrentAdjustmentRecord == null)
            {
                return;
            }

            await UpdateAdjustmentTrans();
            // A non-zero unit count means the write was attempted without throwing; after a
            // failure the catch block set it to zero.
            if(CurrentAdjustmentRecord.AdjustUnits != 0.0M)
            {
                AdjustmentLines.Add(CurrentAdjustmentRecord);

                // Re-sorts newest first by replacing the collection, which raises a change
                // notification for AdjustmentLines so the bound list picks up the new instance.
                AdjustmentLines = new ObservableRangeCollection<IStockAdjustment>(AdjustmentLines.OrderByDescending(i => i.AdjustDateTime));
            }

            clearDataFields("");
            // Dropping the record makes a repeated commit return early until another product is
            // looked up.
            CurrentAdjustmentRecord = null;
        }

        #region Reset Commands

        private ICommand printLabelCmd;
        public ICommand PrintLabelCmd
        {
            get
            {
                // Created lazily on first access, and the same instance is returned afterwards.
                return printLabelCmd ?? (printLabelCmd = new Command((obj) =>
                     {
                         execPrintLabel(obj);
                     }));
            }
        }
        #endregion

        #region Commands

        private ICommand scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    // Only changes the status; the view reacts to "Scanning" and later calls back
                    // with the result.
                    ScanningStatus = "Scanning";
                }));
            }
        }

        private ICommand scanTypeChangedCmd;
        public ICommand ScanTypeChangedCmd
        {
            get
            {
                return scanTypeChangedCmd ?? (scanTypeChangedCmd = new Command(async () =>
                {
                    // Reads ScanType after the picker has updated it, then copies the matching
                    // reason's details.
                    SetScanTypeDescription(ScanType);
                }));
            }
        }

        private void SetScanTypeDescription(string scanID)
        {
            List<IReason> list = ScanTypes.ToList();
            // The string is converted to a list position, e.g. "2" selects the third reason. A
            // negative value such as -1 is skipped, leaving the previous description and quantity
            // flag in place.
            Int16 ndx = Convert.ToInt16(scanID);
            if (ndx >= 0)
            {
                RequiresQuantity = list.ElementAt(ndx).RequestsQuantity;
                ScanTypeDescription = list.ElementAt(ndx).ReasonName;
            }
        }

        private ICommand keyedBarcodeCompleteCmd;
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {
                    // PLUID here is the text typed into the bound entry; an empty value does
                    // nothing, and a value that is not alphanumeric clears the screen.
                    if (PLUID != null && PLUID.Length > 0)
                    {
                        if (!Utilities.isAlphaNumeric(PLUID))
                        {
                            clearDataFields("");
                        }
                        else
                        {
                            await processScanCode(PLUID, true);
                        }
                    }
                }));
            }
        }

        #endregion Commands

        private async Task processGetScanTypes()
        {
            // Signal strength is read once before the first attempt and again before each retry.
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            DAL = GlobalData.DAL;
            IsBusy = true;

            // Repeats the load while IsBusy stays true; only a DALTimeoutException leads to
            // another pass.
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    Exceptions.DALTimeoutException ex = null;
                    try
                    {
                        StartBusyTimer();
                        var reasons = await DAL.StockAdjustmentReasonsGet();
                        ScanTypes.ReplaceRange(reasons);
                    }
                    catch (Exceptions.DALTimeoutException tex)
                    {
                        ex = tex;
                    }

                    // After a timeout, the user must press OK before the next attempt starts.
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    else
                    {
                        break;
                    }
                }
                finally
                {
                    // This finally block also runs on break. Without a retry it clears IsBusy; an
                    // exception other than a timeout also clears IsBusy here and then propagates
                    // to StartScanning.
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        int ss;
                        // A signal reading that does not parse as an integer skips the forced
                        // reconnect, but the retry still happens.
                        if (int.TryParse(SignalStrength, out ss))
                        {
                            // The reconnect is only forced when the signal is at least the
                            // configured minimum.
                            if (ss >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                            {
                                await DAL.ForceConnect();
                            }
                        }
                    }
                }
            }
        }

        public void RemoveScanListener()
        {
            var service = DependencyService.Get<IBarcodeStringResult>();
            // Detaches the hardware scanner listener that StartScanning and ReEnableScan wait on.
            service.RemoveListener();
        }

        private async Task MapModelToViewModel(IPriceCheck pc)
        {
            if (pc == null)
            {
                // No product from the lookup clears the whole display, including PLUID, so
                // commitToList then reports the product as not on file.
                clearDataFields("");
                return;
            }
            if (ScanType == null)
            {
                // Replaces a null selection with empty strings so bindings get text rather than
                // null.
                ScanType = "";
                ScanTypeDescription = "";
            }
            ProductDescription = pc.Description;
            GroupDescription = pc.GroupDesc;
            PLUID = pc.PLUID;
            RetailPrice = pc.RetailPrice;
            SupplierID = pc.SupplierID;
            VATRate = pc.VATRate;
            // An outer count of zero is treated as 1, which keeps the division below from failing.
            UnitsInOuter = pc.UnitsInOuter == 0.0M ? 1.0M : pc.UnitsInOuter;
            RRP = pc.RRP;
            // Cost per unit, e.g. an outer cost of 12 with 6 units gives 2.
            Cost = pc.Cost / UnitsInOuter;
            if (Cost > 0.0M)
            {
                // Markup on cost, e.g. retail 3 over cost 2 gives 100 × 1 / 2 = 50. When cost is
                // zero, Margin keeps whatever value it already held.
                Margin = (100.0M * ((RetailPrice - Cost) / Cost));
            }
            UnitsInStock = pc.UnitsInStock;
            AdjustedStock = pc.UnitsInStock;
            MainCodeUnitsInStock = pc.MainCodeUnitsInStock;
            // Reading and writing back the computed string makes it raise a change notification
            // after the two stock values above have changed.
            var temp = MergedStockLevel;
            MergedStockLevel = temp;
            MinStockLevel = pc.MinStockLevel;
            if (Cost > 0.0M)
            {
                // Same formula against the recommended price, e.g. RRP 4 over cost 2 gives 100.
                RRPMargin = (100.0M * ((RRP - Cost) / Cost));
            }
            LabelType = pc.LabelType;
            LastSold = pc.LastSold;
            isCurrentPLUActive = pc.IsActiveProduct;

            // Only one embedded mode applies; when both flags are set, or neither, the scanned
            // quantity is left as it is.
            if (GlobalData.SHOP_USES_PRICE_EMBEDDED == true && GlobalData.SHOP_USES_WEIGHT_EMBEDDED == false)
            {
                decimal ScanValue = 0.0m;
                if (Utilities.IsNonPLUBarcode(currentScanCode) && currentScanCode.Length > 12 && pc.RetailPrice != 0.0M)
                {
                    // The embedded amount divided by the unit retail price gives the quantity,
                    // e.g. 5.00 at a price of 2.50 gives 2. A zero price skips the division.
                    ScanValue = Convert.ToDecimal(Utilities.GetNonPLUBarcodePrice(currentScanCode)) / pc.RetailPrice;
                    ScanQuantity = ScanValue;
                }
            }
            else if (GlobalData.SHOP_USES_WEIGHT_EMBEDDED == true && GlobalData.SHOP_USES_PRICE_EMBEDDED == false)
            {
                if (Utilities.IsNonPLUBarcode(currentScanCode) && currentScanCode.Length > 12)
                {
                    var weight = Utilities.GetNonPLUBarcodePrice(currentScanCode);
                    // In weight mode, the value from the same helper is used directly as the
                    // quantity.
                    ScanQuantity = Convert.ToDecimal(weight);
                }
            }

            if (!pc.IsActiveProduct)
            {
                // An inactive product is shown in an alert and then cleared, so no adjustment
                // record is created for it.
                await ActionSheetDisplayer.DisplayAlert("Cannot commit", "This is an inactive product", "OK");
                clearDataFields("");
                return;
            }

            // The new record replaces any earlier uncommitted one.
            CurrentAdjustmentRecord = new StockAdjustment(pc);
        }

        public async override Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            currentScanCode = scanCode;
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            IDataLayer DAL = GlobalData.DAL;

            // A scan that arrives while a lookup is running is dropped without any message.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            IPriceCheck pc = null;

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    Exceptions.DALTimeoutException ex = null;
                    try
                    {
                        StartBusyTimer();
                        pc = await DAL.GetPluDetails(scanCode);
                        if(pc != null)
                        {
                            // Extra details are only fetched when the product exists. If that call
                            // fails, pc keeps the basic details and is still mapped.
                            await pc.GetPLUExtraDetails();
                        }
                        
                    }
                    catch (Exceptions.DALTimeoutException tex)
                    {
                        ex = tex;
                    }
                    catch (Exception tex)
                    {
                        WRCommunication.AnalyticsLogException(tex);
                    }

                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    else
                    {
                        break;
                    }
                }
                finally
                {
                    // As in processGetScanTypes, break still passes through this block, so IsBusy
                    // is cleared before mapping; a retry first tries to force a reconnect on a
                    // strong enough signal.
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        int signalStrength;
                        if (int.TryParse(SignalStrength, out signalStrength))
                        {
                            if (signalStrength >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                            {
                                await DAL.ForceConnect();
                            }
                        }
                    }
                }
            }

            // A null pc here clears the display.
            await MapModelToViewModel(pc);
            // Called before ScanningStatus changes, because ReEnableScan tests the scanner status
            // synchronously before its first await.
            ReEnableScan();
            if (keyboardPLU == false)
            {
                ScanningStatus = "ScanningProcessed";
            }
            else
            {
                ScanningStatus = "ScanningProcessedK";
            }
            // Cleared again after mapping, because the retry loop may have exited through the
            // finally block above.
            IsBusy = false;
        }
    }
}
