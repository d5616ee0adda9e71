/*
 * Represents one product line of an order, loaded from a data row or created blank for a given
 * order ID. It raises PropertyChanged when its quantities, prices, names or sales figures change,
 * so a bound view can refresh. Only properties that have backing fields raise the event;
 * auto-properties such as PLUBarcode, GroupID, DepartmentName or MinStockLevel change without
 * notice. In the DataRow constructor, every unparsable numeric column falls back to zero except
 * UnitsInOuter, which falls back to one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZENVIVIO.RetailPDA.Models
{
    public class OrderLine : IOrderLine, INotifyPropertyChanged
    {
        private string _pluid;
        private string _plofCode;
        private string _pluDescription;
        private decimal _outers;
        private decimal _units;
        /// <summary>
        /// Public fields: writing to them directly skips the PropertyChanged event that the
        /// OuterCost and Margin setters raise.
        /// </summary>
        public decimal _outerCost;
        public decimal _margin;
        private decimal _sellPrice;
        private string _groupName;
        private decimal _recOrderOuters;
        private decimal _unitsInStock;
        private decimal _pluLastWeekSales;
        private int _pluLastWeek2Sales;
        private int _pluLastWeek3Sales;
        private int _pluLastWeek4Sales;
        private System.DateTime? _lastSoldDate;
        private System.DateTime? _lastOrderDate;
        private decimal _unitsInOuter;
        private decimal _unitsOnOrder;

        /// <summary>
        /// Every column named below must exist in the row, or the indexer throws. Margin,
        /// UnitsInStock, PLULastWeek4Sales, the two dates and the remaining auto-properties are not
        /// read and keep their defaults.
        /// </summary>
        public OrderLine(System.Data.DataRow row)
        {

            OrderID = row["OrderID"].ToString();
            int i;
            if (int.TryParse(row["RecordID"].ToString(), out i))
            {
                RecordID = i;
            }
            else
            {
                RecordID = 0;
            }
            PLUID = row["PLUID"].ToString();

            PLUBarcode = row["PLUBarcode"].ToString();

            PLUDescription = row["PLUDescription"].ToString();

            PLOFCode = row["PLOFCode"].ToString();
            decimal x;
            int y;
            // Parsed as an int, so only whole numbers load. For example, "3" gives Outers 3, while
            // "2.5" or "3.00" fails and gives zero.
            if (int.TryParse(row["Outers"].ToString(), out y))
            {
                Outers = y;
            }
            else
            {
                Outers = decimal.Zero;
            }
            if (decimal.TryParse(row["Units"].ToString(), out x))
            {
                Units = x;
            }
            else
            {
                Units = decimal.Zero;
            }

            decimal cost;
            if (decimal.TryParse(row["Cost"].ToString(), out cost))
            {
                OuterCost = cost;
            }
            else
            {
                OuterCost = .0m;
            }
            decimal price;
            if (decimal.TryParse(row["Price"].ToString(), out price))
            {
                SellPrice = price;
            }
            else
            {
                SellPrice = .0m;
            }


            GroupID = row["GroupID"].ToString();
            // Every question mark is stripped from the group and department descriptions.
            GroupName = row["GroupDescription"].ToString().Replace("?", "");


            DepartmentID = row["DepartmentID"].ToString();
            DepartmentName = row["DepartmentDescription"].ToString().Replace("?", "");


            // PLUOuterSizeID is filled from the description column, trimmed at the end only.
            PLUOuterSizeID = row["PLUOuterSizeDescription"].ToString().TrimEnd();

            decimal dUnitsInOuter;
            if (decimal.TryParse(row["UnitsInOuter"].ToString(), out dUnitsInOuter))
            {
                UnitsInOuter = dUnitsInOuter;
            }
            else
            {
                // Defaults to one, not zero, so a pack without a size counts as a single unit.
                UnitsInOuter = 1;
            }


            int iPLULastWeekSales;
            // Parsed as a whole number even though the property is decimal.
            if (int.TryParse(row["PLULastWeekSales"].ToString(), out iPLULastWeekSales))
            {
                PLULastWeekSales = iPLULastWeekSales;
            }
            else
            {
                PLULastWeekSales = decimal.Zero;
            }

            int iPLULastWeek2Sales;
            if (int.TryParse(row["PLULastWeek2Sales"].ToString(), out iPLULastWeek2Sales))
            {
                PLULastWeek2Sales = iPLULastWeek2Sales;
            }
            else
            {
                PLULastWeek2Sales = 0;
            }

            int iPLULastWeek3Sales;
            if (int.TryParse(row["PLULastWeek3Sales"].ToString(), out iPLULastWeek3Sales))
            {
                PLULastWeek3Sales = iPLULastWeek3Sales;
            }
            else
            {
                PLULastWeek3Sales = 0;
            }

            decimal dOuteredsOnOrder;
            // The OutersOnOrder column is stored in UnitsOnOrder; the OutersOnOrder property is
            // not set here.
            if (decimal.TryParse(row["OutersOnOrder"].ToString(), out dOuteredsOnOrder))
            {
                UnitsOnOrder = dOuteredsOnOrder;
            }
            else
            {
                UnitsOnOrder = decimal.Zero;
            }
        }

        /// <summary>
        /// Creates an empty line for a new entry: strings are empty, amounts are zero, and
        /// UnitsInOuter is one, matching the DataRow constructor's fallback. Each setter with a
        /// backing field raises PropertyChanged, but no handler can be attached yet.
        /// </summary>
        public OrderLine(string orderID)
        {
            OrderID = orderID;
            PLUID = "";
            RecordID = 0;
            Units = .0m;
            Outers = .0m;
            PLUDescription = "";
            GroupID = "";
            GroupName = "";
            DepartmentID = "";
            DepartmentName = "";
            PLUOuterSizeID = "";
            UnitsInOuter = decimal.One;
            PLUBarcode = "";
            PLOFCode = "";
            OuterCost = .0m;
            SellPrice = .0m;
            Margin = .0m;
            UnitsOnOrder = decimal.Zero;
        }

        public string OrderID { get; set; }
        public int RecordID { get; set; }
        public string Op { get; set; }

        public string PLUID
        {
            get { return _pluid; }
            set { _pluid = value; OnPropertyChanged("PLUID"); }
        }

        public string PLUBarcode { get; set; }
        public string PLOFCode
        {
            get { return _plofCode; }
            set { _plofCode = value; OnPropertyChanged("PLOFCode"); }
        }
        public string CaseCode { get; set; }

        public string PLUDescription
        {
            get { return _pluDescription; }
            set { _pluDescription = value; OnPropertyChanged("PLUDescription"); }
        }

        public string PLUOuterSizeID { get; set; }
        public string PLUOuterSizeDescription { get; set; }

        public decimal Outers
        {
            get { return _outers; }
            set { _outers = value; OnPropertyChanged("Outers"); }
        }
        public decimal Units
        {
            get { return _units; }
            set { _units = value; OnPropertyChanged("Units"); }
        }
        public decimal OuterCost
        {
            get { return _outerCost; }
            set { _outerCost = value; OnPropertyChanged("OuterCost"); }
        }
        public decimal OldCost { get; set; }
        public decimal Margin
        {
            get { return _margin; }
            set { _margin = value; OnPropertyChanged("Margin"); }
        }
        public decimal SellPrice
        {
            get { return _sellPrice; }
            set { _sellPrice = value; OnPropertyChanged("SellPrice"); }
        }

        public string GroupID { get; set; }

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; OnPropertyChanged("GroupName"); }
        }

        public decimal RecOrderOuters
        {
            get { return _recOrderOuters; }
            set { _recOrderOuters = value; OnPropertyChanged("RecOrderOuters"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter passes its name explicitly, so CallerMemberName only applies when this is
        /// called with no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public decimal UnitsInStock
        {
            get { return _unitsInStock; }
            set { _unitsInStock = value; OnPropertyChanged("UnitsInStock"); }
        }

        public decimal PLULastWeekSales
        {
            get { return _pluLastWeekSales; }
            set { _pluLastWeekSales = value; OnPropertyChanged("PLULastWeekSales"); }
        }

        public int PLULastWeek2Sales
        {
            get { return _pluLastWeek2Sales; }
            set { _pluLastWeek2Sales = value; OnPropertyChanged("PLULastWeek2Sales"); }
        }

        public int PLULastWeek3Sales
        {
            get { return _pluLastWeek3Sales; }
            set { _pluLastWeek3Sales = value; OnPropertyChanged("PLULastWeek3Sales"); }
        }

        public int PLULastWeek4Sales
        {
            get { return _pluLastWeek4Sales; }
            set { _pluLastWeek4Sales = value; OnPropertyChanged("PLULastWeek4Sales"); }
        }

        public System.DateTime? LastSoldDate
        {
            get { return _lastSoldDate; }
            set { _lastSoldDate = value; OnPropertyChanged("LastSoldDate"); }
        }

        public System.DateTime? LastOrderDate
        {
            get { return _lastOrderDate; }
            set { _lastOrderDate = value; OnPropertyChanged("LastOrderDate"); }
        }

        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set { _unitsInOuter = value; OnPropertyChanged("UnitsInOuter"); }
        }

        public decimal UnitsOnOrder
        {
            get { return _unitsOnOrder; }
            set { _unitsOnOrder = value; OnPropertyChanged("UnitsOnOrder"); }
        }

        public string DepartmentID { get; set; }
        public string DepartmentName { get; set; }
        public int MinStockLevel { get; set; }
        public decimal OutersOnOrder { get; set; }
        public decimal RRP { get; set; }

        public bool IsSelected { get; set; }
    }
}
