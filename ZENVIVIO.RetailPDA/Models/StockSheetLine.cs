/*
 * Holds one counted product line on a stock-take sheet: the product, bin, pack size, counted units
 * and outers, cost and prices, who counted it on which device, and its group and department. A
 * line starts blank for a sheet ID, fully specified from values, or from a DataRow. LoadPLUDetails
 * refills it from a wider row that also carries group, department, type and count time. Numeric
 * columns that fail to parse become zero.
 */
using System;
using System.Data;
using ZENVIVIO.RetailPDA;
using System.Globalization;

namespace ZENVIVIO.RetailPDA.Models
{
    public class StockSheetLine : IStockSheetLine
    {
        /// <summary>
        /// Blank line for a sheet: the listed strings become empty and the prices zero, while bin,
        /// user, device and date fields keep their defaults.
        /// </summary>
        public StockSheetLine(string srtSheetID)
        {
            StockSheetID = srtSheetID;
            PLUID = "";
            RecordID = 0;
            Units = 0.0M;
            Outers = 0.0M;
            PLUDescription = "";
            GroupID = "";
            GroupName = "";
            DepartmentID = "";
            DepartmentName = "";
            PLUOuterSizeID = "";
            PLUBarcode = "";
            PLUTypeID = "";
            SellPrice = 0.0M;
            RRP = 0.0M;
        }

        /// <summary>
        /// Takes every value explicitly; only SellPrice and RRP are altered on the way in.
        /// </summary>
        public StockSheetLine(string stockSheetID,
            int recordID,
            string unitID,
            string userID,
            string pluID,
            string pluDescription,
            string pluBarcode,
            string binLocationID,
            string pluOuterSizeID,
            decimal units,
            decimal outers,
            decimal outerCost,
            bool isPartial,
            decimal lockStockUnits,
            string groupID,
            string groupName,
            string deptID,
            string deptName,
            DateTime insertDate,
            DateTime updateDate,
            DateTime timeOfCount,
            decimal stockAtTimeOfCount,
            decimal sellPrice,
            string pluTypeID,
            decimal RRP)
        {
            StockSheetID = stockSheetID;
            UnitID = unitID;
            UserID = userID;
            PLUID = pluID;
            PLUDescription = pluDescription;
            PLUBarcode = pluBarcode;
            BinLocationID = binLocationID;
            PLUOuterSizeID = pluOuterSizeID;
            Units = units;
            Outers = outers;
            OuterCost = outerCost;
            IsPartial = isPartial;
            LocStockUnits = lockStockUnits;
            GroupID = groupID;
            GroupName = groupName;
            DepartmentID = deptID;
            DepartmentName = deptName;
            InsertDate = insertDate;
            UpdateDate = updateDate;
            TimeOfCount = timeOfCount;
            StockAtTimeOfCount = stockAtTimeOfCount;
            // Math.Round uses banker's rounding by default, so 2.345 becomes 2.34 and 2.355
            // becomes 2.36; both prices keep at most two decimal places.
            SellPrice = Math.Round(sellPrice,2);
            PLUTypeID = pluTypeID;
            RecordID = recordID;
            // The parameter has the same name as the property, so this. is needed to assign the
            // property rather than the parameter.
            this.RRP = Math.Round(RRP,2);
        }

        /// <summary>
        /// Reads a stored line in which PDAID fills UnitID; group, department, prices, type and
        /// dates are not read and keep their defaults.
        /// </summary>
        public StockSheetLine(DataRow row)
        {
            StockSheetID = row["StocktakeSheetID"].ToString();

            if (int.TryParse(row["RecordID"].ToString(), out int result))
            {
                RecordID = result;
            }
            else
            {
                RecordID = 0;
            }
            UnitID = row["PDAID"].ToString();
            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["Description"].ToString();
            BinLocationID = row["BinLocationID"].ToString();
            PLUOuterSizeID = row["PLUOuterSizeID"].ToString();
            row["Outers"].ToString();
            row["Units"].ToString();
            if (decimal.TryParse(row["Units"].ToString(), out decimal result1))
            {
                Units = result1;
            }
            else
            {
                Units = decimal.Zero;
            }
            // Outers must be whole-number text: "2.5" does not parse as an int and becomes 0,
            // while Units accepts fractions.
            if (int.TryParse(row["Outers"].ToString(), out int result2))
            {
                Outers = result2;
            }
            else
            {
                Outers = 0M;
            }
            UserID = row["UserID"].ToString();
            Username = row["UserName"].ToString();
        }

