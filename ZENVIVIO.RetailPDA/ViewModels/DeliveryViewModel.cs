/*
 * Runs the delivery screens of a retail stock app: loading suppliers, open non-order deliveries
 * and orders awaiting delivery, creating or choosing a delivery, adding scanned or keyed products
 * as lines, saving or deleting lines, showing totals and order-match summaries, and authorising.
 * Bound commands mostly set PageCommand or call the async loaders, which read through
 * GlobalData.DAL and push results into ObservableRangeCollections on the main thread. A barcode
 * from the platform scanner, the camera or the keyboard passes a Wi-Fi strength check and
 * PLUSearchAndConfirm, then goes to processScanCode, which fills SelectedDeliveryLine. LineSaveCmd
 * then sends that line through execDeliveryRecordUpdate and updateDelivery. The retrying DAL
 * methods share IsBusy as a guard: each returns at once while it is set, and each repeats its call
 * after a timeout.
 */
#region Directives


using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using Xamarin.Forms;
using Result = ZXing.Result;
#endregion

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class DeliveryViewModel : ViewModel
    {
        #region Private Fields
        /// <summary>
        /// Reassigned from GlobalData.DAL at the start of each non-retrying loader, so it holds
        /// whatever global instance exists at call time; the retrying methods read GlobalData.DAL
        /// into a local instead.
        /// </summary>
        IDataLayer DAL;
        private string pageCommand;
       
        private string _supplierType;
        private DateTime? _lastSold;

		private bool _dismissScanner;

        /// <summary>
        /// Set by MapDeliveryLineModelToViewModel when the scanned product already has units or
        /// outers on this delivery. execDeliveryRecordUpdate reads it to choose between updating
        /// the existing line and appending a new one, and clears it after each save.
        /// </summary>
        private bool _alreadyScanned;
        /// <summary>
        /// Backs OuterQtyChanged. When GlobalData.EDN_SCAN_OUTERS_ALWAYS is set and this is true,
        /// execDeliveryRecordUpdate skips the REPLACE/ADD prompt, so the entered quantities are
        /// saved as they stand.
        /// </summary>
        private bool _outerFocused;
        private string deliveryID;

        private IDelivery _currentDeliveryRecord;
        /// <summary>
        /// Bound list of the current delivery's lines. GetCurrentDeliveryLines fills it in
        /// descending RecordID order. execRemoveDeliveryLine rebuilds it from a snapshot.
        /// </summary>
        private ObservableRangeCollection<IDeliveryLine> _currentDeliveryLines;
        private string _deliveryRef;
        private string _matchTypeDescription;
        private bool _authorizeSuccess;

        private IDeliveryLine _selectedDeliveryLine;

        private ISupplierLookup selectedSupplier;
        private ObservableRangeCollection<ISupplierLookup> supplierList;
        private ObservableRangeCollection<IDelivery> openDeliverys;
        private ObservableRangeCollection<IOrder> orderListForDeliveries;
        /// <summary>
        /// Holds the lines returned by the order-match query for the last match code chosen through
        /// DeliveryOrderMatchCmd.
        /// </summary>
        private ObservableRangeCollection<IDeliveryLine> deliveryByOrderSummaryList;

        /// <summary>
        /// Filled by GetPackSizes. processScanCode picks SelectedPackSize from this list by
        /// PLUOuterSizeID, so while the list is empty no pack size is selected for a scanned
        /// product.
        /// </summary>
        private ObservableRangeCollection<IPLUPackSizeEntry> availablePackSizes;
        private IOrder _currentOrderForDelivery;
        private string _deliveryDetailsTitle;
        private string _deliveryMenuOptionValue;

        #endregion
        #region Commands

		/// <summary>
		/// Backing fields for the command properties. Each getter creates its Command on first read
		/// and caches it here, so the same instance is returned every time.
		/// </summary>
		ICommand scanCommand;
        ICommand addDeliveryCmd;
        ICommand editDeliveryCmd;
        ICommand authorizeDeliveryCmd;
        ICommand deliveryLineNewScanCmd;
        ICommand deliveryLineEditCmd;
        ICommand deliveryRecordAddCmd;
        ICommand orDdeliveryRecordAddCmd;
        ICommand deliveryTotalsCmd;
        ICommand supplierSelectCmd;
        ICommand lineSaveCmd;
        ICommand removeLineCmd;
        ICommand deliveryOrderSelelectedCmd;
        ICommand selectDeliveryMenuOption;
        ICommand deliveryOrderMatchCmd;        
		ICommand keyedBarcodeCompleteCmd;      

        #endregion
        /// <summary>
        /// Creates every bound collection up front, so bindings, Clear and ReplaceRange calls find
        /// an instance rather than null. SelectedSupplier gets an empty lookup so that bindings to
        /// its fields have an object.
        /// </summary>
        public DeliveryViewModel()
        {
            ProductDescription = string.Empty;                       

            CurrentDeliveryLines = new ObservableRangeCollection<IDeliveryLine>();
            OpenDeliverys = new ObservableRangeCollection<IDelivery>();
            SupplierList = new ObservableRangeCollection<ISupplierLookup>();
            OrderListForDeliveries = new ObservableRangeCollection<IOrder>();
            DeliveryByOrderSummaryList = new ObservableRangeCollection<IDeliveryLine>();

            AvailablePackSizes = new ObservableRangeCollection<IPLUPackSizeEntry>();
            SelectedSupplier = new SupplierLookup("", "");
            
            ScanQuantity = 0;
            ProductValidated = false;
        }
        #region Scanning

		/// <summary>
		/// Resets the per-scan flags, then on non-phone devices waits for one barcode string from
		/// the platform IBarcodeStringResult service and hands it to execScanAcquiredCommandDL. The
		/// method is async void, so callers cannot await it or see its exceptions. Later barcodes
		/// are requested by ReEnableScan, not by a loop here.
		/// </summary>
		public async void StartScanning()
        {
            AlreadyScanned = false;
            OuterQtyChanged = false;

            if (!GlobalData.IsPhone)
            {
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
            }
        }

		#endregion
        #region Get Public Methods
        /// <summary>
        /// Fetches suppliers for the given lookup ID, trims their names and publishes them to
        /// SupplierList. It returns the same list. Any exception is swallowed and the result is
        /// null, whereas GetOrdersForDeliveries returns an empty list on failure.
        /// </summary>
        public async Task<List<ISupplierLookup>> GetSupplierList(string supplierLookupID)
        {
            var listOfSuppliers = new List<ISupplierLookup>();
            DAL = GlobalData.DAL;

            IsBusy = true;

            try
            {
                var suppliers = await DAL.GetSuppliers(supplierLookupID, "A");
                listOfSuppliers = suppliers;
                IsBusy = false;


                // Names are trimmed in place before publishing. A null SupplierName throws here,
                // which sends the method to the catch and makes it return null.
                foreach (ISupplierLookup s in listOfSuppliers)
                {
                    s.SupplierName = s.SupplierName.Trim();
                }
                // The bound collection is updated on the main thread through
                // BeginInvokeOnMainThread. That call only queues the work, so the list can be
                // returned before SupplierList has changed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SupplierList.ReplaceRange(listOfSuppliers);
                });
                return listOfSuppliers;
            }
            catch (Exception)
            {

            }
            IsBusy = false;
            return null;
        }
        /// <summary>
        /// Loads the site's open non-order deliveries newest first and publishes them to
        /// OpenDeliverys. Errors are swallowed, which leaves the list unchanged.
        /// </summary>
        public async Task GetOpenDeliveryNonOrder()
        {
            var openDeliveryList = new List<IDelivery>();

            IsBusy = true;
            DAL = GlobalData.DAL;

            try
            {
                var deliveryRecords = await DAL.GetDeliveryListNonOrder(GlobalData.SITECODE);
                openDeliveryList = deliveryRecords;
                // Sorting on DeliveryDate descending puts the newest delivery at index 0. For
                // example, deliveries dated the 3rd, the 9th and the 5th end up ordered 9th, 5th,
                // 3rd.
                openDeliveryList = new List<IDelivery>(openDeliveryList.OrderByDescending(i => i.DeliveryDate));
                Device.BeginInvokeOnMainThread(() => OpenDeliverys.ReplaceRange(openDeliveryList));
                // The newest delivery becomes current only when none is selected, so a refresh
                // keeps the user's existing choice.
                if (openDeliveryList != null && openDeliveryList.Count > 0 && CurrentDeliveryRecord == null)
                {
                    CurrentDeliveryRecord = openDeliveryList[0];
                }
            }
            catch (Exception) { }
            IsBusy = false;
        }
        /// <summary>
        /// Reloads the lines of CurrentDeliveryRecord from the DAL, replaces the record with the
        /// one returned, publishes its lines and then loads pack sizes. CurrentDeliveryRecord must
        /// be non-null on entry; otherwise the call throws into the empty catch and no lines are
        /// shown.
        /// </summary>
        public async Task GetCurrentDeliveryLines()
        {
            var deliveryLines = new List<IDeliveryLine>();

            IsBusy = true;
            if (CurrentDeliveryLines != null)
                CurrentDeliveryLines.Clear();
            DAL = GlobalData.DAL;

            try
            {
                var deliveryRecord = await DAL.GetDeliveryLines(CurrentDeliveryRecord);
                IDelivery delivery = deliveryRecord;
                // The server's DeliveryID is written onto the old record object before the
                // property is replaced, so code still holding that object sees the same ID.
                CurrentDeliveryRecord.DeliveryID = delivery.DeliveryID;
                CurrentDeliveryRecord = delivery;

                var lineCount = delivery.LineCount;
                if ((delivery.Lines != null) && (delivery.Lines.Count > 0))
                    delivery.Lines =
                        new List<IDeliveryLine>(delivery.Lines.OrderByDescending(i => i.RecordID));
                if ((delivery.Lines == null) || (delivery.Lines.Count == 0))
                {
                  // With no lines, a new empty collection is assigned rather than cleared, which
                  // raises PropertyChanged for CurrentDeliveryLines.
                  CurrentDeliveryLines = new ObservableRangeCollection<IDeliveryLine>();  
                }

                if ((delivery.Lines != null) && (delivery.Lines.Count > 0))
                {
                    foreach (IDeliveryLine l in delivery.Lines)
                    {
                        // Each line's delete permission comes from the global setting, not from
                        // the server data.
                        l.IsDeliveryLineDel = GlobalData.HH_ALLOW_DELIVERY_DELETE_LINE;
                    }

                    Device.BeginInvokeOnMainThread(() => CurrentDeliveryLines.ReplaceRange(delivery.Lines));
                }
            }
            catch (Exception) { }
            // GetPackSizes returns null without loading while IsBusy is true, so the flag has to
            // be cleared before the call.
            IsBusy = false;
            await GetPackSizes();
            IsBusy = false;
        }

        

        /// <summary>
        /// Loads the site's orders awaiting delivery for the current SupplierType property, trims
        /// supplier names and publishes the result to OrderListForDeliveries. On any exception the
        /// empty list created at the start is returned, not null.
        /// </summary>
        public async Task<List<IOrder>> GetOrdersForDeliveries(string supplierType)
        {
            var orderList = new List<IOrder>();
            DAL = GlobalData.DAL;
            

            IsBusy = true;
            try
            {
                var orders = await DAL.GetOrderListForDelivery(GlobalData.SITECODE, SupplierType);
                orderList = orders;
                IsBusy = false;


                foreach (IOrder s in orderList)
                {
                    s.SupplierName = s.SupplierName.Trim();
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    OrderListForDeliveries.ReplaceRange(orderList);
                });
                return orderList;
            }
            catch (Exception)
            {

            }
            IsBusy = false;
            return orderList;
        }
        /// <summary>
        /// Maps the match code to a display caption, then loads the lines matching that code for
        /// the current delivery into DeliveryByOrderSummaryList. Codes: "N" gives Delivered But Not
        /// Ordered, "O" gives To Be Delivered, "D" gives Delivered With Different Qty. Any other
        /// code leaves the previous caption in place.
        /// </summary>
        async Task CheckDeliveryByOrderSummaryList(string matchType)
        {
            IsBusy = true;

            DAL = GlobalData.DAL;
            
            switch (matchType)
            {
                case "N":
                    MatchTypeDescription = "Delivered But Not Ordered";
                    break;
                case "O":
                    MatchTypeDescription = "To Be Delivered";
                    break;
                case "D":
                    MatchTypeDescription = "Delivered With Different Qty";
                    break;
            }
            
            if (DeliveryByOrderSummaryList != null)
                DeliveryByOrderSummaryList.Clear();

            List<IDeliveryLine> commlines = new List<IDeliveryLine>();
            try
            {
                // The record passed here carries the OrderID that DeliveryOrderMatchCmd copies in
                // just before this call. If the call fails, the exception is swallowed and the
                // list stays cleared.
                var lines = await DAL.GetDeliveryOrderMatch(CurrentDeliveryRecord, matchType);
                commlines = lines;
                DeliveryByOrderSummaryList.ReplaceRange(commlines);
            }
            catch (Exception)
            {

            }
            IsBusy = false;
        }

        /// <summary>
        /// Asks for confirmation, checks that a delivery can be authorised, then calls
        /// DeliveryAuthorise and refreshes the open-delivery or order list. deliveryType is
        /// compared exactly against "NonOrder" and "Order". Success or failure is reported only
        /// through AuthorizeSuccess. CurrentDeliveryRecord is cleared at the end either way.
        /// </summary>
        public async Task AuthorizeDelivery(string deliveryType)
        {
            if (
                !await
                    ActionSheetDisplayer.DisplayAlert("Confirm Delivery", "Are you sure you want to confirm and authorise this delivery?", "YES", "NO"))
                return;
            
            if (deliveryType.Equals("NonOrder"))
            {
                // A non-order authorisation with no open deliveries stops here without any
                // message.
                if (OpenDeliverys != null && OpenDeliverys.ToList().Count == 0)
                    return;
            }
            // This check runs for both delivery types whenever an order is selected. An order
            // whose DeliveryID is empty cannot be authorised.
            if (CurrentOrderForDelivery != null && CurrentOrderForDelivery.DeliveryID.Length == 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Cannot Authorize", "You must add items to a delivery on this order before authorizing", "OK");
                return;
            }
            if (deliveryType.Equals("Order"))
            {
                if (CurrentOrderForDelivery != null)
                {
                    // With authorizing set to true, handleSelectedDeliveryByOrder builds
                    // CurrentDeliveryRecord from the order but leaves PageCommand alone, so
                    // authorising does not navigate.
                    handleSelectedDeliveryByOrder(true);
                }
                else
                {
                    await ActionSheetDisplayer.DisplayAlert("Error", "You must choose an order matched to a delivery before attempting to authorize", "OK");
                    return;
                }
                 
            }

            if (CurrentDeliveryRecord == null)
            {
                await ActionSheetDisplayer.DisplayAlert("Error", "You must choose a delivery before attempting to authorize", "OK");
                return;
            }
            DAL = GlobalData.DAL;
            IsBusy = true;
            try {
                // On any exception AuthorizeSuccess becomes false. The list refresh and the
                // clearing of the record below still run.
                await DAL.DeliveryAuthorise(CurrentDeliveryRecord);
                IsBusy = false;
                AuthorizeSuccess = true;
                
            } catch (Exception) {
                AuthorizeSuccess = false;
            }
            
            IsBusy = false;

            // Any value other than "NonOrder" refreshes the order list rather than the open
            // deliveries.
            if (deliveryType.Equals("NonOrder"))
            {
                await GetOpenDeliveryNonOrder();
            }
            else
            {
                await GetOrdersForDeliveries(SupplierType);
            }
            CurrentDeliveryRecord = null;
        }

        /// <summary>
        /// Loads the available pack sizes and publishes them to AvailablePackSizes, returning the
        /// list. It returns null at once if IsBusy is set. It shares the retry pattern of
        /// processScanCode, updateDelivery and GetDeliveryTotals: a DALTimeoutException shows
        /// "Still waiting" and repeats the call, while success or any other exception ends the
        /// loop.
        /// </summary>
        async Task<List<IPLUPackSizeEntry>> GetPackSizes()
        {
            int retry = 0;
            Exception trap = null;
            var dal = GlobalData.DAL;
            if (IsBusy) return null;

            IsBusy = true;
            var packSizesList = new List<IPLUPackSizeEntry>();
            // The try/finally is the loop body. On a timeout, continue still runs the finally with
            // retry equal to 1, so IsBusy stays true and the loop repeats. On break, the finally
            // clears IsBusy and the loop ends.
            while (IsBusy) try
            {
                // retry is reset on each pass so that only a timeout in the current attempt keeps
                // the loop going.
                retry = 0;
                try
                {
                    StartBusyTimer();
                    var packSizes = await dal.GetAvailablePackSizes();
                    packSizesList = packSizes;

                }

                catch (DALTimeoutException ex)
                {
                    trap = ex;
                    retry = 1;
                }
                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                }

                if (retry == 1)
                {
                    WRCommunication.AnalyticsLogException((DALTimeoutException)trap);
                                       await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    continue;
                }
                else

                    break;

            }
            finally
            {
                // After a timeout, and before the retry, a forced reconnect is attempted only when
                // the Wi-Fi strength parses as an integer at or above
                // MINIMUM_SIGNAL_FOR_FORCE_CONNECTION.
                if (!retry.Equals(1)) IsBusy = false;

                else

                {
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

                    int signalIndicator;

                    if (Int32.TryParse(SignalStrength, out signalIndicator))
                    {
                        if (signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await dal.ForceConnect();
                        }
                    }
                }
            }

            // After an error other than a timeout, packSizesList is still the empty list created
            // above, so AvailablePackSizes is cleared.
            Device.BeginInvokeOnMainThread(() => AvailablePackSizes.ReplaceRange(packSizesList));

            return packSizesList;
        }
        #endregion

        bool _isScanning { get; set; }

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

        /// <summary>
        /// Each change raises PropertyChanged, which is how the step values set in this class
        /// (AddDelivery, EditDelivery, EditOrdDelivery, ADDEDDELIVERY, SCANNEW, EDITLINE,
        /// SELECTSUPP, SHOWTOTALS and others) reach listeners. updateDelivery also reads it to
        /// decide what to do after a save.
        /// </summary>
        public string PageCommand
        {
            get { return this.pageCommand; }
            set
            {
                this.pageCommand = value;
                OnPropertyChanged("PageCommand");
            }
        }

        string _pluid { get; set; }
        public string PLUID
        {
            get { return _pluid; }
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }


        string _productDescription { get; set; }
        public string ProductDescription
        {
            get
            {
                return _productDescription;
            }
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");

            }
        }

        string _groupDescription { get; set; }
        public string GroupDescription
        {
            get
            {
                return _groupDescription;
            }
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");

            }
        }

        string _supplierID { get; set; }
        public string SupplierID
        {
            get
            {
                return _supplierID;
            }
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");

            }
        }

        public string SupplierType
        {
            get { return _supplierType; }
            set { _supplierType = value; OnPropertyChanged("SupplierType"); }
        }

        public DateTime? LastSold
        {
            get
            {
                return _lastSold;
            }
            set
            {
                _lastSold = value;
                OnPropertyChanged("LastSold");

            }
        }

        decimal _retailPrice { get; set; }
        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set
            {
                _retailPrice = value;
                OnPropertyChanged("RetailPrice");
            }
        }

        decimal _unitCost { get; set; }
        public decimal Cost
        {
            get { return _unitCost; }
            set
            {
                _unitCost = value;
                OnPropertyChanged("Cost");
            }
        }

        decimal _margin { get; set; }
        public decimal Margin
        {
            get { return _margin; }
            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }

        decimal _rrpMargin { get; set; }
        public decimal RRPMargin
        {
            get { return _rrpMargin; }
            set
            {
                _rrpMargin = value;
                OnPropertyChanged("RRPMargin");
            }
        }

        decimal _vatRate { get; set; }
        public decimal VATRate
        {
            get { return _vatRate; }
            set
            {
                _vatRate = value;
                OnPropertyChanged("VATRate");
            }
        }

        decimal _unitsInOuter { get; set; }
        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }

        decimal _rrp { get; set; }
        public decimal RRP
        {
            get { return _rrp; }
            set
            {
                _rrp = value;
                OnPropertyChanged("RRP");
            }
        }
        string _labelType { get; set; }
        public string LabelType
        {
            get { return _labelType; }
            set
            {
                _labelType = value;
                OnPropertyChanged("LabelType");
            }
        }

        public bool DismissScanner
        {
            get
            {
                return _dismissScanner;
            }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");

            }
        }

        double _scanQuantity { get; set; }
        public double ScanQuantity
        {
            get { return _scanQuantity; }
            set
            {
                _scanQuantity = value;
                OnPropertyChanged("ScanQuantity");
            }
        }
        int _prevScanQuantity { get; set; }
        public int PrevScanQuantity
        {
            get
            {
                return _prevScanQuantity;
            }
            set
            {
                _prevScanQuantity = value;
                OnPropertyChanged("PrevScanQuantity");
            }
        }

        decimal _units { get; set; }
        public decimal Units
        {
            get { return _units; }
            set
            {
                _units = value;
                OnPropertyChanged("Units");
            }
        }

        decimal _outers { get; set; }
        public decimal Outers
        {
            get { return _outers; }
            set
            {
                _outers = value;
                OnPropertyChanged("Outers");
            }
        }

        decimal _unitsPrevious { get; set; }
        public decimal UnitsPrevious
        {
            get { return _unitsPrevious; }
            set
            {
                _unitsPrevious = value;
                OnPropertyChanged("UnitsPrevious");
            }
        }

        decimal _outersPrevious { get; set; }
        public decimal OutersPrevious
        {
            get { return _outersPrevious; }
            set
            {
                _outersPrevious = value;
                OnPropertyChanged("OutersPrevious");
            }
        }

        public bool AlreadyScanned
        {
            get
            {
                return _alreadyScanned;
            }
            set
            {
                _alreadyScanned = value;
                OnPropertyChanged("AlreadyScanned");

            }
        }

        public bool OuterQtyChanged
        {
            get
            {
                return _outerFocused;
            }
            set
            {
                _outerFocused = value;
                OnPropertyChanged("OuterQtyChanged");

            }
        }


        public string DeliveryID
        {

            get { return deliveryID; }
            set
            {
                deliveryID = value;
                OnPropertyChanged("DeliveryID");
            }
        }
        PLUPackSizeEntry _selectedPackSize { get; set; }
        public PLUPackSizeEntry SelectedPackSize
        {
            get { return _selectedPackSize; }
            set
            {
                _selectedPackSize = value;
                OnPropertyChanged("SelectedPackSize");
            }
        }

        public IDelivery CurrentDeliveryRecord
        {
            get
            {
                return _currentDeliveryRecord;
            }
            set
            {
                _currentDeliveryRecord = value;
                OnPropertyChanged("CurrentDeliveryRecord");

            }
        }

        public ObservableRangeCollection<IDeliveryLine> CurrentDeliveryLines
        {
            get
            {
                return _currentDeliveryLines;
            }
            set
            {
                _currentDeliveryLines = value;
                OnPropertyChanged("CurrentDeliveryLines");

            }
        }

        public string DeliveryRef
        {
            get
            {
                return _deliveryRef;
            }
            set
            {
                _deliveryRef = value;
                OnPropertyChanged("DeliveryRef");

            }
        }

        public string MatchTypeDescription
        {
            get
            {
                return _matchTypeDescription;
            }
            set
            {
                _matchTypeDescription = value;
                OnPropertyChanged("MatchTypeDescription");

            }

        }

        public bool AuthorizeSuccess
        {
            get
            {
                return _authorizeSuccess;
            }
            set
            {
                _authorizeSuccess = value;
                OnPropertyChanged("AuthorizeSuccess");

            }
        }

        /// <summary>
        /// Marks the line with the same RecordID as SelectedDeliveryLine as selected and every
        /// other line as not selected. SelectedDeliveryLine must be non-null whenever
        /// CurrentDeliveryLines has items; with an empty list the loop does nothing.
        /// </summary>
        public void SetIsSelectedFlags()
        {
            foreach (IDeliveryLine l in CurrentDeliveryLines)
            {
                if (SelectedDeliveryLine.RecordID == l.RecordID)
                {
                    l.IsSelected = true;
                }
                else
                {
                    l.IsSelected = false;
                }
            }
        }


        /// <summary>
        /// The setter updates the IsSelected flags before raising PropertyChanged. Assigning the
        /// same object again is used elsewhere in this class to refresh bindings after the line was
        /// changed in place.
        /// </summary>
        public IDeliveryLine SelectedDeliveryLine
        {
            get
            {
                return _selectedDeliveryLine;
            }
            set
            {
                _selectedDeliveryLine = value;
                SetIsSelectedFlags();
                OnPropertyChanged("SelectedDeliveryLine");

            }
        }

        bool _deliveryItemSaveSuccess { get; set; }
        public bool DeliveryItemSaveSuccess
        {
            get { return _deliveryItemSaveSuccess; }
            set
            {
                _deliveryItemSaveSuccess = value;
                OnPropertyChanged("DeliveryItemSaveSuccess");
            }
        }

        bool _thisUnitOnly { get; set; }
        public bool ThisUnitOnly
        {
            get
            {
                return _thisUnitOnly;
            }
            set
            {
                _thisUnitOnly = value;
                OnPropertyChanged("ThisUnitOnly");

            }
        }

        public ISupplierLookup SelectedSupplier
        {
            get
            {
                return selectedSupplier;
            }
            set
            {
                selectedSupplier = value;
                OnPropertyChanged("SelectedSupplier");
            }
        }

        public ObservableRangeCollection<ISupplierLookup> SupplierList
        {
            get
            {
                return supplierList;
            }
            set
            {
                supplierList = value;
                OnPropertyChanged("SupplierList");
            }
        }

        public ObservableRangeCollection<IDelivery> OpenDeliverys
        {
            get
            {
                return openDeliverys;
            }
            set
            {
                openDeliverys = value;
                OnPropertyChanged("OpenDeliverys");
            }
        }

        public ObservableRangeCollection<IOrder> OrderListForDeliveries
        {
            get
            {
                return orderListForDeliveries;
            }
            set
            {
                orderListForDeliveries = value;
                OnPropertyChanged("OrderListForDeliveries");
            }
        }

        public ObservableRangeCollection<IDeliveryLine> DeliveryByOrderSummaryList
        {
            get
            {
                return deliveryByOrderSummaryList;
            }
            set
            {
                deliveryByOrderSummaryList = value;
                OnPropertyChanged("DeliveryByOrderSummaryList");
            }
        }
        
        public ObservableRangeCollection<IPLUPackSizeEntry> AvailablePackSizes
        {
            get
            {
                return availablePackSizes;
            }
            set
            {
                availablePackSizes = value;
                OnPropertyChanged("AvailablePackSizes");
            }
        }

        public IOrder CurrentOrderForDelivery
        {
            get
            {
                return _currentOrderForDelivery;
            }
            set
            {
                _currentOrderForDelivery = value;
                OnPropertyChanged("CurrentOrderForDelivery");

            }
        }

        public string DeliveryDetailsTitle
        {
            get
            {
                return _deliveryDetailsTitle;
            }
            set
            {
                _deliveryDetailsTitle = value;
                OnPropertyChanged("DeliveryDetailsTitle");

            }
        }

        public string DeliveryMenuOptionValue
        {
            get
            {
                return _deliveryMenuOptionValue;
            }
            set
            {
                _deliveryMenuOptionValue = value;
                OnPropertyChanged("DeliveryMenuOptionValue");

            }

        }

        bool _productValidated { get; set; }
        public bool ProductValidated
        {
            get { return _productValidated; }
            set
            {
                _productValidated = value;
                OnPropertyChanged("ProductValidated");
            }
        }

        

        #region Data Field Handling

        /// <summary>
        /// Resets every product and quantity field to empty or zero, sets LabelType to "Unknown",
        /// and clears AlreadyScanned, ProductValidated and OuterQtyChanged so the next scan starts
        /// without earlier values. SelectedDeliveryLine is not touched.
        /// </summary>
        public void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = "";
            RetailPrice = 0.0M;
            SupplierID = "";
            VATRate = 0.0M;
            UnitsInOuter = 0.0M;
            RRP = 0.0M;
            Cost = 0.0M;
            Margin = 0.0M;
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

            OuterQtyChanged = false;
            
        }

        /// <summary>
        /// Blanks the product and quantity fields on the SelectedDeliveryLine object itself,
        /// together with SelectedPackSize, and clears ProductValidated. Because the line is changed
        /// in place, callers reassign SelectedDeliveryLine afterwards to refresh bindings.
        /// </summary>
        public void clearDeliveryDetailFields()
        {

            if (SelectedDeliveryLine != null)
            {
                SelectedDeliveryLine.PLUID = "";
                SelectedDeliveryLine.Units = 0.0M;
                SelectedDeliveryLine.Outers = 0.0M;
                SelectedDeliveryLine.GroupName = "";
                SelectedDeliveryLine.UnitsInOuter = 0.0M;
                SelectedDeliveryLine.PLUOuterSizeID = string.Empty;
                SelectedPackSize = null;
            }
            ProductValidated = false;
        }

        /// <summary>
        /// Formats a decimal to two places and drops the decimals when both are zero. For example,
        /// 12.00 gives "12.00", which ends in "00", so the result is "12"; 3.5 gives "3.50", which
        /// is kept.
        /// </summary>
        static string DoFormat(decimal myNumber)
        {
            string s;
            var s1 = string.Format("{0:0.00}", myNumber);
            if (s1.EndsWith("00"))
            {
                s = ((int)myNumber).ToString();
            }
            else
            {
                s = s1;
            }
            return s;
        }
        #region Handling Interface Events

        /// <summary>
        /// Works out the margin as a percentage of the net sell price. VAT is taken out of the
        /// VAT-inclusive price as price × rate / (100 + rate). For example, price 12 and rate 20
        /// give VAT 2; outer cost 30 over 6 units gives a unit cost of 5; the margin is (12 − 2 −
        /// 5) / (12 − 2) × 100 = 50.
        /// </summary>
        public void CalculateMargin()
        {
            try
            {
                var vatrate = Convert.ToDecimal(SelectedDeliveryLine.VATPercentDescription);
                var vat = SelectedDeliveryLine.SellPrice * vatrate / (100 + vatrate);
                // If UnitsInOuter is zero, the division throws. The catch only logs it, so Margin
                // keeps its previous value.
                var unitcost = (SelectedDeliveryLine.OuterCost/SelectedDeliveryLine.UnitsInOuter);
                // Margin is updated only for a positive sell price; otherwise it keeps its
                // previous value.
                if (SelectedDeliveryLine.SellPrice > 0)
                    Margin =
                        ((SelectedDeliveryLine.SellPrice - vat - unitcost)/
                         (SelectedDeliveryLine.SellPrice - vat))*100;
            }
            catch (Exception e)
            {
                WRCommunication.AnalyticsLogException(e);
            }

        }

        /// <summary>
        /// Handles a camera scan delivered as a ZXing Result. Earlier fields are not cleared first.
        /// When the Wi-Fi signal is strong enough and PLUSearchAndConfirm returns true, the code
        /// goes to processScanCode as a scanned code; when it returns false,
        /// FoundMultipleMatchingProducts is set instead.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            var codeScanned = obj as Result;

            ScanningStatus = "ScanningComplete";


            if (!string.IsNullOrEmpty(codeScanned.Text))
            {
				
                SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                int signalIndicator;
                // A strength that does not parse as an integer is treated the same as a weak
                // signal and gets the Poor Connection alert.
                if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                    signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                {
                    try { 
                   
                        var isUnique = await PLUSearchAndConfirm(codeScanned.Text);
                        if (isUnique)
                        {
                            await processScanCode(codeScanned.Text, false);
                        }
                        else
                        {
                            FoundMultipleMatchingProducts = true;
                        }

                    }
                    catch (DALTimeoutException ex)
                    {
                        DALTimeoutException trap = ex;
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        WRCommunication.AnalyticsLogException(trap);
                        await ActionSheetDisplayer.DisplayAlert("Connection Timeout",
                            "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
                    }
                }
                else
                {

                    await ActionSheetDisplayer.DisplayAlert("Poor Connection", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again", "OK");
                    clearDataFields("");
                }
                CanExecuteMyCommand();
            }
        }
        /// <summary>
        /// Handles a barcode string from the platform scanner service. Unlike the camera path, it
        /// clears the product fields first and records the source as ScannedBarcode. The
        /// "ScanningCompleteDL" status it sets is what lets ReEnableScan ask the service for the
        /// next barcode.
        /// </summary>
        async void execScanAcquiredCommandDL(object obj)
        {
            var codeScanned = obj as string;
			
            ScanningStatus = "ScanningCompleteDL";
			
            if (!string.IsNullOrEmpty(codeScanned))
            {
                clearDataFields(codeScanned);
                LastBarcodeProcessed = BarcodeProcessed.ScannedBarcode;
                
                SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                int signalIndicator;
                if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                    signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                {
                    try
                    {
                        var isUnique = await PLUSearchAndConfirm(codeScanned);
                        if (isUnique)
                        {
                            await processScanCode(codeScanned, false);
                        }
                        else
                        {
                            FoundMultipleMatchingProducts = true;
                        }

                    }
                    catch (DALTimeoutException ex)
                    {
                        DALTimeoutException trap = ex;
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        WRCommunication.AnalyticsLogException(trap);
                        await ActionSheetDisplayer.DisplayAlert("Connection Timeout",
                            "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
                    }
                }
                else
                {

                    await ActionSheetDisplayer.DisplayAlert("Poor Connection", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again", "OK");
                    clearDataFields("");
                }
                CanExecuteMyCommand();
            }

        }
        /// <summary>
        /// Keyed-entry variant of the scanner path. It sends the code to processScanCode with
        /// keyboardPLU set to true. It neither sets ScanningStatus nor calls CanExecuteMyCommand,
        /// and when several products match it leaves FoundMultipleMatchingProducts as it was.
        /// </summary>
        async void execScanAcquiredCommandDLKey(object obj)
        {
            var codeScanned = obj as string;

            
            if (!string.IsNullOrEmpty(codeScanned))
            {
                clearDataFields(codeScanned);
                SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                int signalIndicator;
                if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                    signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                {
                    try
                    {
                        var isUnique = await PLUSearchAndConfirm(codeScanned);
                        if (isUnique)
                        {
                            await processScanCode(codeScanned, true);
                        }
                    }
                    catch (DALTimeoutException ex)
                    {
                        DALTimeoutException trap = ex;
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        WRCommunication.AnalyticsLogException(trap);
                        await ActionSheetDisplayer.DisplayAlert("Connection Timeout",
                            "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
                    }
                }
                else
                {
                    await
                        ActionSheetDisplayer.DisplayAlert("Poor Connection",
                            "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again",
                            "OK");
                    clearDataFields("");
                }
            }
        }

        /// <summary>
        /// Re-arms the platform scanner for one more barcode, but only on non-phone devices and
        /// only when the last code came through execScanAcquiredCommandDL. Changing the status to
        /// "ScanningReenabled" first stops a second call from requesting another barcode before the
        /// next one arrives.
        /// </summary>
        async void ReEnableScan()
        {
            if (!GlobalData.IsPhone)
            {
                if (ScanningStatus == "ScanningCompleteDL")
                {
                    ScanningStatus = "ScanningReenabled";
					
                    execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
                }
            }
        }

        public void RemoveScanListener()
        {
            DependencyService.Get<IBarcodeStringResult>().RemoveListener();
        }
        #endregion

        #endregion
        #region Supporting Methods

        /// <summary>
        /// Copies a delivery line from the DAL into the screen fields and makes it the selected
        /// line. A line that already has units or outers is treated as already scanned, and its
        /// quantities are kept as the previous values for the ADD option in
        /// execDeliveryRecordUpdate.
        /// </summary>
        void MapDeliveryLineModelToViewModel(IDeliveryLine line)
        {
            ProductDescription = line.PLUDescription;
            PLUID = line.PLUID;
           
            if ((line.Outers > 0.0M) || (line.Units > 0.0M))
            {
                UnitsPrevious = line.Units;
                OutersPrevious = line.Outers;
                AlreadyScanned = true;
            }

            RetailPrice = line.SellPrice;
            Cost = line.OuterCost;
            GroupDescription = line.GroupName;
            Units = line.Units;
            Outers = line.Outers;
            var outersize = line.PLUOuterSizeID;

            // A product counts as not validated only when it has a PLUID and a description
            // starting with "NOT ON FILE". For example, PLUID "123" with description "NOT ON FILE
            // 123" gives false, while any normal description gives true.
            if ((this.PLUID.Trim().Length > 0) && (this.ProductDescription.StartsWith("NOT ON FILE")))
            {
                ProductValidated = false;
            }
            else
            {
                ProductValidated = true;
            }
			
            // Assigned last so that the selection flags are set against a line that is already
            // filled in.
            SelectedDeliveryLine = line;
        }

		#region PLU confirm handling

        /// <summary>
        /// Copies price-lookup data onto the selected line; PLUBarcode is set from the PLUID, not
        /// from the scanned text. The margin is recalculated from the copied VAT rate and sell
        /// price together with the OuterCost already on the line.
        /// </summary>
        void MapPriceCheckToDeliveryLine(IPriceCheck pc)
        {
            SelectedDeliveryLine.PLUID = pc.PLUID;
            SelectedDeliveryLine.PLUBarcode = pc.PLUID;
            SelectedDeliveryLine.PLUDescription = pc.Description;
            SelectedDeliveryLine.SellPrice = pc.RetailPrice;
            SelectedDeliveryLine.PLOFCode = pc.PLOFCode;
            SelectedDeliveryLine.UnitsInOuter = pc.UnitsInOuter;
            SelectedDeliveryLine.VATPercentDescription = pc.VATRate.ToString();
            SelectedDeliveryLine.DepartmentName = pc.DepartmentDesc;
            SelectedDeliveryLine.GroupName = pc.GroupDesc;
            SelectedDeliveryLine.PLUOuterSizeID = pc.PLUOuterSizeID;
            CalculateMargin();
            // Self-assignment runs the setter, which refreshes the IsSelected flags and raises
            // PropertyChanged after the in-place edits.
            SelectedDeliveryLine = SelectedDeliveryLine;
        }

        /// <summary>
        /// Looks up a scanned or keyed code, rejects products that are not on file, inactive or, by
        /// setting, not linked to the delivery's supplier, and loads any existing delivery line for
        /// the PLU. Accepted products are then mapped onto SelectedDeliveryLine. keyboardPLU only
        /// chooses the final ScanningStatus value.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            int retry = 0;
            Exception trap = null;
            var dal = GlobalData.DAL;
            ProductValidated = false;
            // ProductValidated is cleared before the busy check, so a call rejected because IsBusy
            // is set still leaves the product marked as not validated.
            if (IsBusy) return;

            IsBusy = true;
            IPriceCheck priceCheck=null;

            bool productOK = true;
            while (IsBusy) try
            {
                retry = 0;
                try
                {
                    StartBusyTimer();
                    priceCheck = await dal.GetPluDetails(scanCode);

                    // ReEnableScan is async void and is not awaited, so the scanner can be
                    // listening for the next code while this one is still being processed.
                    ReEnableScan();

                    // A "NOT ON FILE" result shows its description and PLUID on the current line
                    // but stops the flow: productOK false means no delivery line is loaded and
                    // nothing is mapped after the loop.
                    if (productOK && (priceCheck != null) && (priceCheck.Description.StartsWith("NOT ON FILE")))
                    {
                        productOK = false;
                        SelectedDeliveryLine.PLUID = priceCheck.PLUID;
                        ProductDescription = priceCheck.Description;
                        var ds = SelectedDeliveryLine;
                        SelectedDeliveryLine = ds;
                    }
                    if (productOK && (!priceCheck.IsActiveProduct))
                    {
                        await ActionSheetDisplayer.DisplayAlert("Product Not Active",
                            "Only Products in Active Status can be delivered", "OK");
                        // clearDeliveryDetailFields empties the same line object in place.
                        // Assigning the saved reference back refreshes the selection flags and
                        // bindings.
                        var ds = SelectedDeliveryLine;

                        clearDataFields("");
                        clearDeliveryDetailFields();
                        SelectedDeliveryLine = ds;
                        productOK = false;
                    }
                    if (productOK && (priceCheck.PLUID != null) && (priceCheck.PLUID.Length > 0))
                    {
                        var deliveryline = await dal.GetDeliveryLinePLU(CurrentDeliveryRecord, priceCheck.PLUID);


                        // An empty description on the returned line marks a PLU with no data on
                        // this delivery yet. Its outer cost comes from the unit cost: for example,
                        // 0.837 × 12 = 10.044, rounded to 10.04. The pack size then follows the
                        // price check; otherwise it follows the existing line's pack size,
                        // compared after trimming. When several pack sizes match, the last one
                        // wins.
                        if (String.IsNullOrEmpty(deliveryline.PLUDescription))
                        {
                            deliveryline.OuterCost = Math.Round((priceCheck.Cost * priceCheck.UnitsInOuter), 2);
                            foreach (PLUPackSizeEntry sz in AvailablePackSizes)
                            {
                                if (sz.PLUOuterSizeID == priceCheck.PLUOuterSizeID)
                                {
                                    SelectedPackSize = sz;
                                }
                            }
                        }
                        else
                        {
                            foreach (PLUPackSizeEntry sz in AvailablePackSizes)
                            {
                                if (sz.PLUOuterSizeID.Trim() == deliveryline.PLUOuterSizeID.Trim())
                                {
                                    SelectedPackSize = sz;
                                }
                            }
                        }

                        // If the PLU is not linked to the delivery's supplier,
                        // HH_ALLOW_DELIVERY_OTH_SUPPLIER decides the outcome: with it set the user
                        // is only warned and the scan continues; without it the fields are cleared
                        // and the product is rejected.
                        if (!await dal.IsPLULinkedToSupplier(GlobalData.SITECODE, priceCheck.PLUID, CurrentDeliveryRecord.SupplierID))
                        {
                            if (GlobalData.HH_ALLOW_DELIVERY_OTH_SUPPLIER)
                            {
                                await
                                    ActionSheetDisplayer.DisplayAlert("Warning - PLU not linked.", "This product is not currently linked to the selected supplier.\n\n",
                                        "OK");
                                var za = SelectedDeliveryLine;
                            }
                            else
                            {
                                await
                                    ActionSheetDisplayer.DisplayAlert("PLU cannot be added.", "This product is not currently linked to the selected supplier.\n\n",
                                        "OK");
                                var ds = SelectedDeliveryLine;

                                clearDataFields("");
                                clearDeliveryDetailFields();
                                SelectedDeliveryLine = ds;
                                productOK = false;
                            }
                        }
                        if (productOK)
                        {
                            MapDeliveryLineModelToViewModel(deliveryline);
                        }
                    }
                }

                catch (DALTimeoutException ex)
                {
                    trap = ex;
                    retry = 1;
                }

                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                }

                // Same timeout handling as in GetPackSizes, but here a weak or unreadable signal
                // also shows a Wifi Signal Alert before the lookup is retried.
                if (retry == 1)
                {
                    WRCommunication.AnalyticsLogException(new Exception("GetDeliveryPLU timeout exceeded"));
                    WRCommunication.AnalyticsLogException((DALTimeoutException)trap);
                  await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    continue;
                }
                else

                    break;

            }
            finally
            {
                if (!retry.Equals(1)) IsBusy = false;

                else

                {
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

                    int signalIndicator;

                    if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                        signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                    {
                        await dal.ForceConnect();
                    }
                    else
                    {
                        await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                    }
                }
            }

            // Mapping the price check after the loop overwrites the loaded line's price, VAT,
            // group and pack size fields with the current product data.
            if (productOK)
            {
                MapPriceCheckToDeliveryLine(priceCheck);

                // For order-based deliveries, the selected line is replaced by the DAL's
                // order-delivery line for this PLU on CurrentOrderForDelivery, so
                // CurrentOrderForDelivery must be set for these supplier types.
                if (SupplierType != "NONORDER")
                {
                    var orderdelivery = await dal.GetOrderDeliveryPLU(CurrentOrderForDelivery, SelectedDeliveryLine);
                    SelectedDeliveryLine = orderdelivery;
                }
                // Scanner input ends with "ScanningProcessed" and keyed input with
                // "ScanningProcessedK", so listeners can tell the two apart.
                if (!keyboardPLU)
                {
                    if (productOK)
                    {
                        ScanningStatus = "ScanningProcessed";
                    }
                    else
                    {
                        ScanningStatus = "ScanProductFail";
                    }
                }
                else
                {
                    if (productOK)
                    {
                        ScanningStatus = "ScanningProcessedK";

                    }
                    else
                        ScanningStatus = "ScanProductFail";
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action on the awaiting context.
        /// updateDelivery uses it to clear the save-success flag after 1300 ms.
        /// </summary>
        async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

		#endregion
		
        /// <summary>
        /// Starts a new local delivery for the supplier with the current time, the given reference
        /// and an empty line list. The fixed DeliveryID string is overwritten by updateDelivery
        /// with the ID returned by DeliveryUpdate. DeliveryRef is cleared so the next entry starts
        /// blank.
        /// </summary>
        public void addDelivery(ISupplierLookup supplier, string deliveryRef)
        {
            CurrentDeliveryRecord = new Delivery("DEL???????", DateTime.Now, supplier.SupplierID,
                supplier.SupplierName, deliveryRef, "");
            CurrentDeliveryRecord.Lines = new List<IDeliveryLine>();

            DeliveryRef = "";
        }


        /// <summary>
        /// Saves one line by sending CurrentDeliveryRecord with that line as its only entry,
        /// retrying on timeouts. On success it copies back the delivery ID and the line's RecordID,
        /// shows DeliveryItemSaveSuccess for 1.3 seconds, moves to the next page step and clears
        /// the fields. On any other failure a Save Failed alert is shown, nothing is cleared, and
        /// the method returns.
        /// </summary>
        public async Task updateDelivery(IDeliveryLine updateLine)
        {
            int retry = 0;
            Exception trap = null;
            var dal = GlobalData.DAL;
            
            if (IsBusy) return;

            IsBusy = true;
            // A save started from SCANNEW is marked SCANPAUSE so that after a successful save the
            // scanner is restarted below.
            if (PageCommand == "SCANNEW")
            {
                PageCommand = "SCANPAUSE";
            }
            // The chosen pack size overrides the line's units-per-outer and pack size ID before
            // sending.
            if (SelectedPackSize != null)
            {
                updateLine.UnitsInOuter = SelectedPackSize.UnitsInOuter;
                updateLine.PLUOuterSizeID = SelectedPackSize.PLUOuterSizeID;
            }

            IDelivery deliverySheet = null;
            while (IsBusy) try
            {
                retry = 0;
                try
                {
                    StartBusyTimer();

                    var lines = new List<IDeliveryLine>();
                    lines.Add(updateLine);
                    var currentdelivery = CurrentDeliveryRecord;

                    // The record's Lines list is replaced by the single line being saved, and it
                    // stays that way after the call, so CurrentDeliveryRecord.Lines holds only
                    // this line until it is reloaded.
                    currentdelivery.Lines = lines;
                    var upline = SelectedDeliveryLine.RecordID;
                    deliverySheet = await dal.DeliveryUpdate(CurrentDeliveryRecord);
                }

                catch (DALTimeoutException ex)
                {
                    trap = ex;
                    retry = 1;
                }

                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                    await ActionSheetDisplayer.DisplayAlert("Save Failed", "The delivery line could not be saved. Please try again.", "OK");
                }

                if (retry == 1)
                {
                    WRCommunication.AnalyticsLogException((DALTimeoutException)trap);
                    await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    continue;
                }
                else

                    break;

            }
            finally
            {
                if (!retry.Equals(1)) IsBusy = false;

                else

                {
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

                    int signalIndicator;

                    if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                        signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                    {
                        await dal.ForceConnect();
                    }
                    else
                    {
                        await ActionSheetDisplayer.DisplayAlert("Wifi Signal Alert", "Signal Strength is " + SignalStrength + "%", "OK");
                    }
                }
            }
            // A null result means the save failed, after the alert in the catch has already been
            // shown.
            if (deliverySheet == null) return;
            IsBusy = true;
            DeliveryItemSaveSuccess = true;

            CurrentDeliveryRecord.DeliveryID = deliverySheet.DeliveryID;
            DeliveryID = deliverySheet.DeliveryID;
            // The RecordID is taken from the first returned line, so the response must contain at
            // least the saved line.
            SelectedDeliveryLine.RecordID = deliverySheet.Lines[0].RecordID;

            await WaitAndExecute(1300, () => { DeliveryItemSaveSuccess = false; });

            // An edit finishes with SCANEDITDONE, while a paused scan session restarts the
            // scanner. Any other PageCommand is left unchanged.
            if (PageCommand == "EDITLINE")
            {
                PageCommand = "SCANEDITDONE";
            }
            else if (PageCommand == "SCANPAUSE")
            {
                StartScanning();
            }

            clearDataFields("");
            clearDeliveryDetailFields();
            IsBusy = false;
        }

        /// <summary>
        /// Checks the quantities, merges them with an existing line when the product was already
        /// scanned, then saves through updateDelivery and starts a fresh line. Any answer other
        /// than "Yes" to the large-quantity prompt cancels the save. For example, with
        /// HH_PROMPTUNITS_OUTERSCOUNT set to 50, outers of 60 prompt on the outers figure, and
        /// outers of 10 with units of 80 prompt on the units figure.
        /// </summary>
        async Task execDeliveryRecordUpdate()
        {
            var userconfirm = "";
            if (GlobalData.HH_Outers_Units_Prompt &&
                ((SelectedDeliveryLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT) ||
                 (SelectedDeliveryLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)))
            {
                if (SelectedDeliveryLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    userconfirm =
                        await
                            ActionSheetDisplayer.DisplayActionSheet(
                                string.Format(
                                    "You entered a qty of over {0}, are you sure you wish to proceed?",
                                    SelectedDeliveryLine.Outers), null, null, "Yes", "No");
                }
                else if (SelectedDeliveryLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    userconfirm =
                        await
                            ActionSheetDisplayer.DisplayActionSheet(
                                string.Format(
                                    "You entered a qty of over {0}, are you sure you wish to proceed?",
                                    SelectedDeliveryLine.Units), null, null, "Yes", "No");
                }
            }
            else
            {
                userconfirm = "Yes";
            }

            if (userconfirm == "Yes")
            {
                // The scanner listener is removed before saving. updateDelivery restarts scanning
                // only for a SCANPAUSE session.
                RemoveScanListener();

                if (AlreadyScanned)
                {
                    if (GlobalData.EDN_SCAN_OUTERS_ALWAYS == false)
                    {
                        // Choosing ADD sums the quantities: previous 2 outers and 5 units plus new
                        // 1 outer and 3 units give 3 outers and 8 units. REPLACE keeps the new
                        // figures as they are, and Cancel or a dismissed sheet aborts without
                        // saving.
                        var replace = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action",
                            "Cancel", null, "REPLACE", "ADD");
                        if (replace == "Cancel" || replace == null)
                            return;
                        else if (replace == "ADD")
                        {
                            SelectedDeliveryLine.Units = UnitsPrevious + SelectedDeliveryLine.Units;
                            SelectedDeliveryLine.Outers = OutersPrevious + SelectedDeliveryLine.Outers;
                        } 
                    }
                    else
                        if(GlobalData.EDN_SCAN_OUTERS_ALWAYS&&!OuterQtyChanged)
                        {
                            var replace = await
                                ActionSheetDisplayer.DisplayActionSheet(
                                    "Please choose update action",
                                    "Cancel", null, "REPLACE", "ADD");
                            if (replace == "Cancel" || replace == null)
                                return;
                            else if (replace == "ADD")
                            {
                                SelectedDeliveryLine.Units = UnitsPrevious + SelectedDeliveryLine.Units;
                                SelectedDeliveryLine.Outers = OutersPrevious + SelectedDeliveryLine.Outers;
                            }
                        }
                    // Copies the final quantities onto the record's line with the same PLUID and
                    // takes that line's pack size ID and description, so the saved line keeps the
                    // pack size already on the delivery.
                    foreach (IDeliveryLine currLine in CurrentDeliveryRecord.Lines)
                    {
                        if (currLine.PLUID.Equals(SelectedDeliveryLine.PLUID))
                        {
                            currLine.Units = SelectedDeliveryLine.Units;
                            currLine.Outers = SelectedDeliveryLine.Outers;
                            SelectedDeliveryLine.PLUOuterSizeID = currLine.PLUOuterSizeID;
                            SelectedDeliveryLine.PLUOuterSizeDescription = currLine.PLUOuterSizeDescription;
                        }
                    }
                }
                else
                {
                    // A product not yet on the delivery is appended as a new line. With no
                    // selected line there is nothing to save.
                    if (SelectedDeliveryLine != null)
                    {
                        CurrentDeliveryRecord.Lines.Add(SelectedDeliveryLine);
                    }
                    else
                    {
                        return;
                    }
                }
                AlreadyScanned = false;
                if (CurrentDeliveryRecord.InvoiceRef == null)
                {
                    CurrentDeliveryRecord.InvoiceRef = CurrentOrderForDelivery?.InvoiceRef;
                    CurrentDeliveryRecord.InvoiceRef = DeliveryRef;
                }
                // Order-based deliveries carry the selected order's ID, which requires
                // CurrentOrderForDelivery to be set.
                if (SupplierType != "NONORDER")
                {
                    CurrentDeliveryRecord.OrderID = CurrentOrderForDelivery.OrderID;
                }
                await updateDelivery(SelectedDeliveryLine);
                // A new blank line bound to the saved delivery's ID is selected, ready for the
                // next product.
                SelectedDeliveryLine = new DeliveryLine(CurrentDeliveryRecord.DeliveryID);
            }
        }

        /// <summary>
        /// Replaces CurrentDeliveryRecord with the site's delivery counts. The loop has no break:
        /// on success the finally clears IsBusy, which ends the while. A timeout alerts and
        /// continues, and the finally keeps IsBusy set so the call is repeated.
        /// </summary>
        public async void GetDeliveryCounts()
        {
            int retry = 0;
            var dal = GlobalData.DAL;

            if (IsBusy) return;

            IsBusy = true;
            while (IsBusy) try
            {
                retry = 0;
                try
                {
                    StartBusyTimer();
                    // The counts on the existing record are zeroed before the request, so the old
                    // object no longer shows stale counts after it is replaced.
                    if (CurrentDeliveryRecord != null)
                    {
						CurrentDeliveryRecord.WholesalerCount = 0;
						CurrentDeliveryRecord.LocalCount = 0;
						CurrentDeliveryRecord.CentralBillingCount = 0;
					}
					CurrentDeliveryRecord = await dal.GetDeliveryCounts(GlobalData.SITECODE);
                }
                
                catch (DALTimeoutException ex)
                {
                    WRCommunication.AnalyticsLogException(new Exception("Delivery count check timeout exceeded"));
                    WRCommunication.AnalyticsLogException(ex);
                    retry = 1;
                    await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    continue;
                }
                
                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                }
                
                
               
            }
            finally
            {
                if (!retry.Equals(1)) IsBusy = false;

                else

                {
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

                    int signalIndicator;

                    if (Int32.TryParse(SignalStrength, out signalIndicator))
                    {
                        if (signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await dal.ForceConnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces CurrentDeliveryRecord with the DAL's totals for it, using the same
        /// timeout-retry loop as GetPackSizes. CurrentDeliveryRecord must be set before the call.
        /// </summary>
        public async Task GetDeliveryTotals()
        {
            int retry = 0;
            Exception trap = null;
            var dal = GlobalData.DAL;

            if (IsBusy) return;

            IsBusy = true;
            while (IsBusy) try
            {
                retry = 0;
                try
                {
                    StartBusyTimer();

                    CurrentDeliveryRecord = await dal.GetDeliveryTotals(CurrentDeliveryRecord);
                    var supplierlength = CurrentDeliveryRecord.SupplierID.Length;
                    if (CurrentDeliveryRecord.SupplierID != null)
                    {
                        // Trailing spaces are removed from the supplier ID that comes back with
                        // the totals.
                        CurrentDeliveryRecord.SupplierID = CurrentDeliveryRecord.SupplierID.TrimEnd();
                    }
                }

                catch (DALTimeoutException ex)
                {
                    trap = ex;
                    retry = 1;
                }

                catch (Exception e)
                {
                    WRCommunication.AnalyticsLogException(e);
                }

                if (retry == 1)
                {
                    WRCommunication.AnalyticsLogException(new Exception("Delivery totals check timeout exceeded"));
                    WRCommunication.AnalyticsLogException((DALTimeoutException)trap);
                    await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                    continue;
                }
                else

                    break;

            }
            finally
            {
                if (!retry.Equals(1)) IsBusy = false;

                else

                {
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();

                    int signalIndicator;

                    if (Int32.TryParse(SignalStrength, out signalIndicator))
                    {
                        if (signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await dal.ForceConnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the selected line by RecordID in a snapshot of the bound list, marks it DELETE,
        /// and sends it through updateDelivery. It then drops the line from the snapshot,
        /// republishes the list and selects the first remaining line, or null when none is left. If
        /// no line matches, nothing is sent and the list is only republished.
        /// </summary>
        async void execRemoveDeliveryLine()
        {
            var selectedid = SelectedDeliveryLine.RecordID;
            var currLines = CurrentDeliveryLines.ToList();
            int pos = 0;
            foreach (IDeliveryLine line in currLines)
            {
                if (line.RecordID == selectedid)
                {
                    // The flag is set on both the list item and the selected line, because they
                    // can be separate objects with the same RecordID and only the selected one is
                    // sent.
                    line.Op = "DELETE";
                    SelectedDeliveryLine.Op = "DELETE";
                    await updateDelivery(SelectedDeliveryLine);
                    currLines.RemoveAt(pos);
                    break;
                }
                pos++;
            }
            CurrentDeliveryLines.ReplaceRange(currLines);
            SelectedDeliveryLine = CurrentDeliveryLines.ToList().FirstOrDefault();
        }

        /// <summary>
        /// Prepares the selected order for the delivery screens. An order that already has a
        /// DeliveryID becomes CurrentDeliveryRecord with zeroed counts and leads to
        /// EditOrdDelivery; an order without one leads to AddDelivery. When authorizing is true,
        /// PageCommand is left unchanged in both cases.
        /// </summary>
        void handleSelectedDeliveryByOrder(bool authorizing = false)
        {
            var order = CurrentOrderForDelivery;
            if (order == null)
            {
                return;
            }
            if (order?.DeliveryID.Trim().Length > 0)
            {
                CurrentDeliveryRecord = new Delivery(order.DeliveryID, order.DeliveryDate, order.SupplierID,
                    order.SupplierName, order.InvoiceRef, "");
                CurrentDeliveryRecord.OrderID = order.OrderID;
                CurrentDeliveryRecord.WholesalerCount = 0;
                CurrentDeliveryRecord.LocalCount = 0;
                CurrentDeliveryRecord.CentralBillingCount = 0;
                DeliveryDetailsTitle = "Delivery From Order";
                if (!authorizing)
                    PageCommand = "EditOrdDelivery";
            }
            else
            {
                if (!authorizing)
                    PageCommand = "AddDelivery";
            }
        }
        #endregion
        #region Commands

		public ICommand ScanCommand
        {
            get
            {
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    ScanningStatus = "Scanning";
                    CanExecuteMyCommand();
					
                }));
            }
        }


        /// <summary>
        /// Starts a non-order delivery: sets the page step and title and empties the bound line
        /// list.
        /// </summary>
        public ICommand AddDeliveryCmd
        {
            get
            {
                return addDeliveryCmd ?? (addDeliveryCmd = new Command(() =>
                {
                    PageCommand = "AddDelivery";
                    DeliveryDetailsTitle = "Non-Order Delivery";
                    CurrentDeliveryLines.Clear();
                }));
            }
        }

        /// <summary>
        /// The parameter is "Order" or "NonOrder". "Order" needs at least one order in the list;
        /// "NonOrder" needs a current record and at least one open delivery. When the check fails,
        /// or for any other value, nothing happens.
        /// </summary>
        public ICommand EditDeliveryCmd
        {
            get
            {
                return editDeliveryCmd ?? (editDeliveryCmd = new Command((obj) =>
                {
                    var deliveryType = (string) obj;
                    if (deliveryType == "Order")
                    {
                        if (OrderListForDeliveries.ToList().Count > 0)
                        {
                            PageCommand = "EditDelivery";
                            DeliveryDetailsTitle = "Non-Order Delivery";
                            CurrentDeliveryLines.Clear();
                        }
                    }
                    else if (deliveryType == "NonOrder")
                    {
                        if ((CurrentDeliveryRecord != null) && (OpenDeliverys.ToList().Count > 0))
                        {
                            PageCommand = "EditDelivery";
                            DeliveryDetailsTitle = "Non-Order Delivery";
                            CurrentDeliveryLines.Clear();
                        }
                    }
                }));
            }
        }

        public ICommand AuthorizeDeliveryCmd
        {
            get
            {
                return authorizeDeliveryCmd ?? (authorizeDeliveryCmd = new Command(async (obj) =>
                {
                    var deliveryType = (string) obj;
                    await AuthorizeDelivery(deliveryType);
                }));
            }
        }

        public ICommand DeliveryLineNewScanCmd
        {
            get
            {
                return deliveryLineNewScanCmd ?? (deliveryLineNewScanCmd = new Command(() =>
                {
                    PageCommand = "SCANNEW";
                }));
            }
        }

        public ICommand DeliveryLineEditCmd
        {
            get
            {
                return deliveryLineEditCmd ?? (deliveryLineEditCmd = new Command(() =>
                {
                    PageCommand = "EDITLINE";

                }));
            }
        }

        public ICommand DeliveryRecordAddCmd
        {
            get
            {
                return deliveryRecordAddCmd ?? (deliveryRecordAddCmd = new Command(() =>
                {
                    // Creates a local delivery for the chosen supplier and the entered reference.
                    // It is saved on the server only when the first line is saved.
                    addDelivery(SelectedSupplier, DeliveryRef);
                    PageCommand = "ADDEDDELIVERY";
                }));
            }
        }
        public ICommand OrdDeliveryRecordAddCmd
        {
            get
            {
                // Same as DeliveryRecordAddCmd, but the supplier is built from the selected
                // order's ID and name, so CurrentOrderForDelivery must be set.
                return orDdeliveryRecordAddCmd ?? (orDdeliveryRecordAddCmd = new Command(() =>
                {
                    var order = CurrentOrderForDelivery;
                    var supplierid = CurrentOrderForDelivery.SupplierID;
                    var suppliername = CurrentOrderForDelivery.SupplierName;
                    ISupplierLookup supplierrecord = new SupplierLookup(supplierid, suppliername);
                    

                    addDelivery(supplierrecord, DeliveryRef);
                    PageCommand = "ADDEDDELIVERY";
                }));
            }
        }

        public ICommand DeliveryTotalsCmd
        {
            get { return
                deliveryTotalsCmd ?? (deliveryTotalsCmd = new Command(async () =>
                {
                    await GetDeliveryTotals();
                    PageCommand = "SHOWTOTALS";
                }));
            }
        }

        public ICommand SupplierSelectCmd
        {
            get
            {
                return supplierSelectCmd ?? (supplierSelectCmd = new Command(async () =>
                {
                    PageCommand = "SELECTSUPP";
                }));
            }
        }

        public ICommand LineSaveCmd
        {
            get
            {
                return lineSaveCmd ??
                       (lineSaveCmd = new Command(async () => await execDeliveryRecordUpdate()));
            }
        }

        public ICommand RemoveLineCmd
        {
            get
            {
                return removeLineCmd ?? (removeLineCmd = new Command(() => execRemoveDeliveryLine()));
            }
        }

        public ICommand DeliveryOrderSelelectedCmd
        {
            get
            {
                return deliveryOrderSelelectedCmd ?? (deliveryOrderSelelectedCmd = new Command(() =>
                {
                    handleSelectedDeliveryByOrder();
                }));
            }
        }

        public ICommand SelectDeliveryMenuOption
        {
            get
            {
                return selectDeliveryMenuOption ?? (selectDeliveryMenuOption = new Command((obj) =>
                {
                    DeliveryMenuOptionValue = (string) obj;
                }));
            }
        }
        public ICommand DeliveryOrderMatchCmd
        {
            get
            {
                // The parameter is a match code ("N", "O" or "D"). The selected order's ID is
                // copied onto the current delivery first, because the match query receives only
                // the delivery record.
                return deliveryOrderMatchCmd ?? (deliveryOrderMatchCmd = new Command(async (obj) =>
                {
                    var matchtype = (string) obj;

                    CurrentDeliveryRecord.OrderID = CurrentOrderForDelivery.OrderID;
                    await CheckDeliveryByOrderSummaryList(matchtype);
                }));
            }

        }



        #endregion
        #region Manual Barcode Entry


        /// <summary>
        /// Returns true only when ScanningStatus equals "SCANNING" exactly, using an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        bool CanExecuteMyCommand()
        {
            if (ScanningStatus == "SCANNING")
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Handles a PLU typed by the user, using the same signal check and lookup as the scanner
        /// paths. A unique match goes to processScanCode as keyed input. A non-unique match records
        /// KeyedBarcode as the source and sets FoundMultipleMatchingProducts. Unlike the scanner
        /// path, the fields are cleared only when the signal is too weak.
        /// </summary>
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async param =>
                {
                
                    var keyedPLUID = param as string;
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                    int signalIndicator;
                    if (Int32.TryParse(SignalStrength, out signalIndicator) &&
                        signalIndicator >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                    {
                        try
                        {
                            var isUnique = await PLUSearchAndConfirm(keyedPLUID);
                            if (isUnique)
                            {
                                await processScanCode(keyedPLUID, true);
                            }
                            else
                            {
                                LastBarcodeProcessed = BarcodeProcessed.KeyedBarcode;
                                FoundMultipleMatchingProducts = true;

                            }

                        }
                        catch (DALTimeoutException ex)
                        {
                            DALTimeoutException trap = ex;
                            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                            WRCommunication.AnalyticsLogException(trap);
                            await ActionSheetDisplayer.DisplayAlert("Connection Timeout",
                                "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                        }
                        catch (Exception e)
                        {
                            WRCommunication.AnalyticsLogException(e);
                        }
                    }
                    else
                    {


                        await
                            ActionSheetDisplayer.DisplayAlert("Poor Connection",
                                "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again", "OK");
                        clearDataFields("");
                    }
                }));
            }
        }
		#endregion
    }
}
