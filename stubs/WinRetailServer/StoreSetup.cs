// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Store setup: products put on shelves (a shelf label each), the head office's setup list, codes not found.</summary>
    public partial class Server
    {
        /// <summary>PDAPLUUPD {SiteID, PLUID, IsActiveProduct, NewPrice}: activates or deactivates the product; a NewPrice other than 0 becomes its price.</summary>
        private DataTable PLUUpdate(Request r)
        {
            var result = Result("PLUID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            plu["IsActive"] = Flag(r["IsActiveProduct"]);
            if (Number(r["NewPrice"]) != 0m)
                plu["Price"] = Text(Number(r["NewPrice"]));
            AddRow(result, plu["PLUID"]);
            return result;
        }

        /// <summary>PDASTSETLBLGET {SiteID, PDAID, ShelfID}: the shelf labels the handheld recorded for the shelf, the last scanned first.</summary>
        private DataTable StoreSetupLabelsGet(Request r)
        {
            var result = Result("ShelfID", "PLUID", "Description", "LabelTypeID", "IsPrinted", "DatePrinted", "PDAID", "NewPrice");
            var labels = this.Select("StoreSetupShelfLabels", ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("ShelfID", r["ShelfID"]))
                .OrderByDescending(l => Number(l["LabelNo"]));
            foreach (var label in labels)
            {
                var plu = this.FindPLU(Text(label["PLUID"]));
                AddRow(result, label["ShelfID"], label["PLUID"], plu == null ? "" : plu["Description"], label["LabelTypeID"], Flag(label["IsPrinted"]),
                    label["DatePrinted"], label["PDAID"], label["NewPrice"]);
            }
            return result;
        }

        /// <summary>PDASTSETLBLADD {SiteID, PDAID, ShelfID, PLUID}: records a shelf label (not yet printed) for the product on the shelf,
        /// at its current price; a product scanned again on the shelf moves to the top.</summary>
        private DataTable StoreSetupLabelAdd(Request r)
        {
            var result = Result("PLUID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);
            string labelNo = this.NextNumber("StoreSetupShelfLabels", "LabelNo");
            this.Delete("StoreSetupShelfLabels", ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("ShelfID", r["ShelfID"]), ("PLUID", pluid));
            this.Insert("StoreSetupShelfLabels", ("LabelNo", labelNo), ("SiteID", r["SiteID"]),
                ("PDAID", r["PDAID"]), ("ShelfID", r["ShelfID"]), ("PLUID", pluid), ("LabelTypeID", Text(plu["LabelTypeID"])),
                ("NewPrice", Text(plu["Price"])), ("IsPrinted", "False"),
                ("DateScanned", Now()));
            AddRow(result, pluid);
            return result;
        }

        /// <summary>PDASTSETMSTGET {SiteID, PLUID}: the product as the head office's store-setup list has it; no row when it isn't listed.</summary>
        private DataTable StoreSetupMasterGet(Request r)
        {
            var result = Result("PLUID", "Description", "GroupID", "GroupDescription", "DepartmentID", "DepartmentDescription", "Price", "Cost",
                "VATScaleEntryID", "VATPercentage", "UnitsInOuter", "RRP");
            var item = this.SelectOne("StoreSetupMaster", ("PLUID", r["PLUID"].Trim().PadLeft(13, '0')));
            if (item == null)
                return result;
            var group = this.SelectOne("Groups", ("GroupID", Text(item["GroupID"])));
            var vat = this.SelectOne("VATScales", ("VATScaleEntryID", Text(item["VATScaleEntryID"])));
            AddRow(result, item["PLUID"], item["Description"], item["GroupID"], group == null ? "" : group["GroupName"], group == null ? "" : group["DeptID"],
                group == null ? "" : group["DeptName"], item["Price"], item["Cost"], item["VATScaleEntryID"], vat == null ? "0" : vat["Percentage"],
                item["UnitsInOuter"], item["RRP"]);
            return result;
        }

        /// <summary>PDASTSETNFADD {SiteID, PDAID, PLUID, ShelfID, Description, Comment}: records a code scanned on a shelf that is neither on file nor in the setup list.</summary>
        private DataTable StoreSetupNotFoundAdd(Request r)
        {
            var result = Result("PLUID");
            this.Insert("StoreSetupPLUNotFound", ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("PLUID", r["PLUID"].Trim()), ("ShelfID", r["ShelfID"]),
                ("Description", r["Description"]), ("Comment", r["Comment"]),
                ("DateScanned", Now()));
            AddRow(result, r["PLUID"].Trim());
            return result;
        }
    }
}
