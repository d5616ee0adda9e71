/*
 * Describes a deal check for a PLU: its identifiers, description, match and deal type, and price.
 * It also holds counts and two lists of DealTestLine entries.
 */
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IDealCheck
    {
        string PLUID { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Start and end dates are strings rather than DateTime, so any parsing is left to
        /// consumers.
        /// </summary>
        string StartDate { get; set; }
        string EndDate { get; set; }
        string MatchType { get; set; }
        string InternalPromotionId { get; set; }
        string PromotionId { get; set; }
        string Price { get; set; }
        int LineCount { get; set; }
        int Quantity { get; set; }
        List<DealTestLine> TestLines { get; set; }
        List<DealTestLine> AllLines { get; set; }
        string DealType { get; set; }
    }
}
