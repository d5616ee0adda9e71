// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>Returns of products to a supplier: the open returns of a site, their lines, and the lines the handheld saves.</summary>
    public partial class Server
    {
        /// <summary>The columns of a return line as the handheld reads them (ReturnLine's DataRow constructor).</summary>
        private static readonly string[] ReturnLineColumns =
        {
            "ReturnID", "RecordID", "PLUID", "PLUBarcode", "PLUDescription", "LocationID", "BinLocationID", "LocationDescription",
            "BinLocationDescription", "PLUOuterSizeID", "PLUOuterSizeDescription", "Units", "Outers", "UnitsInOuter"
        };

        private void AddReturnLine(DataTable result, DataRow line)
        {
            var plu = this.SelectOne("PLUs", ("PLUID", Text(line["PLUID"])));
            var pack = this.SelectOne("PackSizes", ("PLUOuterSizeID", Text(line["PLUOuterSizeID"])));
            AddRow(result, line["ReturnID"], line["RecordID"], line["PLUID"], line["PLUID"], plu == null ? "" : plu["Description"], "", "", "", "",
                line["PLUOuterSizeID"], pack == null ? "" : pack["Description"], line["Units"], line["Outers"], line["UnitsInOuter"]);
        }

        /// <summary>PDARTNLIST {SiteID}: the site's open returns, with their supplier's name and how many lines and outers they hold.</summary>
        private DataTable ReturnList(Request r)
        {
            var result = Result("ReturnID", "ReturnDate", "SupplierID", "Name", "ReturnRef", "Note", "TotalOuters", "TotalLines");
            foreach (var ret in this.Select("Returns", ("SiteID", r["SiteID"]), ("Status", "O")))
            {
                var supplier = this.SelectOne("Suppliers", ("SupplierID", Text(ret["SupplierID"])));
                var lines = this.Select("ReturnLines", ("ReturnID", Text(ret["ReturnID"])));
                AddRow(result, ret["ReturnID"], ret["ReturnDate"], ret["SupplierID"], supplier == null ? "" : supplier["Name"], ret["ReturnRef"], ret["Note"],
                    Quantity(Math.Truncate(lines.Sum(l => Number(l["Outers"])))), lines.Count);
            }
            return result;
        }

        /// <summary>PDARTNLINES {SiteID, ReturnID}: the lines of the return (none for a return not yet on file).</summary>
        private DataTable ReturnLines(Request r)
        {
            var result = Result(ReturnLineColumns);
            if (this.SelectOne("Returns", ("ReturnID", r["ReturnID"]), ("SiteID", r["SiteID"])) == null)
                return result;
            foreach (var line in this.Select("ReturnLines", ("ReturnID", r["ReturnID"])))
                this.AddReturnLine(result, line);
            return result;
        }

        /// <summary>
        /// PDARTNPLUGET {SiteID, ReturnID, SupplierID, PLUID}: the product's line on the return (its record and quantities), or,
        /// when it is not on the return yet, no record and the supplier's pack and pack cost; no row when the product is not on file.
        /// </summary>
        private DataTable ReturnPLUGet(Request r)
        {
            var result = Result("ReturnRecordID", "Description", "ReturnPackSize", "ReturnOuters", "ReturnUnits", "ReturnCost");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);
            var line = this.SelectOne("ReturnLines", ("ReturnID", r["ReturnID"]), ("PLUID", pluid));
            if (line != null)
            {
                AddRow(result, line["RecordID"], plu["Description"], line["PLUOuterSizeID"], line["Outers"], line["Units"], line["Cost"]);
                return result;
            }
            var pack = this.SelectOne("SupplierPLUs", ("SupplierID", r["SupplierID"]), ("PLUID", pluid));
            AddRow(result, "", plu["Description"], pack == null ? plu["PLUOuterSizeID"] : pack["PLUOuterSizeID"], "", "",
                pack == null ? Quantity(Number(plu["Cost"]) * Number(plu["UnitsInOuter"])) : pack["PackCost"]);
            return result;
        }

        /// <summary>
        /// PDARTNUPD {SiteID, ReturnID, SupplierID, ReturnRef, Note, Op, RecordID, PLUID, PLUOuterSizeID, Units, Outers, UnitsInOuter, Cost}:
        /// saves one line of a return. A return not yet on file (the handheld's "RTN???????") is created first, open, with the next
        /// ReturnID. Op DELETE removes the line; otherwise the line of that RecordID is updated, or a new line added.
        /// Answers the line as saved (as it was, for a delete) with the ReturnID; no row when the product is not on file
        /// or the return is no longer open.
        /// </summary>
        private DataTable ReturnUpdate(Request r)
        {
            var result = Result(ReturnLineColumns);
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            string pluid = Text(plu["PLUID"]);

            var ret = this.SelectOne("Returns", ("ReturnID", r["ReturnID"]), ("SiteID", r["SiteID"]));
            if (ret == null)
            {
                long next = this.Table("Returns").Rows.Cast<DataRow>()
                    .Select(x => long.TryParse(Text(x["ReturnID"]).Substring(3), out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                ret = this.Insert("Returns", ("ReturnID", "RTN" + next.ToString("0000000", CultureInfo.InvariantCulture)), ("SiteID", r["SiteID"]),
                    ("SupplierID", r["SupplierID"]), ("ReturnRef", r["ReturnRef"].Trim()), ("Note", r["Note"]),
                    ("ReturnDate", Now()), ("Status", "O"),
                    ("UnitID", r.UnitID), ("UserID", r.UserID));
            }
            else if (!Same(ret["Status"], "O"))
                return result;
            string returnID = Text(ret["ReturnID"]);

            var line = this.SelectOne("ReturnLines", ("ReturnID", returnID), ("RecordID", r["RecordID"]));
            if (Same(r["Op"], "DELETE"))
            {
                if (line != null)
                {
                    this.AddReturnLine(result, line);
                    this.Table("ReturnLines").Rows.Remove(line);
                }
                return result;
            }
            if (line == null)
                line = this.Insert("ReturnLines", ("ReturnID", returnID), ("RecordID", this.NextNumber("ReturnLines", "RecordID")));
            line["PLUID"] = pluid;
            line["PLUOuterSizeID"] = r["PLUOuterSizeID"];
            line["Units"] = Quantity(Number(r["Units"]));
            line["Outers"] = Quantity(Number(r["Outers"]));
            line["UnitsInOuter"] = Quantity(Number(r["UnitsInOuter"]));
            line["Cost"] = Quantity(Number(r["Cost"]));
            this.AddReturnLine(result, line);
            return result;
        }
    }
}
