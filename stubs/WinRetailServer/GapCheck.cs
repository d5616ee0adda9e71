// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Gap checks of the shelves, products found by description, and the lists a new product is set up from.</summary>
    public partial class Server
    {
        /// <summary>PDAPLUDESC {SiteID, Description}: the products whose description holds the text.</summary>
        private DataTable PLUDescriptionSearch(Request r)
        {
            string text = r["Description"].Trim();
            var plus = this.Table("PLUs").Rows.Cast<DataRow>()
                .Where(p => text.Length > 0 && Text(p["Description"]).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => Text(p["Description"]));
            return Result(plus, "PLUID", "Description");
        }

        /// <summary>
        /// PDAPLUSLSGET {SiteID, PLUID, SupplierID, PLUOuterSizeID}: the product's stock levels at the site: its minimum stock and
        /// whether recommended orders ignore it (the product's own minimum when the site has none); no row when not on file.
        /// </summary>
        private DataTable PLUStockLevelGet(Request r)
        {
            var result = Result("MinStockLevel", "IgnoreInRecOrders");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            var level = this.SelectOne("PLUStockLevels", ("SiteID", r["SiteID"]), ("PLUID", Text(plu["PLUID"])));
            if (level != null)
                AddRow(result, level["MinStockLevel"], Flag(level["IgnoreInRecOrders"]));
            else
                AddRow(result, plu["MinStockLevel"], "False");
            return result;
        }

        /// <summary>
        /// PDAGAPCHECK {SiteID, PDAID, PLUID, PLUOuterSizeID, GapCheckDate, StkAtTimeOfCheck, MinStock, StockAdjustment, UnitsInStock}:
        /// records the gap check of a product on file and keeps the minimum stock it gave for the site.
        /// </summary>
        private DataTable GapCheckAdd(Request r)
        {
            var result = Result("GapCheckID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);
            string id = this.NextNumber("GapChecks", "GapCheckID");
            this.Insert("GapChecks", ("GapCheckID", id), ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("UserID", r.UserID), ("PLUID", pluid),
                ("PLUOuterSizeID", r["PLUOuterSizeID"]), ("GapCheckDate", r["GapCheckDate"]), ("StockOnShelf", r["StkAtTimeOfCheck"]),
                ("MinStock", r["MinStock"]), ("StockAdjustment", r["StockAdjustment"]), ("UnitsInStock", r["UnitsInStock"]));
            if (this.Update("PLUStockLevels", new[] { ("SiteID", r["SiteID"]), ("PLUID", pluid) }, ("MinStockLevel", r["MinStock"])) == 0)
                this.Insert("PLUStockLevels", ("SiteID", r["SiteID"]), ("PLUID", pluid), ("MinStockLevel", r["MinStock"]), ("IgnoreInRecOrders", "False"));
            AddRow(result, id);
            return result;
        }

        /// <summary>PDAGRPDEPTLIST {}: the product groups with their departments.</summary>
        private DataTable GroupDepartmentList(Request r)
        {
            return Result(this.Table("Groups").Rows.Cast<DataRow>(), "DeptID", "DeptName", "GroupID", "GroupName");
        }

        /// <summary>PDAVATSCALES {}: the VAT rates.</summary>
        private DataTable VATScaleList(Request r)
        {
            return Result(this.Table("VATScales").Rows.Cast<DataRow>(), "VATScaleEntryID", "Description", "Percentage");
        }

        /// <summary>PDALBLTYPES {}: the shelf-edge label formats.</summary>
        private DataTable LabelTypeList(Request r)
        {
            return Result(this.Table("LabelTypes").Rows.Cast<DataRow>(), "LabelTypeID", "Description", "LabelsOnPage");
        }
    }
}
