// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Stock: stock-take sheets and their counts, the end-of-day date, stock adjustments, wastage.</summary>
    public partial class Server
    {

        private static string Count(string value) => Number(value).ToString("0.##", CultureInfo.InvariantCulture);

        private string UserFullName(string userName)
        {
            var user = this.SelectOne("Users", ("UserName", userName));
            return user == null ? userName : (Text(user["FirstName"]) + " " + Text(user["LastName"])).Trim();
        }

        private DataRow OpenSheet(string siteID, string sheetID) =>
            this.Select("StockSheets", ("SiteID", siteID), ("StocktakeSheetID", sheetID)).FirstOrDefault(s => Flag(s["IsAuthorised"]) == "False");

        /// <summary>PDASTKSHTLIST {SiteID}: the site's open stock sheets, the newest first, a row for each group a sheet counts
        /// (GroupID ALL: every group).</summary>
        private DataTable StockSheetList(Request r)
        {
            var result = Result("StocktakeSheetID", "StocktakeSheetDate", "LocationID", "Note", "TotalLines", "GroupID", "GroupName");
            var sheets = this.Select("StockSheets", ("SiteID", r["SiteID"])).Where(s => Flag(s["IsAuthorised"]) == "False")
                .OrderByDescending(s => Text(s["StocktakeSheetID"]));
            foreach (var sheet in sheets)
            {
                string id = Text(sheet["StocktakeSheetID"]);
                int lines = this.Select("StockSheetLines", ("StocktakeSheetID", id)).Count;
                foreach (var g in this.Select("StockSheetGroups", ("StocktakeSheetID", id)))
                {
                    var group = this.SelectOne("Groups", ("GroupID", Text(g["GroupID"])));
                    AddRow(result, id, sheet["StocktakeSheetDate"], sheet["LocationID"], sheet["Note"], lines, g["GroupID"],
                        group == null ? "ALL GROUPS" : group["GroupName"]);
                }
            }
            return result;
        }

        /// <summary>PDASTKSHTLINES {SiteID, StocktakeSheetID, PDAID}: the sheet's counts, of that handheld or of all (PDAID ALL).</summary>
        private DataTable StockSheetLines(Request r)
        {
            var result = Result("StocktakeSheetID", "RecordID", "PDAID", "PLUID", "PLUBarcode", "Description", "BinLocationID", "PLUOuterSizeID",
                "Outers", "Units", "UserID", "UserName");
            var lines = this.Select("StockSheetLines", ("SiteID", r["SiteID"]), ("StocktakeSheetID", r["StocktakeSheetID"]))
                .Where(l => Same(r["PDAID"], "ALL") || Same(l["PDAID"], r["PDAID"]));
            foreach (var line in lines)
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                AddRow(result, line["StocktakeSheetID"], line["RecordID"], line["PDAID"], line["PLUID"], line["PLUBarcode"], plu == null ? "" : plu["Description"],
                    line["BinLocationID"], line["PLUOuterSizeID"], line["Outers"], line["Units"], line["UserID"], this.UserFullName(Text(line["UserID"])));
            }
            return result;
        }

        /// <summary>PDASTKSHTPLU {SiteID, StocktakeSheetID, PLUID}: the product a code names, its group and department, and its count on the
        /// sheet so far (RecordID 0: not counted yet); no row when it is not on file.</summary>
        private DataTable StockSheetPLU(Request r)
        {
            var result = Result("RecordID", "PDAID", "PLUID", "PLUBarcode", "Description", "BinLocationID", "PLUOuterSizeID", "Units", "Outers",
                "UserID", "UserName", "DepartmentID", "DepartmentDescription", "GroupID", "GroupDescription", "PLUTypeID", "InsertDate",
                "IncludeInStocktake", "Price", "RRP", "OuterCost");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);
            var group = this.SelectOne("Groups", ("GroupID", Text(plu["GroupID"])));
            var line = this.SelectOne("StockSheetLines", ("SiteID", r["SiteID"]), ("StocktakeSheetID", r["StocktakeSheetID"]), ("PLUID", pluid));
            AddRow(result, line == null ? "0" : line["RecordID"], line == null ? "" : line["PDAID"], pluid, pluid, plu["Description"],
                line == null ? "BLOC1" : line["BinLocationID"], plu["PLUOuterSizeID"], line == null ? "0" : line["Units"], line == null ? "0" : line["Outers"],
                line == null ? "" : line["UserID"], line == null ? "" : this.UserFullName(Text(line["UserID"])),
                group == null ? "" : group["DeptID"], group == null ? "" : group["DeptName"], plu["GroupID"], group == null ? "" : group["GroupName"],
                "", line == null ? "" : line["InsertDate"], Text(plu["IncludeInStocktake"]).Length == 0 ? "0" : plu["IncludeInStocktake"],
                plu["Price"], plu["RRP"], Number(plu["Cost"]) * Math.Max(1, Number(plu["UnitsInOuter"])));
            return result;
        }

        /// <summary>PDASTKSHTADD {SiteID, PDAID, UserID, Note, Groups}: opens a stock sheet counting the groups (codes comma separated, ALL for
        /// every group). Reply: the new sheet.</summary>
        private DataTable StockSheetAdd(Request r)
        {
            var result = Result("StocktakeSheetID", "StocktakeSheetDate", "LocationID", "Note", "TotalLines");
            int last = this.Table("StockSheets").Rows.Cast<DataRow>()
                .Select(s => int.TryParse(Text(s["StocktakeSheetID"]).Substring(3), out int n) ? n : 0).DefaultIfEmpty(0).Max();
            string id = "STK" + (last + 1).ToString("0000000", CultureInfo.InvariantCulture);
            string date = Now();
            this.Insert("StockSheets", ("StocktakeSheetID", id), ("SiteID", r["SiteID"]), ("LocationID", "LOC1"), ("StocktakeSheetDate", date),
                ("Note", r["Note"].Trim()), ("PDAID", r["PDAID"]), ("UserID", r["UserID"]), ("IsAuthorised", "False"));
            foreach (var code in r["Groups"].Split(',').Select(g => g.Trim()).Where(g => g.Length > 0))
                this.Insert("StockSheetGroups", ("StocktakeSheetID", id), ("GroupID", code));
            AddRow(result, id, date, "LOC1", r["Note"].Trim(), 0);
            return result;
        }

        /// <summary>PDASTKSHTUPD {SiteID, StocktakeSheetID, RecordID, PDAID, UserID, PLUID, PLUBarcode, PLUOuterSizeID, BinLocationID, Outers, Units, RRP}:
        /// RecordID 0 adds a count of the product to the open sheet, another replaces that count. Reply: StocktakeSheetID, RecordID; no row when
        /// the sheet is not open, the product not on file or the count not found.</summary>
        private DataTable StockSheetUpdate(Request r)
        {
            var result = Result("StocktakeSheetID", "RecordID");
            var plu = this.FindPLU(r["PLUID"]);
            if (this.OpenSheet(r["SiteID"], r["StocktakeSheetID"]) == null || plu == null)
                return result;
            string recordID = r["RecordID"].Trim();
            var values = new[] { ("PDAID", r["PDAID"]), ("UserID", r["UserID"]), ("PLUID", Text(plu["PLUID"])), ("PLUBarcode", r["PLUBarcode"]),
                ("PLUOuterSizeID", r["PLUOuterSizeID"]), ("BinLocationID", r["BinLocationID"]), ("Outers", Count(r["Outers"])),
                ("Units", Count(r["Units"])), ("RRP", r["RRP"]), ("UpdateDate", Now()) };
            if (recordID.Length == 0 || recordID == "0")
            {
                recordID = this.NextNumber("StockSheetLines", "RecordID");
                this.Insert("StockSheetLines", values.Concat(new[] { ("RecordID", recordID), ("StocktakeSheetID", r["StocktakeSheetID"]),
                    ("SiteID", r["SiteID"]), ("InsertDate", Now()) }).ToArray());
            }
            else if (this.Update("StockSheetLines", new[] { ("StocktakeSheetID", r["StocktakeSheetID"]), ("RecordID", recordID) }, values) == 0)
                return result;
            AddRow(result, r["StocktakeSheetID"], recordID);
            return result;
        }

        /// <summary>PDAZREADGET {SiteID}: when the site's last end of day (Z read) ran; no row when it never did.</summary>
        private DataTable ZReadGet(Request r)
        {
            var result = Result("ZReadDate");
            var last = this.Select("ZReads", ("SiteID", r["SiteID"])).OrderByDescending(z => Date(z["ZReadDate"])).FirstOrDefault();
            if (last != null)
                AddRow(result, last["ZReadDate"]);
            return result;
        }

        /// <summary>PDASTKADJREASONS {}: the reasons a stock adjustment can have.</summary>
        private DataTable StockAdjustmentReasons(Request r)
        {
            return Result(this.Table("StockAdjustmentReasons").Rows.Cast<DataRow>(), "ReasonName", "RequestsQuantity");
        }

        /// <summary>PDASTKADJGET {SiteID}: the site's stock adjustments of today, the latest first (ReturnDate: when, the name the handheld reads).</summary>
        private DataTable StockAdjustmentGet(Request r)
        {
            var result = Result("ReturnDate", "PLUID", "PLUBarcode", "Description", "LocationID", "BinLocationID", "SiteID", "UserName", "PLOFCode",
                "AdjustUnits", "AdjustReason");
            var adjustments = this.Select("StockAdjustments", ("SiteID", r["SiteID"])).Where(a => Date(a["AdjustDate"]).Date == DateTime.Today)
                .OrderByDescending(a => Date(a["AdjustDate"]));
            foreach (var a in adjustments)
            {
                var plu = this.FindPLU(Text(a["PLUID"]));
                AddRow(result, a["AdjustDate"], a["PLUID"], a["PLUBarcode"], plu == null ? "" : plu["Description"], a["LocationID"], a["BinLocationID"],
                    a["SiteID"], a["UserName"], plu == null ? "" : plu["PLOFCode"], a["AdjustUnits"], a["AdjustReason"]);
            }
            return result;
        }

        /// <summary>PDASTKADJADD {SiteID, PDAID, PLUID, PLUBarcode, LocationID, BinLocationID, AdjustUnits, AdjustReason, MinStockLevel, UserName}:
        /// adds AdjustUnits to the product's stock (recorded with the reason) and sets its minimum stock. Reply: AdjustmentID ("" when only the
        /// minimum changed), PLUID; no row when the product is not on file.</summary>
        private DataTable StockAdjustmentAdd(Request r)
        {
            var result = Result("AdjustmentID", "PLUID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            decimal units = Number(r["AdjustUnits"]);
            plu["UnitsInStock"] = Count(Text(Number(plu["UnitsInStock"]) + units));
            if (r.Has("MinStockLevel"))
                plu["MinStockLevel"] = Count(r["MinStockLevel"]);
            string id = "";
            if (units != 0m)
            {
                id = this.NextNumber("StockAdjustments", "AdjustmentID");
                this.Insert("StockAdjustments", ("AdjustmentID", id), ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("PLUID", Text(plu["PLUID"])),
                    ("PLUBarcode", r["PLUBarcode"]), ("LocationID", r["LocationID"]), ("BinLocationID", r["BinLocationID"]), ("AdjustUnits", Count(r["AdjustUnits"])),
                    ("AdjustReason", r["AdjustReason"]), ("MinStockLevel", Count(r["MinStockLevel"])), ("UserName", r["UserName"]), ("AdjustDate", Now()));
            }
            AddRow(result, id, plu["PLUID"]);
            return result;
        }

        /// <summary>PDAWSTREASONS {}: the reasons wastage can have.</summary>
        private DataTable WastageReasons(Request r)
        {
            return Result(this.Table("WastageReasons").Rows.Cast<DataRow>(), "ReasonName", "RequestsQuantity");
        }

        /// <summary>PDAWSTGET {SiteID}: the site's wastage of today, the latest first.</summary>
        private DataTable WastageGet(Request r)
        {
            var result = Result("SiteID", "LocationID", "BinLocationID", "PLUID", "PLUBarcode", "Description", "WastageDateTime", "WastageUnits",
                "WastageReason", "UserName");
            var wastage = this.Select("Wastage", ("SiteID", r["SiteID"])).Where(w => Date(w["WastageDate"]).Date == DateTime.Today)
                .OrderByDescending(w => Date(w["WastageDate"]));
            foreach (var w in wastage)
            {
                var plu = this.FindPLU(Text(w["PLUID"]));
                AddRow(result, w["SiteID"], w["LocationID"], w["BinLocationID"], w["PLUID"], w["PLUBarcode"], plu == null ? "" : plu["Description"],
                    w["WastageDate"], w["WastageUnits"], w["WastageReason"], w["UserName"]);
            }
            return result;
        }

        /// <summary>PDAWSTADD {SiteID, PDAID, PLUID, PLUBarcode, LocationID, BinLocationID, WastageUnits, WastageReason, LabelBarcode, UserName}:
        /// records the wasted units of the product the code names (a price-embedded code: its product) and takes them off its stock.
        /// Reply: the WastageID; no row when the product is not on file.</summary>
        private DataTable WastageAdd(Request r)
        {
            var result = Result("WastageID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            decimal units = Number(r["WastageUnits"]);
            plu["UnitsInStock"] = Count(Text(Number(plu["UnitsInStock"]) - units));
            string id = this.NextNumber("Wastage", "WastageID");
            this.Insert("Wastage", ("WastageID", id), ("SiteID", r["SiteID"]), ("PDAID", r["PDAID"]), ("PLUID", Text(plu["PLUID"])),
                ("PLUBarcode", r["PLUBarcode"]), ("LocationID", r["LocationID"]), ("BinLocationID", r["BinLocationID"]), ("WastageUnits", Count(r["WastageUnits"])),
                ("WastageReason", r["WastageReason"]), ("LabelBarcode", r["LabelBarcode"]), ("UserName", r["UserName"]), ("WastageDate", Now()));
            AddRow(result, id);
            return result;
        }

        /// <summary>PDANONPLUPRICE {SiteID, Barcode}: the price a price-embedded barcode carries (digits 8 to 12, in cents); no row for other codes.</summary>
        private DataTable NonPLUBarcodePrice(Request r)
        {
            var result = Result("Price");
            string code = r["Barcode"].Trim();
            if (IsPriceEmbedded(code))
                AddRow(result, Number(code.Substring(7, 5)) / 100m);
            return result;
        }
    }
}
