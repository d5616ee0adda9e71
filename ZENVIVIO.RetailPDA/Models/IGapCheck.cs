/*
 * Describes a gap check on a product: the scanned and main codes, the check date, units and stock
 * levels, and price and cost. It also holds supplier and pack-size details, minimum stock, stock
 * adjustment, reorder and non-PLU barcode flags, and a sent marker.
 */
using System;
using System.ComponentModel;

namespace ZENVIVIO.RetailPDA.Models
{

    public interface IGapCheck
    {
        string Description { get; set; }
        bool IsActiveProduct { get; set; }
        string PLUID { get; set; }

        DateTime GapCheckDate { get; set; }

        string PLUBarcode { get; set; }

        decimal Units { get; set; }

        /// <summary>
        /// The stock recorded at the time of the check is a string, while the other stock figures
        /// are decimal.
        /// </summary>
        string StkAtTimeOfCheck { get; set; }

        decimal RetailPrice { get; set; }

        decimal Cost { get; set; }

        decimal UnitsInStock { get; set; }

        decimal MainCodeUnitsInStock { get; set; }

        string SupplierID { get; set; }

        decimal UnitsInOuter { get; set; }

        string PLUOuterSizeID { get; set; }

        string MainCode { get; set; }

        string PLOFCode { get; set; }

        bool IsNonPLUBarcode { get; set; }
        string ScannedPLUCode { get; set; }

        decimal MinStock { get; set; }

        string StockAdjustment { get; set; }

        bool IgnoreInRecOrders { get; set; }

        /// <summary>
        /// This sent marker is an int rather than a bool.
        /// </summary>
        int IsSent { get; set; }
    }
}
