/*
 * Holds a site's ID, name and currency, built empty, from three values, or from a DataRow whose
 * columns are read with ToString so that DBNull becomes an empty string.
 */
using System.Data;

namespace ZENVIVIO.RetailPDA.Models
{
    public class Site : ISite
    {
        private string _siteId;
        private string _siteName;
        private string _currencyID;

        /// <summary>
        /// Leaves all three values null until they are set.
        /// </summary>
        public Site()
        {
        }

        public Site(string siteID, string siteName, string currencyID)
        {
            _siteId = siteID;
            _siteName = siteName;
            _currencyID = currencyID;
        }

        public Site(DataRow row)
        {
            SiteID = row["SiteID"].ToString();
            SiteName = row["SiteName"].ToString();
            CurrencyID = row["CurrencyID"].ToString();
        }

        public string SiteID
        {
            get => _siteId;
            set => _siteId = value;
        }

        public string SiteName
        {
            get => _siteName;
            set => _siteName = value;
        }

        public string CurrencyID
        {
            get => _currencyID;
            set => _currencyID = value;
        }
    }
}
