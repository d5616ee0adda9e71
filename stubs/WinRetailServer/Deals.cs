// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Deals (promotions): the deals a product is on, the products on a deal, and whether a basket triggers a deal.</summary>
    public partial class Server
    {
        /// <summary>
        /// A deal's kind now: INACTIVE when switched off, else FUTURE before its start, EXPIRED after its end, ACTIVE between.
        /// </summary>
        private static string DealKind(DataRow deal)
        {
            if (Flag(deal["IsActive"]) == "False")
                return "INACTIVE";
            if (DateTime.Now < Date(deal["StartDate"]))
                return "FUTURE";
            return DateTime.Now > Date(deal["EndDate"]) ? "EXPIRED" : "ACTIVE";
        }

        /// <summary>
        /// PDADEALPLUGET {SiteID, PLUID, Filter}: the site's deals with a line for the product, of the kind asked
        /// (ACTIVE, INACTIVE, FUTURE, EXPIRED; ALL: every kind); none when the product is not on file.
        /// </summary>
        private DataTable DealsOfPLUGet(Request r)
        {
            var result = Result("InternalPromotionID", "PromotionID", "PLUID", "Description", "StartDate", "EndDate", "Price", "DealType", "MatchType", "Quantity");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);
            var deals = this.Select("Deals", ("SiteID", r["SiteID"]))
                .Where(d => this.Select("DealLines", ("InternalPromotionID", Text(d["InternalPromotionID"])), ("PLUID", pluid)).Count > 0)
                .Where(d => r["Filter"].Equals("ALL", StringComparison.OrdinalIgnoreCase) || DealKind(d).Equals(r["Filter"], StringComparison.OrdinalIgnoreCase));
            foreach (var d in deals)
                AddRow(result, d["InternalPromotionID"], d["PromotionID"], pluid, d["Description"], d["StartDate"], d["EndDate"], d["Price"],
                    d["DealType"], d["MatchType"], d["Quantity"]);
            return result;
        }

        /// <summary>PDADEALPLUS {SiteID, InternalPromotionID}: the products on the site's deal, with their descriptions.</summary>
        private DataTable DealPLUsGet(Request r)
        {
            var result = Result("RecordID", "PLUID", "Description");
            if (this.SelectOne("Deals", ("SiteID", r["SiteID"]), ("InternalPromotionID", r["InternalPromotionID"])) == null)
                return result;
            foreach (var line in this.Select("DealLines", ("InternalPromotionID", r["InternalPromotionID"])).OrderBy(l => Number(l["RecordID"])))
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                AddRow(result, line["RecordID"], line["PLUID"], plu == null ? "" : plu["Description"]);
            }
            return result;
        }

        /// <summary>
        /// PDADEALCHECK {SiteID, InternalPromotionID, Description, LineCount, PLUID1, Quantity1, ...}: whether the basket triggers
        /// the site's deal: its products that are on the deal (mixed as they come) add up to the deal's quantity. Triggered "1" or "0";
        /// no row when the deal is not on file.
        /// </summary>
        private DataTable DealCheck(Request r)
        {
            var result = Result("Triggered");
            var deal = this.SelectOne("Deals", ("SiteID", r["SiteID"]), ("InternalPromotionID", r["InternalPromotionID"]));
            if (deal == null)
                return result;
            var onDeal = this.Select("DealLines", ("InternalPromotionID", Text(deal["InternalPromotionID"]))).Select(l => Text(l["PLUID"])).ToList();
            decimal quantity = 0m;
            for (int i = 1; i <= (int)Number(r["LineCount"]); i++)
            {
                var plu = this.FindPLU(r["PLUID" + i]);
                if (plu != null && onDeal.Contains(Text(plu["PLUID"])))
                    quantity += Number(r["Quantity" + i]);
            }
            AddRow(result, quantity >= Number(deal["Quantity"]) ? "1" : "0");
            return result;
        }
    }
}
