/*
 * Shapes a transfer site entry: an id and a name, without ISite's currency id.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface ITransferSite {
        string SiteID { get; set; }
        string SiteName { get; set; }
    }
}
