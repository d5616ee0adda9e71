/*
 * Shapes one scanned line, keyed by ScanLineID and tied to its IScanExtract header through ScanID,
 * with decimal quantity and price.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface IScanExtractLine {
        long ScanLineID { get; set; }
        long ScanID { get; set; }
        string PLUID { get; set; }
        string PLUDescription { get; set; }
        decimal ItemQuantity { get; set; }
        decimal RetailPrice { get; set; }
        string ScannedPLUCode { get; set; }
    }
}
