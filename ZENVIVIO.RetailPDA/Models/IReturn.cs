/*
 * Describes a supplier return header: ID and date, site, supplier and currency, reference and
 * note, line and outer counts, an HOSynched flag, and its list of IReturnLine entries.
 */
using System;
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IReturn
    {
        string ReturnID { get; set; }
        DateTime ReturnDate { get; set; }
        string SiteID { get; set; }
        string SupplierID { get; set; }
        string SupplierName { get; set; }
        string CurrencyID { get; set; }
        string ReturnRef { get; set; }
        string Note { get; set; }
        int LineCount { get; set; }
        int TotalOuters { get; set; }
        bool HOSynched { get; set; }

        List<IReturnLine> Lines { get; set; }
    }
}
