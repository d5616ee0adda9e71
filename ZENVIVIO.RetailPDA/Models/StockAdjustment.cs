/*
 * Represents one stock adjustment for a product at a location. It is created blank from the
 * session globals, from a stored DataRow, or from a price-check result. The UnitsInStock and
 * AdjustUnits setters keep AdjustedUnitsInStock equal to their sum.
 */
using System;
using System.Data;
using ZENVIVIO.RetailPDA;
using System.Globalization;

namespace ZENVIVIO.RetailPDA.Models
{
    public class StockAdjustment : IStockAdjustment
    {
        private decimal _unitsInStock;
        private decimal _adjustUnits;
        private decimal _adjustedUnitsInStock;

        /// <summary>
        /// New adjustments default to the current time, the session's site and user, and the fixed
        /// LOC1 and BLOC1 location and bin; both stock figures are zero, so AdjustedUnitsInStock
        /// starts at zero.
        /// </summary>
        public StockAdjustment()
        {
            AdjustDateTime = DateTime.Now;
            SiteID = GlobalData.SITECODE;
            PLUID = "";
            PLUBarcode = "";
            PLUDescription = "";
            PLOFCode = "";
            UnitsInStock = 0M;
            AdjustUnits = 0M;
            AdjustReason = "";
            MinStockLevel = 0M;
            LocationID = "LOC1";
            BinLocationID = "BLOC1";
            UserName = GlobalData.USERNAME;
        }

        public StockAdjustment
            (
                DataRow row
            )
        {
            // When a date fits both patterns because its first two fields are both 12 or less, the
            // day-first pattern wins; if neither fits, TryParseExact sets dt to DateTime.MinValue,
            // and the catch gives the same value for lookup exceptions such as a missing column.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };
            DateTime dt;
            try
            {
                DateTime.TryParseExact(row["ReturnDate"].ToString(),
                    formats,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out dt);
            }
            catch (Exception)
            {
                dt = DateTime.MinValue;
            }
            AdjustDateTime = dt;
            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["Description"].ToString();
            LocationID = row["LocationID"].ToString().TrimEnd();
            BinLocationID = row["BinLocationID"].ToString().TrimEnd();
            SiteID = row["SiteID"].ToString().TrimEnd();
            UserName = row["UserName"].ToString().TrimEnd();
            PLOFCode = row["PLOFCode"].ToString().TrimEnd();
            row["AdjustUnits"].ToString();
            // UnitsInStock is not read from the row, so AdjustedUnitsInStock ends up equal to
            // AdjustUnits; text that fails to parse gives zero.
            if (decimal.TryParse(row["AdjustUnits"].ToString(), out decimal result))
            {
                AdjustUnits = result;
            }
            else
            {
                AdjustUnits = 0M;
            }
            AdjustReason = row["AdjustReason"].ToString().TrimEnd();
        }

        /// <summary>
        /// Copies product, stock and minimum level from a price check and starts with no
        /// adjustment, so AdjustedUnitsInStock equals the price check's UnitsInStock.
        /// </summary>
        public StockAdjustment
            (
                IPriceCheck pc
            )
        {
            AdjustDateTime = DateTime.Now;
            PLUID = pc.PLUID;
            PLUBarcode = pc.PLUID;
            PLUDescription = pc.Description;
            LocationID = "LOC1";
            BinLocationID = "BLOC1";
            SiteID = GlobalData.SITECODE;
            UserName = GlobalData.USERNAME;
            PLOFCode = pc.PLOFCode;

            MainCode = pc.MainCode;
            UnitsInStock = pc.UnitsInStock;
            MinStockLevel = pc.MinStockLevel;
            AdjustUnits = 0M;
            AdjustReason = "";
            UserName = GlobalData.USERID;
        }

        public DateTime AdjustDateTime { get; set; }

        public string SiteID { get; set; }

        public string PLUID { get; set; }

        public string PLUBarcode { get; set; }

        public string PLUDescription { get; set; }

        public decimal UnitsInStock
        {
            get => _unitsInStock;
            set
            {
                _unitsInStock = value;
                // Each setter recomputes the total from both parts, so the order does not matter:
                // UnitsInStock 10 and AdjustUnits -3 give 7 whichever is set first.
                AdjustedUnitsInStock = _unitsInStock + AdjustUnits;
            }
        }

        public decimal AdjustUnits
        {
            get => _adjustUnits;
            set
            {
                _adjustUnits = value;
                AdjustedUnitsInStock = UnitsInStock + _adjustUnits;
            }
        }

        /// <summary>
        /// Can be written directly, but the next set of UnitsInStock or AdjustUnits replaces it
        /// with their sum.
        /// </summary>
        public decimal AdjustedUnitsInStock { get; set; }

        public string AdjustReason { get; set; }

        public decimal MinStockLevel { get; set; }

        public string LocationID { get; set; }

        public string BinLocationID { get; set; }

        public string UserName { get; set; }

        public string PLOFCode { get; set; }

        public string MainCode { get; set; }
    }
}
