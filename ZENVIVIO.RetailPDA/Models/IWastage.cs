/*
 * Shapes one wastage record for an item at a site, location and bin, with timestamp, decimal
 * units, reason, user and unit ids, and a LabelBarcode kept apart from PLUBarcode.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models {
	public interface IWastage {
        string SiteID { get; set; }
        string LocationID { get; set; }
        string BinLocationID { get; set; }
        string PLUID { get; set; }
        string PLUBarcode { get; set; }
        string PLUDescription { get; set; }
        DateTime WastageDateTime { get; set; }
        decimal WastageUnits { get; set; }
        string WastageReason { get; set; }
        string Username { get; set; }
        string UnitID { get; set; }
        string LabelBarcode { get; set; }
    }
}
