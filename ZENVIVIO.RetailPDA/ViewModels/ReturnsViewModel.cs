/*
 * Drives the screens for building a supplier return on the handheld: it loads suppliers and open
 * returns from GlobalData.DAL, turns a scanned or keyed barcode into a return line, and saves or
 * deletes one line at a time through DAL.ReturnsUpdate. Product details land in bindable
 * properties and in SelectedReturnLine, while PageCommand carries string signals for the page to
 * act on. IsBusy is the shared re-entry guard: processScanCode and updateReturn return at once if
 * it is already set, and both retry in a loop while a DAL timeout keeps it set.
 * CurrentReturnsRecord must be set before scanning, since its SupplierID decides which products
 * may be returned.
 */
using ZENVIVIO.RetailPDA.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using System.Linq;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.ViewModels
  {
  public class ReturnsViewModel : ViewModel
    {

    #region variables

    /// <summary>
    /// Reassigned from GlobalData.DAL at the start of each loader; processScanCode and updateReturn
    /// use a local copy instead.
    /// </summary>
    private IDataLayer DAL;

    private string pageCommand;

    private bool _isScanning;
    /// <summary>
    /// Each setter raises change notification every time, even when the new value equals the old
    /// one.
    /// </summary>
    public bool IsScanning
      {
      get { return _isScanning; }
      set
        {
        _isScanning = value;
        OnPropertyChanged("IsScanning");
        }
      }

    /// <summary>
    /// Values written in this class are "AddReturn", "EditReturn", "SCANNEW", "EDITLINE",
    /// "SELECTSUPP", "ADDEDRETURN", "SCANPAUSE" and "SCANEDITDONE"; updateReturn also reads it,
    /// turning SCANNEW into SCANPAUSE while a save runs and EDITLINE into SCANEDITDONE after it.
    /// </summary>
    public string PageCommand
      {
      get { return pageCommand; }
      set
        {
        pageCommand = value;
        OnPropertyChanged("PageCommand");
        }
      }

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

    /// <summary>
    /// Null means no last-sold date; clearDataFields puts it back to null.
    /// </summary>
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

    private decimal _unitCost;
    public decimal Cost
      {
      get { return _unitCost; }
      set
        {
        _unitCost = value;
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

    private double _scanQuantity;
    public double ScanQuantity
      {
      get { return _scanQuantity; }
      set
        {
        _scanQuantity = value;
        OnPropertyChanged("ScanQuantity");
        }
      }

    private int _prevScanQuantity;
    public int PrevScanQuantity
      {
      get { return _prevScanQuantity; }
      set
        {
        _prevScanQuantity = value;
        OnPropertyChanged("PrevScanQuantity");
        }
      }

    private decimal _units;
    public decimal Units
      {
      get { return _units; }
      set
        {
        _units = value;
        OnPropertyChanged("Units");

        }
      }

    private decimal _outers;
    public decimal Outers
      {
      get { return _outers; }
      set
        {
        _outers = value;
        OnPropertyChanged("Outers");
        }
      }

    /// <summary>
    /// Holds the units already on the return for the scanned product, taken in
    /// mapReturnLineModelToViewModel; the ADD choice in execReturnsRecordUpdate adds the newly
    /// entered quantity to it.
    /// </summary>
    private decimal _unitsPrevious;
    public decimal UnitsPrevious
      {
      get { return _unitsPrevious; }
      set
        {
        _unitsPrevious = value;
        OnPropertyChanged("UnitsPrevious");
        }
      }

    private decimal _outersPrevious;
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
    /// Set when the scanned product already has a line with a non-zero quantity; this makes
    /// execReturnsRecordUpdate ask REPLACE or ADD instead of appending a new line. It is cleared
    /// after each save and by StartScanning.
    /// </summary>
    private bool _alreadyScanned = false;
    public bool AlreadyScanned
      {
      get { return _alreadyScanned; }
      set
        {
        _alreadyScanned = value;
        OnPropertyChanged("AlreadyScanned");
        }
      }

    private IStockSheet _currentSheetRecord;
    public IStockSheet CurrentSheetRecord
      {
      get { return _currentSheetRecord; }
      set
        {
        _currentSheetRecord = value;
        OnPropertyChanged("CurrentSheetRecord");
        }
      }

    private string returnID;
    public string ReturnID
      {
      get { return returnID; }
      set
        {
        returnID = value;
        OnPropertyChanged("ReturnID");
        }
      }

    /// <summary>
    /// The return being edited. updateReturn replaces its Lines with only the line being sent, so
    /// after a save the list holds just that line.
    /// </summary>
    private IReturn _currentReturnsRecord;
    public IReturn CurrentReturnsRecord
      {
      get { return _currentReturnsRecord; }
      set
        {
        _currentReturnsRecord = value;
        OnPropertyChanged("CurrentReturnsRecord");
        }
      }

    /// <summary>
    /// The bound list of lines; loaders fill it with ReplaceRange on the main thread so the bound
    /// instance stays the same.
    /// </summary>
    private ObservableRangeCollection<IReturnLine> currentReturnLines;
    public ObservableRangeCollection<IReturnLine> CurrentReturnLines
      {
      get { return currentReturnLines; }
      set
        {
        currentReturnLines = value;
        OnPropertyChanged("CurrentReturnLines");
        }
      }

    private string _returnsRef;
    public string ReturnsRef
      {
      get { return _returnsRef; }
      set
        {
        _returnsRef = value;
        OnPropertyChanged("ReturnsRef");
        }
      }

    private IStockSheetLine _selectedStockSheetLine;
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
    /// Lines are matched by RecordID, not by reference, so the copy made in
    /// mapReturnLineModelToViewModel still marks its entry in the list. Every line with an equal
    /// RecordID is flagged, and every other line is cleared.
    /// </summary>
    public void SetIsSelectedFlags()
      {
      foreach (IReturnLine thisLine in CurrentReturnLines)
        {
        if (SelectedReturnLine.RecordID == thisLine.RecordID)
          {
          thisLine.IsSelected = true;
          }
        else
          {
          thisLine.IsSelected = false;
          }
        }

      }

    private IReturnLine _selectedReturnLine;
    public IReturnLine SelectedReturnLine
      {
      get { return _selectedReturnLine; }
      set
        {
        // The flags are updated before the notification, so bindings see the new selection
        // highlighted when they refresh.
        _selectedReturnLine = value;
        SetIsSelectedFlags();
        OnPropertyChanged("SelectedReturnLine");
        }
      }

    private bool _returnItemSaveSuccess;
    public bool ReturnItemSaveSuccess
      {
      get { return _returnItemSaveSuccess; }
      set
        {
        _returnItemSaveSuccess = value;
        OnPropertyChanged("ReturnItemSaveSuccess");
        }
      }

    private bool _thisUnitOnly;
    public bool ThisUnitOnly
      {
      get { return _thisUnitOnly; }
      set
        {
        _thisUnitOnly = value;
        OnPropertyChanged("ThisUnitOnly");
        }
      }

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

    private ObservableRangeCollection<ISupplierLookup> supplierList;
    public ObservableRangeCollection<ISupplierLookup> SupplierList
      {
      get { return supplierList; }
      set
        {
        supplierList = value;
        OnPropertyChanged("SupplierList");
        }
      }

    private ObservableRangeCollection<IReturn> openReturns;
    public ObservableRangeCollection<IReturn> OpenReturns
      {
      get { return openReturns; }
      set
        {
        openReturns = value;
        OnPropertyChanged("OpenReturns");
        }
      }

    #endregion  // variables

    #region Commands

    /// <summary>
    /// Each command is built on the first read of its property and cached, so every later read
    /// returns the same instance.
    /// </summary>
    ICommand scanCommand;
    ICommand addReturnCmd;
    ICommand editReturnCmd;
    ICommand returnLineNewScanCmd;
    ICommand returnLineEditCmd;
    ICommand returnRecordAddCmd;
    ICommand supplierSelectCmd;
    ICommand lineSaveCmd;
    ICommand removeLineCmd;
    ICommand keyedBarcodeCompleteCmd;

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

    public ICommand AddReturnCmd
      {
      get
        {
        return addReturnCmd ?? (addReturnCmd = new Command(() =>
        {
          // A new return starts with an empty line list.
          PageCommand = "AddReturn";
          CurrentReturnLines.Clear();
        }));
        }
      }

    public ICommand EditReturnCmd
      {
      get
        {
        return editReturnCmd ?? (editReturnCmd = new Command(() =>
        {
          // Ignored while busy, or when OpenReturns is loaded but empty; a null OpenReturns does
          // not block it.
          if (IsBusy || (OpenReturns != null && OpenReturns.ToList().Count == 0))
            return;

          PageCommand = "EditReturn";
          CurrentReturnLines.Clear();
        }));
        }
      }

    public ICommand ReturnLineNewScanCmd
      {
      get
        {
        return returnLineNewScanCmd ?? (returnLineNewScanCmd = new Command(() =>
        {
          {
            PageCommand = "SCANNEW";
          }
        }));
        }
      }

    public ICommand ReturnLineEditCmd
      {
      get
        {
        return returnLineEditCmd ?? (returnLineEditCmd = new Command(() =>
        {
          {
            // Line editing is signalled only when the current return has at least one line.
            if (CurrentReturnsRecord.Lines.Count > 0)
              PageCommand = "EDITLINE";
          }
        }));
        }
      }

    public ICommand ReturnRecordAddCmd
      {
      get
        {
        return returnRecordAddCmd ?? (returnRecordAddCmd = new Command(async () =>
        {
          // addReturn rejects a reference that is already used before it creates the record.
          await addReturn(SelectedSupplier, ReturnsRef);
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
        return lineSaveCmd ?? (lineSaveCmd = new Command(async () =>
        {
          await execReturnsRecordUpdate();
        }));
        }
      }


    public ICommand RemoveLineCmd
      {
      get
        {
        return removeLineCmd ?? (removeLineCmd = new Command(() =>
        {
          {
            // Ignored while busy, because the delete goes through updateReturn, which would return
            // early anyway.
            if (!IsBusy)
              execRemoveReturnLine();
          }
        }));
        }
      }

    /// <summary>
    /// True only when ScanningStatus is exactly "SCANNING"; the comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    private bool CanExecuteMyCommand()
      {
      if (ScanningStatus == "SCANNING")
        {
        return true;
        }
      return false;
      }

    public ICommand KeyedBarcodeCompleteCmd
      {
      get
        {
        return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async (param) =>
        {
          // A parameter that is not a string becomes null here. Passing true marks the code as
          // keyed, so no scanner re-arm follows and the success status ends in "K".
          string scanCode = param as string;
          await processScanCode(scanCode, true);
        }));
        }
      }

    #endregion  // Commands

    #region Constructors

    /// <summary>
    /// The collections are made once here so that later ReplaceRange calls update the same
    /// instances the view is bound to; SelectedSupplier starts as a lookup with an empty ID and an
    /// empty name.
    /// </summary>
    public ReturnsViewModel()
      {
      ProductDescription = string.Empty;
      CurrentReturnLines = new ObservableRangeCollection<IReturnLine>();
      OpenReturns = new ObservableRangeCollection<IReturn>();
      SupplierList = new ObservableRangeCollection<ISupplierLookup>();
      SelectedSupplier = new SupplierLookup("", "");
      ScanQuantity = 0;
      }
    #endregion  // Constructors

    #region Methods

    /// <summary>
    /// On non-phone devices this awaits one barcode from the platform IBarcodeStringResult service.
    /// Scanning goes on after that because processScanCode calls ReEnableScan after each non-keyed
    /// scan, which awaits the next barcode.
    /// </summary>
    public async void StartScanning()
      {
      AlreadyScanned = false;
      if (!GlobalData.IsPhone)
        {
        execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
        }
      }

    /// <summary>
    /// Trims each supplier name, replaces SupplierList on the main thread and returns the list. On
    /// any exception it returns null and leaves SupplierList as it was; IsBusy is cleared on both
    /// paths.
    /// </summary>
    public async Task<List<ISupplierLookup>> GetSupplierList(string supplierLookupID)
      {
      var suppliers = new List<ISupplierLookup>();
      DAL = GlobalData.DAL;
      IsBusy = true;

      try
        {
        List<ISupplierLookup> listOfSuppliers = await DAL.GetSuppliers(supplierLookupID, "A");
        suppliers = listOfSuppliers;
        IsBusy = false;
        foreach (ISupplierLookup s in suppliers)
          {
          s.SupplierName = s.SupplierName.Trim();
          }
        Device.BeginInvokeOnMainThread(() =>
        {
          SupplierList.ReplaceRange(suppliers);
        });

        return suppliers;
        }
      catch (Exception)
        {
        // exception thrown
      }
      finally
        {
        IsBusy = false;
        }

      return null;
      }

    /// <summary>
    /// Loads the site's returns, trims their notes and sorts them newest ReturnDate first. The
    /// newest becomes CurrentReturnsRecord unless the current record is a new one whose ID starts
    /// "RTN??", like the "RTN???????" placeholder from addReturn; so a return being created is not
    /// replaced by a reload. Exceptions are swallowed, and IsBusy is then cleared.
    /// </summary>
    public async Task GetOpenReturns()
      {
      List<IReturn> openReturnList = new List<IReturn>();

      DAL = GlobalData.DAL;
      IsBusy = true;

      try
        {
        openReturnList = await DAL.GetReturns(GlobalData.SITECODE);
        foreach (IReturn item in openReturnList)
          {
          item.Note = item.Note.Trim();
          }

        openReturnList = new List<IReturn>(openReturnList.OrderByDescending(i => i.ReturnDate));
        Device.BeginInvokeOnMainThread(() =>
        {
          OpenReturns.ReplaceRange(openReturnList);
        });

        if (openReturnList != null && openReturnList.Count > 0)
          if ((CurrentReturnsRecord == null) || !CurrentReturnsRecord.ReturnID.StartsWith("RTN??"))
            CurrentReturnsRecord = openReturnList[0];

        }
      catch (Exception)
        {
        // exception thrown
      }
      IsBusy = false;

      }

    public async Task GetCurrentReturnLines()
      {

      IsBusy = true;

      DAL = GlobalData.DAL;

      try
        {
        // Needs CurrentReturnsRecord to be set; the returned record supplies the ID and the lines.
        IReturn returnForLine = await DAL.GetReturnLines(CurrentReturnsRecord);
        CurrentReturnsRecord.ReturnID = returnForLine.ReturnID;
        // Assigning the record to itself raises CurrentReturnsRecord's change notification, so
        // bindings show the ReturnID copied in just before.
        CurrentReturnsRecord = CurrentReturnsRecord;

        // Sort the lines into reverse chronological order (by RecordID)
        if (returnForLine.Lines != null && returnForLine.Lines.Count > 0)
          returnForLine.Lines = new List<IReturnLine>(returnForLine.Lines.OrderByDescending(i => i.RecordID));

        // With no lines a new empty collection is assigned, which notifies the view; otherwise the
        // existing collection is refilled on the main thread.
        if ((returnForLine.Lines == null) || returnForLine.Lines.Count == 0) CurrentReturnLines = new ObservableRangeCollection<IReturnLine>();

        if (returnForLine.Lines != null && returnForLine.Lines.Count > 0)
          Device.BeginInvokeOnMainThread(() =>
          {
            CurrentReturnLines.ReplaceRange(returnForLine.Lines);
          });

        }
      catch (Exception)
        {
        // exception thrown
        }

      IsBusy = false;
      }

    /// <summary>
    /// Resets every product field for a new scan but keeps PLUID as the scanned code, so the code
    /// stays visible while the lookup runs; LabelType goes back to "Unknown".
    /// </summary>
    public void clearDataFields(string scannedPLUCode)
      {
      ProductDescription = "";
      GroupDescription = "";
      PLUID = scannedPLUCode;
      RetailPrice = 0.0M;
      SupplierID = "";
      VATRate = 0.0M;
      UnitsInOuter = 0;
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
      }

    /// <summary>
    /// Clears only the code, quantities and group name of the selected line; its other fields keep
    /// their values.
    /// </summary>
    public void clearReturnDetailFields()
      {
      if (SelectedReturnLine != null)
        {
        SelectedReturnLine.PLUID = "";
        SelectedReturnLine.Units = 0.0M;
        SelectedReturnLine.Outers = 0.0M;
        SelectedReturnLine.GroupName = "";
        }
      }

    protected override async void execScanAcquiredCommand(object obj)
      {
      // Handles a result object from the camera scanner, whose Text holds the decoded barcode.
      Result result = obj as Result;
      ScanningStatus = "ScanningComplete";
      if (!string.IsNullOrEmpty(result.Text))
        {
        await processScanCode(result.Text);
        CanExecuteMyCommand();
        }
      }

    private async void execScanAcquiredCommandDL(object obj)
      {
      string result = obj as string;
      ScanningStatus = "ScanningCompleteDL";
      if (!string.IsNullOrEmpty(result))
        {
        // Clearing first stops the previous product's details showing while the new code is looked
        // up.
        clearDataFields(result);

        await processScanCode(result);
        CanExecuteMyCommand();
        }
      }

    /// <summary>
    /// Keyed variant: it leaves ScanningStatus alone and passes true, so processScanCode sets the
    /// "K" status and does not re-arm the scanner.
    /// </summary>
    private async void execScanAcquiredCommandDLKey(object obj)
      {
      string result = obj as string;
      if (!string.IsNullOrEmpty(result))
        {
        clearDataFields(result);
        await processScanCode(result, true);
        }
      }

    /// <summary>
    /// Awaits the next hardware barcode, which keeps the scan cycle going between non-keyed scans.
    /// </summary>
    private async void ReEnableScan()
      {
      if (!GlobalData.IsPhone)
        {
        execScanAcquiredCommandDL(await DependencyService.Get<IBarcodeStringResult>().GetResult());
        }
      }

    /// <summary>
    /// Stops the platform service from delivering further barcodes to this view model.
    /// </summary>
    public void RemoveScanListener()
      {
      DependencyService.Get<IBarcodeStringResult>().RemoveListener();
      }

    /// <summary>
    /// Copies a stored line into the product properties. A line that already has outers or units is
    /// treated as already scanned, and those quantities are kept as the previous values. A new
    /// ReturnLine is then built from the same fields and selected, so edits made on screen change
    /// only this new object and not the line the DAL returned.
    /// </summary>
    private void mapReturnLineModelToViewModel(IReturnLine line)
      {
      ProductDescription = line.PLUDescription;
      PLUID = line.PLUID;

      // Map the record updated on the database to the model
      if (line.Outers > 0 || line.Units > 0)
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

      IReturnLine returnsLine = new ReturnLine(line.ReturnID, line.RecordID, line.PLUID, line.PLUBarcode, line.PLOFCode, line.PLUDescription,
        line.LocationID, line.BinLocationID, line.LocationDescription, line.BinLocationDescription,
        line.PLUOuterSizeID, line.PLUOuterSizeDescription, line.Units, line.Outers, line.UnitsInOuter, line.OuterCost,
        line.OldCost, line.SellPrice, line.GroupID, line.GroupName, line.DepartmentID, line.DepartmentName, line.PLUTypeID,
        line.VATScaleEntryID, line.VATPercentDescription);
      SelectedReturnLine = returnsLine;
      }

    /// <summary>
    /// Overlays product master data on the selected line. OuterCost is the unit cost times the
    /// units in an outer, for example 0.50 × 12 = 6.00. PLUBarcode is set to the PLU ID rather than
    /// to the scanned code, and the VAT rate is kept as text.
    /// </summary>
    private void mapPriceCheckToReturnLine(IPriceCheck pc)
      {
      SelectedReturnLine.PLUID = pc.PLUID;
      SelectedReturnLine.PLUBarcode = pc.PLUID;
      SelectedReturnLine.PLUDescription = pc.Description;
      SelectedReturnLine.SellPrice = pc.RetailPrice;
      SelectedReturnLine.PLOFCode = pc.PLOFCode;
      SelectedReturnLine.UnitsInOuter = pc.UnitsInOuter;
      SelectedReturnLine.VATPercentDescription = pc.VATRate.ToString();
      SelectedReturnLine.DepartmentName = pc.DepartmentDesc;
      SelectedReturnLine.GroupName = pc.GroupDesc;
      SelectedReturnLine.PLUOuterSizeID = pc.PLUOuterSizeID;
      SelectedReturnLine.OuterCost = pc.Cost * pc.UnitsInOuter;
      OnPropertyChanged("SelectedReturnLine");

      }

    /// <summary>
    /// Steps: look up the product, then that product's line on the current return, then check that
    /// the product is linked to the return's supplier. After the loop, a null lookup, an empty
    /// description or an inactive product each stop the line being filled. A valid product overlays
    /// the price-check data on the selected line. The status then becomes "ScanningProcessed" (or
    /// "ScanningProcessedK" for a keyed code) on success and "ScanProductFail" on failure.
    /// </summary>
    public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
      {
      IDataLayer DAL = GlobalData.DAL; // prefer to reference a service wrapper that accesses the DAL not the DAL directly
      if (IsBusy)
        return;
      IsBusy = true;

      IPriceCheck priceCheck = null;

      bool productOK = true;
      IReturnLine returnsLine;


      // The loop runs until IsBusy is cleared in finally. A DALTimeoutException asks the user,
      // forces a reconnect and tries again; success or any other exception ends it.
      while (IsBusy)
        {
        bool retry = false;
        try
          {
          try
            {
            StartBusyTimer();
            priceCheck = await DAL.GetPluDetails(scanCode);
            // An empty PLUID skips the line and supplier lookups, and productOK stays true, so the
            // description check below decides the outcome.
            if (priceCheck.PLUID != null && priceCheck.PLUID.Length > 0)
              {
              returnsLine = await DAL.GetReturnLinePLU(CurrentReturnsRecord, priceCheck.PLUID);
              if (!await DAL.IsPLULinkedToSupplier(GlobalData.SITECODE, priceCheck.PLUID, CurrentReturnsRecord.SupplierID))
                {
                await ActionSheetDisplayer.DisplayAlert("Cannot be returned.", "This product is not linked to the selected supplier.", "OK");
                clearReturnDetailFields();
                productOK = false;
                }
              // This runs before mapPriceCheckToReturnLine, so the price-check data is written
              // over the fresh copy this call selects.
              if (productOK) mapReturnLineModelToViewModel(returnsLine);
              }
            }
          catch (DALTimeoutException e)
            {
            WRCommunication.AnalyticsLogException(e);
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
            IsBusy = false;
          else
            await DAL.ForceConnect();
          }
        }

      if (priceCheck == null)
        productOK = false;

      if (productOK && priceCheck != null && priceCheck.Description.Length == 0)
        {
        await ActionSheetDisplayer.DisplayAlert("Product Not Found", "Please check with administrator as product doesn't exist in WinRetail", "OK");
        productOK = false;
        clearDataFields("");
        clearReturnDetailFields();
        }

      if (productOK && !priceCheck.IsActiveProduct)
        {
        await ActionSheetDisplayer.DisplayAlert("Product Not Active", "Only Products in Active Status can be returned", "OK");
        clearDataFields("");
        clearReturnDetailFields();
        productOK = false;
        }

      if (productOK) mapPriceCheckToReturnLine(priceCheck);
      if (!keyboardPLU)
        {
        if (productOK)
          ScanningStatus = "ScanningProcessed";
        else ScanningStatus = "ScanProductFail";
        // Re-armed on failure as well, so the hardware scanner keeps listening after a rejected
        // product.
        ReEnableScan();
        }
      else
        {
        if (productOK)
          ScanningStatus = "ScanningProcessedK";
        else ScanningStatus = "ScanProductFail";

        }

      IsBusy = false;

      return;

      }


    /// <summary>
    /// Waits the given number of milliseconds, then runs the action on the continuation.
    /// </summary>
    private async Task WaitAndExecute(int milisec, Action actionToExecute)
      {
      await Task.Delay(milisec);
      actionToExecute.Invoke();
      }

    /// <summary>
    /// The trimmed reference must differ from every open return's ReturnRef; a null reference is
    /// treated as empty. Example: " R7 " is rejected when an open return has "R7". The new record
    /// keeps the untrimmed reference and gets the placeholder ID "RTN???????", which GetOpenReturns
    /// leaves in place until the server assigns a real ID.
    /// </summary>
    public async Task addReturn(ISupplierLookup supplier, string returnRef)
      {

      foreach (IReturn ret in OpenReturns)
        {
        if ((returnRef ?? "").Trim() == ret.ReturnRef)
          {
          await ActionSheetDisplayer.DisplayAlert("Return Reference already used", "Please choose a unique Returns Reference ID", "OK");
          return;
          }
        }

      CurrentReturnsRecord = new Return("RTN???????", DateTime.Now, supplier.SupplierID, supplier.SupplierName, returnRef, "");
      CurrentReturnsRecord.Lines = new List<IReturnLine>();
      PageCommand = "ADDEDRETURN";

      ReturnsRef = "";
      }

    public async Task updateReturn(IReturnLine updateLine)
      {
      IDataLayer DAL = GlobalData.DAL;
      
      if (IsBusy)
        return;
      IsBusy = true;
      
      if (PageCommand == "SCANNEW")
        PageCommand = "SCANPAUSE";

      IReturn returnedSheet = null;

      // Same retry loop as in processScanCode: only a DALTimeoutException repeats the call, after
      // a prompt and a forced reconnect.
      while (IsBusy)
        {
        bool retry = false;
        try
          {
          try
            {
            StartBusyTimer();
            // Just send the update line to the DAL
            Models.IReturn updatedSheetRecord = CurrentReturnsRecord;

            updatedSheetRecord.Lines = new List<IReturnLine>();
            updatedSheetRecord.Lines.Add(updateLine);
            returnedSheet = await DAL.ReturnsUpdate(CurrentReturnsRecord);

            }
          catch (DALTimeoutException e)
            {
            WRCommunication.AnalyticsLogException(e);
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
            IsBusy = false;
          else
            await DAL.ForceConnect();
          }
        }

      // A failed or swallowed update ends here with no success flag and no PageCommand change.
      if (returnedSheet == null)
        return;

      IsBusy = true;


      ReturnItemSaveSuccess = true;

      // The server's ID replaces the placeholder, so later saves target the stored return.
      CurrentReturnsRecord.ReturnID = returnedSheet.ReturnID;
      ReturnID = returnedSheet.ReturnID;

      // Gives the selected line the RecordID the server assigned, taken from the first line
      // returned.
      SelectedReturnLine.RecordID = returnedSheet.Lines[0].RecordID;

      // For saves the success flag clears after 1.3 seconds; after a delete it stays true.
      if (updateLine.Op != "DELETE")
        {

        await WaitAndExecute(1300, new System.Action(() =>
        {
        ReturnItemSaveSuccess = false;
        }));
        }

      if (PageCommand == "EDITLINE")
        PageCommand = "SCANEDITDONE";

      IsBusy = false;
      }

    /// <summary>
    /// When HH_Outers_Units_Prompt is on and either quantity exceeds HH_PROMPTUNITS_OUTERSCOUNT,
    /// the user must confirm; outers are checked first. Example: with a limit of 50, Outers 60 asks
    /// about outers, while Outers 10 with Units 80 asks about units. Any answer but "Yes" abandons
    /// the save.
    /// </summary>
    private async Task execReturnsRecordUpdate()
      {
      string decision = "";
      if (GlobalData.HH_Outers_Units_Prompt)
        {
        if (SelectedReturnLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT || SelectedReturnLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
          {
          if (SelectedReturnLine.Outers > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
            decision = await ActionSheetDisplayer.DisplayActionSheet($"You entered a qty of over {SelectedReturnLine.Outers}, are you sure you wish to proceed?", null, null, new string[2] { "Yes", "No" });

          else if (SelectedReturnLine.Units > GlobalData.HH_PROMPTUNITS_OUTERSCOUNT)
            decision = await ActionSheetDisplayer.DisplayActionSheet($"You entered a qty of over {SelectedReturnLine.Units}, are you sure you wish to proceed?", null, null, new string[2] { "Yes", "No" });
          }
        else decision = "Yes";
        }
      else decision = "Yes";

      if (decision == "Yes")
        {
        if (AlreadyScanned) // This is the case where the barcode has already been scanned into the current Sheet
          {
          string action = await ActionSheetDisplayer.DisplayActionSheet("Please choose update action", "Cancel", null, new string[2] { "REPLACE", "ADD" });

          // Cancelling or dismissing the sheet leaves the line and the return unchanged.
          if (action == "Cancel" || action == null) return;

          // If Action is ADD add to the current line value, otherwise just replace the line current value
          if (action == "ADD")
            {
            // ADD example: 3 units already on the return plus 2 entered gives 5; REPLACE keeps the
            // 2.
            SelectedReturnLine.Units = UnitsPrevious + SelectedReturnLine.Units;
            SelectedReturnLine.Outers = OutersPrevious + SelectedReturnLine.Outers;
            }

          // Every line on the record with the same PLU takes the new quantities.
          foreach (IReturnLine rl in CurrentReturnsRecord.Lines)
            {
            if (rl.PLUID.Equals(SelectedReturnLine.PLUID))
              {
              rl.Units = SelectedReturnLine.Units;
              rl.Outers = SelectedReturnLine.Outers;
              }
            }
          }
        else if (SelectedReturnLine != null)
          CurrentReturnsRecord.Lines.Add(SelectedReturnLine);
        else return;

        AlreadyScanned = false;

        await updateReturn(SelectedReturnLine);
        // After the save a blank line for the same return is selected, ready for the next scan.
        SelectedReturnLine = new ReturnLine(CurrentReturnsRecord.ReturnID);
        }
      }

    /// <summary>
    /// Finds the selected line by RecordID in a snapshot of the displayed lines, marks it DELETE
    /// and sends it through updateReturn. The snapshot without that line then replaces the
    /// displayed list, and the first remaining line is selected (null when none remain). If no line
    /// matches, the list is reset unchanged.
    /// </summary>
    private async void
      execRemoveReturnLine()
      {
      if (SelectedReturnLine == null)
        return;
      int recID = SelectedReturnLine.RecordID;
      List<IReturnLine> currLines = currentReturnLines.ToList();

      int pos = 0;
      foreach (IReturnLine rl in currLines)
        {
        if(rl.RecordID == recID)
          {
          rl.Op = "DELETE";
          SelectedReturnLine.Op = "DELETE";
          await updateReturn(SelectedReturnLine);
          // IsBusy stays set until the list and selection are refreshed, so busy-guarded commands
          // are ignored in the meantime.
          IsBusy = true;
          currLines.RemoveAt(pos);
          break;
          }
        pos++;
        }
      CurrentReturnLines.ReplaceRange(currLines);


      SelectedReturnLine = CurrentReturnLines.ToList().FirstOrDefault();
      IsBusy = false;
      }
    #endregion
    }
  }
