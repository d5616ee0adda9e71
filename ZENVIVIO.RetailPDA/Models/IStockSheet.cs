/*
 * Shapes a stock sheet header for a site and location, with note, line count, status flags, an
 * authorisation date, and settable lists of IStockSheetLine and IGroupDepartmentEntry.
 */
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models {
	public interface IStockSheet {
        string StockSheetID { get; set; }
        System.DateTime StockSheetDate { get; set; }
        string SiteID { get; set; }
        string LocationID { get; set; }
        string Note { get; set; }
        int LineCount { get; set; }
        bool IsPartial { get; set; }
        bool IsAuthorised { get; set; }
        bool HOSynched { get; set; }
        /// <summary>
        /// AuthorisedDate is a non-nullable DateTime, so even a sheet that is not authorised still
        /// holds a date value.
        /// </summary>
        System.DateTime AuthorisedDate { get; set; }
        List<IStockSheetLine> Lines { get; set; }

        List<IGroupDepartmentEntry> Groups { get; set; }
        string GroupID { get; set; }
        string GroupName { get; set; }
    }
}
