/*
 * Handles barcode input for a retail handheld's deal-check screen. Scans come from a hardware
 * scanner listener, the camera or keyed entry, and go either to a product lookup or, in
 * "TestMode", to a test basket. The lookup, deal-list and deal-check methods call
 * Models.GlobalData.DAL inside a loop. The loop repeats after a timeout alert and may force a
 * reconnect when Wi-Fi strength is high enough. The inherited IsBusy flag is the shared lock:
 * those methods leave early when it is set and clear it when their loop ends. processDealCheck
 * submits the deal held in SelectedDealEntry, which GetDealsByPLU sets to the first deal found,
 * together with the basket that test scans build in CurrentTestLines.
 */
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    /// <summary>
    /// On devices that are not phones, processScanCode and processTestScanCode call ReEnableScan
    /// after each lookup. That waits for the next hardware scan and feeds it back through
    /// execScanAcquiredCommandDL, so each handled scan arms the next one.
    /// </summary>
    public class DealViewModel : ViewModel
    {

        /// <summary>
        /// Only GetCurrentPromotionLines assigns and uses this field; the other data-layer methods
        /// read Models.GlobalData.DAL into a local of the same name.
        /// </summary>
        private Services.DataLayer.IDataLayer DAL;

        /// <summary>
        /// Deals returned by GetDealsByPLU; replaced with a fresh collection on each fetch that
        /// completes.
        /// </summary>
        private ObservableRangeCollection<IDealCheck> matchingDeals;
        private ObservableRangeCollection<DealTestLine> testLines;

        private bool _dismissScanner;


        private bool _productRepeatScan;

        private ObservableRangeCollection<IReason> scanTypes;

        private string _scanTypeDescription;

        private ICommand camScanCmd;

        private ICommand keyedBarcodeTestCompleteCmd;

        private ICommand keyedBarcodeCompleteCmd;

        private ICommand dealCheckCmd;

        private ICommand clearCmd;

        private ICommand testItemRemoveCmd;


        private bool _requiresQuantity;

        private IScanExtractLine _currentScan;

        private ObservableRangeCollection<DealTestLine> _currentPromotionLines;

        /// <summary>
        /// The test basket: one DealTestLine per distinct PLU, whose quantity rises on repeat
        /// scans; processDealCheck sends this list with the selected deal.
        /// </summary>
        private List<DealTestLine> _currentTestLines;

        private IDealCheck _currentRecord;

        /// <summary>
        /// Bound view of the basket, replaced with a new BindingList after each basket change so
        /// PropertyChanged fires for CurrentTestL.
        /// </summary>
        private BindingList<DealTestLine> _currentTestL;


        /// <summary>
        /// Sets the screen to empty defaults with FilterMode "ALL" and an empty Mode, then starts
        /// listening for the hardware scanner.
        /// </summary>
        public DealViewModel()
        {
            ProductDescription = "";
            CurrentPromotionLines = new ObservableRangeCollection<DealTestLine>();
            MatchingDeals = new ObservableRangeCollection<IDealCheck>();
            TestLines = new ObservableRangeCollection<DealTestLine>();

            DealCheckSuccess = false;
            FilterMode = "ALL";

            Mode = "";

            CostVisibility = Models.GlobalData.COST_HIDDEN;
            // StartScanning is async void, so the constructor returns before any scan arrives; on
            // phones it does nothing.
            StartScanning();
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

        private string _testpluid { get; set; }
        public string TestPLUID
        {
            get { return _testpluid; }
            set
            {
                _testpluid = value;
                OnPropertyChanged("TestPLUID");
            }
        }

        private int _quantity { get; set; }
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        public ObservableRangeCollection<IDealCheck> MatchingDeals
        {
            get { return matchingDeals; }
            set
            {
                matchingDeals = value;
                OnPropertyChanged("MatchingDeals");
            }
        }


        public ObservableRangeCollection<DealTestLine> TestLines
        {
            get { return testLines; }
            set
            {
                testLines = value;
                OnPropertyChanged("TestLines");
            }
        }

        private string _currentScanCode { get; set; }
        /// <summary>
        /// Holds the last scan with CR and LF removed; its setter raises no PropertyChanged, so
        /// bindings to it are not refreshed.
        /// </summary>
        public string CurrentScanCode
        {
            get { return _currentScanCode; }
            set
            {
                _currentScanCode = value;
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

        private string _internalPromotionID { get; set; }
        public string InternalPromotionID
        {
            get { return _internalPromotionID; }
            set
            {
                _internalPromotionID = value;
                OnPropertyChanged("InternalPromotionID");
            }
        }

        private string _promotionID { get; set; }
        public string PromotionID
        {
            get { return _promotionID; }
            set
            {
                _promotionID = value;
                OnPropertyChanged("PromotionID");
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

        private bool showCost { get; set; }
        public bool CostVisibility
        {
            get { return showCost; }
            set
            {
                showCost = !value;
                OnPropertyChanged("CostVisibility");
            }
        }

        private string _retailPrice { get; set; }
        /// <summary>
        /// The getter formats the stored text to two decimals: "12.5" reads back as "12.50" and "3"
        /// as "3.00".
        /// </summary>
        public string RetailPrice
        {
            get
            {
                // Null or empty is returned unchanged, so an unset price shows blank instead of
                // reaching decimal.Parse.
                if (_retailPrice == null || _retailPrice.Equals(""))
                {
                    return _retailPrice;
                }
                // Text that does not parse as a decimal is returned as stored by the catch below.
                try
                {
                    return string.Format("{0:0.00}", decimal.Parse(_retailPrice));
                }
                catch
                {
                    return _retailPrice;
                }
            }
            set
            {
                _retailPrice = value;
                OnPropertyChanged("RetailPrice");
            }
        }

        private string _dealType { get; set; }
        public string DealType
        {
            get { return _dealType; }
            set
            {
                _dealType = value;
                OnPropertyChanged("DealType");
            }
        }


        private bool _DealCheckSuccess { get; set; }
        public bool DealCheckSuccess
        {
            get { return _DealCheckSuccess; }
            set
            {
                _DealCheckSuccess = value;
                OnPropertyChanged("DealCheckSuccess");
            }
        }

        private bool _printingRequested { get; set; }
        public bool PrintingRequested
        {
            get { return _printingRequested; }
            set
            {
                _printingRequested = value;
                OnPropertyChanged("PrintingRequested");
            }
        }


        public bool DismissScanner
        {
            get { return _dismissScanner; }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        public bool ProductRepeatScan
        {
            get { return _productRepeatScan; }
            set
            {
                _productRepeatScan = value;
                OnPropertyChanged("ProductRepeatScan");
            }
        }

        public ObservableRangeCollection<IReason> ScanTypes
        {
            get { return scanTypes; }
            set
            {
                scanTypes = value;
                OnPropertyChanged("ScanTypes");
            }
        }

        private string _filterMode { get; set; }
        public string FilterMode
        {
            get { return _filterMode; }
            set
            {
                _filterMode = value;
                OnPropertyChanged("FilterMode");
            }
        }

        public string ScanTypeDescription
        {
            get { return _scanTypeDescription; }
            set
            {
                _scanTypeDescription = value;
                OnPropertyChanged("ScanTypeDescription");
            }
        }

        private string _mode { get; set; }
        public string Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Executes signal strength test and retrieves product
        /// details upon acquisition of a scan code
        /// </summary>
        /// <param name="scanCode">The scanned bar code</param>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            // The Wi-Fi strength is read before the busy check, so SignalStrength is refreshed
            // even when the scan is then dropped.
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            // This local shadows the DAL field for the rest of the method.
            var DAL = Models.GlobalData.DAL;

            // Scanner input can end with carriage return (13) and line feed (10); both are
            // stripped before the code is used.
            string strCR = ((char)13).ToString();
            string strLF = ((char)10).ToString();

            // CurrentScanCode is set before the busy check, so a scan dropped because IsBusy is
            // set still updates it.
            CurrentScanCode = scanCode.Replace(strCR, "").Replace(strLF, "");

            // Check if connection is busy. If busy method returns.
            if (IsBusy) { return; }

            // Set IsBusy to true to ensure only one scan processed at a time
            IsBusy = true;

            // Get product details
            Models.IPriceCheck pc = null;
            // The loop runs until the finally block clears IsBusy. A DALTimeoutException keeps
            // IsBusy set and repeats the lookup after the user confirms; any other exception is
            // logged and ends the loop with pc left null.
            do
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();


                        // scanCode itself still holds the raw input; only CurrentScanCode was
                        // cleaned above.
                        scanCode = scanCode.Replace(strCR, "").Replace(strLF, "");
                        // A 20-character code starting "94" is cut to its last 13 characters
                        // (positions 7 to 19): "94" plus 5 characters plus "1234567890123" is
                        // looked up as "1234567890123". Any other length is looked up as it is.
                        if (scanCode.Length == 20 && scanCode.StartsWith("94"))
                        {
                            scanCode = scanCode.Substring(7, 13);
                        }
                        pc = await DAL.GetPluDetails(scanCode);
                    }
                    catch (DALTimeoutException exc)
                    {
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
                        // The alert is awaited, so the retry starts only after the user presses
                        // OK.
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception exc)
                    {
                        // Log error to ensure app not blocked
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
                    }
                }
                finally
                {
                    // Only a non-timeout outcome releases the lock and so ends the do-while.
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        int strength;
                        // Before retrying, a reconnect is forced only when the strength parses as
                        // an integer at or above MINIMUM_SIGNAL_FOR_FORCE_CONNECTION; a
                        // non-numeric reading skips it.
                        if (int.TryParse(SignalStrength, out strength) && strength >= Models.GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            } while (IsBusy);

            // The hardware scanner is re-armed before the result is shown; ReEnableScan is async
            // void and does not wait for the next scan.
            ReEnableScan();

            // An inactive product either shows its "NOT ON FILE" description or, for any other
            // description, alerts the user and blanks ProductDescription and PLUID. Price, cost
            // and supplier are not mapped on either path, and the alert path returns without
            // updating ScanningStatus.
            if (pc != null && !pc.IsActiveProduct)
            {
                if (pc.Description.StartsWith("NOT ON FILE"))
                {
                    ProductDescription = pc.Description;
                }
                else
                {
                    await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product", "OK");
                    mapModelToViewModelBlank();
                    IsBusy = false;
                    return;
                }

                ScanningStatus = !keyboardPLU ? "ScanningProcessed" : "ScanningProcessedK";

                IsBusy = false;
                return;
            }

            // A null pc from a failed lookup leaves the fields as clearDataFields or keyed entry
            // left them.
            if (pc != null)
            {
                mapModelToViewModel(pc);
            }


            // "ScanningProcessedK" marks a lookup started from keyed entry and "ScanningProcessed"
            // one started from a scan.
            ScanningStatus = !keyboardPLU ? "ScanningProcessed" : "ScanningProcessedK";

            // Release lock, scan has ended
            IsBusy = false;
        }

        /// <summary>
        /// Executes signal strength test and retrieves product
        /// details upon acquisition of a scan code
        /// </summary>
        /// <param name="obj">The scanned barcode</param>
        private async void execScanAcquiredCommandDL(object obj)
        {
            // The scanner listener and SetCameraBarcode pass a string; anything else becomes null
            // and is ignored below, which also ends the re-arming chain.
            string action = obj as string;

            ScanningStatus = "ScanningCompleteDL";

            if (!string.IsNullOrEmpty(action))
            {
                // The description is cleared and the raw code is shown as PLUID until the lookup
                // maps its own values.
                clearDataFields(action);


                // Mode "TestMode" sends the code to the test basket instead of the product lookup.
                if (Mode == "TestMode")
                {
                    await processTestScanCode(action);

                }
                else
                {
                    await processScanCode(action); 

                }


            }
        }


        /// <summary>
        /// Removes the current listener, awaits the next hardware scan and hands it to
        /// execScanAcquiredCommandDL. That path ends in another ReEnableScan call, so an empty
        /// result stops the chain. Does nothing on phones.
        /// </summary>
        public async void ReEnableScan()
        {
            if (!Models.GlobalData.IsPhone)
            {
                RemoveScanListener();

                var scanCode1 = await DependencyService.Get<IBarcodeStringResult>().GetResult();

                execScanAcquiredCommandDL(scanCode1);

            }
        }




        /// <summary>
        /// Copies lookup results into the bound properties; RetailPrice receives the raw ToString
        /// text and its getter formats it to two decimals.
        /// </summary>
        private void mapModelToViewModel(Models.IPriceCheck pc)
        {
            ProductDescription = pc.Description;
            PLUID = pc.PLUID;
            SupplierID = pc.SupplierID;
            GroupDescription = pc.GroupDesc;
            RetailPrice = pc.RetailPrice.ToString();
            Cost = pc.Cost;
        }

        /// <summary>
        /// Clears only description and PLUID; the other product fields keep their previous values.
        /// </summary>
        private void mapModelToViewModelBlank()
        {
            ProductDescription = "";
            PLUID = "";
        }

        /// <summary>
        /// Executes signal strength test and retrieves product
        /// details upon acquisition of a scan code
        /// </summary>
        /// <param name="obj">The scanned barcode</param>
        protected override async void execScanAcquiredCommand(object obj)
        {
            // Camera results arrive as a ZXing.Result, whose Text holds the barcode read.
            var action = obj as ZXing.Result;

            ScanningStatus = "ScanningComplete";


            // This path always goes to processScanCode, whatever Mode is, and skips the
            // clearDataFields step of execScanAcquiredCommandDL.
            if (!string.IsNullOrEmpty(action.Text))
            {
                await processScanCode(action.Text);
            }
        }

        /// <summary>
        /// Resets the description and shows the given code as PLUID; processDealCheck passes "" to
        /// blank it.
        /// </summary>
        private void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
            PLUID = scannedPLUCode;
        }

      

        /// <summary>
        /// Resets every product field and TestPLUID, with RetailPrice set to "0.00" rather than
        /// blank. The basket and the selected deal are left as they are.
        /// </summary>
        public void clearAllFields()
        {
            ProductDescription = "";
            PLUID = "";
            TestPLUID = "";
            SupplierID = "";
            GroupDescription = "";
            RetailPrice = "0.00";
            Cost = decimal.Zero;
        }

        /// <summary>
        /// scanID is a zero-based index into ScanTypes: "2" picks the third reason's ReasonName.
        /// Convert.ToInt16 turns null into 0 and throws FormatException on non-numeric text, and
        /// ElementAt throws ArgumentOutOfRangeException past the end.
        /// </summary>
        private void SetScanTypeDescription(string scanID)
        {
            var scanTypeList = scanTypes.ToList<IReason>();
            var i = Convert.ToInt16(scanID);

            ScanTypeDescription = (scanTypeList.ElementAt(i)).ReasonName;
        }

        /// <summary>
        /// Executing an action after some delay
        /// </summary>
        /// <param name="milisec">Amount of time to delay execution</param>
        /// <param name="actionToExecute">Action to execute</param>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            // The action runs only after the delay completes; processDealCheck uses this for a
            // 1300 ms pause.
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }

        #region Commands

        public ICommand CamScanCmd
        {
            get
            {
                // The command is created once and cached; it asks for the camera only when the
                // device does not use the hardware scanner.
                return camScanCmd ?? (camScanCmd = new Command(async () =>
                {
                            if (!Models.GlobalData.usesDLScanner)
                            {

                                CameraScanner = "enableCamera";
                            }

                }));
            }
        }

        public ICommand KeyedBarcodeTestCompleteCmd
        {
            get
            {
                // Sends the typed TestPLUID to the test basket; the true flag makes
                // processTestScanCode report "ScanningProcessedK". A null or empty TestPLUID does
                // nothing.
                return keyedBarcodeTestCompleteCmd ?? (keyedBarcodeTestCompleteCmd = new Command(async () =>
                {
                    
                    if (TestPLUID != null && TestPLUID.Length > 0)
                    {
                        await processTestScanCode(TestPLUID, true);
                    }

                }));
            }
        }

        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                // Sends the typed PLUID to the product lookup with the keyed flag; a null or empty
                // PLUID does nothing.
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {
                    if (PLUID != null && PLUID.Length > 0)
                    {
                        await processScanCode(PLUID, true);
                    }

                }));
            }
        }

        public ICommand DealCheckCmd
        {
            get
            {
                // processDealCheck clears the fields itself after its alert. The clearAllFields
                // call below also runs when processDealCheck returns early because IsBusy is set.
                return dealCheckCmd ?? (dealCheckCmd = new Command(async () =>
                {
                    await processDealCheck();

                    clearAllFields();
                }));
            }
        }

        /// <summary>
        /// Like ReEnableScan, waits on devices other than phones for the first hardware scan and
        /// hands it on, which starts the re-arming chain.
        /// </summary>
        private async void StartScanning()
        {
            if (!Models.GlobalData.IsPhone)
            {
                RemoveScanListener();

                var scanCode = await DependencyService.Get<IBarcodeStringResult>().GetResult();

                execScanAcquiredCommandDL(scanCode);

            }
        }

        /// <summary>
        /// Only devices other than phones have a hardware listener to remove.
        /// </summary>
        public void RemoveScanListener()
        {
            if (!Models.GlobalData.IsPhone)
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }
        }

        /// <summary>
        /// Camera codes take the same entry as hardware scans, so Mode decides between lookup and
        /// test basket; execScanAcquiredCommandDL is async void and is not awaited.
        /// </summary>
        public override async Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;

            execScanAcquiredCommandDL(code);
        }


        public ICommand ClearCmd
        {
            get
            {
                // Resets the product fields only; the basket is untouched.
                return clearCmd ?? (clearCmd = new Command(() => clearAllFields()));
            }
        }

        // a basket line's trash removes the line, so the next TEST tests what is left
        public ICommand TestItemRemoveCmd
        {
            get
            {
                return testItemRemoveCmd ?? (testItemRemoveCmd = new Command(obj =>
                {
                    // Every line with that PLU is removed; a parameter that is not a string
                    // becomes null and matches only lines whose TestPLUID is null.
                    CurrentTestLines.RemoveAll(line => line.TestPLUID == obj as string);
                    // A new BindingList raises the CurrentTestL change, so the list on screen
                    // shows the removal.
                    CurrentTestL = new BindingList<DealTestLine>(CurrentTestLines);
                }));
            }
        }


        /// <summary>
        /// Fetches the deals for a PLU under the same lock and retry loop as the scan lookup. It
        /// returns null without fetching when IsBusy is set, and otherwise returns the fetched
        /// list, or the empty list created below when the fetch itself throws.
        /// </summary>
        public async Task<List<IDealCheck>> GetDealsByPLU(string strSiteId, string strPLUID, string strfilter)
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            var DAL = Models.GlobalData.DAL;

            // Check if connection is busy. If busy method returns.
            if (IsBusy) { return null; }

            // Set IsBusy to true to ensure only one result processed at a time
            IsBusy = true;

            List<IDealCheck> dealList = new List<IDealCheck>();

            // Get product details
            do
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();

                        dealList = await DAL.getDealDetailsByPLU(strSiteId, strPLUID, strfilter);

                        // A new collection is assigned before filling, so PropertyChanged fires
                        // for MatchingDeals and ReplaceRange then fills it.
                        MatchingDeals = new ObservableRangeCollection<IDealCheck>();
                        MatchingDeals.ReplaceRange(dealList);

                    }
                    catch (DALTimeoutException exc)
                    {
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception exc)
                    {
                        // Log error to ensure app not blocked
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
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
                        int strength;
                        if (int.TryParse(SignalStrength, out strength) && strength >= Models.GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            } while (IsBusy);


            // The selection is set on the UI thread after the loop; when no deals come back,
            // SelectedDealEntry keeps its previous value.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (dealList?.Count > 0)
                {
                    // The first deal becomes the selection; "as" yields null when it is not a
                    // DealCheck, which clears the selection.
                    var first = dealList[0] as DealCheck;

                    SelectedDealEntry = first;
                }
            });

            return dealList;
        }



        private IDealCheck _selectedDealEntry { get; set; }
        public IDealCheck SelectedDealEntry
        {
            get { return _selectedDealEntry; }
            set
            {
                _selectedDealEntry = value;
                OnPropertyChanged("SelectedDealEntry");
            }
        }

        public bool RequiresQuantity
        {
            get { return _requiresQuantity; }
            set
            {
                _requiresQuantity = value;
                OnPropertyChanged("RequiresQuantity");
            }
        }

        private int _scanQuantity { get; set; }

        public int ScanQuantity
        {
            get { return _scanQuantity; }
            set
            { 
                _scanQuantity = value;

                OnPropertyChanged("ScanQuantity");
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so bindings to CurrentScan do not refresh when it
        /// changes.
        /// </summary>
        public IScanExtractLine CurrentScan
        {
            get { return _currentScan; }
            set
            {
                _currentScan = value;
            }
        }

        public ObservableRangeCollection<DealTestLine> CurrentPromotionLines
        {
            get { return _currentPromotionLines; }
            set
            {
                _currentPromotionLines = value;
                OnPropertyChanged("CurrentPromotionLines");
            }
        }

        public List<DealTestLine> CurrentTestLines
        {
            get { return _currentTestLines; }
            set
            {
                _currentTestLines = value;
                OnPropertyChanged("CurrentTestLines");
            }
        }

        public IDealCheck CurrentRecord
        {
            get { return _currentRecord; }
            set
            {
                _currentRecord = value;
                OnPropertyChanged("CurrentRecord");
            }
        }

        public BindingList<DealTestLine> CurrentTestL
        {
            get { return _currentTestL; }
            set
            {
                _currentTestL = value;
                OnPropertyChanged("CurrentTestL");
            }
        }


        /// <summary>
        /// Loads the lines of the selected deal into CurrentPromotionLines, highest RecordID first.
        /// Every exception is swallowed, and the collection stays cleared when the fetch fails.
        /// </summary>
        public async Task GetCurrentPromotionLines()
        {


            IDealCheck dealForLine;

            var dealLines = new List<DealTestLine>();

            // Unlike the other fetches, this one has no busy check and no retry loop.
            IsBusy = true;

            if (CurrentPromotionLines != null)
            {
                CurrentPromotionLines.Clear();
            }

            // Assigns the shared field, which the other methods shadow with locals.
            DAL = Models.GlobalData.DAL;

            try
            {
                // Uses the deal held in SelectedDealEntry, as set by GetDealsByPLU or by the view.
                var dealcheck = await DAL.getPLUsOnPromotion(_selectedDealEntry);

                dealForLine = dealcheck;

                // CurrentRecord holds the whole fetched deal, not just its lines.
                CurrentRecord = dealForLine;

                // dealLines is a copy taken before sorting; below, only its count is used.
                if (dealForLine.AllLines != null)
                {
                    dealLines.AddRange(dealForLine.AllLines);
                }
                var dealLineCount = dealLines.Count;
                if (dealForLine.AllLines != null && dealLineCount > 0)
                {
                    // Sorts by RecordID descending, so records 3, 7 and 5 become 7, 5 and 3. The
                    // sorted list replaces AllLines on the fetched deal itself.
                    dealForLine.AllLines = new List<DealTestLine>(dealForLine.AllLines.OrderByDescending(i => i.RecordID));
                }
                // A deal with an empty line list gets a fresh empty collection, which raises the
                // CurrentPromotionLines change.
                if (dealForLine.AllLines != null && dealLineCount == 0)
                {
                    CurrentPromotionLines = new ObservableRangeCollection<DealTestLine>();
                }

                // ReplaceRange runs on the UI thread because the collection is bound, so it can
                // run after this method has already cleared IsBusy.
                if (dealForLine.AllLines != null && dealLineCount > 0 && dealLines != null && dealLines.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentPromotionLines.ReplaceRange(dealForLine.AllLines);
                    });
                }

            }
            catch (Exception)
            {
            }

            // Reached alike after success and after a swallowed error.
            IsBusy = false;


        }

        /// <summary>
        /// Executes signal strength test and retrieves product
        /// details upon acquisition of a scan code
        /// </summary>
        /// <param name="scanCode">The scanned bar code</param>
        public async Task processTestScanCode(string scanCode, bool keyboardPLU = false)
        {
            // Runs the same lookup and retry loop as processScanCode, but adds the product to the
            // test basket instead of filling the product fields.
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            var DAL = Models.GlobalData.DAL;

            string strCR = ((char)13).ToString();
            string strLF = ((char)10).ToString();

            CurrentScanCode = scanCode.Replace(strCR, "").Replace(strLF, "");

            // TestPLUID shows the cleaned code even when the scan is then dropped by the busy
            // check.
            TestPLUID = CurrentScanCode;

            // Check if connection is busy. If busy method returns.
            if (IsBusy) { return; }

            // Set IsBusy to true to ensure only one scan processed at a time
            IsBusy = true;

            // Get product details
            Models.IPriceCheck pc = null;
            do
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();


                        scanCode = scanCode.Replace(strCR, "").Replace(strLF, "");
                        // Applies the same 20-character "94" trimming as processScanCode.
                        if (scanCode.Length == 20 && scanCode.StartsWith("94"))
                        {
                            scanCode = scanCode.Substring(7, 13);
                        }
                        pc = await DAL.GetPluDetails(scanCode);
                    }
                    catch (DALTimeoutException exc)
                    {
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception exc)
                    {
                        // Log error to ensure app not blocked
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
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
                        int strength;
                        if (int.TryParse(SignalStrength, out strength) && strength >= Models.GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            } while (IsBusy);

            // The lock is taken again while the basket is updated and released at the end.
            IsBusy = true;

            // The basket is created on first use and kept across scans until lines are removed.
            if (CurrentTestLines == null)
            {
                CurrentTestLines = new List<DealTestLine>();
            }

            if (pc != null)
            {
                // A "NOT ON FILE" product is only described and is not added to the basket; a null
                // pc adds nothing.
                if (pc.Description.StartsWith("NOT ON FILE"))
                {
                    ProductDescription = pc.Description;
                }
                else
                {

                    // n is the starting quantity of a new line.
                    int n = 1;
                    bool q = false;

                    // Each line with the same PLU gets one more unit: scanning A, A, B yields A
                    // with quantity 2 and B with 1.
                    if (CurrentTestLines.Count > 0)
                    {
                        foreach (var dtline in CurrentTestLines)
                        {
                            if (dtline.TestPLUID == pc.PLUID)
                            {
                                dtline.Quantity = dtline.Quantity + 1;
                                q = true;
                            }
                        }
                    }

                    // Only a PLU not yet in the basket becomes a new line.
                    if (!q)
                    {
                        var dtestline = new DealTestLine(pc.PLUID, pc.Description, n);

                        CurrentTestLines.Add(dtestline);
                    }




                }
            }

            // A fresh BindingList is built even when nothing changed, so the screen refreshes
            // after each test scan.
            CurrentTestL = new BindingList<DealTestLine>(CurrentTestLines);

            ScanningStatus = !keyboardPLU ? "ScanningProcessed" : "ScanningProcessedK";

            // Here the scanner is re-armed only after the basket update, while processScanCode
            // re-arms before mapping.
            ReEnableScan();

            IsBusy = false;
        }

        /// <summary>
        /// Submits the selected deal and the test basket to the data layer and tells the user
        /// whether the deal triggered.
        /// </summary>
        public async Task processDealCheck()
        {

            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

            var DAL = Models.GlobalData.DAL;

            // The data layer answers "1" for triggered; any other text counts as not triggered.
            var strTriggered = "0";

            // The flag is reset before the busy check, so even a dropped call clears it.
            DealCheckSuccess = false;

            // Check if connection is busy. If busy method returns.
            if (IsBusy) { return; }

            // Set IsBusy to true to ensure only one scan processed at a time
            IsBusy = true;

            do
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();

                        // With no selected deal this line throws; the general catch logs it and
                        // the user then sees the not-triggered alert.
                        var DealDetails = new DealCheck(_selectedDealEntry.InternalPromotionId, _selectedDealEntry.Description, CurrentTestLines );
                    

                        strTriggered = await DAL.DealCheckProcess(DealDetails);

                        // The 1300 ms pause runs on every attempt before the answer is read, and
                        // it leaves the flag false.
                        await WaitAndExecute(1300, () => { DealCheckSuccess = false; });

                        // "1" sets DealCheckSuccess to true; "0" or "" leaves it false.
                        if (strTriggered == "1")
                        {
                            DealCheckSuccess = true;
                        }
                    }
                    catch (DALTimeoutException exc)
                    {
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception exc)
                    {
                        // Log error to ensure app not blocked
                        Services.DataLayer.WRCommunication.AnalyticsLogException(exc);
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
                        int strength;
                        if (int.TryParse(SignalStrength, out strength) && strength >= Models.GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            } while (IsBusy);

            if (DealCheckSuccess)
            {
                await ActionSheetDisplayer.DisplayAlert("Deal Triggered", "Triggered! Deal Met!", "OK");
            }
            else
            {
                await ActionSheetDisplayer.DisplayAlert("Deal Not Triggered", "Not Triggered! No Deal Met!", "OK");
            }

            // clearDataFields("") followed by clearAllFields resets the product fields; the basket
            // is kept for further tests.
            clearDataFields("");
            clearAllFields();

            IsBusy = false;
        }
        #endregion
    }
}
