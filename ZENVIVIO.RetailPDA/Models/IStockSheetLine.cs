/*
 * Shapes one counted stock sheet line, linked to IStockSheet by StockSheetID and numbered by
 * RecordID. It holds item and bin ids, decimal outers, units, cost and price, the user and unit
 * ids, insert and update times, and stock figures at the time of count.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models {
    public interface IStockSheetLine {
        string StockSheetID { get; set; }
        int RecordID { get; set; }
        string PLUID { get; set; }
        string PLUBarcode { get; set; }
        string PLUDescription { get; set; }
        string BinLocationID { get; set; }
        string PLUOuterSizeID { get; set; }
        decimal Outers { get; set; }
        decimal Units { get; set; }
        bool IsPartial { get; set; }
        decimal OuterCost { get; set; }
        decimal SellPrice { get; set; }
        string UnitID { get; set; }
        string UserID { get; set; }
        string Username { get; set; }
        DateTime InsertDate { get; set; }
        DateTime UpdateDate { get; set; }
        decimal LocStockUnits { get; set; }
        DateTime TimeOfCount { get; set; }
        decimal StockAtTimeOfCount { get; set; }

        string GroupID { get; set; }
        string GroupName { get; set; }
        string DepartmentID { get; set; }
        string DepartmentName { get; set; }
        string PLUTypeID { get; set; }
        bool IsSelected { get; set; }
        decimal RRP { get; set; }
        /// <summary>
        /// IncludeInStockTake is an int rather than a bool, so it can store any integer value, not
        /// just two states.
        /// </summary>
        int IncludeInStockTake { get; set; }
    }
}
