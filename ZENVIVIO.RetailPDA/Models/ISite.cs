/*
 * Shapes a site record: an id, a name and a currency id.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface ISite {
        string SiteID { get; set; }
        string SiteName { get; set; }
        string CurrencyID { get; set; }
    }
}
