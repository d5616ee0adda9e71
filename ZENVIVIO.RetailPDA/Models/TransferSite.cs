/*
 * Holds a site identifier and its display name, either assigned through the setters after the
 * empty constructor or read from a data row.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class TransferSite : ITransferSite
    {
        public TransferSite()
        {
        }

        private string _siteId;
        private string _siteName;

        public TransferSite(System.Data.DataRow row)
        {
            SiteID = row["SiteID"].ToString();
            // The name comes from the row's Description column, not from a column called SiteName.
            SiteName = row["Description"].ToString();
        }

        public string SiteID {
            get
            {
                return _siteId;
            }
            set
            {
                _siteId = value;
            }
        }

        public string SiteName {
            get
            {
                return _siteName;
            }
            set
            {
                _siteName = value;
            }
        }
    }
}
