using System;

namespace ZENVIVIO.RetailPDA.Models
{
    /// <summary>
    /// Shape of a scanned item: a scan type, the product codes and description, a retail price and
    /// a scanned quantity.
    /// </summary>
    public interface ICustomScan
    {
        String ScanType { get; set; }

        //Properties
        String Description { get; set; }
        String PLUID { get; set; }
        string MainCode { get; set; }
        decimal RetailPrice { get; set; }
        int ScanQuantity { get; set; }
    }
}
