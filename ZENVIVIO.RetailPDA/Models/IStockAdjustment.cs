/*
 * Shapes one stock adjustment: a timestamp, site, item, location and bin ids, the user, and three
 * decimal stock figures (UnitsInStock, AdjustUnits, AdjustedUnitsInStock). It computes nothing, so
 * whoever sets AdjustedUnitsInStock must keep it consistent with the other two.
 */
namespace ZENVIVIO.RetailPDA.Models {
	public interface IStockAdjustment {
        System.DateTime AdjustDateTime { get; set; }
        string SiteID { get; set; }
        string PLUID { get; set; }
        string PLUBarcode { get; set; }
        string PLUDescription { get; set; }
        decimal UnitsInStock { get; set; }
        decimal AdjustUnits { get; set; }
        decimal AdjustedUnitsInStock { get; set; }
        string AdjustReason { get; set; }
        decimal MinStockLevel { get; set; }
        string LocationID { get; set; }
        string BinLocationID { get; set; }
        string UserName { get; set; }
        string PLOFCode { get; set; }
        string MainCode { get; set; }
    }
}
