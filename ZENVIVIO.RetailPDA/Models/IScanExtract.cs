/*
 * Shapes a scan session header with ids, user, type, date and three status flags, holding its
 * lines as a settable List of IScanExtractLine.
 */
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models {
	public interface IScanExtract {
        long ScanID { get; set; }
        string SiteID { get; set; }
        string UnitID { get; set; }
        string Username { get; set; }
        string ScanType { get; set; }
        System.DateTime ScanDate { get; set; }
        bool IsCompleted { get; set; }
        bool IsExtracted { get; set; }
        bool HOSynched { get; set; }
        List<IScanExtractLine> Lines { get; set; }
    }
}
