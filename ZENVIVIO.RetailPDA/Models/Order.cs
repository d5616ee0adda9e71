/*
 * Holds one supplier order's header (dates, supplier, site, delivery details, counts and money
 * totals) together with its lines. It can be built from parameters or from a row of a DataTable.
 * The DataRow constructor always reads a fixed set of columns and checks the table's schema before
 * reading each optional one, so one class can load both plain order lists and lists that carry
 * delivery data. That constructor reads no money or unit totals; SetOrderTotals fills those later
 * from a row that has them. Lines is an empty list only after the DataRow constructor; the other
 * two constructors leave it null.
 */
using System.Collections.Generic;
using System;
using System.Data;


namespace ZENVIVIO.RetailPDA.Models
{
    public class Order : IOrder
    {
        private string _orderID;
        private DateTime _orderDate;
        private DateTime _dueDate;
        private string _siteID;
        private string _supplierID;
        private string _supplierName;
        private string _deliveryID;
        private DateTime _deliveryDate;
        private string _invoiceRef;
        private int _totalOuters;
        private int _lineCount;
        private bool _isCage;
        private string _currencyID;
        private string _note;
        private string _orderRef;
        private decimal _totalUnits;
        private decimal _totalCost;
        private decimal _totalPrice;
        private decimal _totalMargin;
        private bool _authorised;
        /// <summary>
        /// Null until assigned; only the DataRow constructor creates a list here.
        /// </summary>
        private List<IOrderLine> _lines;
        /// <summary>
        /// Sets only OrderID to an empty string. Dates stay at DateTime.MinValue, strings other
        /// than OrderID stay null, and Lines stays null.
        /// </summary>
        public Order()
        {
            OrderID = "";
        }

        /// <summary>
        /// Builds a new order from the caller's header values. The site comes from
        /// GlobalData.SITECODE rather than a parameter, and counts start at zero.
        /// </summary>
        public Order(string orderID, DateTime orderDate, DateTime dueDate, string supplierID, string supplierName, string orderRef, string note)
        {
            this.OrderID = orderID;
            this.OrderDate = orderDate;
            this.DueDate = dueDate;
            this.SupplierID = supplierID;
            this.SupplierName = supplierName;
            this.OrderRef = orderRef;
            this.Note = note;
            this.SiteID = GlobalData.SITECODE;
            this.LineCount = 0;
            this.TotalOuters = 0;
            this.CurrencyID = "";
        }

        /// <summary>
        /// The OrderID, OrderDate, SupplierID, Name and TotalOuters columns are read without a
        /// schema check, so the DataRow indexer throws if the row lacks any of them. Every other
        /// column is read only when dt.Columns contains it, and properties whose columns are absent
        /// keep their defaults.
        /// </summary>
        public Order(DataTable dt, DataRow row)
        {
            OrderID = row["OrderID"].ToString();
            // Tried in order, so text whose first two fields are both 12 or less is read
            // day-first. Text with a first field above 12 can only match the month-first pattern.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };

            DateTime orderdate;
            // On no match, TryParseExact sets orderdate to DateTime.MinValue. The catch gives the
            // same value when the row read itself throws, so OrderDate is MinValue in both cases.
            try
            {
                DateTime.TryParseExact(row["OrderDate"].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture,
                           System.Globalization.DateTimeStyles.None, out orderdate);
            }
            catch (Exception)
            {
                orderdate = DateTime.MinValue;
            }

            OrderDate = orderdate;

            if (dt.Columns.Contains("DeliveryID"))
            {
                DeliveryID = row["DeliveryID"].ToString();
            }

            if (dt.Columns.Contains("DeliveryDate"))//when viewing delivered orders get additional Delivery info
            {
                DateTime deldate;
                try
                {
                    DateTime.TryParseExact(row["DeliveryDate"].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture,
                               System.Globalization.DateTimeStyles.None, out deldate);
                }
                catch (Exception)
                {
                    deldate = DateTime.MinValue;
                }

                DeliveryDate = deldate;
            }

            if (dt.Columns.Contains("DueDate"))
            {
                DateTime duedate;
                try
                {
                    DateTime.TryParseExact(row["DueDate"].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture,
                               System.Globalization.DateTimeStyles.None, out duedate);
                }
                catch (Exception)
                {
                    duedate = DateTime.MinValue;
                }

                DueDate = duedate;
            }

            // Name is the supplier's display name; both columns are required.
            SupplierID = row["SupplierID"].ToString();
            SupplierName = row["Name"].ToString();


            // The row's site wins when the column exists; it is trimmed because the column text
            // may carry trailing spaces. Otherwise the order is tagged with the device's own site
            // code.
            if (dt.Columns.Contains("SiteID"))
            {
                SiteID = row["SiteID"].ToString().Trim();
            }
            else
            {
                SiteID = GlobalData.SITECODE;
            }

            // The DeliveryRef column is stored as InvoiceRef.
            if (dt.Columns.Contains("DeliveryRef"))
            {
                InvoiceRef = row["DeliveryRef"].ToString().Trim();
            }

            // Convert.ToInt32 throws on empty or non-integer text, so a blank TotalOuters makes
            // the whole constructor fail, unlike the optional columns below, which fall back to
            // defaults.
            TotalOuters = Convert.ToInt32(row["TotalOuters"].ToString().Trim());
            // An unparsable TotalLines gives zero. When the column is missing, LineCount keeps its
            // default of zero as well.
            if (dt.Columns.Contains("TotalLines"))
            {
                int i;
                if (int.TryParse(row["TotalLines"].ToString(), out i))
                {
                    LineCount = i;
                }
                else
                {
                    LineCount = 0;
                }
            }
            if (dt.Columns.Contains("IsCage"))
            {
                bool b;
                // bool.TryParse accepts only "True" or "False" (any case, surrounding whitespace
                // allowed), so "1" or "Y" fails and gives false.
                if (bool.TryParse(row["IsCage"].ToString(), out b))
                {
                    IsCage = b;
                }
                else
                {
                    IsCage = false;
                }
            }
            Lines = new List<IOrderLine>();
        }


