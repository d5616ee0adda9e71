/*
 * Holds one supplier return's header and its lines, built from parameters or from a data row. The
 * DataRow constructor reads a fixed set of columns with no schema checks and tags every loaded
 * return with the device's site code instead of reading a site column. LineCount and TotalOuters
 * are stored counts, not computed from Lines. HOSynched is false after both filling constructors.
 */
using System.Data;
using System.Collections.Generic;
using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public class Return : IReturn
    {
        private string _returnID;
        private string _siteID;
        private string _supplierID;
        private string _supplierName;
        private string _returnRef;
        private string _note;
        private string _currencyId;
        private DateTime _returnsDate;
        private int _lineCount;
        private int _totalOuters;
        private List<IReturnLine> _lines;
        private bool _hoSynced;

        /// <summary>
        /// Builds a new return for the device's site with zero counts. Lines stays null here,
        /// unlike in the DataRow constructor.
        /// </summary>
        public Return(string returnID, DateTime returnDate, string supplierID, string supplierName, string returnRef, string note)
        {
            ReturnID = returnID;
            ReturnDate = returnDate;
            SupplierID = supplierID;
            SupplierName = supplierName;
            ReturnRef = returnRef;
            Note = note;
            SiteID = GlobalData.SITECODE;
            LineCount = 0;
            TotalOuters = 0;
            HOSynched = false;
            CurrencyID = "";
        }

        /// <summary>
        /// ReturnID, ReturnDate, SupplierID, Name, ReturnRef, Note, TotalOuters and TotalLines must
        /// all exist in the row, or the indexer throws.
        /// </summary>
        public Return(DataRow row)
        {
            ReturnID = row["ReturnID"].ToString();
            // Tried in order, so a date whose first two fields are both 12 or less is read
            // day-first. If neither format matches, or the row read throws, ReturnDate becomes
            // DateTime.MinValue.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };

            DateTime retdate;
            try
            {
                DateTime.TryParseExact(row["ReturnDate"].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture,
                           System.Globalization.DateTimeStyles.None, out retdate);
            }
            catch (Exception)
            {
                retdate = DateTime.MinValue;
            }

            ReturnDate = retdate;

            SupplierID = row["SupplierID"].ToString();
            SupplierName = row["Name"].ToString();
            ReturnRef = row["ReturnRef"].ToString().Trim();
            Note = row["Note"].ToString().Trim();
            Note = row["Note"].ToString();
            // SiteID is always the device's site here, whatever the row holds.
            SiteID = GlobalData.SITECODE;
            // Convert.ToInt32 throws on empty or non-integer text, which aborts the constructor.
            // An unparsable TotalLines, by contrast, gives zero.
            TotalOuters = Convert.ToInt32(row["TotalOuters"].ToString().Trim());
            int i;
            if (int.TryParse(row["TotalLines"].ToString(), out i))
            {
                LineCount = i;
            }
            else
            {
                LineCount = 0;
            }

            // Starts empty; this constructor loads no lines and does not set HOSynched, which
            // stays false.
            Lines = new List<IReturnLine>();

        }
        public Return(ISupplierLookup supplier, string returnRef)
        {

        }

        public string ReturnID
        {
            get { return _returnID; }
            set { _returnID = value; }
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

        public string ReturnRef
        {
            get { return _returnRef; }
            set { _returnRef = value; }
        }

        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        public DateTime ReturnDate
        {
            get { return _returnsDate; }
            set { _returnsDate = value; }
        }
        public int LineCount
        {
            get { return _lineCount; }
            set { _lineCount = value; }
        }
        public List<IReturnLine> Lines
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
    }
}
