/*
 * Drives the stock-take screens of a Xamarin.Forms handheld app: it loads open stock sheets and
 * their lines, looks up scanned or keyed product codes, checks them against the sheet's groups,
 * and saves counted units and outers through GlobalData.DAL. Codes arrive from the camera
 * (execScanAcquiredCommand, SetCameraBarcode), from the hardware scanner (StartScanning,
 * ReEnableScan) or from the keyboard (KeyedBarcodeCompleteCmd). They all pass through
 * processScanCode, which fills SelectedStockSheetLine via mapStockLineModelToViewModel;
 * LineSaveCmd then runs execStockCountRecord and updateStockSheet. IsBusy serves as both a
 * re-entry guard and the loop flag of the timeout-retry loops. The PageCommand and ScanningStatus
 * strings tell the view which step comes next.
 */
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;

using Xamarin.Forms;
using ZENVIVIO.RetailPDA.Services.DataLayer;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class StockSheetsViewModel : ViewModel
    {

        /// <summary>
        /// Reassigned from GlobalData.DAL by GetOpenSheets, GetCurrentSheetLines and
        /// CheckZReadDate; CheckAndForceReconnect reads this field rather than GlobalData.DAL, so
        /// one of those must have run first.
        /// </summary>
        IDataLayer DAL;
        /// <summary>
        /// Backing store for PageCommand. The values set in this class are "ADDEDSHEET", "SCANNEW",
        /// "SCANPAUSE", "EDITLINE", "SCANEDITDONE", "AddSheet" and "EditSheet"; comparisons use ==,
        /// so the casing must match exactly.
        /// </summary>
        private string pageCommand;

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Cleared by StockLineNewScanCmd when a new scan session starts.
        /// </summary>
        public bool IsStockSheetAddEnabled
        {
            get => _isStockSheetAddEnabled;
            set
            {
                _isStockSheetAddEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set false at the start of every GetOpenSheets call and true only when that call returns
        /// at least one sheet.
        /// </summary>
        public bool StockSheetListEditEnabled
        {
            get => _stockSheetListEditEnabled;
            set
            {
                _stockSheetListEditEnabled = value;
                OnPropertyChanged();
            }
        }


        public string PageCommand
    {
            get => pageCommand;
            set
            {
                pageCommand = value;
                OnPropertyChanged();
            }
        }

        public int promptCount = 13;

        /// <summary>
        /// Creates the collections that later methods fill with ReplaceRange or Insert, so those
        /// calls have an instance to work on. Setting ProductValidated here also builds
        /// PrintLabelCmd through its getter.
        /// </summary>
        public StockSheetsViewModel()
        {
            ProductDescription = string.Empty;
            OpenSheets = new ObservableRangeCollection<IStockSheet>();
            CurrentStockSheetLines = new ObservableRangeCollection<IStockSheetLine>();
            ScanQuantity = 0;
            RequiresQuantity = true;
            ProductValidated = false;
            GroupList = new ObservableRangeCollection<IGroupDepartmentEntry>();
            SelectedGroup = new ObservableRangeCollection<object>();
            StockSheetListEditEnabled = false;
            // The handler is bound to this collection instance only; AddStockSheetCmd attaches it
            // again whenever it replaces SelectedGroup.
            SelectedGroup.CollectionChanged += MyObjectsSelected_CollectionChanged;
        }

        private bool _isScanning;
        private bool _isStockSheetAddEnabled;
        private bool _stockSheetListEditEnabled;
        private string _pluid;
        private string _productDescription;
        private string _groupDescription;
        private string _supplierID;
        private DateTime? _lastSold;
        private decimal _retailPrice;
        private decimal _unitCost;
        private decimal _margin;
        private decimal _rrpMargin;
        private decimal _vatRate; 
        private decimal _unitsInOuter; 
        private decimal _unitsInStock; 
        private decimal _adjustedStock; 
        private decimal _rrp;
        private string _labelType; 
        private bool _dismissScanner;
        private bool _requiresQuantity;
        private double _scanQuantity;
        private int _prevScanQuantity;
        private decimal _units; 
        private decimal _outers; 
        /// <summary>
        /// UnitsPrevious and OutersPrevious hold the counts already on the sheet when a product is
        /// looked up; the ADD choice in execStockCountRecord adds the new entry to them.
        /// </summary>
        private decimal _unitsPrevious;  
        private decimal _outersPrevious; 
        private bool _alreadyScanned;
        /// <summary>
        /// The sheet that lookups, group checks, adds and updates all work against; GetOpenSheets,
        /// addStockSheet and GetCurrentSheetLines replace or update it.
        /// </summary>
        private IStockSheet _currentSheetRecord;
        private IReturn _currentReturnRecord;
        private string _addedSheetNote;
        private IStockSheetLine _selectedStockSheetLine;
        private bool _stockItemSaveSuccess;
        private bool _thisUnitOnly;
        private bool _enableSaveButton;
        private ObservableRangeCollection<IStockSheet> openSheets;
        private ObservableRangeCollection<IStockSheetLine> currentStockSheetLines;
        ObservableRangeCollection<IGroupDepartmentEntry> groupList;
        ObservableRangeCollection<ObservableGroupCollection<string, IGroupDepartmentEntry>> _groupedData;
        ObservableRangeCollection<Object> _selectedGroup;
        private ICommand printLabelCmd;
        private ObservableRangeCollection<ILabelType> _labelTypes;
        private ILabelType _selectedLabelType;
        private bool _labelPrintSuccess;
        private bool _printingRequested;
        private bool _productValidated;


        /// <summary>
        /// Does something only on devices with the hardware scanner. Any earlier listener is
        /// removed before it awaits one result, and the string is then handed to
        /// execScanAcquiredCommandDL. Being async void, callers such as updateStockSheet cannot
        /// await it.
        /// </summary>
        public async void StartScanning()
        {
            AlreadyScanned = false;
           
            if (GlobalData.usesDLScanner)
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
            }

        }

        /// <summary>
        /// Returns early right after StockSheetAddCmd, so a reload does not replace the
        /// CurrentSheetRecord that addStockSheet just set with the first sheet from the server
        /// list.
        /// </summary>
        public async Task GetOpenSheets()
        {
            if (PageCommand == "ADDEDSHEET")
            {
                return;
            }
            List<IStockSheet> stockSheets = new List<IStockSheet>();
            IsBusy = true;
         
            DAL = GlobalData.DAL;

            try
            {
                StockSheetListEditEnabled = false;
                // Notes are trimmed because addStockSheet stores a blank note as four spaces. A
                // sheet with a null Note throws here, and the catch leaves OpenSheets and
                // CurrentSheetRecord as they were.
                stockSheets = await DAL.GetStockSheetList(GlobalData.SITECODE);
                foreach (IStockSheet sheet in stockSheets)
                {
                    sheet.Note = sheet.Note.Trim();
                }
                //set the open sheets to be retrieved

                Device.BeginInvokeOnMainThread(() => { OpenSheets.ReplaceRange(stockSheets); });

                // The replacement is queued to the UI thread, so it can run after the selection
                // logic below.
                if (stockSheets != null)
                {
                    if (stockSheets.Count > 0)
                    {
                        StockSheetListEditEnabled = true;
                        // The current sheet is kept when its ID starts with "STK??"; otherwise the
                        // first returned sheet becomes current. For example, with no current sheet
                        // and three returned sheets, stockSheets[0] is selected.
                        if (CurrentSheetRecord == null || !CurrentSheetRecord.StockSheetID.StartsWith("STK??"))
                        {
                            CurrentSheetRecord = stockSheets[0];
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }

            // Runs after the catch, so the busy indicator clears whether or not the fetch
            // succeeded.
            IsBusy = false;
        }

        /// <summary>
        /// Passes the device's GlobalData.UNITID as the filter when thisUnitOnly is true, and the
        /// literal "ALL" otherwise.
        /// </summary>
        public async Task GetCurrentSheetLines(bool thisUnitOnly)
        {
            IStockSheet sheetForLine;
            List<StockSheetLine> lines = new List<StockSheetLine>();
            IsBusy = true;
            string all;
            if (thisUnitOnly)
            {
                all = GlobalData.UNITID;
            }
            else
            {
                all = "ALL";
            }

            DAL = GlobalData.DAL;

            try
            {
                sheetForLine = await DAL.GetStockSheetLines(CurrentSheetRecord, all);
                // The ID returned by the data layer is copied into the current sheet. Assigning
                // the property to itself raises PropertyChanged so bindings show the new ID.
                CurrentSheetRecord.StockSheetID = sheetForLine.StockSheetID;
                CurrentSheetRecord = CurrentSheetRecord;

                if (sheetForLine.Lines != null && sheetForLine.Lines.Count > 0)
                {
                    // Lines are reordered by RecordID, highest first. For example, RecordIDs 4, 9
                    // and 7 are shown as 9, 7, 4.
                    sheetForLine.Lines = new List<IStockSheetLine>(sheetForLine.Lines.OrderByDescending(i => i.RecordID));
                }
                

                if (sheetForLine.Lines == null || sheetForLine.Lines.Count == 0)
                {
                    // An empty or missing result replaces the whole collection object, which
                    // raises PropertyChanged. A non-empty result is copied into the existing
                    // collection on the UI thread below.
                    CurrentStockSheetLines = new ObservableRangeCollection<IStockSheetLine>();
                }

                if (sheetForLine.Lines != null)
                {
                    if (sheetForLine.Lines.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() => { CurrentStockSheetLines.ReplaceRange(sheetForLine.Lines); });

                    }
                }

            }
            catch (Exception ex)
            {
            }

            IsBusy = false;
        }

        /// <summary>
        /// Returns null without calling the data layer if another operation already holds IsBusy;
        /// AddStockSheetCmd clears IsBusy before calling this for that reason.
        /// </summary>
        public async Task<System.Collections.Generic.List<IGroupDepartmentEntry>> GetGroupList()
        {
            bool retry;
            Exception err = null;
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return null;
            }
            
            IsBusy = true;
            List<IGroupDepartmentEntry> groupList = new List<IGroupDepartmentEntry>();
            // IsBusy is also the loop condition. Only a DALTimeoutException sets retry and keeps
            // the loop running. Any other exception is logged and ends the loop with the empty
            // list, and the method then returns just the "ALL" entry.
            while (IsBusy)
            {
                retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        groupList = await DAL.GetGroupList();
                    }
                    catch (DALTimeoutException exception)
                    {
                        err = exception;
                        WRCommunication.AnalyticsLogException(err);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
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
                        // Before retrying, the Wi-Fi strength string is parsed. If it is a number
                        // at or above GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION, a forced
                        // reconnect is attempted; otherwise, including when the text is not
                        // numeric, the strength is shown and the loop retries anyway.
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        if (int.TryParse(SignalStrength, out int strengthVal) && strengthVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                        else
                        {
                            await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                        }
                    }
                }
            }

            // Groups are sorted by GroupCode, then a synthetic entry built from "ALL" and "ALL
            // GROUPS" is placed first. AddStockSheetCmd looks this entry up by GroupCode "ALL",
            // and processScanCode treats a sheet group "ALL" as matching every product.
            List<IGroupDepartmentEntry> groupedByCodeList = groupList.OrderBy(i => i.GroupCode).ToList();
            GroupList.ReplaceRange(groupedByCodeList);
            GroupDeparmentEntry line = new GroupDeparmentEntry("", "", "ALL", "ALL GROUPS");
            GroupList.Insert(0, line);

            // ToList returns a new List, so callers can filter it without changing the bound
            // GroupList.
            return GroupList.ToList();
        }


        #region Not Organised
        /// <summary>
        /// Set true by mapStockLineModelToViewModel when the looked-up line already has a count;
        /// execStockCountRecord then asks whether to REPLACE or ADD.
        /// </summary>
        public bool AlreadyScanned
        {
            get => _alreadyScanned;
            set
            {
                _alreadyScanned = value;
                OnPropertyChanged();
            }
        }
        public string PLUID
        {
            get => _pluid; 
            set
            {
                _pluid = value;
                OnPropertyChanged();
            }
        }
        public string ProductDescription
        {
            get => _productDescription;
            set
            {
                _productDescription = value;
                OnPropertyChanged();
            }
        }
        public string GroupDescription 
        {
            get => _groupDescription;
            set
            {
                _groupDescription = value;
                OnPropertyChanged();
            }
        }
        public string SupplierID
        {
            get => _supplierID;
            set
            {
                _supplierID = value;
                OnPropertyChanged();
            }
        }       
        public DateTime? LastSold
        {
            get => _lastSold;
            set
            {
                _lastSold = value;
                OnPropertyChanged();
            }
        }
        public decimal RetailPrice
        {
            get => _retailPrice;
            set
            {
                _retailPrice = value;
                OnPropertyChanged();
            }
        }
        public decimal Cost
        {
            get => _unitCost;
            set
            {
                _unitCost = value;
                OnPropertyChanged();
            }
        }
        public decimal Margin
        {
            get => _margin;
            set
            {
                _margin = value;
                OnPropertyChanged();
            }
        }
        public decimal RRPMargin
        {
            get => _rrpMargin;
            set
            {
                _rrpMargin = value;
                OnPropertyChanged();
            }
        }
        public decimal VATRate
        {
            get => _vatRate;
            set
            {
                _vatRate = value;
                OnPropertyChanged();
            }
        }
        public decimal UnitsInOuter
        {
            get => _unitsInOuter;
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged();
            }
        }
        public decimal UnitsInStock
        {
            get => _unitsInStock;
            set
            {
                _unitsInStock = value;
                OnPropertyChanged();
            }
        }
        public decimal AdjustedStock
        {
            get => _adjustedStock;
            set
            {
                _adjustedStock = value;
                OnPropertyChanged();
            }
        }
        public decimal RRP
        {
            get => _rrp;
            set
            {
                _rrp = value;
                OnPropertyChanged();
            }
        }
        public string LabelType
        {
            get => _labelType;
            set
            {
                _labelType = value;
                OnPropertyChanged();
            }
        }
        public bool DismissScanner 
        { 
            get => _dismissScanner;
            set
            {
                _dismissScanner = value;
                OnPropertyChanged();
            }
        }
        public bool RequiresQuantity
        {
            get => _requiresQuantity;
            set
            {
                _requiresQuantity = value;
                OnPropertyChanged();
            }
        }
        public double ScanQuantity
        {
            get => _scanQuantity;
            set
            {
                _scanQuantity = value;
                OnPropertyChanged();
            }
        }
        public int PrevScanQuantity
        {
            get => _prevScanQuantity;
            set
            {
                _prevScanQuantity = value;
                OnPropertyChanged();
            }
        }
        public decimal Units
        {
            get => _units;
            set
            {
                _units = value;
                OnPropertyChanged();
            }
        }
        public decimal Outers
        {
            get => _outers;
            set
            {
                _outers = value;
                OnPropertyChanged();
            }
        }
        public decimal UnitsPrevious
        {
            get => _unitsPrevious;
            set
            {
                _unitsPrevious = value;
                OnPropertyChanged();
            }
        }
        public decimal OutersPrevious
        {
            get => _outersPrevious;
            set
            {
                _outersPrevious = value;
                OnPropertyChanged();
            }
        }
        public IStockSheet CurrentSheetRecord
        {
            get => _currentSheetRecord;
            set
            {
                _currentSheetRecord = value;
                OnPropertyChanged();
            }
        }
        public IReturn CurrentReturnRecord
        {
            get => _currentReturnRecord;
            set
            {
                _currentReturnRecord = value;
                OnPropertyChanged();
            }
        }
        public string AddedSheetNote
        {
            get => _addedSheetNote;
            set
            {
                _addedSheetNote = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// SetIsSelectedFlags runs before the notification, so the lines' IsSelected flags are
        /// already updated when the view reacts.
        /// </summary>
        public IStockSheetLine SelectedStockSheetLine
        {
            get => _selectedStockSheetLine;
            set
            {
                _selectedStockSheetLine = value;
                SetIsSelectedFlags();
                OnPropertyChanged();
            }
        }
        public bool StockItemSaveSuccess
        {
            get => _stockItemSaveSuccess;
            set
            {
                _stockItemSaveSuccess = value;
                OnPropertyChanged();
            }
        }
        public bool ThisUnitOnly
        {
            get => _thisUnitOnly;
            set
            {
                _thisUnitOnly = value;
                OnPropertyChanged();
            }
        }
        public bool EnableSaveButton
        {
            get => _enableSaveButton;
            set
            {
                _enableSaveButton = value;
                OnPropertyChanged();
            }
        }
        public ObservableRangeCollection<IStockSheet> OpenSheets
        {
            get => openSheets;
            set
            {
                openSheets = value;
                OnPropertyChanged();
            }
        }
        public ObservableRangeCollection<IStockSheetLine> CurrentStockSheetLines
        {
            get => currentStockSheetLines;
            set
            {
               
                currentStockSheetLines = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Matches on RecordID, so every line sharing the selected RecordID is flagged. A null
        /// selection clears every flag.
        /// </summary>
        public void SetIsSelectedFlags()
        {
            foreach (IStockSheetLine line in CurrentStockSheetLines)
            {
                if (SelectedStockSheetLine != null && SelectedStockSheetLine.RecordID == line.RecordID)
                {
                    line.IsSelected = true;
                }
                else
                {
                    line.IsSelected = false;
                }
            }
        }
        public ObservableRangeCollection<IGroupDepartmentEntry> GroupList
        {
            get => groupList;
            set
            {
                groupList = value;
                OnPropertyChanged();
            }
        }
        public ObservableRangeCollection<ObservableGroupCollection<string, IGroupDepartmentEntry>> GroupedData
        {
            get => _groupedData;
            set
            {
                _groupedData = value;
                OnPropertyChanged();
            }
        }
        public ObservableRangeCollection<Object> SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                _selectedGroup = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Built on first access. Its can-execute reads ProductValidated, and the ProductValidated
        /// setter calls ChangeCanExecute, which keeps the print button in step with product
        /// validation. The cast there works because this getter creates a Command.
        /// </summary>
        public ICommand PrintLabelCmd
        {
            get
            {
                return printLabelCmd ?? (printLabelCmd = new Command(obj => execPrintLabel(obj), obj => CanExecutePrintCommand()));
            }
        }
        public bool LabelPrintSuccess
        {
            get => _labelPrintSuccess;
            set
            {
                _labelPrintSuccess = value;
                OnPropertyChanged();
            }
        }
        public bool PrintingRequested 
        { 
            get =>_printingRequested;
            set
            {
                _printingRequested = value;
                OnPropertyChanged();
            }
        }
        public bool ProductValidated
        {
            get => _productValidated;
            set
            { 
                _productValidated = value;
                OnPropertyChanged();
                ((Command)PrintLabelCmd).ChangeCanExecute();
            }
        }
        public ObservableRangeCollection<ILabelType> LabelTypes
        {
            get => _labelTypes;
            set
            {
                _labelTypes = value;
                OnPropertyChanged();
            }
        }
        public ILabelType SelectedLabelType
        {
            get => _selectedLabelType;
            set
            {
                _selectedLabelType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Resets the product detail fields to neutral values, but sets PLUID to the code passed
        /// in. The DL scan path passes the raw scan here, and the not-found paths pass "". It also
        /// disables printing and the save button and clears AlreadyScanned.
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
            ScanQuantity = 0;
            LastSold = null;
            Units = 0.0M;
            Outers = 0.0M;
            OutersPrevious = 0.0M;
            UnitsPrevious = 0.0M;
            AlreadyScanned = false;
            ProductValidated = false;
            EnableSaveButton = false;
        }

        /// <summary>
        /// Blanks the selected line's fields in place rather than replacing the object, so other
        /// references to it see the cleared values. Does nothing when no line is selected.
        /// </summary>
        public void clearStockSheetPLUDetailFields()
        {
            if (SelectedStockSheetLine != null)
            {
                SelectedStockSheetLine.PLUID = "";
                SelectedStockSheetLine.PLUDescription = "";
                SelectedStockSheetLine.GroupName = "";
                SelectedStockSheetLine.BinLocationID = "";
                SelectedStockSheetLine.PLUOuterSizeID = "";
                SelectedStockSheetLine.Units = 0.0M;
                SelectedStockSheetLine.Outers = 0.0M;
                SelectedStockSheetLine.SellPrice = 0.0M;
                SelectedStockSheetLine.RRP = 0M;

            }
        }
        #endregion


        #region ScanningForPLU, Functions

        /// <summary>
        /// Handles the camera path with a ZXing result. Unlike the hardware-scanner path it does
        /// not clear the data fields first, and it sets ScanningStatus to "ScanningComplete", which
        /// ReEnableScan does not re-arm on.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            ZXing.Result result = obj as ZXing.Result;
            ScanningStatus = "ScanningComplete";

            //Barcode or PLUNumber

            if (!string.IsNullOrEmpty(result.Text))
            {
                string scannedCode = result.Text;
                //Bit weird, but parts of the clothing industry use these barcodes, now the processscancode is simply a sku lookup
                if (scannedCode.Length >= 20 && scannedCode.StartsWith("94"))
                {
                    //Extracts the underlying sku 
                    scannedCode = scannedCode.Substring(7, 13);
                }
                await processScanCode(scannedCode);
                CanExecuteMyCommand();
            }

           
        }
        /// <summary>
        /// Handles hardware-scanner and SetCameraBarcode results. It sets "ScanningCompleteDL",
        /// which is the status ReEnableScan checks before re-arming, and it clears fields using the
        /// raw scan as PLUID before any trimming.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string result = obj as string;
            ScanningStatus = "ScanningCompleteDL";

            //Barcode or PLUNumber

            if (!string.IsNullOrEmpty(result))
            {
                clearDataFields(result);
                string scannedCode = result;
                //Bit weird, but parts of the clothing industry use these barcodes, now the processscancode is simply a sku lookup
                if (scannedCode.Length >= 20 && scannedCode.StartsWith("94"))
                {
                    //Extracts the underlying sku 
                    scannedCode = scannedCode.Substring(7, 13);
                }
                await processScanCode(scannedCode);
                CanExecuteMyCommand();
            }

        }

        /// <summary>
        /// Variant for keyed input. Here only codes of exactly 20 characters are trimmed, so a
        /// 21-character code starting "94" goes to the lookup unchanged. It also passes keyboardPLU
        /// so processScanCode sets the keyed status.
        /// </summary>
        private async void execScanAcquiredCommandDLKey(object obj)
        {
            string result = obj as string;

            //Barcode or PLUNumber

            if (!string.IsNullOrEmpty(result))
            {
                clearDataFields(result);
                string scannedCode = result;
                //Bit weird, but parts of the clothing industry use these barcodes, now the processscancode is simply a sku lookup
                if (scannedCode.Length == 20 && scannedCode.StartsWith("94"))
                {
                    //Extracts the underlying sku 
                    scannedCode = scannedCode.Substring(7, 13);
                }
                await processScanCode(scannedCode, true);
            }

        }

        /// <summary>
        /// Re-arms only while the status is still "ScanningCompleteDL". The status changes to
        /// "ScanningReenabled" before awaiting, so a second call made while the first is waiting
        /// does nothing. processScanCode depends on this, because it can call here twice for one
        /// scan.
        /// </summary>
        private async void ReEnableScan()
        {
            if (GlobalData.usesDLScanner && ScanningStatus == "ScanningCompleteDL")
            {
                ScanningStatus = "ScanningReenabled";
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());

            }



        }

        public void RemoveScanListener()
        {
            DependencyService.Get<IBarcodeStringResult>().RemoveListener();
        }

        /// <summary>
        /// A new instance is created instead of clearing the old one, so PropertyChanged makes the
        /// view rebind.
        /// </summary>
        public void clearStockSheetLines()
        {
            CurrentStockSheetLines = new ObservableRangeCollection<IStockSheetLine>();
        }

        /// <summary>
        /// Copies the looked-up product into the form. ProductValidated is false only when PLUID is
        /// non-blank and the description starts with "NOT ON FILE". For a blank PLUID the first
        /// test fails, so ProductValidated becomes true.
        /// </summary>
        private void mapStockLineModelToViewModel(IStockSheetLine line)
        {
      
            ProductDescription = line.PLUDescription;     
            PLUID = line.PLUID;
            Outers = 0.0M;
            Units = 0.0M;
            if ((PLUID.Trim().Length) > 0 && ProductDescription.StartsWith("NOT ON FILE"))
            {
                ProductValidated = false;
            }
            else
            {
                ProductValidated = true;
            }
            // Existing counts are saved for the ADD option and UnitsPrevious is rounded to two
            // places with the default rounding. For example, 3.456 becomes 3.46, and the midpoint
            // case 2.345 becomes 2.34 under banker's rounding. AlreadyScanned is only ever set
            // here, never cleared; clearDataFields clears it.
            if (line.Outers > 0 || line.Units > 0)
            {
                OutersPrevious = line.Outers;
                UnitsPrevious = line.Units;
                UnitsPrevious = Math.Round(UnitsPrevious, 2);
                AlreadyScanned = true;
            }

            // A new line object is built instead of keeping the lookup result, so edits in the
            // form do not touch sheetLine. The two 0.0M arguments replace the looked-up values in
            // those constructor positions, so the entry starts from zero.
            SelectedStockSheetLine = new StockSheetLine(
                line.StockSheetID,
                line.RecordID,
                line.UnitID,
                line.UserID,
                line.PLUID,
                line.PLUDescription,
                line.PLUBarcode,
                line.BinLocationID,
                line.PLUOuterSizeID,
                0.0M,
                0.0M,
                line.OuterCost,
                line.IsPartial,
                line.LocStockUnits,
                line.GroupID,
                line.GroupName,
                line.DepartmentID,
                line.DepartmentName,
                line.InsertDate,
                line.UpdateDate,
                line.TimeOfCount,
                line.StockAtTimeOfCount,
                line.SellPrice,
                line.PLUTypeID,
                line.RRP
                );
        }

        /// <summary>
        /// ProductValidated is cleared first, so printing is disabled even when the busy guard
        /// below returns without looking anything up.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU=false)
        {
            bool retry;
            Exception err = null;
            IDataLayer DAL = GlobalData.DAL;
            ProductValidated = false; 
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            IStockSheetLine sheetLine = null;
            // Same timeout-retry loop as GetGroupList: only a DALTimeoutException repeats the
            // lookup, and any other exception leaves sheetLine null, which is then reported as not
            // found.
            while (IsBusy)
            {
                retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        sheetLine = await DAL.GetStockSheetPLU(CurrentSheetRecord, scanCode);
                    }
                    catch (DALTimeoutException exception)
                    {
                        err = exception;
                        WRCommunication.AnalyticsLogException(err);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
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
                        if (Int32.TryParse(SignalStrength, out int strengthVal) && strengthVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                        else
                        {
                            await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                        }
                    }
                }
            }

            IsBusy = false;

            // The scanner is re-armed right after the lookup, before any of the alerts below, so a
            // hardware scan can arrive while an alert is still open.
            ReEnableScan();

            // A null result, an empty description, or one starting "NOT ON FILE" all count as not
            // found.
            if (sheetLine == null || sheetLine.PLUDescription.Length == 0 || sheetLine.PLUDescription.StartsWith("NOT ON FILE"))
            {
                await ActionSheetDisplayer.DisplayAlert("Product Not Found", "Please check with administrator as product doesn't exist in WinRetail", "OK");
                // The selected line's fields are blanked in place. Assigning the same reference
                // back re-runs SetIsSelectedFlags and raises PropertyChanged so the view shows the
                // blanked values.
                IStockSheetLine tempLine = SelectedStockSheetLine;
                clearDataFields("");
                clearStockSheetPLUDetailFields();

                SelectedStockSheetLine = tempLine;

                return;
            }
            mapStockLineModelToViewModel(sheetLine);

            // The product is mapped into the form first and then cleared if the stock take
            // excludes it. The second ReEnableScan here does nothing when the earlier call already
            // set "ScanningReenabled".
            if (sheetLine != null && sheetLine.IncludeInStockTake == 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Not In StockTake", "Product Not Included In StockTake", "OK");
                clearDataFields("");
                clearStockSheetPLUDetailFields();
                ReEnableScan();
                return;
            }
   
            // The group check runs only when the sheet has groups. A product passes when its
            // trimmed GroupID equals any entry's trimmed GroupCode, or when any entry's code is
            // "ALL". Every entry is cast to the concrete GroupDeparmentEntry type.
            if (CurrentSheetRecord?.Groups?.Count > 0)
            {
                bool groupCodeFound = false;
                string groupList = "";
                for (int i = 0; i < CurrentSheetRecord.Groups.Count; i++)
                {
                    IGroupDepartmentEntry entry = (GroupDeparmentEntry)CurrentSheetRecord.Groups[i];

                    if (sheetLine.GroupID.Trim() == entry.GroupCode.Trim() || entry.GroupCode.Trim() == "ALL")
                    {
                        groupCodeFound = true;
                        break;
                    }
                    else
                    {
                        // Names of the groups checked before a match are collected for the
                        // message. On failure that is every group; for example, "Dairy, Bakery, "
                        // has its final two characters cut to give "Dairy, Bakery".
                        groupList = groupList + entry.GroupName.Trim() + ", ";
                    }
                }
                if (!groupCodeFound)
                {
                    await ActionSheetDisplayer.DisplayAlert("Product not in Stocksheet Group", "PLU " + sheetLine.PLUID + " not in selected groups (" + groupList.Substring(0, groupList.Length - 2) + ") for this stock sheet.", "OK");
                    clearStockSheetPLUDetailFields();
                    // The selected line's fields are cleared in place and remapped into the form,
                    // which blanks PLUID and the description and zeroes the entry counts.
                    mapStockLineModelToViewModel(SelectedStockSheetLine);
                    return;
                }
                // The status records whether the code was keyed ("ScanningProcessedK") or scanned
                // ("ScanningProcessed").
                if (!keyboardPLU)
                {
                    ScanningStatus = "ScanningProcessed";
                }
                else
                {
                    ScanningStatus = "ScanningProcessedK";
                }
            }
            else
            {
                if (!keyboardPLU)
                {
                    ScanningStatus = "ScanningProcessed";
                }
                else
                {
                    ScanningStatus = "ScanningProcessedK";
                }
            }
            
        }

        /// <summary>
        /// Returns without doing anything while another operation holds IsBusy. A null note becomes
        /// four spaces; GetOpenSheets trims notes when it reloads.
        /// </summary>
        public async Task addStockSheet(string note)
        {
            bool retry;
            Exception err = null;
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            if (note == null)
            {
                note = "    ";
            }
            IStockSheet returnedSheet = null;
            while (IsBusy)
            {
                retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        // The selected groups are copied onto the returned sheet so that
                        // processScanCode can check group membership without a reload. Items that
                        // are not IGroupDepartmentEntry are added as null. If the data layer
                        // returns null, the Groups assignment throws, the generic catch logs it,
                        // and the method returns below.
                        returnedSheet = await DAL.StockSheetAdd(note, SelectedGroup);
                        returnedSheet.Groups = new List<IGroupDepartmentEntry>();
                        foreach (var grp in SelectedGroup)
                        {
                            returnedSheet.Groups.Add((grp as IGroupDepartmentEntry));
                        }
                    }
                    catch (DALTimeoutException exception)
                    {
                        err = exception;
                        WRCommunication.AnalyticsLogException(err);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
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
                        if (Int32.TryParse(SignalStrength, out int strengthVal) && strengthVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                        else
                        {
                            await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                        }
                    }
                }
            }
            if (returnedSheet == null)
            {
                return;
            }
            // The new sheet becomes current with no lines, the bound line list is emptied in
            // place, and the note entry is reset.
            CurrentSheetRecord = returnedSheet;
            returnedSheet.Lines = new List<IStockSheetLine>();
            CurrentStockSheetLines.ReplaceRange(returnedSheet.Lines);
            AddedSheetNote = "";
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action. The saved and printed
        /// flags use it to stay visible for 1300 ms.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }

        /// <summary>
        /// Unlike the other data-layer methods there is no busy guard here; IsBusy is set
        /// unconditionally, both as the busy indicator and as the retry-loop flag. "SCANNEW"
        /// becomes "SCANPAUSE" so that scanning restarts after a successful save.
        /// </summary>
        public async Task updateStockSheet()
        {
            bool retry;
            Exception err = null;
            IDataLayer DAL = GlobalData.DAL;
            IsBusy = true;
            string username = GlobalData.USERNAME;
            string userid = GlobalData.USERID ;
            if (PageCommand == "SCANNEW")
            {
                PageCommand = "SCANPAUSE";
            }


            IStockSheet returnedSheet = null;
            while (IsBusy)
            {
                retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        // Sends a sheet holding one line: header fields copied from
                        // CurrentSheetRecord with IsAuthorised and IsPartial false and LineCount
                        // 1, plus a line with bin "BLOC1", the device user and unit, and the PLU,
                        // RecordID, counts and RRP of SelectedStockSheetLine.
                        IStockSheet sheet = new StockSheet(CurrentSheetRecord.Note);
                        sheet.StockSheetID = CurrentSheetRecord.StockSheetID;
                        sheet.IsAuthorised = false;
                        sheet.IsPartial = false;
                        sheet.LineCount = 1;
                        sheet.LocationID = CurrentSheetRecord.LocationID;
                        sheet.SiteID = CurrentSheetRecord.SiteID;
                        sheet.StockSheetDate = CurrentSheetRecord.StockSheetDate;
                        sheet.HOSynched = CurrentSheetRecord.HOSynched;
                        sheet.AuthorisedDate = CurrentSheetRecord.AuthorisedDate;
                        sheet.Lines = new List<IStockSheetLine>();

                        IStockSheetLine line = new StockSheetLine(CurrentSheetRecord.StockSheetID);
                        line.BinLocationID = "BLOC1";
                        line.UserID = GlobalData.USERID;
                        line.UnitID = GlobalData.UNITID;
                        line.Username = "";
                        line.PLUBarcode = SelectedStockSheetLine.PLUBarcode;
                        line.PLUID = SelectedStockSheetLine.PLUID;
                        line.PLUOuterSizeID = SelectedStockSheetLine.PLUOuterSizeID;
                        line.RecordID = SelectedStockSheetLine.RecordID;
                        line.Units = SelectedStockSheetLine.Units;
                        line.Outers = SelectedStockSheetLine.Outers;
                        line.RRP = SelectedStockSheetLine.RRP;
                        sheet.Lines.Add(line);
                        returnedSheet = await DAL.StockSheetUpdate(sheet);
                    }
                    catch (DALTimeoutException exception)
                    {
                        err = exception;
                        WRCommunication.AnalyticsLogException(err);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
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
                        if (Int32.TryParse(SignalStrength, out int strengthVal) && strengthVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                        else
                        {
                            await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                        }
                    }
                }
            }

            // On failure the method ends here, so a page that was in "SCANNEW" stays in
            // "SCANPAUSE" and scanning is not restarted.
            if (returnedSheet == null)
            {
                IsBusy = false;
                return;
            }

            // IsBusy is raised again while the success flag shows for 1300 ms.
            IsBusy = true;

            // The RecordID from the first line of the response is copied back to the selected
            // line.
            SelectedStockSheetLine.RecordID = returnedSheet.Lines[0].RecordID;
            StockItemSaveSuccess = true;
            await WaitAndExecute(1300, () => {
                StockItemSaveSuccess = false;
            });
            // After an edit the page moves to "SCANEDITDONE". In scan mode the hardware scanner is
            // re-armed without awaiting, and PageCommand stays "SCANPAUSE".
            if (PageCommand == "EDITLINE")
            {
                PageCommand = "SCANEDITDONE";
            }
            else if (PageCommand == "SCANPAUSE")
            {
                StartScanning();
            }


            IsBusy = false;

        }

        #region Commands
        ICommand selectedSheetCmd;
        public ICommand SelectedSheetCmd
        {
            get
            {
                return selectedSheetCmd ?? (selectedSheetCmd = new Command(() => {
                }));
            }
        }
        ICommand scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                // Sets the status to "Scanning"; the result of CanExecuteMyCommand is not used.
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    ScanningStatus = "Scanning";
                    CanExecuteMyCommand();
                }));
            }
        }
        /// <summary>
        /// Every change to SelectedGroup re-evaluates StockSheetAddCmd, so Add is enabled only
        /// while at least one group is selected.
        /// </summary>
        private void MyObjectsSelected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ((Command)StockSheetAddCmd).ChangeCanExecute();
        }
        ICommand addStockSheetCmd;
        public ICommand AddStockSheetCmd
        {
            get
            {
                // IsBusy is cleared before GetGroupList, because that method returns null while
                // busy. Continuing depends on CheckZReadDate returning true.
                return addStockSheetCmd ?? (addStockSheetCmd = new Command(async () => {
                    IsBusy = true;

                    if (await CheckZReadDate())
                    {
                        IsBusy = false;
                        List<IGroupDepartmentEntry> groupList = await GetGroupList();
                        // Picks the synthetic "ALL" entry that GetGroupList inserts;
                        // FirstOrDefault yields null if it is absent.
                        List<IGroupDepartmentEntry> selectedGroup = new List<IGroupDepartmentEntry>
                    {
                         groupList.Where(g => g.GroupCode == "ALL").FirstOrDefault(),
                    };
                        if(!GlobalData.GROUP_SELECTION_DEFAULT_DISABLE)
                        {
                            SelectedGroup.ReplaceRange(selectedGroup);
                        }
                      
                        // Replacing the collection raises PropertyChanged for SelectedGroup. The
                        // handler is attached again because the one from the constructor stays on
                        // the previous instance.
                        SelectedGroup = new ObservableRangeCollection<Object>();
                        SelectedGroup.CollectionChanged += MyObjectsSelected_CollectionChanged;

                        PageCommand = "AddSheet";
                       
                    }
                    IsBusy = false;
                }));
            }
        }
        ICommand editStockSheetCmd;
        public ICommand EditStockSheetCmd
        {
            get
            {
                // Same end-of-day gate as AddStockSheetCmd, then the page moves to "EditSheet".
                return editStockSheetCmd ?? (editStockSheetCmd = new Command(async () => {
                    IsBusy = true;

                    if (await CheckZReadDate())
                    {
                        IsBusy = false;

                      
                        PageCommand = "EditSheet";
                    }
                        IsBusy = false;
                }));
            }
        }
        ICommand stockLineNewScanCmd;
        public ICommand StockLineNewScanCmd
        {
            get
            {
                // Starts a scan session; updateStockSheet turns "SCANNEW" into "SCANPAUSE" and
                // restarts scanning after each successful save.
                return stockLineNewScanCmd ?? (stockLineNewScanCmd = new Command(() => {
                    IsStockSheetAddEnabled = false;
                    PageCommand = "SCANNEW";
                }));
            }
        }
        ICommand stockLineEditCmd;
        public ICommand StockLineEditCmd
        {
            get
            {
                // After a successful save, updateStockSheet changes "EDITLINE" to "SCANEDITDONE".
                return stockLineEditCmd ?? (stockLineEditCmd = new Command(() => {
                    PageCommand = "EDITLINE";
                }));
            }
        }
        ICommand stockSheetAddCmd;
        public ICommand StockSheetAddCmd
        {
            get
            {
                // "ADDEDSHEET" is set even when addStockSheet returned early, and it makes the
                // next GetOpenSheets skip its reload.
                return stockSheetAddCmd ?? (stockSheetAddCmd = new Command(async () => {
                    await addStockSheet(AddedSheetNote);
                    PageCommand = "ADDEDSHEET";

                }, () => { return canExecuteAddStockSheetCommand(); }));
            }
        }

        /// <summary>
        /// True only when ScanningStatus is exactly "SCANNING"; the comparison is case-sensitive.
        /// </summary>
        private bool CanExecuteMyCommand()
        {
            if (ScanningStatus == "SCANNING")
            {
                return true;
            }
            return false;
        }

        public bool canExecuteEditCommand()
        {
            return OpenSheets.Count > 0;
        }

        /// <summary>
        /// With a null SelectedGroup the lifted comparison null &gt; 0 is false, so Add stays
        /// disabled.
        /// </summary>
        public bool canExecuteAddStockSheetCommand()
        {
            return SelectedGroup?.Count > 0;
        }
        private bool CanExecutePrintCommand()
        {
            return ProductValidated;
        }
        ICommand lineSaveCmd;
        public ICommand LineSaveCmd
        {
            get
            {
                // The save button is disabled before the save starts. execStockCountRecord turns
                // it back on only when the user cancels the REPLACE/ADD choice.
                return lineSaveCmd ?? (lineSaveCmd = new Command(async () => {
                    IsBusy = true;
                    EnableSaveButton = false;
                    await execStockCountRecord();
                    IsBusy = false;

                }));
            }
        }

        ICommand keyedBarcodeCompleteCmd;
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                // Only codes of exactly 20 characters starting "94" are trimmed. The status ends
                // as "ScanningProcessedK" even when processScanCode returned early because of the
                // busy guard or a rejected product.
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async (object param) => {


                    string result = param as string;
                    string scannedCode = result;
                    if (scannedCode.Length == 20 && scannedCode.StartsWith("94"))
                    {
                        scannedCode = scannedCode.Substring(7, 13);
                    }
                    await processScanCode(scannedCode, true);

                    ScanningStatus = "ScanningProcessedK";
                }));
            }
        }

        ICommand camScanCmd;
        public ICommand CamScanCmd
        {
            get
            {
                // The camera is enabled only on devices without the hardware scanner.
                return camScanCmd ?? (camScanCmd = new Command(async () => {
                    if (!GlobalData.usesDLScanner)
                    {
                        CameraScanner = "enableCamera";
                    }
                }));
            }
        }






        /// <summary>
        /// Camera codes go through the hardware-scanner handler, so fields are cleared and the
        /// status becomes "ScanningCompleteDL". ReEnableScan still re-arms only when
        /// GlobalData.usesDLScanner is true.
        /// </summary>
        public override async Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;
            execScanAcquiredCommandDL(code);
        }

        #endregion

        /// <summary>
        /// When GlobalData.HH_Outers_Units_Prompt is set and either count exceeds
        /// GlobalData.HH_PROMPTUNITS_OUTERSCOUNT, the user must confirm, with outers checked before
        /// units. For example, with a limit of 50 and Outers of 60 the message reads "over 60". Any
        /// answer other than "Yes", including a dismissed sheet, ends silently with the save button
        /// still off.
        /// </summary>
        private async Task execStockCountRecord()
        {
            string prompt = "";
            if(GlobalData.HH_Outers_Units_Prompt)
            {
                if(SelectedStockSheetLine.Outers> GlobalData.HH_PROMPTUNITS_OUTERSCOUNT || SelectedStockSheetLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    if(SelectedStockSheetLine.Outers> GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                    {
                        prompt = await ActionSheetDisplayer.DisplayActionSheet($"You entered a qty of over {SelectedStockSheetLine.Outers}, are you sure you wish to proceed?", null, null,"Yes","No");

                    }
                    else if (SelectedStockSheetLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                    {
                        prompt = await ActionSheetDisplayer.DisplayActionSheet($"You entered a qty of over {SelectedStockSheetLine.Units}, are you sure you wish to proceed?", null, null,"Yes","No");

                    }
                }
                else
                {
                    prompt = "Yes";
                }
            }
            else
            {
                prompt = "Yes";
            }


            if(prompt=="Yes")
            {
                // The scanner listener is removed so no scan arrives while the choice is open.
                // Cancel or a dismissed sheet restores the save button. ADD sums with the earlier
                // counts (2 previous units plus 3 entered saves 5), while REPLACE keeps the
                // entered values.
                if (AlreadyScanned)
                {
                    RemoveScanListener();
                    String input = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action", "Cancel", null, "REPLACE", "ADD");

                    if (input == "Cancel" || input == null)
                    {
                        EnableSaveButton = true;
                        return;
                    }
                    if (input == "ADD")
                    {
                        SelectedStockSheetLine.Units = UnitsPrevious + SelectedStockSheetLine.Units;
                        SelectedStockSheetLine.Outers = OutersPrevious + SelectedStockSheetLine.Outers;
                    }

                    // Every line of the current sheet with the same PLUID gets the new counts.
                    foreach (IStockSheetLine matchedLine in CurrentSheetRecord.Lines)
                    {
                        if (matchedLine.PLUID.Equals(SelectedStockSheetLine.PLUID))
                        {
                            matchedLine.Units = SelectedStockSheetLine.Units;
                            matchedLine.Outers = SelectedStockSheetLine.Outers;

                        }
                    }

                }
                else if (SelectedStockSheetLine != null)
                {
                    SelectedStockSheetLine.UserID = GlobalData.USERID;
                    SelectedStockSheetLine.UnitID = GlobalData.UNITID;
                    SelectedStockSheetLine.Username = "";
                    CurrentSheetRecord.Lines.Add(SelectedStockSheetLine);
                }
                else
                {
                    return;
                }
                // AlreadyScanned is cleared here, before the checks below.
                AlreadyScanned = false;

                if (ProductDescription != null && ProductDescription.StartsWith("NOT ON FILE"))
                {
                    await ActionSheetDisplayer.DisplayAlert("Cannot Save", "You cannot save sheet details unless you have scanned or entered a Barcode or Main code", "OK");
                    return;
                }

                // Saving requires the trimmed barcode to equal the PLUID. For example, a barcode "
                // 123 " with PLUID "123" passes, but any barcode different from its PLUID is
                // rejected.
                if(SelectedStockSheetLine.PLUBarcode.Trim() != SelectedStockSheetLine.PLUID.ToString())
                {
                    await ActionSheetDisplayer.DisplayAlert("Cannot Save", "You cannot save sheet details unless you have scanned or entered a valid barcode or Main code", "OK");
                    return;
                }

                await updateStockSheet();

                // After the save, a fresh empty line for the same sheet replaces the selection,
                // which clears the entry form.
                SelectedStockSheetLine = new StockSheetLine(CurrentSheetRecord.StockSheetID);

            }
            
        }

        /// <summary>
        /// A fetch failure is logged and treated like an empty result, which triggers the warning.
        /// A date that does not match "dd/MM/yyyy HH:mm:ss" parses to DateTime.MinValue, which also
        /// triggers it. Otherwise the warning shows only when the last Z-read is more than 24 hours
        /// before now. Only a "Cancel" answer returns false.
        /// </summary>
        async Task<bool> CheckZReadDate()
        {
           
            //check if zread has not been done        
            DAL = GlobalData.DAL;
            string sZReadDate = "";
            try
            {
                sZReadDate = await DAL.GetMostRecentZReadDate(GlobalData.SITECODE);
            }
            catch (Exception ex)
            {
                WRCommunication.AnalyticsLogException(ex);
            }
            if (!string.IsNullOrEmpty(sZReadDate))
            {
                DateTime dZReadDate = DateTime.Now.AddYears(-1);
                try
                {
                    dZReadDate = DateTime.ParseExact(sZReadDate.ToString().Trim(), "dd/MM/yyyy HH:mm:ss",
                                                      System.Globalization.CultureInfo.InvariantCulture);

                }
                catch (Exception ex)
                {
                    dZReadDate = DateTime.MinValue;
                }


                var today = DateTime.Now;
                DateTime previous24hours = today.AddHours(-24);
                // For example, at 10:00 a Z-read at 09:00 the day before is 25 hours old and
                // warns, while one at 11:00 the day before is 23 hours old and does not.
                if (DateTime.Compare(dZReadDate, previous24hours) < 0)
                {
                    bool responseZRead = await ActionSheetDisplayer.DisplayAlert("Warning", "End of Day has not completed. Stock Counting will be affected.", "Continue", "Cancel");
                    if (!responseZRead)
                    {
                        return false;
                    }
                }


            }
            else
            {
                bool responseZRead = await ActionSheetDisplayer.DisplayAlert("Warning", "End of Day has not completed. Stock Counting will be affected.", "Continue", "Cancel");
                if (!responseZRead)
                {
                    return false;
                }
            }

            return true;
        }


        #endregion
        /// <summary>
        /// The command parameter must be a non-empty string, or nothing happens. After the label
        /// prints, LabelPrintSuccess shows for 1300 ms.
        /// </summary>
        private async void execPrintLabel(object obj)
        {
            string result = obj as string;
            if (!string.IsNullOrEmpty(result))
            {
                await GlobalData.DAL.PrintPLULabel(result);
                LabelPrintSuccess = true;
                await WaitAndExecute(1300, () => {
                    LabelPrintSuccess = false;
                });
            }
        }

        /// <summary>
        /// Reads the DAL field rather than GlobalData.DAL, so it depends on an earlier call having
        /// assigned that field.
        /// </summary>
        public async Task CheckAndForceReconnect()
        {
            if (DAL.IsConnectionLost())
            {
                await ForceReconnect(DAL);
            }
        }
    }


}