        /// <summary>
        /// Reads the same columns as the DataRow constructor plus group, department, PLU type and
        /// InsertDate, overwriting the ID, product and count fields of an existing line;
        /// StockSheetID is left unchanged.
        /// </summary>
        public void LoadPLUDetails(DataRow row)
        {
            if (int.TryParse(row["RecordID"].ToString(), out int result))
            {
                RecordID = result;
            }
            else
            {
                RecordID = 0;
            }
            UnitID = row["PDAID"].ToString();
            PLUID = row["PLUID"].ToString();
            PLUBarcode = row["PLUBarcode"].ToString();
            PLUDescription = row["Description"].ToString();
            BinLocationID = row["BinLocationID"].ToString();
            PLUOuterSizeID = row["PLUOuterSizeID"].ToString();
            if (decimal.TryParse(row["Units"].ToString(), out decimal result1))
            {
                Units = result1;
            }
            else
            {
                Units = decimal.Zero;
            }
            if (int.TryParse(row["Outers"].ToString(), out int result2))
            {
                Outers = result2;
            }
            else
            {
                Outers = 0M;
            }
            UserID = row["UserID"].ToString();
            Username = row["UserName"].ToString();
            GroupID = row["GroupID"].ToString();
            GroupName = row["GroupDescription"].ToString();
            DepartmentID = row["DepartmentID"].ToString();
            DepartmentName = row["DepartmentDescription"].ToString();
            PLUTypeID = row["PLUTypeID"].ToString();
            // A blank or DBNull InsertDate stamps the count with the current time.
            if (row["InsertDate"] == null || row["InsertDate"].ToString().Length == 0)
            {
                TimeOfCount = DateTime.Now;
                return;
            }
            // Only the day-first pattern is accepted here, and text in any other layout makes
            // ParseExact throw FormatException; the result goes to TimeOfCount, while the
            // InsertDate property is not set.
            TimeOfCount = DateTime.ParseExact(row["InsertDate"].ToString().Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public string StockSheetID { get; set; }

        public int RecordID { get; set; }

        public string PLUID { get; set; }

        public string PLUBarcode { get; set; }

        public string PLUDescription { get; set; }

        public string BinLocationID { get; set; }

        public string PLUOuterSizeID { get; set; }

        public decimal Outers { get; set; }

        public decimal Units { get; set; }

        public bool IsPartial { get; set; }

        public decimal OuterCost { get; set; }

        public decimal SellPrice { get; set; }

        public string UnitID { get; set; }

        public string UserID { get; set; }

        public string Username { get; set; }

        public DateTime InsertDate { get; set; }
        
        public DateTime UpdateDate { get; set; }
        
        public decimal LocStockUnits { get; set; }
        
        public DateTime TimeOfCount { get; set; }
        
        public decimal StockAtTimeOfCount { get; set; }
        
        public string GroupID { get; set; }
        
        public string GroupName { get; set; }
        
        public string DepartmentID { get; set; }
        
        public string DepartmentName { get; set; }

        public string PLUTypeID { get; set; }
        
        public bool IsSelected { get; set; }

        public decimal RRP { get; set; }

        /// <summary>
        /// Not set by any constructor or loader here, so it stays 0 unless assigned.
        /// </summary>
        public int IncludeInStockTake { get; set; }
    }
}
