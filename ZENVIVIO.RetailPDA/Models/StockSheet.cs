/*
 * Holds the header of a stock-take sheet: its ID, date, site, location, note, line count, status
 * flags, and the lines and group list that go with it. The DataRow constructor loads a stored
 * sheet, takes the site from the session rather than the row, and starts with an empty line list.
 * The note constructor starts a new sheet dated now. All properties are plain field reads and
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ZENVIVIO.RetailPDA;


namespace ZENVIVIO.RetailPDA.Models
{
    public class StockSheet : IStockSheet
    {
        private string _stockSheetId;
        private DateTime _stockSheetDate;
        private string _siteId;
        private string _locationId;
        private string _note;
        private int _lineCount;
        private bool _isPartial;
        private bool _isAuthorised;
        private bool _hoSynched;
        private DateTime _authorisedDate;
        private List<IStockSheetLine> _lines;
        private List<IGroupDepartmentEntry> _groups;
        private string _groupID;
        private string _groupName;

        /// <summary>
        /// The groups list is held by reference, not copied; GroupID and GroupName are not set and
        /// stay null.
        /// </summary>
        public StockSheet(DataRow row, List<IGroupDepartmentEntry> groups)
        {
            StockSheetID = row["StocktakeSheetID"].ToString();
            row["StocktakeSheetDate"].ToString();
            // Day-first is tried before month-first, so an ambiguous date reads day-first; a date
            // matching neither leaves dt as DateTime.MinValue, and the catch turns lookup
            // exceptions into the same value.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };
            DateTime dt;
            try
            {
                DateTime.TryParseExact(row["StocktakeSheetDate"].ToString(),
                                       formats,
                                       CultureInfo.InvariantCulture,
                                       DateTimeStyles.None,
                                       out dt);
            }
            catch (Exception)
            {
                dt = DateTime.MinValue;
            }
            StockSheetDate = dt;
            LocationID = row["LocationID"].ToString();
            Note = row["Note"].ToString();
            SiteID = GlobalData.SITECODE;
            // LineCount comes from the stored TotalLines column, not from Lines, which starts
            // empty, so after construction the two differ whenever TotalLines is above zero.
            if (int.TryParse(row["TotalLines"].ToString(), out int result))
            {
                LineCount = result;
            }
            else
            {
                LineCount = 0;
            }
            _groups = groups;
            Lines = new List<IStockSheetLine>();
        }

        /// <summary>
        /// Starts a new sheet at the current time for LOC1 on the session's site; Lines and Groups
        /// stay null here and LineCount is zero.
        /// </summary>
        public StockSheet(string strNote)
        {
            StockSheetID = "SHT???????";
            StockSheetDate = DateTime.Now;
            LocationID = "LOC1";
            SiteID = GlobalData.SITECODE;
            Note = strNote;
        }

        public string StockSheetID
        {
            get => _stockSheetId;
            set => _stockSheetId = value;
        }

        public DateTime StockSheetDate
        {
            get => _stockSheetDate;
            set => _stockSheetDate = value;
        }

        public string SiteID
        {
            get => _siteId;
            set => _siteId = value;
        }

        public string LocationID
        {
            get => _locationId;
            set => _locationId = value;
        }

        public string Note
        {
            get => _note;
            set => _note = value;
        }

        public int LineCount
        {
            get => _lineCount;
            set => _lineCount = value;
        }

        public bool IsPartial
        {
            get => _isPartial;
            set => _isPartial = value;
        }

        public bool IsAuthorised
        {
            get => _isAuthorised;
            set => _isAuthorised = value;
        }

        public bool HOSynched
        {
            get => _hoSynched;
            set => _hoSynched = value;
        }

        public DateTime AuthorisedDate
        {
            get => _authorisedDate;
            set => _authorisedDate = value;
        }

        public List<IStockSheetLine> Lines
        {
            get => _lines;
            set => _lines = value;
        }

        public List<IGroupDepartmentEntry> Groups
        {
            get => _groups;
            set => _groups = value;
        }

        public string GroupID
        {
            get => _groupID;
            set => _groupID = value;
        }

        public string GroupName
        {
            get => _groupName;
            set => _groupName = value;
        }
    }
}
