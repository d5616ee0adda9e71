/*
 * Drives a product-creation screen: it loads the lookup lists a new product needs (departments,
 * VAT scales, suppliers, pack sizes, label types) through the data layer, keeps the user's picks
 * and price fields, and saves them as a new PLU. The constructor starts a sequential load whose
 * task is exposed as Initialization. Each loader fills its own bound collection on the main thread
 * and selects its first entry. Most loaders and the save share the base IsBusy flag as a guard and
 * a retry-loop condition. The price helpers derive margin, retail price and percentage reduction
 * from the string price fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class ProductSetupViewModel : ViewModel
    {
        /// <summary>
        /// Assigned only by GetSupplierList; the other data-layer methods read GlobalData.DAL into
        /// a local of the same name, which hides this field inside them.
        /// </summary>
        private IDataLayer DAL;
        /// <summary>
        /// Holds the PriceCheck most recently built by mapProductDetails, which then passes it to
        /// DALSavePLU.
        /// </summary>
        private IPriceCheck currentPLU;
        /// <summary>
        /// Written by GetGroupsDepts and read by the lambda it queues to the main thread, so that
        /// lambda sees whatever list the last loader run left here.
        /// </summary>
        private List<IGroupDepartmentEntry> gDeptList = null;

        private DateTime? _lastSold = null;
        private string _priceEmbeddedBarcode = null;
        private string _mergedStockLevel = null;
        private String _deptCodeSearch;
        private string _deptNameSearch;
        private int _deptNameSearchIndex;
        private ObservableRangeCollection<IVATScaleEntry> availableVATScales;
        private ObservableRangeCollection<ISupplierLookup> availableSuppliers;
        private ObservableRangeCollection<IPLUPackSizeEntry> availablePackSizes;
        private ObservableRangeCollection<ILabelType> availableLabelTypes;
        private ObservableRangeCollection<IGroupDepartmentEntry> groupDeptList;
        private ObservableRangeCollection<ObservableGroupCollection<String, IGroupDepartmentEntry>> _groupedData;

        /// <summary>
        /// Sets default field values and creates empty bound collections before the load starts, so
        /// bindings never see null lists while the data is still arriving.
        /// </summary>
        public ProductSetupViewModel(String pluid)
        {
            ProductDescription = "";
            PLUID = pluid;
            PLOFCode = string.Empty;
            // Setting RetailPrice goes through its setter, which reads CmdSavePLU, so the save
            // command is created here during construction.
            RetailPrice = "0.0";
            Cost = "0.0";
            Margin = "0.0";
            SupplierID = "NONE";
            LabelType = "1";
            MainCode = string.Empty;
            Exempt = string.Empty;
            MinStock = 0.0m;
            PLUOuterSizeID = string.Empty;

            AvailableVATScales = new ObservableRangeCollection<IVATScaleEntry>();
            AvailableSuppliers = new ObservableRangeCollection<ISupplierLookup>();
            AvailablePackSizes = new ObservableRangeCollection<IPLUPackSizeEntry>();
            AvailableLabelTypes = new ObservableRangeCollection<ILabelType>();
            GroupDeptList = new ObservableRangeCollection<IGroupDepartmentEntry>();
            GroupedData = new ObservableRangeCollection<ObservableGroupCollection<String, IGroupDepartmentEntry>>();

            // A constructor cannot await, so the load task is stored and a page can await
            // Initialization to know all five lists have been requested and applied.
            Initialization = InitializationAsync();
        }

        public Task Initialization { get; private set; }

        #region PropertyChanged

        private String _pluid { get; set; }
        public String PLUID { get { return _pluid; } set { _pluid = value; OnPropertyChanged("PLUID"); } }

        #region  GetGroupsDepts
        /// <summary>
        /// Loads every group/department entry, optionally narrows it by prefix, and rebuilds both
        /// the grouped view (GroupedData) and the flat list (GroupDeptList). It returns null
        /// without loading if another busy-guarded call is running.
        /// </summary>
        private async Task<List<IGroupDepartmentEntry>> GetGroupsDepts(string filter = "", string deptCodeFilter = "")
        {
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;
            gDeptList = new List<IGroupDepartmentEntry>();
            // The loop repeats only after a DALTimeoutException: the finally block then leaves
            // IsBusy true and forces a reconnect. Success or any other exception clears IsBusy and
            // ends the loop.
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        gDeptList = await DAL.GetPLUGroupsDepartments();
                        // deptCodeFilter takes precedence, and the name filter applies only when
                        // no code filter is given. Both are case-sensitive prefix matches; for
                        // example, code filter "10" keeps "101" and "10A" but drops "210".
                        if (deptCodeFilter.Length > 0) gDeptList = gDeptList.Where(p => p.DeptCode.StartsWith(deptCodeFilter)).ToList() as List<IGroupDepartmentEntry>;
                        else if (filter.Length > 0) gDeptList = gDeptList.Where(p => p.DeptName.StartsWith(filter)).ToList() as List<IGroupDepartmentEntry>;
                        // A new collection is assigned before filling it, which raises
                        // PropertyChanged for GroupedData. Entries are sorted by name and grouped
                        // per distinct DeptName, so two "Bakery" entries and one "Dairy" entry
                        // give two groups.
                        GroupedData = new ObservableRangeCollection<ObservableGroupCollection<string, IGroupDepartmentEntry>>();
                        GroupedData.ReplaceRange(
                            gDeptList.
                            OrderBy(p => p.DeptName).
                            GroupBy(p => p.DeptName.ToString()).
                            Select(p => new ObservableGroupCollection<String, IGroupDepartmentEntry>(p)).
                            ToList());
                    }
                    catch (DALTimeoutException exTimeout)
                    {
                        WRCommunication.AnalyticsLogException(exTimeout);
                        // The alert waits until the user presses OK, so each retry happens only
                        // after user confirmation.
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        // Inside try/finally, continue still runs the finally block. With retry
                        // false, that block clears IsBusy, the loop exits, and gDeptList keeps its
                        // empty list or whatever was fetched before the failure.
                        continue;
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
            // The update is queued, not awaited, so the caller can receive the returned list
            // before GroupDeptList and SelectedGroupDept are updated.
            Device.BeginInvokeOnMainThread(() =>
            {
                GroupDeptList.ReplaceRange(gDeptList);
                // The as cast gives null when the first entry is not a GroupDeparmentEntry, which
                // leaves SelectedGroupDept null.
                if (gDeptList.Count > 0) SelectedGroupDept = gDeptList[0] as GroupDeparmentEntry;
            });
            return gDeptList;
        }
        #endregion

        #region GetVATScales
        /// <summary>
        /// Fetches the VAT scales with the same busy guard, timeout retry and main-thread update as
        /// GetGroupsDepts. Any non-timeout error leaves an empty list and nothing selected.
        /// </summary>
        private async Task<List<IVATScaleEntry>> GetVATScales()
        {
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;
            List<IVATScaleEntry> vatScaleList = new List<IVATScaleEntry>();
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        vatScaleList =  await DAL.GetVATScales();
                    }
                    catch (DALTimeoutException exTimeout)
                    {
                        WRCommunication.AnalyticsLogException(exTimeout);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        continue;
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
            Device.BeginInvokeOnMainThread(() =>
            {
                AvailableVATScales.ReplaceRange(vatScaleList);
                // The first scale becomes the default selection; mapProductDetails later reads its
                // Percentage and VATScaleEntryID.
                if (vatScaleList.Count > 0) SelectedVATRate = vatScaleList[0] as VATScaleEntry;
            });
            return vatScaleList;
        }
        #endregion

        #region GetPackSizes
        /// <summary>
        /// Fetches pack sizes using the same guarded retry loop. The first entry becomes
        /// SelectedPackSize, whose UnitsInOuter and PLUOuterSizeID are used when the product is
        /// saved.
        /// </summary>
        private async Task<List<IPLUPackSizeEntry>> GetPackSizes()
        {
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;
            List<IPLUPackSizeEntry> packSizesList = new List<IPLUPackSizeEntry>();

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        packSizesList = await DAL.GetAvailablePackSizes();
                    }
                    catch (DALTimeoutException exTimeout)
                    {
                        WRCommunication.AnalyticsLogException(exTimeout);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        continue;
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
            Device.BeginInvokeOnMainThread(() =>
            {
                AvailablePackSizes.ReplaceRange(packSizesList);
                if (packSizesList.Count > 0) SelectedPackSize = packSizesList[0] as PLUPackSizeEntry;
            });
            return packSizesList;
        }
        #endregion


        #region GetLabelTypes
        /// <summary>
        /// Fetches label types using the same guarded retry loop and defaults SelectedLabelType to
        /// the first entry, whose LabelTypeID goes into the saved PLU.
        /// </summary>
        private async Task<List<ILabelType>> GetLabelTypes()
        {
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;
            List<ILabelType> labelTypeList = new List<ILabelType>();

            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        labelTypeList = await DAL.GetPLULabelTypes();
                    }
                    catch (DALTimeoutException exTimeout)
                    {
                        WRCommunication.AnalyticsLogException(exTimeout);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        continue;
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
            Device.BeginInvokeOnMainThread(() =>
                {
                    AvailableLabelTypes.ReplaceRange(labelTypeList);
                    if (labelTypeList.Count > 0) SelectedLabelType = labelTypeList[0] as LabelType;
                });
            return labelTypeList;
        }
        #endregion

        #region GetSupplierList
        /// <summary>
        /// Public supplier lookup that skips the IsBusy guard and the timeout retry. It sets IsBusy
        /// itself, returns the trimmed list on success, and returns null after logging on any
        /// failure.
        /// </summary>
        public async Task<List<ISupplierLookup>> GetSupplierList(String supplierLookupID, bool assignFirst = true)
        {
            List<ISupplierLookup> listOfSuppliers = new List<ISupplierLookup>();
            DAL = GlobalData.DAL;
            // The flag is set without first checking it, so this call runs even while another
            // loader holds IsBusy.
            IsBusy = true;
            try
            {
                listOfSuppliers = await DAL.GetSuppliers(supplierLookupID, "A");
                IsBusy = false;

                // Supplier names are trimmed in place before binding, and null names are left as
                // they are.
                foreach (ISupplierLookup sl in listOfSuppliers) if (sl.SupplierName != null) sl.SupplierName = sl.SupplierName.Trim();
                Device.BeginInvokeOnMainThread(() =>
                {
                    AvailableSuppliers.ReplaceRange(listOfSuppliers);
                    // With assignFirst false the list is refreshed but the current
                    // SelectedSupplier is kept.
                    if (listOfSuppliers != null && listOfSuppliers.Count > 0 && assignFirst) SelectedSupplier = listOfSuppliers[0] as SupplierLookup;
                });
                return listOfSuppliers;

            }
            catch (Exception ex)
            {
                // Every exception, including a DAL timeout, ends up here: it is logged with no
                // prompt or retry, and the method falls through to return null.
                WRCommunication.AnalyticsLogException(ex);
            }
            IsBusy = false;
            return null;
        }
        #endregion

        #region InitializationAsync
        /// <summary>
        /// Task containing all the initializations statements made accessible for awaiting completion of load in parent page
        /// </summary>
        private async Task InitializationAsync()
        {
            // The calls run strictly one after another. Each busy-guarded loader clears IsBusy
            // before it returns, so the next one is not rejected by its IsBusy check.
            await GetGroupsDepts();
            await GetVATScales();
            await GetSupplierList("");
            await GetPackSizes();
            await GetLabelTypes();

        }
        #endregion
        private String _productDescription { get; set; }
        public String ProductDescription { get { return _productDescription; } set { _productDescription = value; OnPropertyChanged("ProductDescription"); } }

        private String _groupDescription { get; set; }
        public String GroupDescription { get { return _groupDescription; } set { _groupDescription = value; OnPropertyChanged("GroupDescription"); } }

        private SupplierLookup _selectedSupplier { get; set; }
        public SupplierLookup SelectedSupplier { get { return _selectedSupplier; } set { _selectedSupplier = value; OnPropertyChanged("SelectedSupplier"); } }

        private VATScaleEntry _selectedVATRate { get; set; }
        public VATScaleEntry SelectedVATRate { get { return _selectedVATRate; } set { _selectedVATRate = value; OnPropertyChanged("SelectedVATRate"); } }

        private PLUPackSizeEntry _selectedPackSize { get; set; }
        public PLUPackSizeEntry SelectedPackSize { get { return _selectedPackSize; } set { _selectedPackSize = value; OnPropertyChanged("SelectedPackSize"); } }

        private GroupDeparmentEntry _selectedGroupDept { get; set; }
        public GroupDeparmentEntry SelectedGroupDept { get { return _selectedGroupDept; } set { _selectedGroupDept = value; OnPropertyChanged("SelectedGroupDept"); } }

        private LabelType _selectedLabelType { get; set; }
        public LabelType SelectedLabelType { get { return _selectedLabelType; } set { _selectedLabelType = value; OnPropertyChanged("SelectedLabelType"); } }

        private String _supplierID { get; set; }
        public String SupplierID { get { return _supplierID; } set { _supplierID = value; OnPropertyChanged("SupplierID"); } }

        private String _plofCode { get; set; }
        /// <summary>
        /// Unlike most setters here, this one skips notification when the value is unchanged.
        /// </summary>
        public String PLOFCode { get { return _plofCode; } set { if (_plofCode != value) { _plofCode = value; OnPropertyChanged("PLOFCode"); } } }

        private String _mainCode { get; set; }
        public String MainCode { get { return _mainCode; } set { _mainCode = value; OnPropertyChanged("MainCode"); } }

        private String _exempt { get; set; }
        public String Exempt { get { return _exempt; } set { _exempt = value; OnPropertyChanged("Exempt"); } }

        private decimal _minStock { get; set; }
        public decimal MinStock { get { return _minStock; } set { _minStock = value; OnPropertyChanged("MinStock"); } }

        private String _pluOuterSizeID { get; set; }
        public String PLUOuterSizeID { get { return _pluOuterSizeID; } set { _pluOuterSizeID = value; OnPropertyChanged("PLUOuterSizeID"); } }

        public DateTime? LastSold { get { return _lastSold; } set { _lastSold = value; OnPropertyChanged("LastSold"); } }

        /// <summary>
        /// Setting this raises no PropertyChanged, so bindings do not see later changes.
        /// </summary>
        public string PriceEmbeddedBarcode { get { return _priceEmbeddedBarcode; } set { _priceEmbeddedBarcode = value; } }
        private String _retailPrice { get; set; }
        /// <summary>
        /// Notification and ChangeCanExecute run on every set, even when the value is unchanged, so
        /// the save button's enabled state is re-evaluated each time the price is assigned.
        /// </summary>
        public String RetailPrice { get { return _retailPrice; } set { if (_retailPrice != value) { _retailPrice = value; }; OnPropertyChanged("RetailPrice"); ((Command)CmdSavePLU).ChangeCanExecute(); } }

        private String _retailPriceNew { get; set; }
        public String RetailPriceNew { get { return _retailPriceNew; } set { if (_retailPriceNew != value) { _retailPriceNew = value; OnPropertyChanged("RetailPriceNew"); } } }

        private String _unitCost { get; set; }
        public String Cost { get { return _unitCost; } set { if (_unitCost != value) { _unitCost = value; OnPropertyChanged("Cost"); } } }

        private string _margin { get; set; }
        public string Margin { get { return _margin; } set { if (_margin != value) { _margin = value; OnPropertyChanged("Margin"); } } }

        private decimal _marginNew { get; set; }
        public decimal MarginNew { get { return _marginNew; } set { if (_marginNew != value) { _marginNew = value; OnPropertyChanged("MarginNew"); } } }

        private decimal _rrpMargin { get; set; }
        public decimal RRPMargin { get { return _rrpMargin; } set { _rrpMargin = value; OnPropertyChanged("RRPMargin"); } }

        private decimal _vatRate { get; set; }
        public decimal VATRate { get { return _vatRate; } set { _vatRate = value; OnPropertyChanged("VATRate"); } }

        private decimal _unitsInOuter { get; set; }
        public decimal UnitsInOuter { get { return _unitsInOuter; } set { _unitsInOuter = value; OnPropertyChanged("UnitsInOuter"); } }

        private decimal _unitsInStock { get; set; }
        public decimal UnitsInStock { get { return _unitsInStock; } set { _unitsInStock = value; OnPropertyChanged("UnitsInStock"); } }

        private decimal _mainCodeUnitsInStock { get; set; }
        public decimal MainCodeUnitsInStock { get { return _mainCodeUnitsInStock; } set { _mainCodeUnitsInStock = value; OnPropertyChanged("MainCodeUnitsInStock"); } }

        /// <summary>
        /// The getter is always computed from UnitsInStock and MainCodeUnitsInStock in the current
        /// culture's N0 format. For example, 12 and 1500 give "12 / 1,500".
        /// </summary>
        public string MergedStockLevel { get { return string.Format("{0:N0} / {1:N0}", UnitsInStock, MainCodeUnitsInStock); } set { _mergedStockLevel = value; OnPropertyChanged("MergedStockLevel"); } }

        private decimal _rrp { get; set; }
        public decimal RRP { get { return _rrp; } set { _rrp = value; OnPropertyChanged("RRP"); } }

        private decimal _reducedSellPrice { get; set; }
        public decimal ReducedSellPrice { get { return _reducedSellPrice; } set { _reducedSellPrice = value; OnPropertyChanged("ReducedSellPrice"); } }

        private decimal _reducedMargin { get; set; }
        /// <summary>
        /// PropertyChanged is raised even when the value is the same.
        /// </summary>
        public decimal ReducedMargin { get { return _reducedMargin; } set { if (_reducedMargin != value) { _reducedMargin = value; } OnPropertyChanged("ReducedMargin"); } }

        private String _labelType { get; set; }
        public String LabelType { get { return _labelType; } set { _labelType = value; OnPropertyChanged("LabelType"); } }

        /// <summary>
        /// Prefix text for department code search; when non-empty it overrides DeptNameSearch in
        /// execSearchDept.
        /// </summary>
        public String DeptCodeSearch
        {
            get { return _deptCodeSearch; }
            set
            {
                _deptCodeSearch = value;
                OnPropertyChanged("DeptCodeSearch");
            }
        }

        public string DeptNameSearch
        {
            get
            {
                return _deptNameSearch;
            }
            set
            {
                _deptNameSearch = value;
                OnPropertyChanged("DeptNameSearch");
            }
        }

        public int DeptNameSearchIndex
        {
            get { return _deptNameSearchIndex; }
            set
            {
                _deptNameSearchIndex = value;
                OnPropertyChanged("DeptNameSearchIndex");
            }
        }


        public ObservableRangeCollection<IVATScaleEntry> AvailableVATScales
        {
            get
            {
                return availableVATScales;
            }
            set
            {
                availableVATScales = value;
                OnPropertyChanged("AvailableVATScales");
            }
        }

        public ObservableRangeCollection<ISupplierLookup> AvailableSuppliers
        {
            get
            {
                return availableSuppliers;
            }
            set
            {
                availableSuppliers = value;
                OnPropertyChanged("AvailableSuppliers");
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

        public ObservableRangeCollection<ILabelType> AvailableLabelTypes
        {
            get
            {
                return availableLabelTypes;
            }
            set
            {
                availableLabelTypes = value;
                OnPropertyChanged("AvailableLabelTypes");
            }
        }

        public ObservableRangeCollection<IGroupDepartmentEntry> GroupDeptList
        {
            get
            {
                return groupDeptList;
            }
            set
            {
                groupDeptList = value;
                OnPropertyChanged("GroupDeptList");
            }
        }

        public ObservableRangeCollection<ObservableGroupCollection<String, IGroupDepartmentEntry>> GroupedData
        {
            get
            {
                return _groupedData;
            }
            set
            {
                _groupedData = value;
                OnPropertyChanged("GroupedData");
            }
        }
        #endregion

        #region Calculations
        /// <summary>
        /// Computes MarginNew as markup on cost from the string fields. For example, Cost "2.00"
        /// and RetailPriceNew "3.00" give 100 × (3 − 2) / 2 = 50.
        /// </summary>
        public void CalculateNewMargin()
        {
            try
            {
                // The Cost > 0 check prevents division by zero. Cost text that will not parse
                // raises a FormatException, which is logged and leaves MarginNew unchanged.
                if (Convert.ToDecimal(Cost) > 0 && RetailPriceNew.Length > 0)
                {
                    MarginNew = 100.0m * ((Convert.ToDecimal(RetailPriceNew) - Convert.ToDecimal(Cost)) / Convert.ToDecimal(Cost));
                }
            }
            catch (FormatException formEx)
            {
                WRCommunication.AnalyticsLogException(formEx);
            }
        }

        /// <summary>
        /// Works out how far RetailPriceNew is below RetailPrice as a whole-number percentage
        /// string. It runs synchronously, since nothing inside is awaited.
        /// </summary>
        public async void CalculatePercentReduction()
        {
            // Only new-price text of 1 to 5 characters is evaluated; empty or longer input leaves
            // PercentReduction unchanged.
            if (RetailPriceNew.Length > 0 && RetailPriceNew.Length < 6)
            {
                try
                {
                    decimal retPriceNew = Convert.ToDecimal(RetailPriceNew);
                    decimal retPrice = Convert.ToDecimal(RetailPrice);
                    if (retPrice > 0.0m)
                    {
                        decimal percReduction = (100.0m * (retPrice - retPriceNew)) / retPrice;
                        // Example: RetailPrice 4.00 and new price 3.00 give 100 × 1 / 4 = 25,
                        // shown as "25%". Math.Round on a decimal rounds midpoints to even, so
                        // 12.5 becomes 12. A price rise gives a negative value such as "-25%".
                        PercentReduction = (DoFormat(Math.Round(Convert.ToDecimal(percReduction))) + "%");
                    }
                }
                catch (FormatException formEx)
                {
                    WRCommunication.AnalyticsLogException(formEx);
                }
            }
        }

        /// <summary>
        /// Formats a value with two decimals in the current culture, but drops the decimals when
        /// they are "00". For example, 25.00 becomes "25" and 33.333 becomes "33.33".
        /// </summary>
        private static string DoFormat(decimal myNumber)
        {
            var s = string.Format("{0:0.00}", myNumber);

            if (s.EndsWith("00"))
            {
                return ((int)myNumber).ToString();
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Derives Margin as a percentage of the net price, where net is RetailPrice minus the VAT
        /// amount that Utilities.GetVATAdded returns for it. If that amount were 2.00 on 12.00 with
        /// Cost 6.00, net would be 10.00 and Margin "40".
        /// </summary>
        public void CalculateMargin()
        {
            try
            {
                if (Convert.ToDecimal(RetailPrice) > 0)
                {
                    // The net price is used as the divisor, so a VAT amount equal to the whole
                    // price would make it zero.
                    decimal netPrice = Convert.ToDecimal(RetailPrice) - Utilities.GetVATAdded(VATRate, Convert.ToDecimal(RetailPrice));
                    Margin = DoFormat((netPrice - Convert.ToDecimal(Cost)) / netPrice * 100.0m);
                }
            }
            catch (FormatException formEx)
            {
                WRCommunication.AnalyticsLogException(formEx);
            }
        }

        /// <summary>
        /// Inverse of CalculateMargin: sets RetailPrice from Cost, VATRate and the Margin text.
        /// Because it goes through the RetailPrice setter, it also refreshes whether the save
        /// command can run.
        /// </summary>
        public void CalculateRetailPrice()
        {
            try
            {
                // Margins outside the open range 0 to 99.9 are ignored, which keeps 1 − margin
                // well away from zero.
                if (Convert.ToDecimal(Margin) > 0.0m && Convert.ToDecimal(Margin) < 99.9m)
                {
                    try
                    {
                        decimal margin = Convert.ToDecimal(Margin) / 100m;
                        if (margin != 1)
                        {
                            // Example: Cost 6, VATRate 20, Margin 40 gives 6 × 120 / (100 × 0.6) =
                            // 12, shown as "12".
                            RetailPrice = DoFormat((Convert.ToDecimal(Cost) * (100 + VATRate)) / (100.0m * (1 - margin)));
                        }
                    }
                    catch (FormatException formEx)
                    {
                        WRCommunication.AnalyticsLogException(formEx);
                    }
                }
            }
            catch (FormatException formEx)
            {
                WRCommunication.AnalyticsLogException(formEx);
            }
        }

        private String _percentReduction { get; set; }
        public String PercentReduction { get { return _percentReduction; } set { if (_percentReduction != value) { _percentReduction = value; OnPropertyChanged("PercentReduction"); } } }
        #endregion

        #region ExecuteCommands

        #region ProductSetup

        /// <summary>
        /// Resets only ProductDescription; the passed code is not read.
        /// </summary>
        private void clearDataFields(string scannedPLUCode)
        {
            ProductDescription = "";
        }

        private void clearAllFields()
        {
            ProductDescription = "";
        }

        /// <summary>
        /// Enables saving only when RetailPrice parses to a value above zero. Text that will not
        /// parse leaves ttlPrice at 0, so "abc" and the initial "0.0" both disable the command,
        /// while "1.50" enables it.
        /// </summary>
        private bool CanExecuteMyCommand()
        {
            decimal ttlPrice;
            decimal.TryParse(RetailPrice, out ttlPrice);
            return ttlPrice > 0.0m;
        }
        #endregion

        #region DALPLUAdd
        /// <summary>
        /// Sends the PLU to the data layer, retrying after each confirmed timeout as the loaders
        /// do. Unlike the loaders, any other exception is rethrown after IsBusy is cleared, so the
        /// caller sees the failure. If IsBusy is already set, it returns without calling PLUAdd.
        /// </summary>
        private async Task DALSavePLU(IPriceCheck PLUToSave)
        {
            IDataLayer DAL = GlobalData.DAL;
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            while (IsBusy)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        await DAL.PLUAdd(PLUToSave);
                    }
                    catch (DALTimeoutException exTimeout)
                    {
                        WRCommunication.AnalyticsLogException(exTimeout);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                        // The finally block still runs, clearing IsBusy before the exception
                        // leaves the method.
                        throw;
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
        }
        #endregion

        #region DALPLUAdd
        /// <summary>
        /// Builds the new PriceCheck from the selected lookups and price fields, then saves it. A
        /// missing selection throws NullReferenceException, and a price field that will not parse
        /// throws FormatException; execSavePLU catches both.
        /// </summary>
        private async Task mapProductDetails()
        {
            currentPLU = new PriceCheck(
                PLUID,
                true,
                ProductDescription,
                SelectedGroupDept.GroupName,
                SelectedGroupDept.DeptName,
                0.0m,
                Convert.ToDecimal(Cost),
                0.0m,
                SelectedVATRate.Percentage,
                SelectedSupplier.SupplierID,
                DateTime.MinValue,
                SelectedPackSize.UnitsInOuter,
                SelectedPackSize.PLUOuterSizeID,
                Convert.ToDecimal(RetailPrice),
                Convert.ToDecimal(Margin),
                SelectedLabelType.LabelTypeID,
                string.Empty,
                PLOFCode);

            // Group and department IDs come from the same selected entry as the group and
            // department names passed above, so they stay consistent.
            currentPLU.GroupID = SelectedGroupDept.GroupCode;
            currentPLU.DepartmentID = SelectedGroupDept.DeptCode;
            currentPLU.CatalogDetails = "";
            // These defaults and zero stock settings are the same for every product created on
            // this screen; only the values above come from user input.
            currentPLU.DefBinLocationID = "BLOC1";
            currentPLU.DefLocationID = "LOC1";
            currentPLU.HelpMessage = "";
            currentPLU.ItemDesc = this.ProductDescription;
            currentPLU.LastOrderDate = DateTime.MinValue;
            currentPLU.PLUType = "ST";
            currentPLU.TillDesc = ProductDescription;
            currentPLU.UnitVolumeID = "N/A";
            currentPLU.VATScaleEntryID = SelectedVATRate.VATScaleEntryID;
            currentPLU.ScannedPLUCode = PLUID;
            currentPLU.NewPrice = Convert.ToDecimal(RetailPrice);
            currentPLU.MinStockLevel = 0;
            currentPLU.MaxStockLevel = 0;
            currentPLU.IncludeInStocktake = 1;
            currentPLU.OutersToOrder = 0;
            currentPLU.LocalProduct = 0;
            currentPLU.TargetGP = 0.0m;

            // Awaiting here lets a rethrown data-layer exception reach execSavePLU.
            await DALSavePLU(currentPLU);
        }

        /// <summary>
        /// Runs when the save command fires: it shows an error alert and stops on any failure,
        /// otherwise it broadcasts that a new product was created.
        /// </summary>
        private async Task execSavePLU()
        {
            // The short await makes the rest of the method run as a continuation instead of
            // synchronously inside the command invocation.
            await Task.Delay(10);
            
            try
            {
                await mapProductDetails();
            }
            catch (Exception ex)
            {
                WRCommunication.AnalyticsLogException(ex);
                await ActionSheetDisplayer.DisplayAlert("Error", "The product could not be saved", "OK");
                return;
            }
            // Sent with this view model as the sender under the "NewProductCreated" message, for
            // any subscriber listening on MessagingCenter.
            MessagingCenter.Send<object>(this, "NewProductCreated");
        }
        #endregion

        #region DALSearchDept
        /// <summary>
        /// Checks whether any department in the grouped list currently on screen matches the search
        /// prefix, and only then reloads the list filtered by that prefix. With no match, nothing
        /// changes.
        /// </summary>
        private async Task execSearchDept()
        {
            bool isGotIt = false;
            // The search runs only when at least one search field has text.
            if (!string.IsNullOrEmpty(DeptNameSearch) || !string.IsNullOrEmpty(DeptCodeSearch))
            {
                foreach (var grp in GroupedData)
                {
                    foreach (var dept in grp)
                    {
                        // A non-empty code search takes precedence, and the name search is used
                        // only when the code field is empty.
                        if (!string.IsNullOrEmpty(DeptCodeSearch))
                        {
                            if (dept.DeptCode.StartsWith(DeptCodeSearch))
                            {
                                // Because the scan covers only what is currently shown, a search
                                // can narrow an already filtered list but cannot widen it;
                                // CmdResetSearch reloads the full list for that.
                                await GetGroupsDepts(deptCodeFilter: DeptCodeSearch.ToString());
                                isGotIt = true;
                                break;
                            }
                        }
                        else if (dept.DeptName.StartsWith(DeptNameSearch))
                        {
                            await GetGroupsDepts(filter: DeptNameSearch.ToString());
                            isGotIt = true;
                            break;
                        }
                    }
                    // Stops after the first match, because one filtered reload is enough and
                    // GroupedData has already been replaced.
                    if (isGotIt) break;
                }
            }
        }
        #endregion
        #endregion

        #region Commands
        ICommand cmdSavePLU = null;
        public ICommand CmdSavePLU
        {
            get
            {
                // Created on first access. Its can-execute test is re-run whenever RetailPrice is
                // set, because that setter calls ChangeCanExecute.
                return cmdSavePLU ?? (cmdSavePLU = new Command(async (object obj) => await execSavePLU(), (obj) => CanExecuteMyCommand()));
            }
        }

        ICommand cmdSearchDept = null;
        public ICommand CmdSearchDept
        {
            get
            {
                // Searches by department code or name against the current grouped list.
                return cmdSearchDept ?? (cmdSearchDept = new Command(async () => await execSearchDept()));
            }
        }

        ICommand cmdResetSearch = null;
        public ICommand CmdResetSearch
        {
            get
            {
                // Reloads the unfiltered department list first, then clears both search fields.
                return cmdResetSearch ?? (cmdResetSearch = new Command(async () => {
                    await GetGroupsDepts();
                    DeptNameSearch = "";
                    DeptCodeSearch = "";
                }
                 ));
            }
        }

        /// <summary>
        /// Waits the given number of milliseconds, then runs the action on the continuation after
        /// the delay.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute();
        }
        #endregion
    }
}
