/*
 * Describes a price reduction for a PLU at a site. It holds current and reduced sell prices, unit
 * cost, discount percent, reason, label count, barcode and print state, user and unit.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IReduction
    {
        string Op { get; set; }

        string SiteID { get; set; }

        string PLUID { get; set; }

        string PLUDescription { get; set; }

        decimal ReducedSellPrice { get; set; }

        decimal CurrentSellPrice { get; set; }

        decimal UnitCost { get; set; }

        string Reason { get; set; }

        int LabelsToPrint { get; set; }

        string LabelBarcode { get; set; }

        bool Printed { get; set; }

        string Username { get; set; }

        string UnitID { get; set; }

        /// <summary>
        /// Kept alongside PLUID, so a reduction can record two PLU IDs.
        /// </summary>
        string OriginalPLUID { get; set; }

        decimal DiscountPercent { get; set; }
    }
}
