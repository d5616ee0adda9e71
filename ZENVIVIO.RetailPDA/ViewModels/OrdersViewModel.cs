/*
 * Runs the order screens of the handheld. It loads suppliers, open orders and the lines of the
 * current order from GlobalData.DAL, turns a scanned or keyed product code into a filled-in order
 * line, saves or deletes one line at a time and authorizes a whole order. The page follows bound
 * properties and the PageCommand and ScanningStatus strings, which commands and async methods set
 * to say what to show next. With the DL scanner, StartScanning, execScanAcquiredCommandDL,
 * processScanCode and ReEnableScan form a loop that waits for one barcode at a time. Server calls
 * share IsBusy as both reentry guard and retry-loop flag.
 */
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
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    /// <summary>
    /// CurrentOrderRecord is the order being worked on and SelectedOrderLine the line being edited,
    /// and most methods read both without a null check. Once mapPriceCheckToOrderLine finds the
    /// scanned PLU already on the order, SelectedOrderLine is the same object as that entry of
    /// CurrentOrderLines. From then on, every edit to the selection also changes the list entry.
    /// </summary>
    public class OrdersViewModel : ViewModel
    {
        /// <summary>
        /// Only GetSupplierList, GetOpenOrders, GetCurrentOrderLines and AuthorizeOrder set this
        /// field from GlobalData.DAL. SetupPackSizesForPLU reads the field, so one of those must
        /// have run first. updateOrder, GetOrderTotals, GetOrderCounts and processScanCode use a
        /// local variable of the same name and leave this field untouched.
        /// </summary>
        private IDataLayer DAL;
        private bool _alreadyScanned;
        private bool _saveButtonEnable;
        private string pageCommand;
        /// <summary>
        /// This is the result of the last updateOrder call. It is reset to false on entry and set
        /// to true only once the server has returned an order. updateOrder returns no value, so
        /// callers read this flag after awaiting it, and a call skipped because IsBusy was set
        /// leaves it false.
        /// </summary>
        private bool _lastOrderUpdateSaved;
        /// <summary>
        /// True when the scanned PLU already has outers or units on the order.
        /// execOrderRecordUpdate then asks REPLACE or ADD instead of appending a new line.
        /// StartScanning and clearDataFields clear it, and so does each save that reaches
        /// updateOrder.
        /// </summary>
        public bool AlreadyScanned
        {
            get => _alreadyScanned;
            set
            {
                _alreadyScanned = value;
                OnPropertyChanged("AlreadyScanned");
            }
        }
        public bool SaveButtonEnable
        {
            get => _saveButtonEnable;
            set
            {
                _saveButtonEnable = value;
                OnPropertyChanged("SaveButtonEnable");
            }
        }
        /// <summary>
        /// Signals the page what to show. Values set in this class include AddOrder, EditOrder,
        /// SCANNEW, SCANPAUSE, EDITLINE, SCANEDITDONE, ADDEDORDER, SHOWTOTALS, SHOWORDERITEMMORE
        /// and SELECTSUPP. updateOrder also reads it, turning SCANNEW into SCANPAUSE during a save
        /// and EDITLINE into SCANEDITDONE afterwards.
        /// </summary>
        public string PageCommand
        {
            get => pageCommand;
            set
            {
                pageCommand = value;
                OnPropertyChanged("PageCommand");
            }
        }

        #region "DELIVERY MATCH PARAMETER VALUES"
        /// <summary>
        /// Each public property below stores into a private backing member and raises
        /// OnPropertyChanged with its own name as a literal string. Renaming a property therefore
        /// means updating that string as well.
        /// </summary>
        private string _pluid {
            get;
            set;
        }
        public string PLUID
        {
            get => _pluid;
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }
        private string _plofCode {
            get;
            set;
        }
        public string PLOFCode
        {
            get => _plofCode;
            set
            {
                _plofCode = value;
                OnPropertyChanged("PLOFCode");
            }
        }
        private string _productDescription {
            get;
            set;
        }
        public string ProductDescription
        {
            get => _productDescription;
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }
        private string _groupDescription {
            get;
            set;
        }
        public string GroupDescription
        {
            get => _groupDescription;
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");
            }
        }
        private string _supplierID {
            get;
            set;
        }
        public string SupplierID
        {
            get => _supplierID;
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");
            }
        }
        /// <summary>
        /// Supplier category passed to GetSuppliers in GetSupplierList, and to GetOpenOrders when
        /// AuthorizeOrder reloads the open orders.
        /// </summary>
        string _supplierType;
        public string SupplierType
        {
            get => _supplierType;
            set
            {
                _supplierType = value;
                OnPropertyChanged("SupplierType");
            }
        }
        /// <summary>
        /// Holds the order ID that the server returned on the last successful updateOrder.
        /// </summary>
        string orderID;
        public string OrderID
        {
            get => orderID;
            set
            {
                orderID = value;
                OnPropertyChanged("OrderID");
            }
        }
        /// <summary>
        /// Reference typed for a new order. addOrder copies it into the new record and then resets
        /// it to empty.
        /// </summary>
        string _orderRef;
        public string OrderRef
        {
            get => _orderRef;
            set
            {
                _orderRef = value;
                OnPropertyChanged("OrderRef");
            }
        }


        private decimal _unitsInOuter {
            get;
            set;
        }
        public decimal UnitsInOuter
        {
            get => _unitsInOuter;
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }
        private decimal _unitsOnOrder {
            get;
            set;
        }
        public decimal UnitsOnOrder
        {
            get => _unitsOnOrder;
            set
            {
                _unitsOnOrder = value;
                OnPropertyChanged("UnitsOnOrder");
            }
        }

        private decimal _units {
            get;
            set;
        }
        public decimal Units
        {
            get => _units;
            set
            {
                _units = value;
                OnPropertyChanged("Units");
            }
        }
        private decimal _outers {
            get;
            set;
        }
        public decimal Outers
        {
            get => _outers;
            set
            {
                _outers = value;
                OnPropertyChanged("Outers");
            }
        }
        /// <summary>
        /// Quantities the matched line held before the rescan. For ADD, execOrderRecordUpdate sums
        /// them with the newly entered amounts: 3 previous outers plus 2 entered gives 5, while
        /// REPLACE keeps 2.
        /// </summary>
        private decimal _unitsPrevious {
            get;
            set;
        }
        public decimal UnitsPrevious
        {
            get => _unitsPrevious;
            set
            {
                _unitsPrevious = value;
                OnPropertyChanged("UnitsPrevious");
            }
        }
        private decimal _outersPrevious {
            get;
            set;
        }
        public decimal OutersPrevious
        {
            get => _outersPrevious;
            set
            {
                _outersPrevious = value;
                OnPropertyChanged("OutersPrevious");
            }
        }
        private decimal _unitCost {
            get;
            set;
        }
        public decimal Cost
        {
            get => _unitCost;
            set
            {
                _unitCost = value;
                OnPropertyChanged("Cost");
            }
        }

        private decimal _margin {
            get;
            set;
        }
        public decimal Margin
        {
            get => _margin;
            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }
        private decimal _unitsInStock {
            get;
            set;
        }
        public decimal UnitsInStock
        {
            get => _unitsInStock;
            set
            {
                _unitsInStock = value;
                OnPropertyChanged("UnitsInStock");
            }
        }
        private IOrderLine _selectedOrderLine;
        /// <summary>
        /// Setting this re-marks IsSelected on every entry of CurrentOrderLines by RecordID before
        /// notifying. SetIsSelectedFlags reads the new value's RecordID, so the value must not be
        /// null while the list has entries.
        /// </summary>
        public IOrderLine SelectedOrderLine
        {
            get => _selectedOrderLine;
            set
            {
                _selectedOrderLine = value;
                SetIsSelectedFlags();                
                OnPropertyChanged("SelectedOrderLine");
            }
        }
        private bool _orderItemSaveSuccess {
            get;
            set;
        }
        public bool OrderItemSaveSuccess
        {
            get => _orderItemSaveSuccess;
            set
            {
                _orderItemSaveSuccess = value;
                OnPropertyChanged("OrderItemSaveSuccess");
            }
        }
        private bool _unitsActivated {
            get;
            set;
        }
        /// <summary>
        /// True when the line is ordered in single units. mapPriceCheckToOrderLine turns it on only
        /// when the existing line has units but no outers and GlobalData.ALLOW_ORDER_IN_UNITS is
        /// set.
        /// </summary>
        public bool UnitsActivated
        {
            get => _unitsActivated;
            set
            {
                _unitsActivated = value;
                OnPropertyChanged("UnitsActivated");
            }
        }
        /// <summary>
        /// Set once from GlobalData.ALLOW_ORDER_IN_UNITS in the constructor, so a later change to
        /// that setting does not reach it.
        /// </summary>
        private bool _enableToggleUnits;
        public bool EnableToggleUnits
        {
            get => _enableToggleUnits;
            set
            {
                _enableToggleUnits = value;
                OnPropertyChanged("EnableToggleUnits");
            }
        }
        #endregion
        #region "DELIVERY PARAMETER METHODS"
        /// <summary>
        /// Compares ScanningStatus with the exact upper-case text "SCANNING", and the comparison is
        /// case-sensitive.
        /// </summary>
        bool CanExecuteMyCommand()
        {
            if (ScanningStatus == "SCANNING")
                return true;
            else
                return false;
        }
        #endregion
        #region "VIEW MODEL PARAMETERS"
        private IOrder _currentOrderRecord;
        /// <summary>
        /// GetCurrentOrderLines, GetOrderTotals and GetOrderCounts replace this whole object with
        /// the server's reply, and HandleSelectedOrder replaces it with a rebuilt copy. A reference
        /// taken earlier can therefore point at an older instance. AuthorizeOrder sets it to null
        /// when it finishes.
        /// </summary>
        public IOrder CurrentOrderRecord
        {
            get => _currentOrderRecord;
            set
            {
                _currentOrderRecord = value;
                OnPropertyChanged("CurrentOrderRecord");
            }
        }
        private ObservableRangeCollection<IOrderLine> _currentOrderLines;
        /// <summary>
        /// GetCurrentOrderLines fills this list newest RecordID first. It is a separate list from
        /// CurrentOrderRecord.Lines, which updateOrder overwrites with just the line being saved.
        /// </summary>
        public ObservableRangeCollection<IOrderLine> CurrentOrderLines
        {
            get => _currentOrderLines;
            set
            {
                _currentOrderLines = value;
                OnPropertyChanged("CurrentOrderLines");
            }
        }
        private ISupplierLookup selectedSupplier;
        public ISupplierLookup SelectedSupplier
        {
            get => selectedSupplier;
            set
            {
                selectedSupplier = value;
                OnPropertyChanged("SelectedSupplier");
            }
        }
        private ObservableRangeCollection<ISupplierLookup> supplierList;
        public ObservableRangeCollection<ISupplierLookup> SupplierList
        {
            get => supplierList;
            set
            {
                supplierList = value;
                OnPropertyChanged("SupplierList");
            }
        }
        private ObservableRangeCollection<IOrder> openOrders;
        /// <summary>
        /// GetOpenOrders fills this newest OrderDate first, and EditOrderCmd does nothing while it
        /// is empty.
        /// </summary>
        public ObservableRangeCollection<IOrder> OpenOrders
        {
            get => openOrders;
            set
            {
                openOrders = value;
                OnPropertyChanged("OpenOrders");
            }
        }
        private ObservableRangeCollection<IPLUPackSizeEntry> availablePackSizes;
        public ObservableRangeCollection<IPLUPackSizeEntry> AvailablePackSizes
        {
            get => availablePackSizes;
            set
            {
                availablePackSizes = value;
                OnPropertyChanged("AvailablePackSizes");
            }
        }
        private PLUPackSizeEntry _selectedPackSize;
        /// <summary>
        /// Choosing a pack copies its PackCost into SelectedOrderLine.OuterCost. A null pack or a
        /// null line leaves the cost unchanged, and clearOrderDetailsFields sets this to null,
        /// which copies nothing.
        /// </summary>
        public PLUPackSizeEntry SelectedPackSize
        {
            get => _selectedPackSize;
            set
            {
                _selectedPackSize = value;
                OnPropertyChanged("SelectedPackSize");
                if (SelectedOrderLine != null && _selectedPackSize != null)
                    SelectedOrderLine.OuterCost = _selectedPackSize.PackCost;
            }
        }
        private string _orderMenuOptionValue;
        public string OrderMenuOptionValue
        {
            get
            {
                return _orderMenuOptionValue;
            }
            set
            {
                _orderMenuOptionValue = value;
                OnPropertyChanged("OrderMenuOptionValue");
            }
        }
        private bool _authorizeSuccess;
        /// <summary>
        /// Set to false when OrderAuthorise throws. It becomes true only after a successful call,
        /// and only once open orders have been reloaded and CurrentOrderRecord cleared.
        /// </summary>
        public bool AuthorizeSuccess
        {
            get => _authorizeSuccess;
            set
            {
                _authorizeSuccess = value;
                OnPropertyChanged("AuthorizeSuccess");
            }
        }
        #endregion
        private ICommand scanCommand;
        /// <summary>
        /// Each command is created on its first read and cached in its backing field, so every
        /// binding receives the same instance.
        /// </summary>
        public ICommand ScanCommand => scanCommand ?? (scanCommand = new Command(obj => {
                    ScanningStatus = "Scanning";
                    CanExecuteMyCommand();
        }));
        private ICommand addOrderCmd;
        /// <summary>
        /// Empties the visible lines for a new order. The order object itself is built by
        /// OrderRecordAddCmd through addOrder.
        /// </summary>
        public ICommand AddOrderCmd => addOrderCmd ?? (addOrderCmd = new Command(obj =>
        {
            PageCommand = "AddOrder";
            CurrentOrderLines.Clear();
        }));
        private ICommand editOrderCmd;
        /// <summary>
        /// Switches to editing only when at least one open order exists; otherwise the command has
        /// no effect.
        /// </summary>
        public ICommand EditOrderCmd => editOrderCmd ?? (editOrderCmd = new Command(obj =>
        {
            if (OpenOrders.ToList().Count > 0)
            {
                PageCommand = "EditOrder";
                CurrentOrderLines.Clear();
            }
        }));
        private ICommand authorizeOrderCmd;
        public ICommand AuthorizeOrderCmd => authorizeOrderCmd ?? (authorizeOrderCmd = new Command(async () =>
        {
            await AuthorizeOrder();
        }));
        private ICommand orderLineNewScanCmd;
        public ICommand OrderLineNewScanCmd => orderLineNewScanCmd ?? (orderLineNewScanCmd = new Command(obj => {
            PageCommand = "SCANNEW";

        }));

        private ICommand orderLineEditCmd;
        public ICommand OrderLineEditCmd => orderLineEditCmd ?? (orderLineEditCmd = new Command(obj => { PageCommand = "EDITLINE"; }));

        private ICommand orderRecordAddCmd;
        /// <summary>
        /// Builds a new order from SelectedSupplier and OrderRef, then signals ADDEDORDER. addOrder
        /// clears OrderRef after reading it.
        /// </summary>
        public ICommand OrderRecordAddCmd => orderRecordAddCmd ?? (orderRecordAddCmd = new Command(obj => { addOrder(SelectedSupplier, OrderRef); PageCommand = "ADDEDORDER"; }

        ));
        private ICommand orderTotalsCmd;
        /// <summary>
        /// PageCommand becomes SHOWTOTALS after GetOrderTotals returns. This happens even when that
        /// call was skipped because IsBusy was already set, or ended in a logged error.
        /// </summary>
        public ICommand OrderTotalsCmd => orderTotalsCmd ?? (orderTotalsCmd = new Command(async obj => {
            await GetOrderTotals();
                PageCommand = "SHOWTOTALS";
            }
        ));
        private ICommand orderShowMoreCmd;
        public ICommand OrdersShowMoreCmd => orderShowMoreCmd ?? (orderShowMoreCmd = new Command(async obj =>
        {
            PageCommand = "SHOWORDERITEMMORE";
        }
        ));

        private ICommand supplierSelectCmd;
        public ICommand SupplierSelectCmd => supplierSelectCmd ?? (supplierSelectCmd = new Command(async obj => {
            PageCommand = "SELECTSUPP";
        }));

        private ICommand lineSaveCmd;
        public ICommand LineSaveCmd => lineSaveCmd ?? (lineSaveCmd = new Command(async obj => { await execOrderRecordUpdate(); }));
        private ICommand removeLineCmd;
        public ICommand RemoveLineCmd => removeLineCmd ?? (removeLineCmd = new Command(obj => execRemoveOrderLine()));

        private ICommand orderSelectedCmd;
        /// <summary>
        /// Runs HandleSelectedOrder in non-authorizing mode. That rebuilds CurrentOrderRecord and
        /// picks EditOrder or AddOrder by whether the order has a non-blank ID.
        /// </summary>
        public ICommand OrderSelelectedCmd => orderSelectedCmd ?? (orderSelectedCmd = new Command(async obj => HandleSelectedOrder()));
        private ICommand selectOrderMenuOption;
        /// <summary>
        /// The parameter is cast to string, so it must be a string or null; any other type throws
        /// InvalidCastException.
        /// </summary>
        public ICommand SelectOrderMenuOption => selectOrderMenuOption ?? (selectOrderMenuOption = new Command(obj =>
        {
            OrderMenuOptionValue = (string)obj;
        }
                                                   ));
        /// <summary>
        /// Creates all four collections before anything else runs, so commands and ReplaceRange
        /// calls do not start on a null list. SelectedSupplier gets an empty SupplierLookup, so
        /// addOrder has an object to read.
        /// </summary>
        public OrdersViewModel()
        {
            ProductDescription = string.Empty;
            CurrentOrderLines = new ObservableRangeCollection<IOrderLine>();
            OpenOrders = new ObservableRangeCollection<IOrder>();
            SupplierList = new ObservableRangeCollection<ISupplierLookup>();
            SelectedSupplier = new SupplierLookup("","");            
            AvailablePackSizes = new ObservableRangeCollection<IPLUPackSizeEntry>();
            EnableToggleUnits = GlobalData.ALLOW_ORDER_IN_UNITS;

        }

        /// <summary>
        /// Resets the per-scan state. On DL scanner devices it then removes the existing listener,
        /// awaits the next barcode and hands it to execScanAcquiredCommandDL. As an async void
        /// method it returns to callers at its first await, and its exceptions do not reach them.
        /// ZXing results are handled by execScanAcquiredCommand instead.
        /// </summary>
        public async void StartScanning()
        {
            AlreadyScanned = false;
            SaveButtonEnable = false;
            UnitsActivated = false;
            AvailablePackSizes = new ObservableRangeCollection<IPLUPackSizeEntry>();
            if (GlobalData.usesDLScanner)
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
                execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
            }
        }
        /// <summary>
        /// Fetches suppliers for the lookup ID and the current SupplierType, moves the preferred
        /// supplier ID to the front, trims every name and pushes the list into SupplierList. For
        /// example [A, preferred, B] becomes [preferred, A, B]. The ID match is exact and
        /// untrimmed. Any exception, including a null name hitting Trim, makes it return null. On
        /// success it returns the same list instance given to ReplaceRange.
        /// </summary>
        public async Task<List<ISupplierLookup>> GetSupplierList(string supplierLookupID)
        {
            List<ISupplierLookup> listOfSuppliers = new List<ISupplierLookup>();
            DAL = GlobalData.DAL;
            IsBusy = true;
            try
            {
                var supplyTypeValue = SupplierType;
                listOfSuppliers = await DAL.GetSuppliers(supplierLookupID, supplyTypeValue);
                IsBusy = false;

                // move the preferred supplier to the first place in the list
                var preferredSupplier = listOfSuppliers.FirstOrDefault(s => s.SupplierID == "HARBOUR W");
                if (preferredSupplier != null)
                {
                    listOfSuppliers.Remove(preferredSupplier);
                    listOfSuppliers.Insert(0, preferredSupplier);
                }
                // trim whitespace from SupplierName
                foreach (ISupplierLookup sup in listOfSuppliers) { sup.SupplierName = sup.SupplierName.Trim(); }
                // The replacement is posted to the main thread and may run after this method has
                // returned. A caller reading SupplierList at once can still see the old entries.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SupplierList.ReplaceRange(listOfSuppliers);
                });


                return listOfSuppliers;
            }
            catch (Exception e)
            {
                IsBusy = false;
                return null;

            }
        }


        /// <summary>
        /// Loads the site's open orders for the supplier type, newest OrderDate first. It selects
        /// the newest only when no order is current, so an order already in progress stays
        /// selected. Data-layer errors are swallowed, and IsBusy is cleared either way.
        /// </summary>
        public async Task GetOpenOrders(string supplierType)
        {
            List<IOrder> ordersList = new List<IOrder>();
            IsBusy = true;
            DAL = GlobalData.DAL;

            try
            {
                ordersList = await DAL.GetOrderList(GlobalData.SITECODE, supplierType);
                ordersList = new List<IOrder>(ordersList.OrderByDescending(i => i.OrderDate));
                OpenOrders.ReplaceRange(ordersList);
                // set current order record to the first record in the list
                if (ordersList != null && ordersList.Count > 0 && CurrentOrderRecord == null)
                    CurrentOrderRecord = ordersList[0];
            }
            catch (Exception e)
            {

            }
            IsBusy = false;


        }

        /// <summary>
        /// Reloads the current order from the server and replaces CurrentOrderRecord with the
        /// returned object. It first copies the new OrderID onto the old instance, so holders of
        /// that instance see the ID too. CurrentOrderRecord must be set beforehand. Errors are
        /// swallowed, and IsBusy is cleared at the end even when a caller such as updateOrder had
        /// set it.
        /// </summary>
        public async Task GetCurrentOrderLines()
        {
            IsBusy = true;
            if (CurrentOrderLines != null)
                CurrentOrderLines.Clear();
            DAL = GlobalData.DAL;
            try
            {
                IOrder returnedOL = await DAL.GetOrderLines(CurrentOrderRecord);
                CurrentOrderRecord.OrderID = returnedOL.OrderID;
                CurrentOrderRecord = returnedOL;
                int lineCount = returnedOL.LineCount;
                if (returnedOL.Lines != null && returnedOL.Lines.Count > 0)
                {
                    // Sorted by descending RecordID; for example, RecordIDs 5, 9, 7 are listed as
                    // 9, 7, 5.
                    returnedOL.Lines = new List<IOrderLine>(returnedOL.Lines.OrderByDescending(i => i.RecordID));
                }
                // A missing or empty line list installs a new empty collection instead of clearing
                // the old one, which raises the CurrentOrderLines change notification.
                if (returnedOL.Lines == null || returnedOL.Lines.Count == 0)
                {
                    // clear the list if it is currently populated
                    CurrentOrderLines = new ObservableRangeCollection<IOrderLine>();
                }
                if (returnedOL.Lines != null && returnedOL.Lines.Count > 0)
                {
                    CurrentOrderLines.ReplaceRange(returnedOL.Lines);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentOrderLines.ReplaceRange(returnedOL.Lines);
                    });
                }
            }
            catch (Exception e)
            {

            }
            IsBusy = false;
        }

        /// <summary>
        /// Locates the selected line in a snapshot of CurrentOrderLines by RecordID, marks it for
        /// deletion and sends it through updateOrder. The line is dropped and the snapshot written
        /// back only if that save succeeds. The first remaining line, or null, then becomes the
        /// selection. With no matching RecordID nothing is sent and the list is rewritten
        /// unchanged.
        /// </summary>
        private async void execRemoveOrderLine()
        {
            int recordIDToLookFor = SelectedOrderLine.RecordID;
            var currLines = CurrentOrderLines.ToList();
            int linePos = 0;
            foreach (IOrderLine ol in currLines)
            {
                if (ol.RecordID == recordIDToLookFor)
                {
                    // Op is set on both the list entry and SelectedOrderLine because they can be
                    // separate objects sharing a RecordID. Only SelectedOrderLine is sent.
                    ol.Op = "DELETE";
                    SelectedOrderLine.Op = "DELETE";
                    await updateOrder(SelectedOrderLine);
                    if (!_lastOrderUpdateSaved)
                        return;
                    currLines.RemoveAt(linePos);
                    break;
                }
                linePos++;
            }
            CurrentOrderLines.ReplaceRange(currLines);
            SelectedOrderLine = CurrentOrderLines.ToList().FirstOrDefault();
        }


        /// <summary>
        /// Replaces CurrentOrderRecord with a new Order carrying the same ID, dates and supplier,
        /// the reference "Ref" and zeroed wholesaler, local and central-billing counts. Without
        /// authorizing it sets PageCommand to EditOrder for a non-blank ID and to AddOrder
        /// otherwise. When authorizing, a blank ID leaves everything as it was. A null
        /// CurrentOrderRecord does nothing.
        /// </summary>
        private void HandleSelectedOrder(bool authorizing = false)
        {
           
            var order = CurrentOrderRecord;
            if (order != null)
            {
                if (order?.OrderID.Trim().Length > 0)
                {
                    CurrentOrderRecord = new Order(order.OrderID, order.OrderDate, order.DueDate, order.SupplierID, order.SupplierName, "Ref", "");
                    CurrentOrderRecord.OrderID = order.OrderID;
                    CurrentOrderRecord.WholesalerCount = 0;
                    CurrentOrderRecord.LocalCount = 0;
                    CurrentOrderRecord.CentralBillingCount = 0;
                    if (!authorizing)
                        PageCommand = "EditOrder";
                }
                else
                    if (!authorizing)
                    PageCommand = "AddOrder";
            }
        }

        /// <summary>
        /// Creates an order dated now with the literal ID "ORD???????"; updateOrder overwrites that
        /// ID with the server's reply on the first save. The preferred supplier ID gets a due date
        /// five days from now, and every other supplier is due now. Lines starts as an empty list
        /// so execOrderRecordUpdate can append to it.
        /// </summary>
        public void addOrder(ISupplierLookup supplier, string orderRef)
        {
            if (supplier.SupplierID == "HARBOUR W")
            {
                CurrentOrderRecord = new Order("ORD???????", DateTime.Now, DateTime.Now.AddDays(5), supplier.SupplierID, supplier.SupplierName, orderRef, "");
            }
            else
            {
                CurrentOrderRecord = new Order("ORD???????", DateTime.Now, DateTime.Now, supplier.SupplierID, supplier.SupplierName, orderRef, "");
            }

            CurrentOrderRecord.Lines = new List<IOrderLine>();

            OrderRef = "";
        }

        /// <summary>
        /// Needs a YES confirmation and a non-empty OrderID. It rebuilds the record through
        /// HandleSelectedOrder(true) and loads the lines when Lines is null. Every line must have a
        /// PLOFCode. Each failed check shows an alert and returns before the server is called.
        /// After OrderAuthorise, open orders for SupplierType are reloaded and CurrentOrderRecord
        /// cleared, whether or not the call succeeded.
        /// </summary>
        public async Task AuthorizeOrder()
        {
            bool answer = await ActionSheetDisplayer.DisplayAlert("Confirm Order", "Are you sure you want to confirm and authorise this order?", "YES", "NO");
            if (answer == false)
                return;
            if (CurrentOrderRecord != null && CurrentOrderRecord.OrderID.Length == 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Cannot Authorize", "You must add items to a delivery on this order before authorizing", "OK");
                return;
            }

            if (CurrentOrderRecord != null)
            {
                HandleSelectedOrder(true);
            }
            else
            {
                await ActionSheetDisplayer.DisplayAlert("Error", "You must choose an order matched to a delivery before attempting to authorize", "OK");
                return;
            }
            if (CurrentOrderRecord == null)
            {
                await ActionSheetDisplayer.DisplayAlert("Error", "You must choose a delivery before attempting to authorize", "OK");
                return;
            }
            // When the record has no Lines, GetCurrentOrderLines fetches the server copy and
            // replaces CurrentOrderRecord with it. The check is repeated because that load
            // swallows errors and can leave Lines null.
            if (CurrentOrderRecord.Lines == null)
            {
                await GetCurrentOrderLines();
            }
            if (CurrentOrderRecord.Lines == null)
            {
                await ActionSheetDisplayer.DisplayAlert("Error", "The lines for this order could not be loaded. Please try again", "OK");
                return;
            }
            // Each line is cast to OrderLine to read PLOFCode, so every entry must be that
            // concrete type. One blank code stops the whole authorisation.
            foreach (IOrderLine l in CurrentOrderRecord.Lines)
            {
                if (string.IsNullOrEmpty(((OrderLine)l).PLOFCode))
                {
                    await ActionSheetDisplayer.DisplayAlert("Error", "At least one item on this order has an unassigned or blank PLOF Code. Please fix this before attempting to authorize the order", "OK");
                    return;
                }
            }
            DAL = GlobalData.DAL;
            IsBusy = true;
            bool authorised = true;
            try
            {
                await DAL.OrderAuthorise(CurrentOrderRecord);
                IsBusy = false;
            }
            catch (Exception e)
            {
                authorised = false;
                AuthorizeSuccess = false;
            }
            // Both outcomes reload the open orders and clear the record. AuthorizeSuccess turns
            // true only after that, so a handler reacting to it sees the refreshed list.
            IsBusy = false;
            await GetOpenOrders(SupplierType);
            CurrentOrderRecord = null;
            if (authorised)
                AuthorizeSuccess = true;
        }

        /// <summary>
        /// Sends one line: CurrentOrderRecord.Lines is replaced by a list holding only updateLine,
        /// and the whole record goes to OrderUpdate. It returns at once when IsBusy is set. A
        /// timeout prompts the user and loops, and other errors show Save Failed and end with no
        /// result. On success it stores the server's order ID and line RecordID, briefly raises
        /// OrderItemSaveSuccess, reloads the lines and advances PageCommand.
        /// </summary>
        public async Task updateOrder(IOrderLine updateLine)
        {
            _lastOrderUpdateSaved = false;
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
                return;
            IsBusy = true;
            // SCANPAUSE marks a save started from a new scan. After success the same value makes
            // this method call StartScanning, which waits for the next barcode.
            if (PageCommand == "SCANNEW")
                PageCommand = "SCANPAUSE";
            IOrder orderSheet = null;
            // IsBusy is the loop condition. The finally block clears it unless a timeout set
            // retry, so the loop makes one attempt per pass until an attempt does not time out.
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        // _temp refers to the same object as CurrentOrderRecord. After this,
                        // CurrentOrderRecord.Lines holds only updateLine until
                        // GetCurrentOrderLines replaces the record.
                        IOrder _temp = CurrentOrderRecord;
                        _temp.Lines = new List<IOrderLine>();
                        _temp.Lines.Add(updateLine);
                        int tempRecID = SelectedOrderLine.RecordID;
                        orderSheet = await DAL.OrderUpdate(CurrentOrderRecord);
                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        await ActionSheetDisplayer.DisplayAlert("Save Failed", "The order could not be updated. Please try again", "OK");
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
                        int signVal;
                        // SignalStrength is text. A value that is not an integer, or is below
                        // MINIMUM_SIGNAL_FOR_FORCE_CONNECTION, skips ForceConnect and the loop
                        // simply tries again.
                        if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }
            if (orderSheet == null)
                return;
            _lastOrderUpdateSaved = true;
            // IsBusy is raised again so busy-guarded calls return while the success flag, reload
            // and rescan run; GetCurrentOrderLines clears it on its way out.
            IsBusy = true;

            OrderItemSaveSuccess = true;
            CurrentOrderRecord.OrderID = orderSheet.OrderID;
            OrderID = orderSheet.OrderID;
            // The reply's first line carries the stored RecordID, so Lines must not be empty. If
            // the server stored the line as RecordID 42, the selection gets 42, and later saves or
            // deletes of it use 42.
            SelectedOrderLine.RecordID = orderSheet.Lines[0].RecordID;
            // OrderItemSaveSuccess stays true for 1300 ms before being reset, and the line reload
            // waits until that delay ends.
            await WaitAndExecute(1300, () =>
            {
                OrderItemSaveSuccess = false;
            });
            await GetCurrentOrderLines();
            if (PageCommand == "EDITLINE")
                PageCommand = "SCANEDITDONE";
            else if (PageCommand == "SCANPAUSE")
                StartScanning();
            IsBusy = false;

        }
        /// <summary>
        /// Asks the server for the current order's totals, replaces CurrentOrderRecord with the
        /// reply and trims trailing spaces from its SupplierID. Timeouts prompt and retry as in
        /// updateOrder, and other errors are only logged. When IsBusy is already set it returns
        /// without doing anything.
        /// </summary>
        public async Task GetOrderTotals()
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
                return;
            IsBusy = true;
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        CurrentOrderRecord = await DAL.GetOrderTotals(CurrentOrderRecord);
                        int _tempcheck = CurrentOrderRecord.SupplierID.Length;
                        if (CurrentOrderRecord.SupplierID != null)
                        {
                            CurrentOrderRecord.SupplierID = CurrentOrderRecord.SupplierID.TrimEnd();
                        }
                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(new Exception("Delivery totals check timeout exceeded"));
                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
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
                        int signVal;
                        if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces CurrentOrderRecord with the counts returned for the site. Unlike the other
        /// loops, a timeout here retries without asking the user. The continue still runs the
        /// finally block, which keeps IsBusy set and may force a reconnect, and the loop goes round
        /// again.
        /// </summary>
        public async Task GetOrderCounts()
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
                return;
            IsBusy = true;
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        CurrentOrderRecord = await DAL.GetOrderCounts(GlobalData.SITECODE);
                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(new Exception("Order counts check timeout exceeded"));
                        WRCommunication.AnalyticsLogException(dt);
                        retry = true;
                        continue;
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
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
                        int signVal;
                        if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the edited line. When GlobalData.HH_Outers_Units_Prompt is on and outers or units
        /// exceed HH_PROMPTUNITS_OUTERSCOUNT, the user must answer Yes; with a limit of 50, 60
        /// outers prompts and 40 does not. A pack size is required. A line already on the order is
        /// merged by REPLACE or ADD, and a new line is appended. After a successful save, a blank
        /// OrderLine for the order becomes selected.
        /// </summary>
        private async Task execOrderRecordUpdate()
        {


            string proceed = "";

            if (GlobalData.HH_Outers_Units_Prompt)
            {
                if (SelectedOrderLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT || SelectedOrderLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    proceed = await ActionSheetDisplayer.DisplayActionSheet(string.Format("You entered a qty of over {0}, are you sure you wish to proceed?",
                    SelectedOrderLine.Outers), null, null, "Yes", "No");
                }
                else proceed = "Yes";
            }
            else proceed = "Yes";

            if (proceed == "Yes")
            {
                if (SelectedPackSize != null)
                {
                    // The scanner listener is removed before the prompts and the save. updateOrder
                    // restarts scanning afterwards when PageCommand was SCANNEW.
                    RemoveScanListener();
                    if (AlreadyScanned)
                    {
                        string updateOption = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action", "Cancel", null, "REPLACE", "ADD");
                        // Cancel and a dismissed sheet both return without saving, and the entered
                        // quantities stay on the line.
                        if (updateOption == "Cancel" || updateOption == null) return;
                        if (updateOption == "ADD")
                        {
                            SelectedOrderLine.Units = UnitsPrevious + SelectedOrderLine.Units;
                            SelectedOrderLine.Outers = OutersPrevious + SelectedOrderLine.Outers;
                        }
                        // Every entry of CurrentOrderRecord.Lines with the same PLUID takes the
                        // merged quantities. updateOrder itself sends only SelectedOrderLine and
                        // replaces Lines.
                        foreach (IOrderLine ol in CurrentOrderRecord.Lines)
                        {
                            if (ol.PLUID.Equals(SelectedOrderLine.PLUID))
                            {
                                ol.Units = SelectedOrderLine.Units;
                                ol.Outers = SelectedOrderLine.Outers;
                                SelectedOrderLine.PLUOuterSizeID = SelectedPackSize?.PLUOuterSizeID;
                                SelectedOrderLine.PLUOuterSizeDescription = SelectedPackSize?.PLUOuterSizeID;
                            }

                        }


                    }
                    else
                    {
                        if (SelectedOrderLine != null)
                        {
                            SelectedOrderLine.PLUOuterSizeID = SelectedPackSize?.PLUOuterSizeID;
                            SelectedOrderLine.PLUOuterSizeDescription = SelectedPackSize?.PLUOuterSizeID;
                            CurrentOrderRecord.Lines.Add(SelectedOrderLine);
                        }
                        else
                            return;
                    }
                    AlreadyScanned = false;
                    if (CurrentOrderRecord.InvoiceRef == null)
                        CurrentOrderRecord.InvoiceRef = CurrentOrderRecord.InvoiceRef;
                    await updateOrder(SelectedOrderLine);
                    // A failed or skipped save returns here, so the edited line stays selected and
                    // can be saved again.
                    if (!_lastOrderUpdateSaved)
                        return;
                    // A fresh line tied to the order ID the server just returned becomes the
                    // selection for the next product.
                    SelectedOrderLine = new OrderLine(CurrentOrderRecord.OrderID);
                    SaveButtonEnable = false;
                }
                else
                {
                    await ActionSheetDisplayer.DisplayAlert("Pack size not selected", "Please select a packsize from the dropdown", "OK");
                }
            }

        }
        private ICommand keyedBarcodeCompleteCmd;
        /// <summary>
        /// Handles a PLU typed on the keyboard. Lookup starts only when the signal parses to at
        /// least MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION; otherwise Poor Connection is shown and the
        /// product fields are cleared. A code confirmed by PLUSearchAndConfirm goes through
        /// processScanCode with keyboardPLU set, so an accepted product ends with
        /// ScanningProcessedK rather than ScanningProcessed.
        /// </summary>
        public ICommand KeyedBarcodeCompleteCmd => keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command<object>( async (param) =>
        {
            string keyedPLUID = param as string;
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            int signVal;
            if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
            {
                try
                {
                    if (await PLUSearchAndConfirm(keyedPLUID))
                    {
                        await processScanCode(keyedPLUID, true);
                    }
                    else
                    {
                        LastBarcodeProcessed = BarcodeProcessed.KeyedBarcode; // Because keyed in and no match was made
                        FoundMultipleMatchingProducts = true;
                    }
                }
                catch (DALTimeoutException dt)
                {
                    DALTimeoutException e = dt as DALTimeoutException;
                    SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                    WRCommunication.AnalyticsLogException(e);
                    await ActionSheetDisplayer.DisplayAlert("Connection Timeout", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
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
        }));
        /// <summary>
        /// Fills SelectedOrderLine from a price check. A CurrentOrderLines entry with the same
        /// PLUID becomes the selection, the last match winning, so the edits below change that
        /// entry in place. If it already holds outers or units, those become the previous amounts
        /// and AlreadyScanned is set. It then copies product, stock and sales figures, takes
        /// OuterCost from the selected pack, works out margin and suggested outers, and enables
        /// saving.
        /// </summary>
        private async Task mapPriceCheckToOrderLine(IPriceCheck pc)
        {
            // Lines are loaded only when the record has none. The search below uses
            // CurrentOrderLines, which that load also fills.
            if (CurrentOrderRecord.Lines == null)
            {
                await GetCurrentOrderLines();
            }
            foreach (IOrderLine ol_temp in CurrentOrderLines)
            {
                if (ol_temp.PLUID.Equals(pc.PLUID))
                {
                    SelectedOrderLine = ol_temp;
                }
            }
            if (SelectedOrderLine.Outers > 0 || SelectedOrderLine.Units > 0)
            {
                UnitsPrevious = SelectedOrderLine.Units;
                OutersPrevious = SelectedOrderLine.Outers;
                AlreadyScanned = true;
                // Outers take precedence, so a line holding both outers and units opens in outer
                // mode.
                if (SelectedOrderLine.Outers > 0)
                {
                    UnitsActivated = false;
                }
                else if (SelectedOrderLine.Units > 0 && GlobalData.ALLOW_ORDER_IN_UNITS)
                {
                    UnitsActivated = true;
                }
                // The line's own units are zeroed only after UnitsPrevious has captured them, so
                // ADD still adds the old units back.
                if (!GlobalData.ALLOW_ORDER_IN_UNITS) {
                    SelectedOrderLine.Units = 0;
                }
            }
            SelectedOrderLine.PLUID = pc.PLUID;
            SelectedOrderLine.PLUBarcode = pc.PLUID;
            SelectedOrderLine.PLUDescription = pc.Description;
            SelectedOrderLine.SellPrice = pc.RetailPrice; ;// per unit not outer
            SelectedOrderLine.PLOFCode = pc.PLOFCode;
            SelectedOrderLine.UnitsInOuter = pc.UnitsInOuter;
            SelectedOrderLine.UnitsInStock = pc.UnitsInStock;
            SelectedOrderLine.DepartmentName = pc.DepartmentDesc;
            SelectedOrderLine.GroupName = pc.GroupDesc;
            SelectedOrderLine.PLUOuterSizeID = pc.PLUOuterSizeID;
            SelectedOrderLine.LastSoldDate = pc.LastSold;
            SelectedOrderLine.PLULastWeekSales = Convert.ToInt32(pc.Wk1Sales);
            SelectedOrderLine.PLULastWeek2Sales = Convert.ToInt32(pc.Wk2Sales);
            SelectedOrderLine.PLULastWeek3Sales = Convert.ToInt32(pc.Wk3Sales);
            SelectedOrderLine.PLULastWeek4Sales = Convert.ToInt32(pc.Wk4Sales);
            SelectedOrderLine.LastOrderDate = pc.LastOrderDate;
            if (SelectedPackSize != null) SelectedOrderLine.OuterCost = SelectedPackSize.PackCost;
            SelectedOrderLine.UnitsOnOrder = pc.UnitsOnOrder;
            SelectedOrderLine.UnitsInStock = pc.UnitsInStock;
            // Unit cost is the outer cost divided by units per outer. With sell 2.00, outer cost
            // 12.00 and 12 per outer, unit cost is 1.00 and margin is round(100 × 1.00 / 2.00) =
            // 50. The calculation is skipped unless all three values are positive, which keeps
            // both divisions away from zero.
            if (SelectedOrderLine.OuterCost > 0.0M && SelectedOrderLine.SellPrice > 0.0M && SelectedOrderLine.UnitsInOuter > 0)
            {
                // margin ((sellprice - Actualcost)/sellprice)*100
                SelectedOrderLine.Margin = Math.Round(100 * (SelectedOrderLine.SellPrice - SelectedOrderLine.OuterCost / SelectedOrderLine.UnitsInOuter) / SelectedOrderLine.SellPrice);
            }
            // Average weekly sales over four weeks, in outers: sales of 10, 14, 12 and 12 with 12
            // units per outer give 48 / (4 × 12) = 1.
            if (SelectedOrderLine.UnitsInOuter != 0)
            {
                SelectedOrderLine.RecOrderOuters = (SelectedOrderLine.PLULastWeekSales + SelectedOrderLine.PLULastWeek2Sales + SelectedOrderLine.PLULastWeek3Sales + SelectedOrderLine.PLULastWeek4Sales) / (4 * SelectedOrderLine.UnitsInOuter);
            }
            SaveButtonEnable = true;
        }

        /// <summary>
        /// Keeps only pack sizes whose trimmed SupplierID matches the order's supplier, and the
        /// first entry per PLUOuterSizeID. For supplier S1, entries (S1, CASE), (S1, CASE) and (S2,
        /// TRAY) leave one CASE entry. The pack matching the line's outer size ID, compared trimmed
        /// with null as empty, is selected. A line without an ID takes the first entry, or null for
        /// an empty list. Entries are cast to PLUPackSizeEntry.
        /// </summary>
        private async Task SetupPackSizesForPLU(IOrderLine orderLine, string PLUID)
        {

            List<IPLUPackSizeEntry> packSizeList = await DAL.GetPackSizesForSuppliedPLU(GlobalData.SITECODE, PLUID, "");
            packSizeList = packSizeList.Where(p => p.SupplierID.Trim().Equals(CurrentOrderRecord.SupplierID.Trim())).GroupBy(p => p.PLUOuterSizeID).Select(x => x.First()).ToList();
            AvailablePackSizes.ReplaceRange(packSizeList);
            // assign the selected pack size appropriately when the product has been scanned twice
            foreach (PLUPackSizeEntry p in packSizeList)
            {
                if (p.PLUOuterSizeID.Trim().Equals((orderLine.PLUOuterSizeID ?? "").Trim()))
                {
                    SelectedPackSize = p;
                }
            }
            if (string.IsNullOrEmpty(orderLine.PLUOuterSizeID))
            {
                SelectedPackSize = (PLUPackSizeEntry)packSizeList.FirstOrDefault();
            }
        }
        /// <summary>
        /// Looks up the code and fills SelectedOrderLine when the product is known, active and
        /// linked to the order's supplier. Each rejection shows an alert, clears the product fields
        /// and sets productOK false, which stops later checks. It returns immediately when IsBusy
        /// is set. Timeouts prompt and retry the whole lookup, and other errors are logged. An
        /// accepted product sets ScanningStatus to show whether it was scanned or keyed.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
                return;
            IsBusy = true;
            IOrderLine _orderLine = null;

            bool productOK = true;
            IPriceCheck priceCheck;

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();

                           priceCheck = await DAL.GetPluDetails(scanCode);
                        // show warning on product not found in retail
                        if (productOK && priceCheck != null && priceCheck.Description.StartsWith("NOT ON FILE"))
                        {
                            await ActionSheetDisplayer.DisplayAlert("Product Not Found", "Please check with administrator as product doesn't exist in WinRetail", "OK");
                            productOK = false;
                            // The same line object is put back as the selection. By then
                            // clearOrderDetailsFields has blanked its fields and briefly selected
                            // a new OrderLine.
                            IOrderLine localLine = SelectedOrderLine;
                            clearDataFields("");
                            clearOrderDetailsFields();
                            SelectedOrderLine = localLine;
                        }
                        if (productOK && !priceCheck.IsActiveProduct)
                        {
                            await ActionSheetDisplayer.DisplayAlert("Product Not Active", "Only Products in Active Status can be returned", "OK");
                            IOrderLine localLine = SelectedOrderLine;
                            clearDataFields("");
                            clearOrderDetailsFields();
                            SelectedOrderLine = localLine;
                            productOK = false;
                        }
                        // A price check with an empty PLUID passes the earlier checks but fills
                        // nothing, and the scan still counts as processed.
                        if (productOK && priceCheck.PLUID != null && priceCheck.PLUID.Length > 0)
                        {
                            // found a match - now check the linked supplier for this PLU
                            if (!await DAL.IsPLULinkedToSupplier(GlobalData.SITECODE, priceCheck.PLUID, CurrentOrderRecord.SupplierID))
                            {
                                await ActionSheetDisplayer.DisplayAlert("PLU cannot be added to Order.", "This product is not currently linked to the selected supplier.\n\n", "OK");
                                IOrderLine localLine = SelectedOrderLine;
                                clearDataFields("");
                                clearOrderDetailsFields();
                                SelectedOrderLine = localLine; ;
                                productOK = false;
                            }
                            else
                            {
                                // At this point _orderLine is SelectedOrderLine. Its cost and
                                // outer size ID come from the price check before the pack sizes
                                // load, so SetupPackSizesForPLU can pick the matching pack and
                                // overwrite the cost with its PackCost.
                                _orderLine = SelectedOrderLine;
                                priceCheck.SupplierID = CurrentOrderRecord.SupplierID;
                                _orderLine.OuterCost = priceCheck.Cost;
                                _orderLine.PLUOuterSizeID = priceCheck.PLUOuterSizeID;

                                // Pack sizes must be set first, because mapPriceCheckToOrderLine
                                // reads SelectedPackSize for OuterCost and the margin.
                                await SetupPackSizesForPLU(_orderLine, priceCheck.PLUID);
                                await priceCheck.GetPLUExtraDetails();
                                await mapPriceCheckToOrderLine(priceCheck);
                            }

                        }
                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(new Exception("GetDeliveryPLU timeout exceeded"));
                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception e)
                    {
                        WRCommunication.AnalyticsLogException(e);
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
                        int signVal;
                        if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                        {
                            await DAL.ForceConnect();
                        }
                    }
                }
            }
            // ReEnableScan reads ScanningStatus when called, before the processed status below is
            // written, and runs on without being awaited.
            ReEnableScan();
            if (productOK)
            {
                if (!keyboardPLU) {
                    if (productOK)
                        ScanningStatus = "ScanningProcessed";
                    else
                        ScanningStatus = "ScanProductFail";
                }
                else
                {
                    if (productOK)
                        ScanningStatus = "ScanningProcessedK";
                    else
                        ScanningStatus = "ScanProductFail";

                }
                IsBusy = false;
            }
        }
        /// <summary>
        /// Takes a ZXing Result, marks the scan complete and runs processScanCode on its text;
        /// empty text is ignored. Unlike the DL path, it neither clears the fields nor checks
        /// signal strength first.
        /// </summary>
        protected override async void execScanAcquiredCommand(object obj)
        {
            Result scanResult = obj as Result;
            ScanningStatus = "ScanningComplete";
            if (!string.IsNullOrEmpty(scanResult.Text))
            {
                await processScanCode(scanResult.Text);
                CanExecuteMyCommand();
            }
        }

        /// <summary>
        /// Continues the DL loop only when the scanner is in use and ScanningStatus is still
        /// ScanningCompleteDL. It then waits for the next code and passes it to
        /// execScanAcquiredCommandDL, whose processing leads back here.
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
        /// The action runs after the delay, and a caller that awaits this is held for the whole
        /// delay, as updateOrder is for 1300 ms.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }

        /// <summary>
        /// Resets the product summary, the previous quantities and AlreadyScanned, and disables
        /// saving. SelectedOrderLine and SelectedPackSize are left for clearOrderDetailsFields,
        /// which callers run alongside this.
        /// </summary>
        public void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = "";
            PLOFCode = "";
            SupplierID = "";
            UnitsInOuter = 0;
            Cost = 0.0M;
            Margin = 0.0M;
            Units = 0.0M;
            Outers = 0.0M;
            OutersPrevious = 0.0M;
            UnitsPrevious = 0.0M;
            AlreadyScanned = false;
            UnitsInStock = 0;
            UnitsOnOrder = 0;
            SaveButtonEnable = false;

        }

        /// <summary>
        /// Blanks the current SelectedOrderLine object in place, clears SelectedPackSize and
        /// selects a new OrderLine for the current order. When the old object is an entry of
        /// CurrentOrderLines, that entry is emptied too. Nothing happens when no line is selected;
        /// otherwise CurrentOrderRecord must be set.
        /// </summary>
        public void clearOrderDetailsFields()
        {
            if (SelectedOrderLine != null)
            {
                SelectedOrderLine.PLUID = "";
                SelectedOrderLine.Units = 0.0M;
                SelectedOrderLine.Outers = 0.0M;
                SelectedOrderLine.GroupName = "";
                SelectedOrderLine.UnitsInOuter = 0;
                SelectedOrderLine.OuterCost = 0.0M;
                SelectedOrderLine.LastOrderDate = null;
                SelectedOrderLine.UnitsInStock = 0.0M;
                SelectedOrderLine.PLOFCode = "";
                SelectedOrderLine.PLUOuterSizeID = "";
                SelectedOrderLine.PLULastWeek2Sales = 0;
                SelectedOrderLine.PLULastWeek3Sales = 0;
                SelectedOrderLine.PLULastWeek4Sales = 0;
                SelectedOrderLine.UnitsOnOrder = 0.0M;
                SelectedOrderLine.SellPrice = 0.0M;
                // Cleared before the new line is selected, so the pack-size setter copies no cost
                // onto it.
                SelectedPackSize = null;
                SelectedOrderLine = new OrderLine(CurrentOrderRecord.OrderID);
            }

        }
        /// <summary>
        /// Handles one DL code. It sets ScanningComplete DL status for ReEnableScan, clears the
        /// previous product and looks the code up when the signal is at least
        /// MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION. A confirmed code goes through processScanCode;
        /// otherwise FoundMultipleMatchingProducts is raised. An empty code is ignored, and since
        /// nothing then waits for another code, the scan loop stops there.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string codeScanned = obj as string;
            ScanningStatus = "ScanningCompleteDL";
            if (!string.IsNullOrEmpty(codeScanned))
            {
                clearDataFields(codeScanned);
                clearOrderDetailsFields();
                LastBarcodeProcessed = BarcodeProcessed.ScannedBarcode;
                SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                int signVal;
                if (Int32.TryParse(SignalStrength, out signVal) && signVal >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                {
                    try
                    {
                        if (await PLUSearchAndConfirm(codeScanned))
                        {
                            await processScanCode(codeScanned);
                        }
                        else
                        {
                            FoundMultipleMatchingProducts = true;
                        }
                    }
                    catch (DALTimeoutException dt)
                    {
                        DALTimeoutException e = dt as DALTimeoutException;
                        SignalStrength = DependencyService.Get<IWifiSignalStrengthResult>().GetWifiStrength();
                        WRCommunication.AnalyticsLogException(e);
                        await ActionSheetDisplayer.DisplayAlert("Connection Timeout", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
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

        public void SetIsSelectedFlags()
        {
            foreach (IOrderLine ol in CurrentOrderLines)
            {
                if (SelectedOrderLine.RecordID == ol.RecordID)
                {
                    ol.IsSelected = true;
                }
                else
                {
                    ol.IsSelected = false;
                }
            }
        }


    }
}
