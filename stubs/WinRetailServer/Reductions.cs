// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Price reductions: their reasons, the reductions recorded, and reduction labels printed on the shop's Wi-Fi printer.</summary>
    public partial class Server
    {
        /// <summary>PDARDNREASONS {}: the reasons a price may be reduced for.</summary>
        private DataTable ReductionReasonsGet(Request r)
        {
            return Result(this.Table("ReductionReasons").Rows.Cast<DataRow>(), "ReasonName", "RequestsQuantity");
        }

        /// <summary>PDARDNADD {Op, SiteID, PLUID, OriginalPLUID, ..., Reason, LabelsToPrint, LabelBarcode, Printed, DiscountPercent}:
        /// records the reduction of a product on file with a known reason; replies its ReductionID (no row: not recorded).</summary>
        private DataTable ReductionAdd(Request r)
        {
            var result = Result("ReductionID");
            var plu = this.FindPLU(r["OriginalPLUID"].Length > 0 ? r["OriginalPLUID"] : r["PLUID"]);
            if (plu == null || this.SelectOne("ReductionReasons", ("ReasonName", r["Reason"])) == null)
                return result;
            string id = this.NextNumber("Reductions", "ReductionID", 6);
            this.Insert("Reductions", ("ReductionID", id), ("SiteID", r["SiteID"]), ("UnitID", r.UnitID), ("UserID", r.UserID),
                ("PLUID", Text(plu["PLUID"])), ("ScannedCode", r["PLUID"]), ("PLUDescription", r["PLUDescription"]),
                ("CurrentSellPrice", r["CurrentSellPrice"]), ("ReducedSellPrice", r["ReducedSellPrice"]), ("DiscountPercent", r["DiscountPercent"]),
                ("Reason", r["Reason"]), ("LabelsToPrint", r["LabelsToPrint"]), ("LabelBarcode", r["LabelBarcode"]), ("Printed", Flag(r["Printed"])),
                ("ReductionDate", Now()));
            AddRow(result, id);
            return result;
        }

        /// <summary>PDAWIFIPRINT {LabelType, SiteID, PLUID, ..., LabelBarcode, LabelsToPrint}: sends the labels to the shop's Wi-Fi printer
        /// (recorded in PrintJobs); Printed False when the product is not on file.</summary>
        private DataTable WiFiPrint(Request r)
        {
            var result = Result("Printed");
            var plu = this.FindPLU(r["OriginalPLUID"].Length > 0 ? r["OriginalPLUID"] : r["PLUID"]);
            if (plu != null)
                this.Insert("PrintJobs", ("UnitID", r.UnitID), ("LabelType", r["LabelType"]), ("PLUID", Text(plu["PLUID"])),
                    ("PLUDescription", r["PLUDescription"]), ("Price", r["ReducedSellPrice"]), ("LabelBarcode", r["LabelBarcode"]),
                    ("Labels", r["LabelsToPrint"]), ("PrintDate", Now()));
            AddRow(result, Flag(plu != null));
            return result;
        }
    }
}
