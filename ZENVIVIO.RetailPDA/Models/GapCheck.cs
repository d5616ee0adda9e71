/*
 * Holds one product's gap-check record: the stock reading at the time of the check, minimum stock,
 * stock adjustment, prices, codes and main-code stock. It can be built empty, from the values of a
 * check, or from a DataRow that reads only MinStockLevel and the IgnoreInRecOrders flag.
 * GetMainStockQuantity fills MainCodeUnitsInStock from GlobalData.DAL when GlobalData.USE_MAINCODE
 * is on, so MainCode and SupplierID must be set before it is awaited.
 */
using System;
using Newtonsoft.Json;
using System.Data;
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Models
{
    public class GapCheck : IGapCheck
    {

        string _pluid;
        bool _isActiveProduct;
        string _description;
        DateTime _gapCheckDate;
        string _pluBarcode;
        decimal _units;

        string _stkAtTimeOfCheck;

        decimal _retailPrice;
        decimal _unitCost;
        string _supplierID;
        string _mainCode;
        string _plofCode;
        string _pluOuterSizeID;
        int _isSent;

        decimal _unitsInStock;
        decimal _mainCodeUnitsInStock;
        decimal _unitsInOuter;

        bool _isNonPLUBarcode;
        string _scannedPLUCode;
        bool _ignoreInRecOrders;
        decimal _minStock;
        string _stockAdjustment;
        public GapCheck()
        {
        }


        /// <summary>
        /// unitsInStock arrives as text and is converted with Convert.ToDecimal in the current
        /// culture: null gives 0, "12.5" gives 12.5, and non-numeric text throws FormatException.
        /// </summary>
        public GapCheck(string pluid, string pluOuterSizeID, DateTime gapCheckDate, 
                        string stkAtTimeOfCheck, decimal minStock, string stockAdjustment, string unitsInStock)
        {
            PLUID = pluid;
            PLUOuterSizeID = pluOuterSizeID;
            GapCheckDate = gapCheckDate;

            StkAtTimeOfCheck = stkAtTimeOfCheck;

            MinStock = minStock;
            StockAdjustment = stockAdjustment;
            UnitsInStock = Convert.ToDecimal(unitsInStock);

        }


        /// <summary>
        /// An empty or DBNull MinStockLevel becomes "" through ToString, which makes
        /// Convert.ToDecimal throw FormatException. IgnoreInRecOrders must read "True" or "False",
        /// since Convert.ToBoolean rejects the strings "1" and "0". All other fields stay at their
        /// defaults.
        /// </summary>
        public GapCheck(DataRow row)
        {
            MinStock = Convert.ToDecimal(row["MinStockLevel"].ToString());

            IgnoreInRecOrders = Convert.ToBoolean(row["IgnoreInRecOrders"].ToString());
        }


        /// <summary>
        /// When USE_MAINCODE is off, the method completes without a call and MainCodeUnitsInStock
        /// keeps its current value, which is zero on a new instance.
        /// </summary>
        public async Task GetMainStockQuantity()
        {
            if (GlobalData.USE_MAINCODE)
            {
                MainCodeUnitsInStock = await GlobalData.DAL.GetMainCodeStock(this.MainCode, this.SupplierID);
            }
        }

        #region Properties
        public string PLUID
        {
            get { return _pluid; }
            set { _pluid = value; }
        }

        public string PLUBarcode
        {
            get { return _pluBarcode; }
            set { _pluBarcode = value; }
        }

        public DateTime GapCheckDate
        {
            get { return _gapCheckDate; }
            set { _gapCheckDate = value; }
        }

        public bool IsActiveProduct
        {
            get { return _isActiveProduct; }
            set { _isActiveProduct = value; }
        }

        public bool IgnoreInRecOrders
        {
            get { return _ignoreInRecOrders; }
            set { _ignoreInRecOrders = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set { _retailPrice = value; }
        }

        /// <summary>
        /// Cost is backed by the _unitCost field.
        /// </summary>
        public decimal Cost
        {
            get { return _unitCost; }
            set { _unitCost = value; }
        }

        public string SupplierID
        {
            get { return _supplierID; }
            set { _supplierID = value; }
        }


        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set { _unitsInOuter = value; }
        }
        public string PLUOuterSizeID
        {
            get { return _pluOuterSizeID; }
            set { _pluOuterSizeID = value; }
        }

        public string MainCode
        {
            get { return _mainCode; }
            set { _mainCode = value; }
        }

        public string PLOFCode
        {
            get { return _plofCode; }
            set { _plofCode = value; }
        }

        public bool IsNonPLUBarcode
        {
            get { return _isNonPLUBarcode; }
            set { _isNonPLUBarcode = value; }
        }

        /// <summary>
        /// IsSent is held as an int, not a bool.
        /// </summary>
        public int IsSent
        {
            get { return _isSent; }
            set { _isSent = value; }
        }

        public decimal MinStock
        {
            get { return _minStock; }
            set { if (_minStock != value)
                {
                    _minStock = value;
                 }
            }
        }

        public decimal Units
        {
            get { return _units; }
            set { _units = value; }
        }


        /// <summary>
        /// The stock reading is stored as the text passed in, separate from the numeric
        /// UnitsInStock.
        /// </summary>
        public string StkAtTimeOfCheck
        {
            get { return _stkAtTimeOfCheck; }
            set
            {
                if (_stkAtTimeOfCheck != value)
                {
                    _stkAtTimeOfCheck = value;
                }
            }
        }

        public decimal UnitsInStock
        {
            get { return _unitsInStock; }
            set { _unitsInStock = value; }
        }

        /// <summary>
        /// Within this class, only GetMainStockQuantity assigns this value; otherwise it comes from
        /// callers.
        /// </summary>
        public decimal MainCodeUnitsInStock
        {
            get { return _mainCodeUnitsInStock; }
            set { _mainCodeUnitsInStock = value; }
        }

        public string ScannedPLUCode
        {
            get { return _scannedPLUCode; }
            set { _scannedPLUCode = value; }
        }

        public string StockAdjustment
        {
            get { return _stockAdjustment; }
            set
            {
                if (_stockAdjustment != value)
                {
                    _stockAdjustment = value;
                }
            }
        }
        #endregion
    }
}