        /// <summary>
        /// Overwrites all six totals from one row whose TotalOuters, TotalUnits, TotalLines,
        /// TotalCost, TotalPrice and Margin columns must all exist, or the indexer throws. Each
        /// value parses on its own: a bad value resets only that total to zero and leaves the rest
        /// untouched. Unlike the constructor, a bad TotalOuters gives zero here instead of an
        /// exception.
        /// </summary>
        public void SetOrderTotals(DataRow row)
        {
            int i;
            if (int.TryParse(row["TotalOuters"].ToString(), out i))
            {
                TotalOuters = i;
            }
            else
            {
                TotalOuters = 0;
            }
            decimal d;
            // decimal.TryParse uses the current culture, so the decimal separator must match the
            // device's settings.
            if (decimal.TryParse(row["TotalUnits"].ToString(), out d))
            {
                TotalUnits = d;
            }
            else
            {
                TotalUnits = Decimal.Zero;
            }
            int l;
            if (int.TryParse(row["TotalLines"].ToString(), out l))
            {
                LineCount = l;
            }
            else
            {
                LineCount = 0;
            }
            decimal dec;
            if (decimal.TryParse(row["TotalCost"].ToString(), out dec))
            {
                TotalCost = dec;
            }
            else
            {
                TotalCost = .0m;
            }
            decimal decPrice;
            if (decimal.TryParse(row["TotalPrice"].ToString(), out decPrice))
            {
                TotalPrice = decPrice;
            }
            else
            {
                TotalPrice = .0m;
            }
            decimal decMargin;
            // The Margin column feeds TotalMargin.
            if (decimal.TryParse(row["Margin"].ToString(), out decMargin))
            {
                TotalMargin = decMargin;
            }
            else
            {
                TotalMargin = .0m;
            }
        }



        public string OrderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }
        public DateTime OrderDate
        {
            get { return _orderDate; }
            set { _orderDate = value; }
        }
        public DateTime DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        public string DeliveryID
        {
            get { return _deliveryID; }
            set { _deliveryID = value; }
        }

        public string SiteID
        {
            get { return _siteID; }
            set { _siteID = value; }
        }
        public string SupplierID
        {
            get { return _supplierID; }
            set { _supplierID = value; }
        }
        public string SupplierName
        {
            get { return _supplierName; }
            set { _supplierName = value; }
        }

        public string InvoiceRef
        {
            get { return _invoiceRef; }
            set { _invoiceRef = value; }
        }
        public DateTime DeliveryDate
        {
            get { return _deliveryDate; }
            set { _deliveryDate = value; }
        }
        public int LineCount
        {
            get { return _lineCount; }
            set { _lineCount = value; }
        }
        public List<IOrderLine> Lines
        {
            get { return _lines; }
            set { _lines = value; }
        }
        public int TotalOuters{
            get { return _totalOuters; }
            set { _totalOuters = value; }
        }
        public bool IsCage{
            get { return _isCage; }
            set { _isCage = value; }
        }
        public string CurrencyID
        {
            get { return _currencyID; }
            set { _currencyID = value; }
        }

        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        public string OrderRef
        {
            get { return _orderRef; }
            set { _orderRef = value; }
        }

        public decimal TotalUnits
        {
            get { return _totalUnits; }
            set { _totalUnits = value; }
        }

        public decimal TotalCost
        {
            get { return _totalCost; }
            set { _totalCost = value; }
        }

        public decimal TotalPrice
        {
            get { return _totalPrice; }
            set { _totalPrice = value; }
        }

        public decimal TotalMargin
        {
            get { return _totalMargin; }
            set { _totalMargin = value; }
        }

        public bool Authorised
        {
            get { return _authorised; }
            set { _authorised = value; }
        }

        /// <summary>
        /// No code here sets these four counts; they stay zero unless a caller assigns them.
        /// </summary>
        public int WholesalerCount { get; set; }
        public int CentralBillingCount { get; set; }
        public int LocalCount { get; set; }
        public int WarehouseCount { get; set; }
    }
}
