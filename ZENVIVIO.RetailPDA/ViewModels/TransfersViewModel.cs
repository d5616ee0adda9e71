/*
 * Drives the stock transfer pages: it loads destination sites, open transfers and the lines of the
 * chosen transfer from the data layer in GlobalData.DAL, and exposes them as bindable collections.
 * Barcodes arrive from the camera through execScanAcquiredCommand, from a device listener through
 * StartScanning and ReEnableScan, or from the keyboard through KeyedBarcodeCompleteCmd. All three
 * paths go through processScanCode, which looks up the product and fills the detail properties and
 * SelectedTransferLine. LineSaveCmd, RemoveLineCmd and the send and receive commands then write
 * back through updateTransfer2, updateTransfer or commitTransfer. IsBusy is shared by these calls
 * and stops a second data call from starting while one runs. PageCommand and ScanningStatus
 * strings tell whatever observes them what step has just finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Interfaces;
using System.ComponentModel;
namespace ZENVIVIO.RetailPDA.ViewModels
{
    /// <summary>
    /// A ViewModel for Transfer related Pages
    /// </summary>
    /// <seealso cref="ZENVIVIO.RetailPDA.ViewModels.ViewModel" />
    public class TransfersViewModel : ViewModel
    {
        /// <summary>
        /// Data layer handle. The public loading methods copy it from GlobalData.DAL on each call,
        /// while the save, scan and commit methods use a local variable of the same name instead.
        /// </summary>
        private Services.DataLayer.IDataLayer DAL;
        /// <summary>
        /// Backing value for PageCommand. It holds step codes such as "AddTransfer",
        /// "EditTransfer", "SCANNEW", "EDITLINE", "SELECTSITE", "ADDEDTRANSFER" and "SCANEDITDONE",
        /// which the commands below set.
        /// </summary>
        private string pageCommand;
        private DateTime? _lastSold;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TransfersViewModel"/> class.
        /// </summary>
        public TransfersViewModel()
        {
            // Starts with an empty description rather than null, matching what clearDataFields
            // writes.
            this.ProductDescription = "";

            // The three collections are created once here. Later loads call ReplaceRange on the
            // same instances, so bindings made at page creation keep seeing new data. The one
            // exception is the empty-lines case in GetCurrentTranfersLines.
            CurrentTransferLines = new ObservableRangeCollection<ITransferLine>();
            OpenTransfers = new ObservableRangeCollection<ITransfer>();
            TransferSiteList = new ObservableRangeCollection<ITransferSite>();
            // Gives the site picker a blank TransferSite object, so SelectedTransferSite is not
            // null before the user picks a site.
            SelectedTransferSite = new TransferSite();
            // Reset the Count on the Running Total Scan
            this.ScanQuantity = 0;
        }

        #endregion Constructor

        /// <summary>
        /// Arms a single device-barcode read. After each barcode, ReEnableScan re-arms the read as
        /// long as ScanningStatus is still "ScanningCompleteDL", which keeps the read loop going.
        /// </summary>
        public async void StartScanning()
        {
            AlreadyScanned = false;
            // Only devices where GlobalData.IsPhone is false use the injected IBarcodeStringResult
            // listener. Phones scan through the camera path instead.
            if (!GlobalData.IsPhone)
            {
                // Waits for the next barcode string from the platform service and passes it to the
                // same handler that ReEnableScan uses.
                var result = await DependencyService.Get<IBarcodeStringResult>().GetResult();
                execScanAcquiredCommandDL(result);
            }
        }

        #region Public Methods 

        /// <summary>
        /// Loads the sites that transfers can be sent to. It returns the trimmed list and also
        /// pushes it into TransferSiteList. If the data layer throws, it returns null and leaves
        /// TransferSiteList unchanged.
        /// </summary>
        public async Task<List<ITransferSite>> GetTransferSiteList()
        {
            List<ITransferSite> listOfSites = new List<ITransferSite>();
            DAL = GlobalData.DAL;
            IsBusy = true;

            try
            {
                // IsBusy is cleared as soon as the data arrives, before trimming, so the busy
                // indicator does not wait for the UI update.
                listOfSites = await DAL.GetTransferSiteList();
                IsBusy = false;
                // Trims padding from site names in place. A site whose SiteName is null would
                // throw here, and the catch below would then turn the result into null.
                foreach (ITransferSite site in listOfSites)
                {
                    site.SiteName = site.SiteName.Trim();
                }
                // ReplaceRange runs on the UI thread because it raises collection-change events
                // for bound views. It is queued, so it may happen after this method has already
                // returned the list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TransferSiteList.ReplaceRange(listOfSites);
                });
                // Returning inside the try skips the IsBusy reset below. That reset is reached
                // only after an exception.
                return listOfSites;
            }
            catch (Exception) { }

            IsBusy = false;
            return null;
        }

        /// <summary>
        /// Gets the open transfers.
        /// </summary>
        public async Task GetOpenTransfers(string transferType)
        {
            // Loads the open transfers of one type for this site (GlobalData.SITECODE), trims
            // their notes and orders them newest first. It may also choose the first one as the
            // current record. Exceptions are swallowed, and IsBusy is reset in every case.
            List<ITransfer> openTransfersList = new List<ITransfer>();
            IsBusy = true;

            DAL = GlobalData.DAL;

            try
            {
                // transferType is passed through unchanged. It is also stamped on the chosen
                // record below, where mapTransferLineModelToViewModel and
                // execTransfersRecordUpdate compare it with "OUT" and "IN".
                openTransfersList = await DAL.GetTransferList(GlobalData.SITECODE, transferType);
                foreach (ITransfer t in openTransfersList)
                {
                    t.Note = t.Note.Trim();
                }
                // Sorts by TransferDate descending, so index 0 is the most recent transfer. For
                // example, dates of the 1st, 5th and 3rd come out as 5th, 3rd, 1st.
                openTransfersList = new List<ITransfer>(openTransfersList.OrderByDescending(i => i.TransferDate));
                // Queued to the UI thread. CurrentTransfersRecord below is set straight away from
                // the local sorted list, without waiting for OpenTransfers to refresh.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OpenTransfers.ReplaceRange(openTransfersList);
                });
                if (openTransfersList != null && openTransfersList.Count > 0)
                {
                    // Keeps a current record whose ID still starts with "TRN??", the placeholder
                    // prefix that addTransfer gives a new transfer. Any other current record, or
                    // none, is replaced by the newest open transfer.
                    if (this.CurrentTransfersRecord == null || !this.CurrentTransfersRecord.TransferID.StartsWith("TRN??"))
                    {
                        this.CurrentTransfersRecord = openTransfersList[0];
                        // The type is written onto the record because the list returned by the
                        // data layer is not assumed to carry it. Later OUT and IN branching reads
                        // it from here.
                        this.CurrentTransfersRecord.TransferType = transferType;
                    }
                }
            }
            catch (Exception)
            { }

            IsBusy = false;
        }

        /// <summary>
        /// Fetches the lines of CurrentTransfersRecord and loads them into CurrentTransferLines,
        /// newest TransferID first. commitTransfer calls this first, so the line count it checks is
        /// fresh. Errors are swallowed and IsBusy is reset.
        /// </summary>
        public async Task GetCurrentTranfersLines()
        {
            List<ITransferLine> openTransfersLines = new List<ITransferLine>();
            IsBusy = true;

            DAL = GlobalData.DAL;

            try
            {
                // CurrentTransfersRecord must be set before this call. The returned transfer is a
                // separate object whose ID is copied back below.
                ITransfer transf = await DAL.GetTransferLines(CurrentTransfersRecord);

                CurrentTransfersRecord.TransferID = transf.TransferID;
                // Self-assignment goes through the setter only to raise PropertyChanged. Changing
                // TransferID on the object directly would not notify bindings.
                CurrentTransfersRecord = CurrentTransfersRecord;

                var count = transf.Lines.Count;

                if (transf.Lines != null && transf.Lines.Count > 0)
                {
                    // Orders the lines by TransferID descending before they are shown.
                    transf.Lines = new List<ITransferLine>(transf.Lines.OrderByDescending(i => i.TransferID));
                }

                if (transf.Lines == null || transf.Lines.Count == 0)
                {
                    // When there are no lines, a new empty collection instance is assigned and the
                    // setter announces it. Anything holding the old instance stops receiving
                    // updates.
                    CurrentTransferLines = new ObservableRangeCollection<ITransferLine>();
                }
                if (transf.Lines != null && transf.Lines.Count > 0)
                {
                    // When there are lines, the existing collection is refilled in place. Unlike
                    // the loaders above, this does not go through BeginInvokeOnMainThread.
                    CurrentTransferLines.ReplaceRange(transf.Lines);
                }
            }
            catch (Exception)
            { }
            IsBusy = false;
        }

        #endregion Public Methods 

        #region Public Readonly & Writable Properties 

        /// <summary>
        /// Backing values in this region are private auto-properties rather than plain fields. Each
        /// public wrapper raises PropertyChanged with its own name on every set, even when the
        /// value is unchanged.
        /// </summary>
        private bool _isScanning { get; set; }
        public bool IsScanning
        {
            get { return _isScanning; }
            set { _isScanning = value; OnPropertyChanged("IsScanning"); }
        }
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public string PageCommand
        {
            get { return pageCommand; }
            set
            {
                pageCommand = value;
                OnPropertyChanged("PageCommand");
            }
        }

        private string _pluid { get; set; }
        /// <summary>
        /// Gets the pluid for for the StockSheet Details form
        /// </summary>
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
        /// <summary>
        /// Gets the Product Description for the StockSheet Details Form
        /// </summary>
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

        /// <summary>
        /// Nullable, so "never sold" can be shown. clearDataFields resets it to null.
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
        /// <summary>
        /// Gets the Retail Price for the StockSheet Details Form
        /// </summary>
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
        /// <summary>
        /// Gets the Cost for the StockSheet Details Form
        /// </summary>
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
        /// <summary>
        /// Gets the Margin for the StockSheet Details Form
        /// </summary>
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
        /// <summary>
        /// Gets the RRP Margin for the StockSheet Details Form
        /// </summary>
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
        /// <summary>
        /// Gets the VAT Rate for the StockSheet Details Form
        /// </summary>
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
        /// <summary>
        /// Gets the units in an outer.
        /// </summary>
        /// <value>The units in an outer.</value>
        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }

        private decimal _rrp { get; set; }
        /// <summary>
        /// Gets the RRP.
        /// </summary>
        /// <value>The RRP.</value>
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
        /// <summary>
        /// Gets the type of Label to print.
        /// </summary>
        /// <value>The type of Label to print.</value>
        public string LabelType
        {
            get { return _labelType; }
            set
            {
                _labelType = value;
                OnPropertyChanged("LabelType");
            }
        }

        /// <summary>
        /// Gets whether the current CameraView should be dismissed
        /// </summary>
        private bool _dismissScanner;
        public bool DismissScanner
        {
            get { return _dismissScanner; }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        /// <summary>
        /// A double, unlike the decimal quantity properties. The constructor and clearDataFields
        /// both reset it to 0.
        /// </summary>
        private double _scanQuantity { get; set; }
        /// <summary>
        /// Gets the Scan Quantity for the StockSheet Details Form
        /// </summary>
        public double ScanQuantity
        {
            get { return _scanQuantity; }
            set
            {
                _scanQuantity = value;
                OnPropertyChanged("ScanQuantity");
            }
        }

        /// <summary>
        /// Stored as an int, while UnitsPrevious and OutersPrevious are decimals.
        /// </summary>
        private int _prevScanQuantity { get; set; }
        /// <summary>
        /// Gets the Previous Scan Quantity for the StockSheet Details Form
        /// </summary>
        public int PrevScanQuantity
        {
            get { return _prevScanQuantity; }
            set
            {
                _prevScanQuantity = value;
                OnPropertyChanged("PrevScanQuantity");
            }
        }

        private decimal _units { get; set; }
        /// <summary>
        /// Gets the Units for the StockSheet Details Form
        /// </summary>
        public decimal Units
        {
            get { return _units; }
            set
            {
                _units = value;
                OnPropertyChanged("Units");
            }
        }

        private decimal _outers { get; set; }
        /// <summary>
        /// Gets the Outers for the StockSheet Details Form
        /// </summary>
        public decimal Outers
        {
            get { return _outers; }
            set
            {
                _outers = value;
                OnPropertyChanged("Outers");
            }
        }

        private decimal _deliveredUnits { get; set; }
        /// <summary>
        /// Gets the Delivered Units for the StockSheet Details Form
        /// </summary>
        public decimal DeliveredUnits
        {
            get { return _deliveredUnits; }
            set
            {
                _deliveredUnits = value;
                OnPropertyChanged("DeliveredUnits");
            }
        }

        private decimal _deliveredOuters { get; set; }
        /// <summary>
        /// Gets the Delivered Outers for the StockSheet Details Form
        /// </summary>
        public decimal DeliveredOuters
        {
            get { return _deliveredOuters; }
            set
            {
                _deliveredOuters = value;
                OnPropertyChanged("DeliveredOuters");
            }
        }

        private decimal _unitsPrevious { get; set; }
        /// <summary>
        /// Gets the Previous Units for the StockSheet Details Form
        /// </summary>
        public decimal UnitsPrevious
        {
            get { return _unitsPrevious; }
            set
            {
                _unitsPrevious = value;
                OnPropertyChanged("UnitsPrevious");
            }
        }

        private decimal _outersPrevious { get; set; }
        /// <summary>
        /// Gets the Previous Outers for the StockSheet Details Form
        /// </summary>
        public decimal OutersPrevious
        {
            get { return _outersPrevious; }
            set
            {
                _outersPrevious = value;
                OnPropertyChanged("OutersPrevious");
            }
        }

        /// <summary>
        /// Set by mapTransferLineModelToViewModel when the scanned product already has quantities
        /// on the transfer. It is cleared by StartScanning, by clearDataFields and after a save.
        /// execTransfersRecordUpdate uses it to decide whether to offer REPLACE or ADD.
        /// </summary>
        private bool _alreadyScanned;
        /// <summary>
        /// Gets whether the product has already been scanned onto the transfer
        /// </summary>
        public bool AlreadyScanned
        {
            get { return _alreadyScanned; }
            set
            {
                _alreadyScanned = value;
                OnPropertyChanged("AlreadyScanned");
            }
        }
        private string _transferStatus;
        /// <summary>
        /// Gets the Transfer Status
        /// </summary>
        public string TransferStatus
        {
            get { return _transferStatus; }
            set
            {
                _transferStatus = value;
                OnPropertyChanged("TransferStatus");
            }
        }

        private string transferID;
        /// <summary>
        /// Gets the Transfer ID
        /// </summary>
        public string TransferID
        {
            get { return transferID; }
            set
            {
                transferID = value;
                OnPropertyChanged("TransferID");
            }
        }

        /// <summary>
        /// The transfer being edited, sent or received. addTransfer, GetOpenTransfers,
        /// updateTransfer and updateTransfer2 replace it. The send command sets it to null after a
        /// successful commit.
        /// </summary>
        private ITransfer _currentTransfersRecord;
        /// <summary>
        /// Gets the current Transfer record in play
        /// </summary>
        public ITransfer CurrentTransfersRecord
        {
            get { return _currentTransfersRecord; }
            set
            {
                _currentTransfersRecord = value;
                OnPropertyChanged("CurrentTransfersRecord");
            }
        }
        /// <summary>
        /// Bound list of the current transfer's lines. The selection flags on its items are kept in
        /// step by SetIsSelectedFlags.
        /// </summary>
        private ObservableRangeCollection<ITransferLine> currentTransferLines;
        /// <summary>
        /// Gets the lines of the current Transfer in play
        /// </summary>
        public ObservableRangeCollection<ITransferLine> CurrentTransferLines
        {
            get { return currentTransferLines; }
            set
            {
                currentTransferLines = value;
                OnPropertyChanged("CurrentTransferLines");
            }
        }

        private string _transfersNote = string.Empty;
        /// <summary>
        /// Gets the Transfer Note
        /// </summary>
        public string TransfersNote
        {
            get { return _transfersNote; }
            set
            {
                _transfersNote = value;
                OnPropertyChanged("TransfersNote");
            }
        }

        private IStockSheetLine _selectedStockSheetLine;
        /// <summary>
        /// Gets the selected Stock Sheet line
        /// </summary>
        public IStockSheetLine SelectedStockSheetLine
        {
            get { return _selectedStockSheetLine; }
            set
            {
                _selectedStockSheetLine = value;
                OnPropertyChanged("SelectedStockSheetLine");
            }
        }

        /// <summary>
        /// Marks exactly the items whose RecordID equals the selected line's RecordID and clears
        /// the rest. If two lines share a RecordID, both end up flagged.
        /// </summary>
        public void SetIsSelectedFlags()
        {
            foreach (var i in CurrentTransferLines)
            {
                // Reads SelectedTransferLine directly, so this must run only while a line is
                // selected and CurrentTransferLines is not empty.
                if (SelectedTransferLine.RecordID == i.RecordID)
                {
                    i.IsSelected = true;
                }
                else
                {
                    i.IsSelected = false;
                }
            }
        }
        private ITransferLine _selectedTransferLine;
        /// <summary>
        /// Gets the selected Transfer line
        /// </summary>
        public ITransferLine SelectedTransferLine
        {
            get { return _selectedTransferLine; }
            set
            {
                _selectedTransferLine = value;
                // Flags are updated before PropertyChanged is raised, so the list highlight is
                // already correct when listeners react to the new selection.
                SetIsSelectedFlags();
                OnPropertyChanged("SelectedTransferLine");
            }
        }
        private bool _transferItemSaveSuccess { get; set; }
        /// <summary>
        /// Gets success status after adding an item to the transfer
        /// </summary>
        public bool TransferItemSaveSuccess
        {
            get { return _transferItemSaveSuccess; }
            set
            {
                _transferItemSaveSuccess = value;
                OnPropertyChanged("TransferItemSaveSuccess");
            }
        }
        /// <summary>
        /// Stored and announced only. No method shown here reads it.
        /// </summary>
        private bool _thisUnitOnly { get; set; }
        public bool ThisUnitOnly
        {
            get { return _thisUnitOnly; }
            set
            {
                _thisUnitOnly = value;
                OnPropertyChanged("ThisUnitOnly");
            }
        }
        /// <summary>
        /// Passed to addTransfer by TransferRecordAddCmd. Its SiteID becomes the destination and
        /// its SiteName becomes ToSiteDescription.
        /// </summary>
        private ITransferSite selectedTransferSite;
        public ITransferSite SelectedTransferSite
        {
            get { return selectedTransferSite; }
            set
            {
                selectedTransferSite = value;
                OnPropertyChanged("SelectedTransferSite");
            }
        }

        /// <summary>
        /// Stored and announced only. No method shown here reads it.
        /// </summary>
        private ISupplierLookup selectedSupplier;
        public ISupplierLookup SelectedSupplier
        {
            get { return selectedSupplier; }
            set
            {
                selectedSupplier = value;
                OnPropertyChanged("SelectedSupplier");
            }
        }
        private ObservableRangeCollection<ITransferSite> transferSiteList;
        /// <summary>
        /// Gets the list of sites for Transfers to be sent to
        /// </summary>
        public ObservableRangeCollection<ITransferSite> TransferSiteList
        {
            get { return transferSiteList; }
            set
            {
                transferSiteList = value;
                OnPropertyChanged("TransferSiteList");
            }
        }

        private ObservableRangeCollection<ITransfer> openTransfers;
        /// <summary>
        /// Gets the list of Open Transfers
        /// </summary>
        public ObservableRangeCollection<ITransfer> OpenTransfers
        {
            get { return openTransfers; }
            set
            {
                openTransfers = value;
                OnPropertyChanged("OpenTransfers");
            }
        }
        #endregion Public Readonly & Writable Properties 

        #region Private Methods 

        /// <summary>
        /// Resets every product detail shown on the details form before a new lookup. The scanned
        /// code is kept in PLUID so it stays visible, and LabelType becomes "Unknown" rather than
        /// empty.
        /// </summary>
        public void clearDataFields(string scannedPLUCode)
        {
            this.ProductDescription = "";
            this.GroupDescription = "";
            // The failure paths in processScanCode pass "" here, which empties PLUID. That in turn
            // makes execTransfersRecordUpdate return without saving.
            this.PLUID = scannedPLUCode;
            this.RetailPrice = 0.0M;
            this.VATRate = 0.0M;
            this.UnitsInOuter = 0.0M;
            this.RRP = 0.0M;
            this.Cost = 0.0M;
            this.Margin = 0.0M;
            this.RRPMargin = 0.0M;
            this.LabelType = "Unknown";
            this.ScanQuantity = 0;
            this.LastSold = null;
            this.Units = 0.0M;
            this.Outers = 0.0M;
            this.OutersPrevious = 0.0M;
            this.UnitsPrevious = 0.0M;
            this.AlreadyScanned = false;
        }

        /// <summary>
        /// Blanks the product and quantity fields of the selected line. RecordID and TransferID are
        /// left alone. It does nothing when no line is selected.
        /// </summary>
        public void clearTransferDetailFields()
        {
            if (this.SelectedTransferLine != null)
            {
                this.SelectedTransferLine.PLUID = "";
                this.SelectedTransferLine.Units = 0.0M;
                this.SelectedTransferLine.Outers = 0.0M;
                this.SelectedTransferLine.GroupName = "";
            }
        }
        /// <summary>
        /// Executes the scan acquired command.
        /// </summary>
        /// <param name="obj">The object.</param>
        protected override async void execScanAcquiredCommand(object obj)
        {
            // Camera path. The sender is expected to be a ZXing.Result, and the empty-text check
            // guards against blank decodes.
            ZXing.Result result = obj as ZXing.Result;
            // "ScanningComplete" differs from the "ScanningCompleteDL" value used by the device
            // path, so ReEnableScan does not re-arm the device listener after a camera scan.
            this.ScanningStatus = "ScanningComplete";
            if (!string.IsNullOrEmpty(result.Text))
            {
                await this.processScanCode(result.Text);
                // The bool result is discarded. The call only evaluates ScanningStatus.
                this.CanExecuteMyCommand();
            }
        }

        /// <summary>
        /// Device-listener path. Clearing the fields first means a failed lookup leaves blank
        /// details next to the new code, not the previous product's values.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string result = obj as string;
            // Must be set before processScanCode runs. ReEnableScan checks for exactly this value
            // at the point processScanCode calls it, which keeps the device listener looping.
            this.ScanningStatus = "ScanningCompleteDL";
            if (!string.IsNullOrEmpty(result))
            {
                this.clearDataFields(result);
                await this.processScanCode(result);
                this.CanExecuteMyCommand();
            }
        }

        /// <summary>
        /// Keyed-entry variant. It clears fields like the device path but passes keyboardPLU as
        /// true, so success is reported as "ScanningProcessedK" and ScanningStatus is not touched
        /// beforehand.
        /// </summary>
        private async void execScanAcquiredCommandDLKey(object obj)
        {
            string result = obj as string;
            if (!string.IsNullOrEmpty(result))
            {
                this.clearDataFields(result);
                await this.processScanCode(result, true);
            }
        }

        /// <summary>
        /// Re-arms the device barcode read only when the last scan came from the device listener.
        /// processScanCode calls it before setting its final status, so the check still sees
        /// "ScanningCompleteDL" at that point.
        /// </summary>
        private async void ReEnableScan()
        {
            if (!GlobalData.IsPhone)
            {
                if (this.ScanningStatus == "ScanningCompleteDL")
                {
                    var result = await DependencyService.Get<IBarcodeStringResult>().GetResult();
                    execScanAcquiredCommandDL(result);
                }
            }
        }

        /// <summary>
        /// Detaches the device listener on non-phone devices, so no further barcodes reach this
        /// view model.
        /// </summary>
        public void RemoveScanListener()
        {
            if (!GlobalData.IsPhone)
            {
                DependencyService.Get<IBarcodeStringResult>().RemoveListener();
            }
        }

        /// <summary>
        /// Copies a transfer line returned by the data layer into the detail properties and a fresh
        /// SelectedTransferLine. For an existing line, its current quantities become the "previous"
        /// values and AlreadyScanned is set.
        /// </summary>
        private void mapTransferLineModelToViewModel(ITransferLine line)
        {
            this.ProductDescription = line.PLUDescription;
            this.PLUID = line.PLUID;
            // For outgoing transfers, the previous amount is the sent quantity. For example, Units
            // 5 and Outers 0 give UnitsPrevious 5 and AlreadyScanned true. A line with 0 and 0
            // counts as not yet scanned.
            if (this.CurrentTransfersRecord.TransferType == "OUT")
            {
                if (line.Outers > 0 || line.Units > 0)
                {
                    this.UnitsPrevious = line.Units;
                    this.OutersPrevious = line.Outers;
                    this.AlreadyScanned = true;
                }
            }
            this.RetailPrice = line.SellPrice;
            this.Cost = line.Cost;
            this.GroupDescription = line.GroupName;
            // Delivered quantities default to the sent quantities when they are zero. This changes
            // the line object passed in. For example, Units 5 with DeliveredUnits 0 becomes
            // DeliveredUnits 5.
            if (line.DeliveredUnits == 0)
            {
                line.DeliveredUnits = line.Units; 
            }
            if (line.DeliveredOuters == 0)
            {
                line.DeliveredOuters = line.Outers;
            }
            // For incoming transfers, the previous amount is the delivered quantity, after the
            // defaulting above. A received line with 5 sent units and nothing delivered therefore
            // shows 5 as previous.
            if (this.CurrentTransfersRecord.TransferType == "IN")
            {
                if (line.DeliveredOuters > 0 || line.DeliveredUnits > 0)
                {
                    this.UnitsPrevious = line.DeliveredUnits;
                    this.OutersPrevious = line.DeliveredOuters;
                    this.AlreadyScanned = true;
                }
            }
            this.Units = line.Units;
            this.Outers = line.Outers;
            this.DeliveredUnits = line.DeliveredUnits;
            this.DeliveredOuters = line.DeliveredOuters;
            // Builds a new TransferLine from the line's values rather than keeping the returned
            // object, so edits to SelectedTransferLine do not change the line. Assigning it runs
            // SetIsSelectedFlags.
            this.SelectedTransferLine = new TransferLine(line.TransferID, line.RecordID, line.PLUID, line.PLUBarcode, line.PLOFCode, line.PLUDescription, line.LocationID, line.BinLocationID, line.LocationDescription, line.BinLocationDescription, line.PLUOuterSizeID, line.PLUOuterSizeDescription, line.Units, line.Outers, line.DeliveredUnits, line.DeliveredOuters, line.UnitsInOuter, line.Cost, line.Cost, line.SellPrice, line.GroupID, line.GroupName, line.DepartmentID, line.DepartmentName, line.PLUTypeID, line.VATScaleEntryID, line.VATPercentDescription);
        }

        /// <summary>
        /// Overwrites the product fields of SelectedTransferLine with the price-check result and
        /// leaves its quantities alone. It runs only after a lookup that was found and active.
        /// </summary>
        private void MapPriceCheckToTransferLine(IPriceCheck pc)
        {
            this.SelectedTransferLine.PLUID = pc.PLUID;
            // The barcode field is filled with the PLUID from the lookup, not the scanned text.
            this.SelectedTransferLine.PLUBarcode = pc.PLUID;
            this.SelectedTransferLine.PLUDescription = pc.Description;
            this.SelectedTransferLine.SellPrice = pc.RetailPrice;
            this.SelectedTransferLine.PLOFCode = pc.PLOFCode;
            this.SelectedTransferLine.UnitsInOuter = pc.UnitsInOuter;
            this.SelectedTransferLine.VATPercentDescription = pc.VATRate.ToString();
            this.SelectedTransferLine.DepartmentName = pc.DepartmentDesc;
            this.SelectedTransferLine.GroupName = pc.GroupDesc;
            this.SelectedTransferLine.PLUOuterSizeID = pc.PLUOuterSizeID;
            // The properties were changed on the existing object, which does not go through the
            // SelectedTransferLine setter. The change is therefore raised by hand so bindings
            // refresh.
            OnPropertyChanged("SelectedTransferLine");
        }
        /// <summary>
        /// Processes the scan code.
        /// </summary>
        /// <param name="scanCode">The scan code.</param>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {

            Exception anyDALException = null;
            var DAL = GlobalData.DAL;

            // Don't bother if there's a call already in process
            if (this.IsBusy)
            {
                return;
            }
            // Callers that arrive while any data call is running return immediately and their scan
            // is dropped.
            this.IsBusy = true;

            // Declare here, otherwise we need to call them twice in each retry loop (once in the loop & once outside of it)
            ITransferLine dt = null;
            IPriceCheck priceCheck = null;
            // productOK becomes false when the lookup throws, is not found or is inactive. It
            // decides between the success and "ScanProductFail" statuses at the end.
            bool productOK = true;

            // Retry loop shared with the update and commit methods. A successful call or a
            // non-timeout error reaches the finally block with retry false, which clears IsBusy
            // and ends the loop. A timeout sets retry, reconnects and repeats the request.
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    bool timedOut = false;
                    try
                    {

                        // Start a timer to allow reset on timeout (if web server not running this will be the case as VPN disconnects immediately)
                        this.StartBusyTimer();
                        // Looks up the product by the scanned code. A null result throws when
                        // PLUID is read on the next line, and the general catch below treats that
                        // as a failed product.
                        priceCheck = await DAL.GetPluDetails(scanCode);
                        // The transfer line is fetched only when the lookup returned a PLUID. With
                        // an empty PLUID the detail fields keep whatever clearDataFields left.
                        if (priceCheck.PLUID != null && priceCheck.PLUID.Length > 0)
                        {
                            // Asks for this product's line on the current transfer, so the
                            // existing quantities can be shown. CurrentTransfersRecord must be set
                            // before scanning.
                            dt = await DAL.GetTransferPLU(this.CurrentTransfersRecord, priceCheck.PLUID);
                            if (productOK)
                                this.mapTransferLineModelToViewModel(dt);
                        }

                    }
                    catch (DALTimeoutException ex)
                    {
                        // A DALTimeoutException is kept for logging after the catch, and it marks
                        // this attempt as timed out.
                        anyDALException = ex;
                        timedOut = true;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is logged and marks the product as failed. It does not
                        // retry.
                        WRCommunication.AnalyticsLogException(ex);
                        productOK = false;
                    }

                    if (timedOut)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)anyDALException);           // Log a Has Waited! error (called from there due to abstraction issues)
                        // The user must press OK before the retry, so a dead connection does not
                        // loop without the user seeing it.
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;          // Retry
                    }
                    else
                    {
                        anyDALException = null;
                        // continue is used to leave the loop: it passes through the finally block,
                        // which clears IsBusy, so the while condition then fails.
                        continue;
                    }
                }
                finally
                {
                    // Must retry via DAL.ForceConnect due to DALDalTimeoutExceptions and STACK overflow issues !
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        // Before the next attempt the data layer is forced to reconnect, and
                        // IsBusy is left set so the loop runs again.
                        await DAL.ForceConnect();
                    }
                }
            }

            // Runs before the checks below change ScanningStatus. See ReEnableScan for why this
            // order matters.
            ReEnableScan();

            // A lookup that returns an empty Description counts as "not found". The alert is
            // shown, and both the form and the selected line are cleared.
            if (productOK && priceCheck != null && priceCheck.Description.Length == 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Product Not Found", "Please check with administrator as product doesn't exist in WinRetail", "OK");
                productOK = false;
                this.clearDataFields("");
                this.clearTransferDetailFields();
            }

            // Inactive products are refused with their own alert. The check is skipped once an
            // earlier step has already failed.
            if (productOK && !priceCheck.IsActiveProduct)
            {
                await ActionSheetDisplayer.DisplayAlert("Product Not Active", "Only Products in Active Status can be returned", "OK");
                this.clearDataFields("");
                this.clearTransferDetailFields();
                productOK = false;
            }

            // Only a product that passed every check overwrites the selected line's product
            // fields.
            if (productOK)
                this.MapPriceCheckToTransferLine(priceCheck);

            // The final status tells scanned input ("ScanningProcessed") apart from keyed input
            // ("ScanningProcessedK"). Both share "ScanProductFail" on failure.
            if (keyboardPLU == false)
            {
                if (productOK)
                {
                    this.ScanningStatus = "ScanningProcessed";
                }
                else
                {
                    this.ScanningStatus = "ScanProductFail";
                }
            }
            else
            {
                if (productOK)
                {
                    this.ScanningStatus = "ScanningProcessedK";
                }
                else
                {
                    this.ScanningStatus = "ScanProductFail";
                }
            }

            // Cleared again here because the retry loop's finally may already have cleared it
            // before the alerts above were awaited.
            IsBusy = false;
        }
        /// <summary>
        /// Waits the and execute.
        /// </summary>
        /// <param name="milisec">The milisec.</param>
        /// <param name="actionToExecute">The action to execute.</param>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            // Delays without blocking, then runs the action after the wait. Both update methods
            // use it to show the save-success flag for 1300 ms.
            await Task.Delay(milisec);
            actionToExecute();
        }


        /// <summary>
        /// Adds the transfer.
        /// </summary>
        /// <param name="selectedSite">The site the transfer is sent to.</param>
        /// <param name="transferRef">The transfer reference.</param>
        public async Task addTransfer(ITransferSite selectedSite, string transferRef)
        {
            // New transfers start with the placeholder ID "TRN???????". GetOpenTransfers keeps
            // such a record as current, and the ID is replaced by the one returned from the save.
            CurrentTransfersRecord = new Transfer("TRN???????", DateTime.Now, GlobalData.SITECODE, selectedSite.SiteID, transferRef);
            CurrentTransfersRecord.ToSiteDescription = selectedSite.SiteName;
            CurrentTransfersRecord.Lines = new List<ITransferLine>();
            // New transfers made here are always outgoing.
            CurrentTransfersRecord.TransferType = "OUT";
            this.TransfersNote = "";
            // Saves the empty transfer at once, so the data layer assigns it an ID before any
            // lines are scanned.
            await this.updateTransfer(CurrentTransfersRecord);
            // Set after the save is awaited, so whatever watches PageCommand sees "ADDEDTRANSFER"
            // only once updateTransfer has returned.
            this.PageCommand = "ADDEDTRANSFER";
        }

        /// <summary>
        /// Updates the transfer.
        /// </summary>
        public async Task updateTransfer(ITransfer updateRecord)
        {
            // Sends a whole transfer record, including the lines it carries, and makes the
            // returned record current. It then updates the selected line's RecordID, shows the
            // success flag for 1300 ms and turns "EDITLINE" into "SCANEDITDONE".
            Exception anyDALException = null;

            var DAL = GlobalData.DAL;
            // If another data call is running, the save is skipped without notice.
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            // Build the return, but default to non-success

            ITransfer returnedTransferSheet = null;

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    bool timedOut = false;
                    try
                    {

                        // Start a timer to allow reset on timeout (if web server not running this will be the case as VPN disconnects immediately)
                        this.StartBusyTimer();
                        // The returned record replaces CurrentTransfersRecord straight away. The
                        // Lines checked after the loop therefore belong to the returned record,
                        // not to updateRecord.
                        returnedTransferSheet = await DAL.TransferUpdate(updateRecord);
                        CurrentTransfersRecord = returnedTransferSheet;

                    }
                    catch (DALTimeoutException ex)
                    {
                        anyDALException = ex;
                        timedOut = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        // A non-timeout error returns here. The finally block still clears IsBusy,
                        // but none of the success steps below run.
                        return;
                    }

                    if (timedOut)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)anyDALException);           // Log a Has Waited! error (called from there due to abstraction issues)
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;          // Retry
                    }
                    else
                    {
                        anyDALException = null;
                        // Leaves the retry loop through the finally block, which clears IsBusy.
                        continue;
                    }
                }
                finally
                {
                    // Must retry via DAL.ForceConnect due to DALDalTimeoutExceptions and STACK overflow issues !
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        await DAL.ForceConnect();
                    }
                }
            }

            // Wait for the Save success to be visible for a little while
            this.TransferItemSaveSuccess = true;
            // Copies the assigned ID into both the record and the TransferID property. This
            // replaces the placeholder for a new transfer.
            this.CurrentTransfersRecord.TransferID = returnedTransferSheet.TransferID;
            this.TransferID = returnedTransferSheet.TransferID;

            // When the returned record has lines, the first one's RecordID is copied into the
            // selected line, so a just-saved line gets the ID given by the data layer.
            if (CurrentTransfersRecord.Lines.Count > 0)
            {
                this.SelectedTransferLine.RecordID = returnedTransferSheet.Lines[0].RecordID;
            }
            else
            {
                // When no lines come back, a blank line is selected for this transfer, ready for
                // the next scan.
                this.SelectedTransferLine = new TransferLine(CurrentTransfersRecord.TransferID);
            }
            // Wait 1.3 seconds after re-enabling the UI on Save button and Label button to see the save actually work !
            await WaitAndExecute(1300, () => { this.TransferItemSaveSuccess = false; });

            // An edit started by TransferLineEditCmd is reported as finished only after the
            // success flag has been shown and cleared.
            if (this.PageCommand == "EDITLINE")
            {
                this.PageCommand = "SCANEDITDONE";
            }
            // Set again because the retry loop may have cleared it before the 1300 ms wait.
            IsBusy = false;
        }

        /// <summary>
        /// Updates the transfer which will update 1 transferline only.
        /// </summary>
        /// <param name="updateLine">The updated line</param>
        public async Task updateTransfer2(ITransferLine updateLine)
        {
            Exception anyDALException = null;

            var DAL = GlobalData.DAL;
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            // Build the return, but default to non-success

            ITransfer returnedTransferSheet = null;

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    bool timedOut = false;
                    try
                    {

                        // Start a timer to allow reset on timeout (if web server not running this will be the case as VPN disconnects immediately)
                        this.StartBusyTimer();
                        // UpdateTransferRecord refers to the same object as
                        // CurrentTransfersRecord. Replacing its Lines means the request carries
                        // only updateLine, and the lines held in memory are dropped until the
                        // returned record replaces them.
                        ITransfer UpdateTransferRecord = this.CurrentTransfersRecord;
                        UpdateTransferRecord.Lines = new List<ITransferLine>();
                        UpdateTransferRecord.Lines.Add(updateLine);
                        // Apart from sending a single line, the flow matches updateTransfer,
                        // including the early return on non-timeout errors and the success steps
                        // afterwards.
                        returnedTransferSheet = await DAL.TransferUpdate(CurrentTransfersRecord);
                        CurrentTransfersRecord = returnedTransferSheet;

                    }
                    catch (DALTimeoutException ex)
                    {
                        anyDALException = ex;
                        timedOut = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        return;
                    }

                    if (timedOut)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)anyDALException);           // Log a Has Waited! error (called from there due to abstraction issues)
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;          // Retry
                    }
                    else
                    {
                        anyDALException = null;
                        continue;
                    }
                }
                finally
                {
                    // Must retry via DAL.ForceConnect due to DALDalTimeoutExceptions and STACK overflow issues !
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        await DAL.ForceConnect();
                    }
                }
            }

            // Wait for the Save success to be visible for a little while
            this.TransferItemSaveSuccess = true;
            this.CurrentTransfersRecord.TransferID = returnedTransferSheet.TransferID;
            this.TransferID = returnedTransferSheet.TransferID;

            if (CurrentTransfersRecord.Lines.Count > 0)
            {
                this.SelectedTransferLine.RecordID = returnedTransferSheet.Lines[0].RecordID;
            }
            else
            {
                this.SelectedTransferLine = new TransferLine(CurrentTransfersRecord.TransferID);
            }
            // Wait 1.3 seconds after re-enabling the UI on Save button and Label button to see the save actually work !
            await WaitAndExecute(1300, () => { this.TransferItemSaveSuccess = false; });

            if (this.PageCommand == "EDITLINE")
            {
                this.PageCommand = "SCANEDITDONE";
            }
            IsBusy = false;
        }

        /// <summary>
        /// Sends ("PDAXFEROUT") or receives ("PDAXFERIN") the current transfer. It returns true
        /// only when the data layer accepts the commit. A false result, a cancelled confirmation, a
        /// busy state or an error all return false.
        /// </summary>
        public async Task<bool> commitTransfer(string operation)
        {
            Exception anyDALException = null;
            bool committed = false;
            // Reloads the lines first, so the empty-transfer check below uses fresh data.
            await GetCurrentTranfersLines();

            // Only sending requires at least one line. A transfer can be received with no lines.
            if (operation == "PDAXFEROUT")
            {
                if (CurrentTransferLines.Count == 0)
                {
                    await ActionSheetDisplayer.DisplayAlert("Error", "You must add items to a transfer before completing it", "OK");
                    return false;
                }
            }
            // The stock-level confirmation runs before the busy check, so the user may confirm and
            // still get false back if a call is in progress.
            if (await ActionSheetDisplayer.DisplayAlert("Warning", "This operation will affect your stock levels. Are you sure you wish to continue ?", "YES", "NO") == false)
            {
                return false;
            } 
            var DAL = GlobalData.DAL;
            if (this.IsBusy)
            {
                return false;
            }
            this.IsBusy = true;

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    bool timedOut = false;
                    try
                    {

                        // Start a timer to allow reset on timeout (if web server not running this will be the case as VPN disconnects immediately)
                        this.StartBusyTimer(); 
                        // The commit is keyed by the current TransferID. A false return code means
                        // the transfer was already processed, and an alert says so.
                        var returnCode = await DAL.TransferCommit(CurrentTransfersRecord.TransferID, operation);
                        committed = returnCode;
                        if (returnCode == false)
                        {
                            await ActionSheetDisplayer.DisplayAlert("Already Processed", "This transfer HAS BEEN UPDATED already. ACTION NOT ALLOWED!", "OK");

                        }

                    }
                    catch (DALTimeoutException ex)
                    {
                        anyDALException = ex;
                        timedOut = true;
                    }
                    catch (Exception ex)
                    {
                        // Other errors are only logged. committed stays at its last value, false
                        // unless a previous attempt succeeded.
                        WRCommunication.AnalyticsLogException(ex);
                    }

                    if (timedOut)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)anyDALException);           // Log a Has Waited! error (called from there due to abstraction issues)
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;          // Retry
                    }
                    else
                    {
                        anyDALException = null;
                        continue;
                    }
                }
                finally
                {
                    // Must retry via DAL.ForceConnect due to DALDalTimeoutExceptions and STACK overflow issues !
                    if (!retry)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        await DAL.ForceConnect();
                    }
                }
            }
            // The send and receive commands use this result to decide whether to drop the transfer
            // from OpenTransfers.
            return committed;
        }

        /// <summary>
        /// Executes the Transfer record update
        /// </summary>
        private async Task execTransfersRecordUpdate()
        {
            // Nothing to save when no product is loaded. The failure paths in processScanCode
            // empty PLUID for this reason.
            if (string.IsNullOrEmpty(this.PLUID))
            {
                return;
            }
            string optionSelect = "";
            // With the prompt setting on, outgoing transfers check the sent Outers and Units
            // against GlobalData.HH_PROMPTUNITS_OUTERSCOUNT, and other types check the delivered
            // values. For example, with a limit of 50, entering 60 outers asks for confirmation,
            // and any answer other than "Yes" saves nothing.
            if (GlobalData.HH_Outers_Units_Prompt && this.CurrentTransfersRecord.TransferType == "OUT"
                && (this.SelectedTransferLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT || this.SelectedTransferLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT))
            {
                if (this.SelectedTransferLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    optionSelect = await ActionSheetDisplayer.DisplayActionSheet(
                              $"You entered a qty of over {this.SelectedTransferLine.Outers}, are you sure you wish to proceed?", null, null, new string[] { "Yes", "No" });
                }
                else if (this.SelectedTransferLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    optionSelect = await ActionSheetDisplayer.DisplayActionSheet(
                        $"You entered a qty of over {this.SelectedTransferLine.Units}, are you sure you wish to proceed?", null, null, new string[] { "Yes", "No" });
                }
            }
            else if (GlobalData.HH_Outers_Units_Prompt && this.CurrentTransfersRecord.TransferType != "OUT"
                && (this.SelectedTransferLine.DeliveredOuters > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT || this.SelectedTransferLine.DeliveredUnits > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT))
            {
                // Outers are checked first, so when both values are over the limit the prompt
                // quotes the outers figure.
                if (this.SelectedTransferLine.DeliveredOuters > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    optionSelect = await ActionSheetDisplayer.DisplayActionSheet(
                              $"You entered a qty of over {this.SelectedTransferLine.DeliveredOuters}, are you sure you wish to proceed?", null, null, new string[] { "Yes", "No" });
                }
                else if (this.SelectedTransferLine.DeliveredUnits > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
                {
                    optionSelect = await ActionSheetDisplayer.DisplayActionSheet(
                        $"You entered a qty of over {this.SelectedTransferLine.DeliveredUnits}, are you sure you wish to proceed?", null, null, new string[] { "Yes", "No" });
                }
            }
            else
            {
                // No prompt is needed, so the save goes ahead as if "Yes" had been chosen.
                optionSelect = "Yes";
            }

            if (optionSelect == "Yes")
            {
                // For a product already on the transfer, the user chooses between REPLACE and ADD.
                // REPLACE saves the entered quantities as they are.
                if (this.AlreadyScanned)
                {
                    string action = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action", "Cancel", null, new string[] { "REPLACE", "ADD" });

                    // A cancelled or dismissed sheet leaves both the transfer and AlreadyScanned
                    // unchanged.
                    if (action == "Cancel" || action == null)
                    {
                        return;
                    }
                    else if (action == "ADD")
                    {
                        // ADD combines the entered amounts with the stored previous ones. For an
                        // outgoing line with UnitsPrevious 4 and 3 entered, Units becomes 7.
                        // Incoming lines add to the delivered quantities instead.
                        if (this.CurrentTransfersRecord.TransferType == "OUT")
                        {
                            this.SelectedTransferLine.Units = this.UnitsPrevious + this.SelectedTransferLine.Units;
                            this.SelectedTransferLine.Outers = this.OutersPrevious + this.SelectedTransferLine.Outers;
                        }
                        else 
                        {
                            this.SelectedTransferLine.DeliveredUnits = this.UnitsPrevious + this.SelectedTransferLine.DeliveredUnits;
                            this.SelectedTransferLine.DeliveredOuters = this.OutersPrevious + this.SelectedTransferLine.DeliveredOuters;
                        }
                        // The combined line is appended, so the loop below also finds it and marks
                        // it.
                        this.CurrentTransfersRecord.Lines.Add(this.SelectedTransferLine);
                    }

                    // Copies the selected quantities onto every line in the record with the same
                    // PLUID and marks each one "UPDATE". This covers both REPLACE and ADD.
                    foreach (var line in this.CurrentTransfersRecord.Lines)
                    {
                        if (line.PLUID.Equals(this.SelectedTransferLine.PLUID))
                        {
                            line.Units = this.SelectedTransferLine.Units;
                            line.Outers = this.SelectedTransferLine.Outers;
                            line.DeliveredUnits = this.SelectedTransferLine.DeliveredUnits;
                            line.DeliveredOuters = this.SelectedTransferLine.DeliveredOuters;
                            line.Op = "UPDATE";
                        }
                    }

                }
                else
                {
                    // A product scanned for the first time is appended as a new line. Without a
                    // selected line, nothing is saved.
                    if (this.SelectedTransferLine != null)
                    {
                        this.CurrentTransfersRecord.Lines.Add(this.SelectedTransferLine);
                    }
                    else
                    {
                        return;
                    }

                }
                // Cleared before saving, so the next scan starts out as not already on the
                // transfer.
                this.AlreadyScanned = false;
                // Only the selected line is sent. updateTransfer2 replaces the record's Lines with
                // just this line before calling the data layer.
                await updateTransfer2(this.SelectedTransferLine);
                // Afterwards a blank line for the same transfer is selected, ready for the next
                // product.
                this.SelectedTransferLine = new TransferLine(CurrentTransfersRecord.TransferID);
            }
        }

        /// <summary>
        /// Prompts the user about qty
        /// </summary>
        private async Task execTransfersQTYPrompt()
        {
            // Offers a single "Yes" action for a product already on the transfer. On "Yes", an
            // outgoing line gets the previous amounts added to it and is appended to the record.
            // Nothing is saved here.
            if (this.AlreadyScanned)
            {
                string action = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action", "Cancel", null, new string[] { "Yes" });

                if (action == "Cancel" || action == null)
                {
                    return;
                }
                else if (action == "Yes")
                {
                    if (this.CurrentTransfersRecord.TransferType == "OUT")
                    {
                        this.SelectedTransferLine.Units = this.UnitsPrevious + this.SelectedTransferLine.Units;
                        this.SelectedTransferLine.Outers = this.OutersPrevious + this.SelectedTransferLine.Outers;
                    }
                    // For transfers that are not "OUT", the line is appended without changing its
                    // quantities.
                    this.CurrentTransfersRecord.Lines.Add(this.SelectedTransferLine);
                }
            }
        }

        /// <summary>
        /// Removes the selected line. It tells the data layer with a one-line record marked
        /// "DELETE", then removes the line from the local list and from the bound collection.
        /// </summary>
        private async void execRemoveTransferLine()
        {
            if (this.SelectedTransferLine == null)
            {
                return;
            }
            // Matching is done by RecordID on a copy of the bound list, so the removal can happen
            // by position without changing the collection while it is being walked.
            int intSelectedLine = this.SelectedTransferLine.RecordID;
            List<ITransferLine> currLines = this.CurrentTransferLines.ToList();
            int pos = 0;
            foreach (ITransferLine line in currLines)
            {
                if (line.RecordID == intSelectedLine)
                {
                    //initialise instance of Transfer class to hold the operation and the single line for updating, using the CurrentTransfersRecord's TransferID
                    line.Op = "DELETE";
                    // A new record is built with the same ID, sites and note, so the request
                    // carries only the deleted line. The current record's line list is not
                    // touched.
                    ITransfer updateRecord = new Transfer(CurrentTransfersRecord.TransferID, DateTime.Now, CurrentTransfersRecord.FromSiteID, CurrentTransfersRecord.ToSiteID, CurrentTransfersRecord.Note);
                    updateRecord.TransferType = CurrentTransfersRecord.TransferType;
                    updateRecord.Lines = new List<ITransferLine>();
                    // Also runs updateTransfer, which replaces CurrentTransfersRecord with the
                    // returned record. IsBusy is then held while the local lists are updated.
                    updateRecord.Lines.Add(line);
                    //fire off the updater
                    await updateTransfer(updateRecord);
                    //display the busy message
                    this.IsBusy = true;
                    //refresh the currLines collection
                    currLines.RemoveAt(pos);
                    //update the CurrentTransfersRecord
                    this.CurrentTransfersRecord.Lines = currLines;
                    // Only the first line with that RecordID is removed.
                    break;

                }
                // pos tracks the index of line in currLines, so RemoveAt removes the matched line.
                pos++;
            }
            // Runs even when nothing matched, in which case the collection is refilled with the
            // same lines.
            this.CurrentTransferLines.ReplaceRange(currLines);
            this.IsBusy = false;
        }

        /// <summary>
        /// Despite its name, this removes the current transfer, not a line, from OpenTransfers by
        /// matching TransferID. Only the first match is removed.
        /// </summary>
        private void removeTransferLineFromList()
        {
            // Reads CurrentTransfersRecord, so the send command calls this before setting the
            // record to null.
            string transferID = this.CurrentTransfersRecord.TransferID;
            List<ITransfer> newTransfers = this.OpenTransfers.ToList();
            int pos = 0;
            foreach (ITransfer t in newTransfers)
            {
                if (t.TransferID == transferID)
                {
                    newTransfers.RemoveAt(pos);
                    break;
                }
                pos += 1;
            }
            // Refills the bound collection in place, so views bound to OpenTransfers stay
            // attached.
            this.OpenTransfers.ReplaceRange(newTransfers);
        }
        #endregion Private Methods 

        #region Commands 

        private ICommand scanCommand;
        /// <summary>
        /// Gets the ScanCommand for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings always get the
                // same instance.
                return scanCommand ?? (scanCommand = new Command(() =>
                {
                    //Set scanning status
                    ScanningStatus = "Scanning";
                    CanExecuteMyCommand();

                }));
            }
        }

        private ICommand addTransferCmd;
        /// <summary>
        /// Gets the AddTransferCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand AddTransferCmd
        {
            get
            {
                // Signals the add-transfer step and clears the shown lines, so no lines from a
                // previous transfer remain visible.
                return addTransferCmd ?? (addTransferCmd = new Command(() =>
                {
                    this.PageCommand = "AddTransfer";
                    // Clear acts on the collection instance, which may be the one assigned in
                    // GetCurrentTranfersLines.
                    this.CurrentTransferLines.Clear();
                }));
            }
        }


        private ICommand editTransferCmd;
        /// <summary>
        /// Gets the EditTransferCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand EditTransferCmd
        {
            get
            {
                return editTransferCmd ?? (editTransferCmd = new Command(() =>
                {
                    // Editing is allowed only when no call is running and there is at least one
                    // open transfer. A null OpenTransfers also passes this check.
                    if (!this.IsBusy && (this.OpenTransfers == null || this.OpenTransfers.ToList<ITransfer>().Count > 0))
                    {
                        this.CurrentTransferLines.Clear();
                        this.PageCommand = "EditTransfer";
                    }
                }));
            }
        }


        private ICommand transferLineNewScanCmd;
        /// <summary>
        /// Gets the TransferLineNewScanCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand TransferLineNewScanCmd
        {
            get
            {
                return transferLineNewScanCmd ?? (transferLineNewScanCmd = new Command(() =>
                {
                    // Only signals the step. The scan itself starts elsewhere.
                    this.PageCommand = "SCANNEW";
                }));
            }
        }

        private ICommand transferLineEditCmd;
        /// <summary>
        /// Gets the TransferLineEditCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand TransferLineEditCmd
        {
            get
            {
                return transferLineEditCmd ?? (transferLineEditCmd = new Command(() =>
                {
                    // An edit needs a current record that has lines and a selected line. Otherwise
                    // the command does nothing.
                    if (!this.IsBusy && this.CurrentTransfersRecord != null)
                    {
                        if (this.CurrentTransfersRecord.Lines.Count > 0)
                        {
                            if (this.SelectedTransferLine != null)
                            {
                                this.PageCommand = "EDITLINE";
                            }
                        }
                    }
                }));
            }
        }

        private ICommand transferRecordAddCmd;
        /// <summary>
        /// Gets the TransferRecordAddCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand TransferRecordAddCmd
        {
            get
            {
                return transferRecordAddCmd ?? (transferRecordAddCmd = new Command(async () =>
                {
                    // Creates and saves a new outgoing transfer to the selected site, using
                    // TransfersNote as its reference.
                    await this.addTransfer(this.SelectedTransferSite, this.TransfersNote);
                }));
            }
        }

        private ICommand siteSelectCmd;
        /// <summary>
        /// Gets the SiteSelectCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand SiteSelectCmd
        {
            get
            {
                return siteSelectCmd ?? (siteSelectCmd = new Command(() =>
                {
                    this.PageCommand = "SELECTSITE";
                }));
            }
        }

        private ICommand sendTransferCmd;
        /// <summary>
        /// Gets the SendTransferCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand SendTransferCmd
        {
            get
            {
                return sendTransferCmd ?? (sendTransferCmd = new Command(async () =>
                {
                    //only fire off the commit if there is a CurrentTransferRecord populated
                    if (this.OpenTransfers.Count > 0 && this.CurrentTransfersRecord != null)
                    {
                        // Sending requires an open transfer list that is not empty and a current
                        // record.
                        var success = await commitTransfer("PDAXFEROUT");
                        if (success)
                        {
                            // After a successful send, the transfer leaves the open list. This
                            // must happen before the record is set to null, because the removal
                            // matches on its TransferID.
                            this.removeTransferLineFromList();
                            // Clearing the record here means another transfer must be picked
                            // before the next send.
                            this.CurrentTransfersRecord = null;
                        }
                    }
                    else
                    {
                        await ActionSheetDisplayer.DisplayAlert("Failed", "You must choose a transfer in order to Send it", "OK");
                    }

                }));
            }
        }

        private ICommand receiveTransferCmd;
        /// <summary>
        /// Gets the ReceiveTransferCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand ReceiveTransferCmd
        {
            get
            {
                return receiveTransferCmd ?? (receiveTransferCmd = new Command(async () =>
                {
                    // Receiving has the same preconditions as sending.
                    if (this.OpenTransfers.Count > 0 && this.CurrentTransfersRecord != null)
                    {
                        var success = await commitTransfer("PDAXFERIN");
                        if (success)
                        {
                            // After a successful receive, the transfer leaves the open list, but
                            // CurrentTransfersRecord is kept.
                            this.removeTransferLineFromList();
                        }
                    }
                    else
                    {
                        await ActionSheetDisplayer.DisplayAlert("Failed", "You must choose a transfer in order to Receive it", "OK");
                    }

                }));
            }
        }

        private ICommand lineSaveCmd;
        /// <summary>
        /// Gets the LineSaveCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand LineSaveCmd
        {
            get
            {
                return lineSaveCmd ?? (lineSaveCmd = new Command(async () =>
                {
                    // All save logic, including prompts and REPLACE or ADD, is in
                    // execTransfersRecordUpdate.
                    await execTransfersRecordUpdate();
                }));
            }
        }


        private ICommand removeLineCmd;
        /// <summary>
        /// Gets the RemoveLineCmd for binding to clickable elements on the ScanTransfers
        /// </summary>
        public ICommand RemoveLineCmd
        {
            get
            {
                return removeLineCmd ?? (removeLineCmd = new Command(() =>
                {
                    // execRemoveTransferLine is async void, so the command returns before the
                    // delete finishes.
                    execRemoveTransferLine();
                }));
            }
        }
        /// <summary>
        /// Returns true only when ScanningStatus is exactly "SCANNING". The comparison is
        /// case-sensitive.
        /// </summary>
        private bool CanExecuteMyCommand()
        {
            if (this.ScanningStatus == "SCANNING")
            {
                return true;
            }
            return false;
        }

        private ICommand keyedBarcodeCompleteCmd;
        /// <summary>
        /// Gets the KeyedBarcodeCompleteCmd for binding to clickable elements on the ScanTransfersPage
        /// </summary>
        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                // The command parameter is expected to be the typed barcode text.
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async (param) =>
                {
                    string barcode = param as string;
                    // Goes to processScanCode as keyed input, without clearing the fields first as
                    // execScanAcquiredCommandDLKey does. Success is reported as
                    // "ScanningProcessedK".
                    await this.processScanCode(barcode, true);
                }));
            }
        }
        #endregion Commands 
    }
}
