/*
 * Holds a delivery header: supplier, site, invoice reference, date, sync and authorisation flags,
 * and the counts and money totals recorded for it. A delivery can be built blank, as a new one for
 * the current site taken from GlobalData.SITECODE, or from a DataRow. Only the DataRow constructor
 * creates the Lines list, so the other constructors leave it null. SetDeliveryTotals reads a row
 * that carries total columns and overwrites TotalOuters and LineCount with that row's values, as
 * well as setting units, cost, price and margin.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data;
using System.Globalization;

namespace ZENVIVIO.RetailPDA.Models
{
    public class Delivery : IDelivery
    {
       
        string _deliveryID;
        string _siteID;
        string _supplierID;
        string _supplierName;
        string _invoiceRef;
        string _note;
        string _currencyId;
        DateTime _deliveryDate;
        int _lineCount;

        int _totalOuters;
        List<IDeliveryLine> _lines;
        bool _hoSynced;
        string _orderID;
        bool _isInvMatched;
        decimal _actualSupplierCharge;
        bool _authorised;
        bool _sageSynched;
        bool _isDelOut;
        bool _isCage;
        DateTime? _authoriseDate;
        decimal _totalUnits;
        decimal _totalCost;
        decimal _totalPrice;
        decimal _totalMargin;

        public Delivery()
        {
            DeliveryID = "";
            WholesalerCount = 0;
            CentralBillingCount = 0;
            LocalCount = 0;
            WarehouseCount = 0;
        }

        /// <summary>
        /// Starts a new delivery with no lines counted. deliveryRef is stored as InvoiceRef, and
        /// CurrencyID and OrderID start empty rather than null.
        /// </summary>
        public Delivery(string deliveryID, DateTime deliveryDate, string supplierID, string supplierName, string deliveryRef, string note)
        {
            DeliveryID = deliveryID;
            DeliveryDate = deliveryDate;
            SupplierID = supplierID;
            SupplierName = supplierName;
            InvoiceRef = deliveryRef;
            Note = note;
            SiteID = GlobalData.SITECODE;
            LineCount = 0;
            TotalOuters = 0;
            HOSynched = false;
            CurrencyID = "";
            OrderID = "";

        }

        /// <summary>
        /// Each column read here (DeliveryID, DeliveryDate, SupplierID, Name, SiteID, DeliveryRef,
        /// TotalOuters, TotalLines, DelOut, IsCage) must exist in the row's table, because indexing
        /// a DataRow by a missing column name throws ArgumentException.
        /// </summary>
        public Delivery(DataRow row)
        {

            DeliveryID = row["DeliveryID"].ToString();
            var sDeliveryDate = row["DeliveryDate"].ToString();
            // Day-first is listed before month-first, so a value valid under both, where day and
            // month are each 12 or less, is read as day/month. A first field above 12 can only
            // match day-first, and a second field above 12 can only match month-first.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };

            var deliveryDate = DateTime.MinValue;
            
            try
            {
                // TryParseExact reports failure through its return value and sets deliveryDate to
                // DateTime.MinValue, so an unmatched string, including one without seconds, leaves
                // the date at MinValue.
                DateTime.TryParseExact(row["DeliveryDate"].ToString(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out deliveryDate);                
            }
            catch (Exception)
            {
                deliveryDate = DateTime.MinValue;
            }

            DeliveryDate = deliveryDate;
            SupplierID = row["SupplierID"].ToString();
            SupplierName = row["Name"].ToString();
            SiteID = row["SiteID"].ToString().Trim();
            InvoiceRef = row["DeliveryRef"].ToString().Trim();
            Note = "";
            OrderID = "";
            // Unlike the other counts, TotalOuters uses Convert.ToInt32, so an empty or
            // non-integer value such as "" or "1.5" throws FormatException and stops construction.
            TotalOuters = Convert.ToInt32(row["TotalOuters"].ToString().Trim());

           if ( Int32.TryParse(row["TotalLines"].ToString(), out var TotalLines))
            {
                LineCount = TotalLines;
            }
            else
            {
                LineCount = 0;
            }

            // Boolean.TryParse accepts only "True" or "False" in any letter case, so a column
            // holding "1" or "0" gives false.
            if ( Boolean.TryParse(row["DelOut"].ToString(), out var outDel))
            {
                IsDelOut = outDel;

            }
            else
            {
                IsDelOut = false;
            }

            if (Boolean.TryParse(row["IsCage"].ToString(), out var outCage))
            {
                IsCage = outCage;
            }
            else
            {
                IsCage = false;
            }

            Lines = new List<IDeliveryLine>();
        }

		/// <summary>
		/// Fills the totals from a summary row. Each column is parsed independently, and any empty
		/// or unparsable value falls back to zero instead of throwing; for example, TotalLines ""
		/// sets LineCount to 0 while TotalCost "12.40" still sets 12.40. Decimal parsing follows
		/// the current culture.
		/// </summary>
		public void SetDeliveryTotals(DataRow row)
		{
            if (Int32.TryParse(row["TotalOuters"].ToString(), out var TotalOuters))
            {
                this.TotalOuters = TotalOuters;
            }
            else
            {
                this.TotalOuters = 0;
            }

            if (decimal.TryParse(row["TotalUnits"].ToString(), out var TotalUnits))
            {
                this.TotalUnits = TotalUnits;
            }
            else
            {
                this.TotalUnits = decimal.Zero;
            }

            if (Int32.TryParse(row["TotalLines"].ToString(), out var TotalLines))
            {
                LineCount = TotalLines;
            }
            else
            {
                LineCount = 0;
            }

            if (decimal.TryParse(row["TotalCost"].ToString(), out var TotalCost))
            {
                this.TotalCost = TotalCost;
            }
            else
            {
                // new decimal(0, 0, 0, false, 1) is zero with one decimal place, so it compares
                // equal to decimal.Zero but prints as "0.0". TotalUnits falls back to a plain 0
                // instead.
                this.TotalCost = new decimal(0, 0, 0, false, 1);
            }

            if (decimal.TryParse(row["TotalPrice"].ToString(), out var TotalPrice))
            {
                this.TotalPrice = TotalPrice;
            }
            else
            {
                this.TotalPrice = new decimal(0, 0, 0, false, 1);
            }

            if (decimal.TryParse(row["Margin"].ToString(), out var TotalMargin))
            {
                this.TotalMargin = TotalMargin;
            }
            else
            {
                this.TotalMargin = new decimal(0, 0, 0, false, 1);
            }
        }

        public Delivery(ISupplierLookup supplier, string invoiceRef)
        {

        }

        public string DeliveryID
        {
            get { return _deliveryID; }
            set { _deliveryID= value; }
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
        public string CurrencyID
        {
            get { return _currencyId; }
            set { _currencyId = value; }
        }

        public string InvoiceRef
        {
            get { return _invoiceRef; }
            set { _invoiceRef = value; }
        }

        public string Note
        {
            get { return _note; }
            set { _note= value; }
        }

        public DateTime DeliveryDate
        {
            get { return _deliveryDate; }
            set { _deliveryDate= value; }
        }

        public int LineCount
        {
            get { return _lineCount; }
            set { _lineCount = value; }
        }

      

        public List<IDeliveryLine> Lines
        {
            get { return _lines; }
            set { _lines = value; }
        }
            
        public int TotalOuters
        {
            get { return _totalOuters; }
            set { _totalOuters = value; }
        }

        public bool HOSynched
        {
            get { return _hoSynced; }
            set { _hoSynced = value; }
        }


        public string OrderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }

        public bool IsInvMatched
        {
            get { return _isInvMatched; }
            set { _isInvMatched = value; }
        }

        public decimal ActualSupplierCharge
        {
            get { return _actualSupplierCharge; }
            set { _actualSupplierCharge = value; }
        }

        public bool Authorised
        {
            get { return _authorised; }
            set { _authorised = value; }
        }

        public bool SageSynched
        {
            get { return _sageSynched; }
            set { _sageSynched = value; }
        }

        public bool IsDelOut
        {
            get { return _isDelOut; }
            set { _isDelOut = value; }
        }

        public bool IsCage
        {
            get { return _isCage; }
            set { _isCage = value; }
        }

        public DateTime? AuthoriseDate
        {
            get { return _authoriseDate; }
            set { _authoriseDate = value; }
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

        /// <summary>
        /// These four counts are set explicitly only by the parameterless constructor; the other
        /// constructors leave them at the int default, which is also zero.
        /// </summary>
        public int WholesalerCount { get; set; }
        public int CentralBillingCount { get; set; }
        public int LocalCount { get; set; }
        public int WarehouseCount { get; set; }
    }
}
