/*
 * Mutable IPriceCheck implementation. The shorter constructor stores fifteen core values, and the
 * longer one chains to it, then adds the active flag, outer size ID and PLOF code. Every other
 * property keeps its type default (null, zero, false) until a caller assigns it or
 * GetPLUExtraDetails copies figures in. That method fetches from the global data layer and copies
 * six ordering and sales values onto this instance. None of the properties validates its input or
 * raises change notifications.
 */
using System;
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Models
{
    public class PriceCheck : IPriceCheck
    {
        private string _pluid;
        private string _description;
        private string _groupDesc;
        private string _departmentDesc;
        private string _labelTypeID;
        private decimal _retailPrice;
        private decimal _rrp;
        private decimal _rrpMargin;
        private decimal _vatRate;
        /// <summary>
        /// Backs the Cost property; the constructors receive this value as unitCost.
        /// </summary>
        private decimal _unitCost;
        private decimal _unitsInOuter;
        private decimal _unitsInStock;
        private DateTime _lastSold;
        private string _supplierID;
        private string _mainCode;

        /// <summary>
        /// Callers must pass the group description before the department description, and vatRate
        /// after unitsInStock; the body assigns them in a different order, but each value lands in
        /// its matching property. Values are stored as given, nulls included.
        /// </summary>
        public PriceCheck(string pluid,
            string description,
            string groupDescription,
            string departmentDescription,
            decimal retailPrice,
            decimal unitCost,
            decimal unitsInStock,
            decimal vatRate,
            string supplierID,
            DateTime lastSold,
            decimal unitsInOuter,
            decimal rrp,
            decimal rrpMargin,
            string labelTypeID,
            string mainCode)
        {
            this.PLUID = pluid;
            this.Description = description;
            this.DepartmentDesc = departmentDescription;
            this.GroupDesc = groupDescription;
            this.RetailPrice = retailPrice;
            this.Cost = unitCost;
            this.UnitsInStock = unitsInStock;
            this.SupplierID = supplierID;
            this.VATRate = vatRate;
            this.LastSold = lastSold;
            this.UnitsInOuter = unitsInOuter;
            this.RRP = rrp;
            this.RRPMargin = rrpMargin;
            this.LabelType = labelTypeID;
            // Same effect as the this.-qualified assignments above.
            MainCode = mainCode;
        }

        /// <summary>
        /// The chained constructor runs first, so only these three values are added on top. Its
        /// parameter order differs from the shorter one: isActiveProduct comes second,
        /// pluOuterSizeID sits between unitsInOuter and rrp, and plofCode comes last.
        /// </summary>
        public PriceCheck(string pluid,
            bool isActiveProduct,
            string description,
            string groupDescription,
            string departmentDescription,
            decimal retailPrice,
            decimal unitCost,
            decimal unitsInStock,
            decimal vatRate,
            string supplierID,
            DateTime lastSold,
            decimal unitsInOuter,
            string pluOuterSizeID,
            decimal rrp,
            decimal rrpMargin,
            string labelTypeID,
            string mainCode,
            string plofCode)
            : this(pluid, description, groupDescription, departmentDescription, retailPrice, unitCost, unitsInStock, vatRate, supplierID, lastSold, unitsInOuter, rrp, rrpMargin, labelTypeID, mainCode)
        {
            this.IsActiveProduct = isActiveProduct;
            this.PLUOuterSizeID = pluOuterSizeID;
            this.PLOFCode = plofCode;
        }

       
        /// <summary>
        /// The properties with explicit backing fields behave like auto-properties: a plain read
        /// and write, with no checks.
        /// </summary>
        public string PLUID
        {
            get
            {
                return _pluid;
            }
            set
            {
                _pluid = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string GroupDesc
        {
            get
            {
                return _groupDesc;
            }
            set
            {
                _groupDesc = value;
            }
        }

        public string DepartmentDesc
        {
            get
            {
                return _departmentDesc;
            }
            set
            {
                _departmentDesc = value;
            }
        }

        public decimal RetailPrice
        {
            get
            {
                return _retailPrice;
            }
            set
            {
                _retailPrice = value;
            }
        }

        /// <summary>
        /// Reads and writes _unitCost.
        /// </summary>
        public decimal Cost
        {
            get
            {
                return _unitCost;
            }
            set
            {
                _unitCost = value;
            }
        }

        public decimal UnitsInStock
        {
            get
            {
                return _unitsInStock;
            }
            set
            {
                _unitsInStock = value;
            }
        }

        public decimal VATRate
        {
            get
            {
                return _vatRate;
            }
            set
            {
                _vatRate = value;
            }
        }

        public string SupplierID
        {
            get
            {
                return _supplierID;
            }
            set
            {
                _supplierID = value;
            }
        }

        public DateTime LastSold
        {
            get
            {
                return _lastSold;
            }
            set
            {
                _lastSold = value;
            }
        }

        public decimal UnitsInOuter
        {
            get
            {
                return _unitsInOuter;
            }
            set
            {
                _unitsInOuter = value;
            }
        }

        public decimal RRP
        {
            get
            {
                return _rrp;
            }
            set
            {
                _rrp = value;
            }
        }

        public decimal RRPMargin
        {
            get
            {
                return _rrpMargin;
            }
            set
            {
                _rrpMargin = value;
            }
        }

        /// <summary>
        /// Holds whatever the constructors received as labelTypeID.
        /// </summary>
        public string LabelType
        {
            get
            {
                return _labelTypeID;
            }
            set
            {
                _labelTypeID = value;
            }
        }

        public string MainCode
        {
            get
            {
                return _mainCode;
            }

            set
            {
                _mainCode = value;
            }
        }

        /// <summary>
        /// Neither constructor sets the properties from here onward; they stay at their defaults
        /// until assigned.
        /// </summary>
        public string PLOFCode { get; set; }

        public string PLUOuterSizeID { get; set; }

        public decimal MinStockLevel { get; set; }

        public bool IsActiveProduct { get; set; }

        public bool IsNonPLUBarcode { get; set; }

        public string ScannedPLUCode { get; set; }

        public decimal MainCodeUnitsInStock { get; set; }

        public string GroupID { get; set; }

        public string DepartmentID { get; set; }

        public string ItemDesc { get; set; }

        public string TillDesc { get; set; }

        public string CatalogDetails { get; set; }

        public string HelpMessage { get; set; }

        public string PLUType { get; set; }

        public string UnitVolumeID { get; set; }

        public string VATScaleEntryID { get; set; }

        public string DefLocationID { get; set; }

        public string DefBinLocationID { get; set; }

        public decimal NewPrice { get; set; }

        public decimal MaxStockLevel { get; set; }

        public decimal TargetGP { get; set; }

        public int IncludeInStocktake { get; set; }

        public int OutersToOrder { get; set; }

        public int LocalProduct { get; set; }

        public decimal UnitsOnOrder { get; set; }

        public decimal Wk1Sales { get; set; }

        public decimal Wk2Sales { get; set; }

        public decimal Wk3Sales { get; set; }

        public decimal Wk4Sales { get; set; }

        /// <summary>
        /// Remains null until GetPLUExtraDetails copies a date from the data layer's result.
        /// </summary>
        public DateTime? LastOrderDate { get; set; }

        // the product's sales and ordering figures, from the back office
        public async Task GetPLUExtraDetails()
        {
            // GlobalData.DAL is dereferenced directly, so it must be assigned before this call.
            // The instance itself is passed in, so the data layer can read its identifiers.
            IPriceCheck extra = await GlobalData.DAL.GetExtraPLUDetails(this);
            // A null result leaves every field unchanged. If the data layer hands back this same
            // instance, it has already filled the fields in place, so there is nothing to copy.
            if (extra == null || extra == this)
                return;
            // Only these six values are copied. For example, a result with UnitsOnOrder 3 and
            // Wk1Sales 12 sets those two here, while RetailPrice and every other field on this
            // instance keep their current values.
            this.UnitsOnOrder = extra.UnitsOnOrder;
            this.Wk1Sales = extra.Wk1Sales;
            this.Wk2Sales = extra.Wk2Sales;
            this.Wk3Sales = extra.Wk3Sales;
            this.Wk4Sales = extra.Wk4Sales;
            this.LastOrderDate = extra.LastOrderDate;
        }
    }
}
