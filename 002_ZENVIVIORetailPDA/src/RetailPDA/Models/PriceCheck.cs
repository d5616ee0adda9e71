using System;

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
        private decimal _unitCost;
        private decimal _unitsInOuter;
        private decimal _unitsInStock;
        private DateTime _lastSold;
        private string _supplierID;
        private string _mainCode;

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
            MainCode = mainCode;
        }

       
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

        public string PLOFCode { get; set; }

        public string PLUOuterSizeID { get; set; }

        public decimal MinStockLevel { get; set; }
    }
}
