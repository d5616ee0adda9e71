/*
 * Runs a store-setup scan flow. A scanned or keyed code is looked up in two steps, basic and then
 * extra PLU details; if the product is not on file, the store setup master list is tried. A found
 * product is either offered for price entry or saved straight away, and then a shelf label is
 * recorded and the shelf's label list is reloaded. Every data-layer call here follows one guard
 * pattern: it gives up if IsBusy is set, sets IsBusy, retries after an alert and ForceConnect on
 * DALTimeoutException, and clears IsBusy otherwise. Other failures are logged and raised through
 * _saveFailed or _lookupFailed, which later steps read and reset.
 */
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZENVIVIO.RetailPDA.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using ZENVIVIO.RetailPDA.Exceptions;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class StoreSetupViewModel : ViewModel
    {
        /// <summary>
        /// Holds the task started by InitializationAsync in the constructor, so callers can await
        /// it.
        /// </summary>
        public Task Initialization { get; private set; }

        public StoreSetupViewModel()
        {
            // Created before any scanning starts, so bindings and GetLastScannedLabelList never
            // see a null collection.
            ScannedShelfLabels = new ObservableRangeCollection<IStoreSetupLabelEntry>();
            Initialization = InitializationAsync();
            StartScanning();
        }

        /// <summary>
        /// Async void, so the constructor does not wait. With the DL scanner it awaits one barcode
        /// from the platform service and passes it to the DL handler; the chain then continues
        /// through ReEnableScan after each scan is processed.
        /// </summary>
        private async void StartScanning()
        {
            if (GlobalData.usesDLScanner)
            {
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
                return;
            }
        }

        /// <summary>
        /// Re-arms the DL listener only after a DL scan: execScanAcquiredCommandDL sets
        /// "ScanningCompleteDL", while camera scans set "ScanningComplete" and so do not re-arm it.
        /// The old listener is removed before the next result is awaited.
        /// </summary>
        private async void ReEnableScan()
        {
            if (GlobalData.usesDLScanner && ScanningStatus == "ScanningCompleteDL")
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
                return;
            }
        }
        /// <summary>
        /// Camera (ZXing) path. It marks the scan complete and then runs the same lookup and
        /// validation as the DL path, with the fields cleared first so no state from the previous
        /// product carries over.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            Result barcodeResult = obj as Result;
            ScanningStatus = "ScanningComplete";
            if (!string.IsNullOrEmpty(barcodeResult.Text))
            {
                clearDataFields(barcodeResult.Text);
                await processScanCode(barcodeResult.Text);
                await ValidateProduct();

            }
        }
        /// <summary>
        /// DL scanner path. The status set here is the value that ReEnableScan checks before it
        /// re-arms the listener for the next scan.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string barcodeResult = obj as string;
            ScanningStatus = "ScanningCompleteDL";
            if (!string.IsNullOrEmpty(barcodeResult))
            {
                clearDataFields(barcodeResult);
                await processScanCode(barcodeResult);
                await ValidateProduct();
            }
        }

        /// <summary>
        /// Keyed variant. It passes keyboardPLU = true, leaves ScanningStatus unchanged and does
        /// not call ValidateProduct.
        /// </summary>
        private async void execScanAcquiredCommandDLKey(object obj)
        {
            string barcodeResult = obj as string;
            if (!string.IsNullOrEmpty(barcodeResult))
            {
                clearDataFields(barcodeResult);
                await processScanCode(barcodeResult, true);

            }
        }

        /// <summary>
        /// Saves changes to an existing PLU. It returns null without calling the data layer when
        /// another call holds IsBusy, and also when a non-timeout error occurs; in that case
        /// _saveFailed is set for CompleteStoreProductSetup to report.
        /// </summary>
        public async Task<IPriceCheck> UpdatePLU(IPriceCheck pc)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;

            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;

            IPriceCheck pcReturned = null;
            // The loop runs until break. The finally block runs on every pass, break included: on
            // a timeout it reconnects and leaves IsBusy true so the loop repeats, and otherwise it
            // clears IsBusy.
            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        pcReturned = await DAL.PLUUpdate(pc);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        _saveFailed = true;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
                        // The user must acknowledge the alert before each retry, so a data layer
                        // that keeps timing out keeps prompting rather than failing silently.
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return pcReturned;
        }

        /// <summary>
        /// Adds a product taken from the store setup master list as a new PLU. Fixed default IDs
        /// and codes are filled in before saving, and any values already on pc are overwritten.
        /// Description must be non-null, because it is sliced below.
        /// </summary>
        public async Task<IPriceCheck> AddPLU(IPriceCheck pc)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;

            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;

            IPriceCheck pcReturned = null;

            pc.CatalogDetails = "";
            pc.DefBinLocationID = "BLOC1";
            pc.DefLocationID = "LOC1";
            pc.HelpMessage = "";
            pc.DepartmentDesc = "";
            pc.ItemDesc = "";
            pc.MainCode = "";
            pc.MainCodeUnitsInStock = 0.0m;
            pc.UnitsInStock = 0.0m;
            pc.PLUType = "ST";
            // Truncates to at most 16 characters. For example, "Organic Apples 1kg Bag" (22
            // characters) gives "Organic Apples 1", while a 5-character description is kept whole.
            pc.TillDesc = pc.Description.Substring(0, Math.Min(16, pc.Description.Length));
            // Overwrites the empty ItemDesc assigned above with the lower-cased first 10
            // characters; the same example gives "organic ap".
            pc.ItemDesc = pc.Description.ToLower().Substring(0, Math.Min(10, pc.Description.Length));
            pc.SupplierID = "DEFAULTSUPPLIER";
            pc.LabelType = "N/A";
            pc.PLUOuterSizeID = "1PK";
            pc.PLOFCode = "";

            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        // A non-timeout error leaves pcReturned null and sets _saveFailed.
                        // CompleteStoreProductSetup checks that flag before it records a shelf
                        // label.
                        pcReturned = await DAL.PLUAdd(pc);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        _saveFailed = true;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return pcReturned;
        }

        /// <summary>
        /// Loads the labels last scanned for a shelf and publishes them. It returns null when busy.
        /// On a non-timeout error it returns the empty list created below and leaves
        /// ScannedShelfLabels as it was.
        /// </summary>
        public async Task<List<IStoreSetupLabelEntry>> GetLastScannedLabelList(string shelfID)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;

            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;

            List<IStoreSetupLabelEntry> scannedLabelList = new List<IStoreSetupLabelEntry>();
            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        scannedLabelList = await DAL.GetStoreSetupLastScannedPLUs(GlobalData.UNITID, shelfID);
                        // A new collection instance is assigned, so the property setter raises a
                        // change notification before the range is filled.
                        ScannedShelfLabels = new ObservableRangeCollection<IStoreSetupLabelEntry>();
                        ScannedShelfLabels.ReplaceRange(scannedLabelList);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            // Selection is marshalled to the UI thread. The first entry is chosen only if it is a
            // StoreSetupLabelEntry; otherwise the as cast yields null.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (scannedLabelList?.Count > 0)
                {
                    SelectedStoreLabel = scannedLabelList[0] as StoreSetupLabelEntry;
                }
            });
            return scannedLabelList;

        }
        /// <summary>
        /// Records that pluID was placed on shelfID for this unit. It returns true when another
        /// call holds IsBusy, so that case looks the same as success to a caller. It returns false
        /// on a non-timeout error.
        /// </summary>
        public async Task<bool> AddStoreSetupShelfLabel(string PDAID, string shelfID, string pluID)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;

            if (IsBusy)
            {
                return true;
            }
            IsBusy = true;

            List<IStoreSetupLabelEntry> scannedLabelList = new List<IStoreSetupLabelEntry>();
            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        await DAL.StoreSetupAddShelfLabel(GlobalData.UNITID, shelfID, pluID);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        // Returning from inside the try still runs the finally block with retry
                        // false, so IsBusy is cleared.
                        return false;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// First lookup step for a scanned code. It returns null when busy or on a non-timeout
        /// error; on that error it also sets _lookupFailed, which ValidateProduct reports.
        /// </summary>
        private async Task<IPriceCheck> GetBasicPLUDetails(string scanCode)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;

            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;


            IPriceCheck pc = null;

            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        pc = await DAL.GetPluDetails(scanCode);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        _lookupFailed = true;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return pc;

        }

        /// <summary>
        /// Looks the code up in the store setup master list. ValidateProduct reads a null result,
        /// whether from busy, error or no match, as "not in master list".
        /// </summary>
        public async Task<IPriceCheck> GetPLUFromStoreSetupMaster(string pluID)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;
            IPriceCheck StoreSetplMaster = null;

            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;

            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        StoreSetplMaster = await DAL.GetPLUFromStoreSetupMaster(pluID);
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        return null;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return StoreSetplMaster;
        }

        /// <summary>
        /// Logs a code found in neither lookup against the current shelf, with two empty extra
        /// fields. It returns the data layer's result, or false when busy or on a non-timeout
        /// error.
        /// </summary>
        public async Task<bool> AddStoreSetupPLUNotFound(string pluID)
        {
            Exception ex = null;
            IDataLayer DAL = GlobalData.DAL;
            bool taskResult = false;


            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;

            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        taskResult = await DAL.AddStoreSetupPLUNotFound(GlobalData.UNITID, pluID, CurrentShelfID, "", "");
                            
                        
                    }
                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }
                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        return false;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }

                }
            }
            return taskResult;
        }

        /// <summary>
        /// Bound selection in the shelf label list; GetLastScannedLabelList sets it to the newest
        /// entry.
        /// </summary>
        private StoreSetupLabelEntry _selectedStoreLabel { get; set; }
        public StoreSetupLabelEntry SelectedStoreLabel
        {
            get
            {
                return _selectedStoreLabel;
            }

            set
            {
                _selectedStoreLabel = value;
                OnPropertyChanged("SelectedStoreLabel");
            }
        }

        private string _pageCommand { get; set; }
        public string PageCommand
        {
            get
            {
                return _pageCommand;
            }

            set
            {
                _pageCommand = value;
                OnPropertyChanged("PageCommand");
            }
        }

        private string _currentShelfID { get; set; }
        public string CurrentShelfID
        {
            get
            {
                return _currentShelfID;
            }

            set
            {
                _currentShelfID = value;
                OnPropertyChanged("CurrentShelfID");
            }
        }

        public Boolean ProductLookupGood
        {
            get
            {
                return _productLookupGood;
            }
            set
            {
                _productLookupGood = value;
                OnPropertyChanged("ProductLookupGood");
            }

        }

        /// <summary>
        /// Set when the product came from the master list rather than the PLU file.
        /// CompleteStoreProductSetup then adds it as a new PLU instead of updating one. Unlike the
        /// neighbouring properties, this setter raises no change notification.
        /// </summary>
        public Boolean ProductFoundInMasterList
        {
            get
            {
                return _productFoundinMasterList;
            }
            set
            {
                _productFoundinMasterList = value;
            }

        }


        public Boolean IsScannedProductActive
        {
            get
            {
                return _isScannedProductActive;

            }
            set
            {
                _isScannedProductActive = value;
                OnPropertyChanged("IsScannedProductActive");
            }

        }

        public Boolean PricingSetup
        {
            get
            {
                return _pricingSetup;
            }
            set
            {
                _pricingSetup = value;
                OnPropertyChanged("PricingSetup");
            }
        }

        private Boolean _productLookupGood = false;
        private Boolean _productFoundinMasterList = false;
        private Boolean _isScannedProductActive = false;
        private Boolean _pricingSetup = false;
        private bool _saveFailed = false;
        private bool _lookupFailed = false;

        /// <summary>
        /// Chooses the flow after a good lookup: ScanAndEnterPrice stops for price entry, and any
        /// other value saves at once.
        /// </summary>
        GlobalData.StoreSetupType _setupMode;
        public GlobalData.StoreSetupType SetupMode
        {
            get
            {
                return _setupMode;

            }
            set
            {
                _setupMode = value;
                OnPropertyChanged("SetupMode");
            }

        }

        /// <summary>
        /// Rebound whole by GetLastScannedLabelList rather than edited in place.
        /// </summary>
        private ObservableRangeCollection<IStoreSetupLabelEntry> scannedShelfLabels;
        public ObservableRangeCollection<IStoreSetupLabelEntry> ScannedShelfLabels
        {
            get
            {
                return scannedShelfLabels;
            }

            set
            {
                scannedShelfLabels = value;
                OnPropertyChanged("ScannedShelfLabels");
            }
        }

        /// <summary>
        /// Two fixed decimals in the current culture, for example 3.5m gives "3.50" and 12m gives
        /// "12.00". Convert.ToDecimal in CompleteStoreProductSetup parses the same culture back.
        /// </summary>
        private static string DoFormat(decimal myNumber)
        {
            var s = string.Format("{0:0.00}", myNumber);

            return s;
        }

        /// <summary>
        /// Resets the per-product state before a new scan and after each finished or abandoned
        /// product. RetailPrice and the shelf label selection are left as they are.
        /// </summary>
        void clearDataFields(string flag)
        {
            PLUID = "";
            IsScannedProductActive = false;
            ProductLookupGood = false;
            ReadyForPriceEntry = false;
            ProductFoundInMasterList = false;
            CurrentScannedProduct = null;
        }

        private bool _isScanning { get; set; }
        public bool IsScanning
        {

            get
            {
                return _isScanning;

            }
            set
            {
                _isScanning = value;
                OnPropertyChanged("IsScanning");

            }
        }

        private bool _readyForPriceEntry { get; set; }
        public bool ReadyForPriceEntry
        {

            get
            {
                return _readyForPriceEntry;

            }
            set
            {
                _readyForPriceEntry = value;
                OnPropertyChanged("ReadyForPriceEntry");

            }
        }

        private IPriceCheck _currentScannedProduct;
        public IPriceCheck CurrentScannedProduct
        {
            get
            {
                return _currentScannedProduct;

            }
            set
            {
                _currentScannedProduct = value;
                OnPropertyChanged("CurrentScannedProduct");

            }

        }

        private string _pluid { get; set; }
        public string PLUID
        {
            get
            {
                return _pluid;

            }
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");

            }
        }

        /// <summary>
        /// Change notification is raised even when the value is unchanged.
        /// </summary>
        private string _retailPrice { get; set; }
        public string RetailPrice
        {
            get
            {
                return _retailPrice;

            }
            set
            {
                if (_retailPrice != value)
                {
                    _retailPrice = value;
                }
                OnPropertyChanged("RetailPrice");
            }
        }

        /// <summary>
        /// True while no guarded data-layer call is running.
        /// </summary>
        private bool CanExecuteMyCommand()
        {
            return !IsBusy;
        }

        

        /// <summary>
        /// Saves the current product and records it on the shelf. Master-list products are added
        /// with AddPLU and existing ones are updated as active. In the immediate-save mode, an
        /// existing product that is already active is not updated at all, and only its shelf label
        /// is recorded.
        /// </summary>
        async Task CompleteStoreProductSetup()
        {
            if (SetupMode == GlobalData.StoreSetupType.ScanAndEnterPrice)
            {
                // RetailPrice is parsed with the current culture. Text that is not a number makes
                // Convert.ToDecimal throw a FormatException here, before anything is saved.
                CurrentScannedProduct.NewPrice = Convert.ToDecimal(RetailPrice);

                if (ProductFoundInMasterList)
                {
                    var result = await AddPLU(CurrentScannedProduct);
                }
                else
                {
                    // The chained assignment sets both the product's flag and the bound
                    // IsScannedProductActive to true.
                    CurrentScannedProduct.IsActiveProduct = IsScannedProductActive = true;
                    var result = await UpdatePLU(CurrentScannedProduct);
                }

                
            }
            else
            {
                if (ProductFoundInMasterList)
                {
                    var result = await AddPLU(CurrentScannedProduct);
                }
                else
                {
                    if (!IsScannedProductActive) 
                    {
                        CurrentScannedProduct.IsActiveProduct = IsScannedProductActive = true;
                        var result = await UpdatePLU(CurrentScannedProduct);
                    }

                }

            }

            // Only non-timeout errors in AddPLU or UpdatePLU set this flag. It is cleared here so
            // the next product starts clean, and the shelf label is not recorded.
            if (_saveFailed)
            {
                _saveFailed = false;
                await ActionSheetDisplayer.DisplayAlert("Product not saved", "Press OK to continue", "OK");
                return;
            }

            // The order matters: the label is added first, so the reload that follows includes it,
            // and the fields are cleared last.
            await AddStoreSetupShelfLabel(GlobalData.UNITID, CurrentShelfID, PLUID);
            var list = await GetLastScannedLabelList(CurrentShelfID);
            clearDataFields("");
        }

        ICommand keyedBarcodeCompleteCmd;
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                // Created once on first access and cached.
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {


                    // A keyed code must be non-empty and alphanumeric. Anything else just clears
                    // the fields, with no lookup and no message.
                    if (PLUID != null && PLUID.Length > 0)
                    {
                        if (Utilities.isAlphaNumeric(PLUID))
                        {
                            await processScanCode(PLUID, true);
                            await ValidateProduct();
                        }
                        else
                        {
                            clearDataFields("");
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Decides what happens after processScanCode. A failed lookup is reported and the scan
        /// abandoned. A code that is not on file is tried against the master list. A good product
        /// goes to price entry or is saved at once, and a product found in neither place is logged
        /// as not found.
        /// </summary>
        private async Task ValidateProduct() 
        {
            // The flag is reset before the alert, so the next scan is not reported as failed as
            // well.
            if (_lookupFailed)
            {
                _lookupFailed = false;
                await ActionSheetDisplayer.DisplayAlert("Lookup failed", "Please scan again", "OK");
                clearDataFields("");
                return;
            }

            if (!ProductLookupGood)
            {
                // Reached when processScanCode got no result or a "NOT ON FILE" description. A
                // master-list hit makes the product good and marks it for AddPLU.
                CurrentScannedProduct = await GetPLUFromStoreSetupMaster(PLUID);

                if (CurrentScannedProduct != null)
                {
                    ProductFoundInMasterList = true;
                    ProductLookupGood = true;
                }
            }

            if (ProductLookupGood)
            {
                if (SetupMode == GlobalData.StoreSetupType.ScanAndEnterPrice)
                {
                    // Pre-fills the price box with the current retail price, for example 4.2m
                    // shows as "4.20", which the user can then edit.
                    RetailPrice = DoFormat(CurrentScannedProduct.RetailPrice);
                    ReadyForPriceEntry = true;
                }
                else
                {
                    await CompleteStoreProductSetup();
                }
            }
            else
            {
                var result = await AddStoreSetupPLUNotFound(PLUID);
                await ActionSheetDisplayer.DisplayAlert("Product not on file", "Press OK to continue", "OK");
                clearDataFields("");
            }


        }

        /// <summary>
        /// Only sets the status to "Scanning". Anything that reacts to the status is outside this
        /// class.
        /// </summary>
        ICommand scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    ScanningStatus = "Scanning";
                }));
            }
        }

        ICommand priceEntryCompleteCmd;
        public ICommand PriceEntryCompleteCmd
        {
            get
            {
                return priceEntryCompleteCmd ?? (priceEntryCompleteCmd = new Command(async () =>
                {

                    // Only the exact empty string is blocked here. Other non-numeric text still
                    // reaches Convert.ToDecimal.
                    if (RetailPrice == "")
                    {
                        await ActionSheetDisplayer.DisplayAlert("Empty Price", 
                                                                "Price field cannot be empty", 
                                                                "OK");
                    }
                    else
                    {
                        await CompleteStoreProductSetup();
                    }

                }));
            }
        }

        /// <summary>
        /// Looks up a code in two steps: GetBasicPLUDetails, and then GetExtraPLUDetails fed with
        /// the basic result. The outcome goes into ProductLookupGood, IsScannedProductActive, PLUID
        /// and CurrentScannedProduct, which ValidateProduct then reads.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {

            Exception ex = null;
            // Reset before the lookups, so the flag reflects only this scan.
            _lookupFailed = false;
            IPriceCheck pcInterface = await GetBasicPLUDetails(scanCode);
            // The as cast gives null if the basic lookup returned null or a type other than
            // PriceCheck; that value is passed on to GetExtraPLUDetails as it is.
            PriceCheck pcBasicDetails = pcInterface as PriceCheck;

            IDataLayer DAL = GlobalData.DAL;



            // GetBasicPLUDetails has already cleared IsBusy by this point, so this guard trips
            // only if another call started in the meantime. Returning here skips ReEnableScan at
            // the end.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            IPriceCheck pcResult = null;

            

            while (IsBusy)
            {
                bool retry = false;
                ex = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        pcInterface = await DAL.GetExtraPLUDetails(pcBasicDetails);
                        pcResult = pcInterface;
                    }

                    catch (DALTimeoutException e)
                    {
                        ex = e;
                    }

                    catch (Exception ex1)
                    {
                        WRCommunication.AnalyticsLogException(ex1);
                        _lookupFailed = true;
                    }
                    if (ex != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)ex);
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
                    if (retry)
                    {
                        await DAL.ForceConnect();
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
            }

            if (pcResult != null)
            {
                // A description starting with "NOT ON FILE" counts as a failed lookup, even though
                // a record came back. ValidateProduct then tries the master list.
                ProductLookupGood = !pcResult.Description.StartsWith("NOT ON FILE"); 
                IsScannedProductActive = pcResult.IsActiveProduct;
                // PLUID takes the value from the lookup result, so a scanned barcode is replaced
                // by the product's PLU ID for the save and shelf-label calls.
                PLUID = pcResult.PLUID;
                CurrentScannedProduct = pcResult;
            }
            
            // ReEnableScan is async void, so the next DL scan is armed before the caller's
            // ValidateProduct runs. A new scan can therefore arrive while this product is still
            // being handled, and the IsBusy guard covers overlapping data-layer calls.
            ReEnableScan();
        }

        /// <summary>
        /// Empty body, so the Initialization task completes at once.
        /// </summary>
        async Task InitializationAsync()
        {
        }
    }
}
