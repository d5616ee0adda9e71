// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Products: look-ups by code, extra figures, main-code stock, shelf-edge labels, new products.</summary>
    public partial class Server
    {
        /// <summary>
        /// The product a scanned or keyed code names: its PLUID (padded to 13 digits), another barcode of it, the PLOF code
        /// of it alone (the handheld pads it too), or, for a 13-digit code starting with 2, the price-embedded product whose
        /// PLUID is the code's first 7 digits and zeros.
        /// </summary>
        public DataRow FindPLU(string code)
        {
            code = (code ?? "").Trim();
            if (code.Length == 0)
                return null;
            var plu = this.SelectOne("PLUs", ("PLUID", code.PadLeft(13, '0')));
            if (plu != null)
                return plu;
            var barcode = this.SelectOne("Barcodes", ("Barcode", code));
            if (barcode != null)
                return this.SelectOne("PLUs", ("PLUID", Text(barcode["PLUID"])));
            var byPLOF = this.Table("PLUs").Rows.Cast<DataRow>()
                .Where(p => Text(p["PLOFCode"]).Length > 0 && Text(p["PLOFCode"]).PadLeft(13, '0') == code.PadLeft(13, '0')).ToList();
            if (byPLOF.Count == 1)
                return byPLOF[0];
            return IsPriceEmbedded(code) ? this.SelectOne("PLUs", ("PLUID", code.Substring(0, 7) + "000000")) : null;
        }

        private static bool IsPriceEmbedded(string code) => code.Length == 13 && code.StartsWith("2") && code.All(char.IsDigit);

        /// <summary>PDAPLUGET {SiteID, SupplierID, PLUID}: the product's prices, stock and details; no row when not on file.</summary>
        private DataTable PLUGet(Request r)
        {
            var result = Result("PLUID", "Description", "DepartmentDescription", "ItemDesc", "Price", "Cost", "UnitsInStock", "VATPercentage",
                "SupplierID", "LastSold", "UnitsInOuter", "RRP", "LabelTypeID", "PLOFCode", "MainCode", "PLUOuterSizeID", "IsActiveProduct",
                "MinStockLevel", "MainCodeUnitsInStock", "IsNonPLUBarcode");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            var group = this.SelectOne("Groups", ("GroupID", Text(plu["GroupID"])));
            string mainCode = Text(plu["MainCode"]);
            AddRow(result, plu["PLUID"], plu["Description"], group == null ? "" : group["GroupName"], plu["ItemDesc"], plu["Price"], plu["Cost"],
                plu["UnitsInStock"], plu["VATPercentage"], plu["SupplierID"], plu["LastSold"], plu["UnitsInOuter"], plu["RRP"], plu["LabelTypeID"],
                plu["PLOFCode"], mainCode, plu["PLUOuterSizeID"], Flag(plu["IsActive"]), plu["MinStockLevel"],
                mainCode.Length > 0 ? this.MainCodeStock(mainCode) : 0m, Flag(IsPriceEmbedded(r["PLUID"].Trim())));
            return result;
        }

        /// <summary>PDAPLUMATCH {SiteID, PLUID}: every product the code could name, and how it matched (PLU, Barcode, PLOF Code).</summary>
        private DataTable PLUMatch(Request r)
        {
            var result = Result("PLUID", "Description", "MatchType");
            string code = r["PLUID"].Trim();
            var matches = new List<(DataRow Plu, string How)>();
            var byPLU = this.SelectOne("PLUs", ("PLUID", code.PadLeft(13, '0')));
            if (byPLU != null)
                matches.Add((byPLU, "PLU"));
            foreach (var barcode in this.Select("Barcodes", ("Barcode", code)))
                matches.Add((this.SelectOne("PLUs", ("PLUID", Text(barcode["PLUID"]))), "Barcode"));
            foreach (var plu in this.Select("PLUs", ("PLOFCode", code)))
                matches.Add((plu, "PLOF Code"));
            foreach (var m in matches.Where(m => m.Plu != null).GroupBy(m => Text(m.Plu["PLUID"])).Select(g => g.First()))
                AddRow(result, m.Plu["PLUID"], m.Plu["Description"], m.How);
            return result;
        }

        /// <summary>PDAPLUEXTGET {SiteID, PLUID}: the product's ordering and sales figures of the last four weeks.</summary>
        private DataTable PLUExtraGet(Request r)
        {
            var plu = this.FindPLU(r["PLUID"]);
            var result = Result("PLUID", "Description", "Price", "IsActiveProduct", "UnitsOnOrder", "Wk1Sales", "Wk2Sales", "Wk3Sales", "Wk4Sales", "LastOrderDate");
            if (plu != null)
                AddRow(result, plu["PLUID"], plu["Description"], plu["Price"], Flag(plu["IsActive"]), plu["UnitsOnOrder"],
                    plu["Wk1Sales"], plu["Wk2Sales"], plu["Wk3Sales"], plu["Wk4Sales"], plu["LastOrderDate"]);
            return result;
        }

        /// <summary>The stock of a main code: the main product's and every product's that has it as main code.</summary>
        private decimal MainCodeStock(string mainCode)
        {
            return this.Table("PLUs").Rows.Cast<DataRow>()
                .Where(p => Same(p["PLUID"], mainCode) || Same(p["MainCode"], mainCode))
                .Sum(p => Number(p["UnitsInStock"]));
        }

        /// <summary>PDAMAINSTKGET {SiteID, MainCode, SupplierID}: the stock of the main code.</summary>
        private DataTable MainCodeStockGet(Request r)
        {
            var result = Result("UnitsInStock");
            AddRow(result, this.MainCodeStock(r["MainCode"]));
            return result;
        }

        /// <summary>PDAPLULBL {SiteID, PDAID, PLUID}: records a shelf-edge label request for the product.</summary>
        private DataTable PLULabel(Request r)
        {
            var result = Result("PLUID");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            this.Insert("LabelRequests", ("PDAID", r["PDAID"]), ("PLUID", Text(plu["PLUID"])), ("LabelTypeID", Text(plu["LabelTypeID"])),
                ("RequestDate", Now()));
            AddRow(result, plu["PLUID"]);
            return result;
        }

        /// <summary>PDAPLUADD {PLUID, Description, GroupID, SupplierID, Price, Cost, ...}: sets up a new product (a PLUID already on file is refused).</summary>
        private DataTable PLUAdd(Request r)
        {
            var result = Result("PLUID");
            string pluid = r["PLUID"].Trim().PadLeft(13, '0');
            if (this.SelectOne("PLUs", ("PLUID", pluid)) != null)
                return result;
            var vat = this.SelectOne("VATScales", ("VATScaleEntryID", r["VATScaleEntryID"]));
            this.Insert("PLUs", ("PLUID", pluid), ("Description", r["Description"]), ("ItemDesc", r["ItemDesc"]), ("GroupID", r["GroupID"]),
                ("SupplierID", r["SupplierID"]), ("Price", r["Price"]), ("Cost", r["Cost"]), ("UnitsInStock", "0"),
                ("VATScaleEntryID", r["VATScaleEntryID"]), ("VATPercentage", vat == null ? "0" : Text(vat["Percentage"])),
                ("UnitsInOuter", r["UnitsInOuter"]), ("PLUOuterSizeID", r["PLUOuterSizeID"]), ("RRP", r["RRP"]), ("LabelTypeID", r["LabelTypeID"]),
                ("PLOFCode", r["PLOFCode"]), ("MainCode", r["MainCode"]), ("IsActive", "True"), ("MinStockLevel", r["MinStockLevel"]),
                ("IncludeInStocktake", r["IncludeInStocktake"]), ("UnitsOnOrder", "0"),
                ("Wk1Sales", "0"), ("Wk2Sales", "0"), ("Wk3Sales", "0"), ("Wk4Sales", "0"));
            if (r["SupplierID"].Length > 0)
                this.Insert("SupplierPLUs", ("SupplierID", r["SupplierID"]), ("PLUID", pluid), ("PLUOuterSizeID", r["PLUOuterSizeID"]),
                    ("PackCost", Text(Number(r["Cost"]) * Math.Max(1, Number(r["UnitsInOuter"])))));
            AddRow(result, pluid);
            return result;
        }

        /// <summary>PDASUPPLIST {SupplierLookupID, SupplierType}: suppliers whose ID is the look-up or whose ID or name starts with it
        /// ("" for all), of that type (W, C, L; "A" for any).</summary>
        private DataTable SupplierList(Request r)
        {
            string lookup = r["SupplierLookupID"].Trim();
            string type = r["SupplierType"].Trim();
            var suppliers = this.Table("Suppliers").Rows.Cast<DataRow>()
                .Where(s => type.Length == 0 || type.Equals("A", StringComparison.OrdinalIgnoreCase) || Same(s["SupplierType"], type))
                .ToList();
            var exact = suppliers.Where(s => Same(s["SupplierID"], lookup)).ToList();
            if (exact.Count == 0)
                exact = suppliers.Where(s => Text(s["SupplierID"]).StartsWith(lookup, StringComparison.OrdinalIgnoreCase)
                    || Text(s["Name"]).StartsWith(lookup, StringComparison.OrdinalIgnoreCase)).ToList();
            return Result(exact, "SupplierID", "Name");
        }

        /// <summary>PDAPACKSIZES {}: the outer sizes products can come in.</summary>
        private DataTable PackSizes(Request r)
        {
            return Result(this.Table("PackSizes").Rows.Cast<DataRow>(), "PLUOuterSizeID", "Description", "UnitsInOuter");
        }

        /// <summary>PDASUPPPLU {SiteID, PLUID, SupplierID}: the supplier's pack of the product; no row when the supplier doesn't supply it.</summary>
        private DataTable SupplierPLU(Request r)
        {
            var plu = this.FindPLU(r["PLUID"]);
            var result = Result("SupplierID", "PLUID", "PLUOuterSizeID", "PackCost");
            if (plu == null)
                return result;
            return Result(this.Select("SupplierPLUs", ("SupplierID", r["SupplierID"]), ("PLUID", Text(plu["PLUID"]))), "SupplierID", "PLUID", "PLUOuterSizeID", "PackCost");
        }
    }
}
