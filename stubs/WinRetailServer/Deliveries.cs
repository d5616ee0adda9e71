// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>
    /// Deliveries from suppliers: started by the first line the handheld saves, lines added, changed and removed, totals,
    /// and authorised (booked in: the products' stock goes up by what was delivered).
    /// Outers are packs of the line's UnitsInOuter; Units are single units; Cost is the cost of one outer.
    /// </summary>
    public partial class Server
    {
        private static string Amount(decimal value, string format = "0.##") => value.ToString(format, CultureInfo.InvariantCulture);

        private DataRow OpenDelivery(Request r) =>
            this.Select("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"])).FirstOrDefault(d => Same(d["Status"], "OPEN"));

        private List<DataRow> DeliveryLines(string deliveryID) =>
            this.Select("DeliveryLines", ("DeliveryID", deliveryID)).OrderBy(l => Number(l["RecordID"])).ToList();

        /// <summary>The units a line brings in: its outers times the units in an outer, and its single units.</summary>
        private static decimal LineUnits(DataRow line) => Number(line["Outers"]) * Number(line["UnitsInOuter"]) + Number(line["Units"]);

        /// <summary>PDADELLIST {SiteID}: the site's open deliveries not made against an order, with their outers and lines.</summary>
        private DataTable DeliveryListNonOrder(Request r)
        {
            var result = Result("DeliveryID", "DeliveryDate", "SupplierID", "Name", "SiteID", "DeliveryRef", "TotalOuters", "TotalLines", "DelOut", "IsCage");
            foreach (var d in this.Select("Deliveries", ("SiteID", r["SiteID"]), ("Status", "OPEN"), ("OrderID", "")))
            {
                var supplier = this.SelectOne("Suppliers", ("SupplierID", Text(d["SupplierID"])));
                var lines = this.DeliveryLines(Text(d["DeliveryID"]));
                AddRow(result, d["DeliveryID"], d["DeliveryDate"], d["SupplierID"], supplier == null ? "" : supplier["Name"], d["SiteID"], d["DeliveryRef"],
                    Amount(lines.Sum(l => Number(l["Outers"])), "0"), lines.Count, "False", "False");
            }
            return result;
        }

        /// <summary>PDADELLINES {SiteID, DeliveryID}: the delivery's lines with their products' details.</summary>
        private DataTable DeliveryLinesGet(Request r)
        {
            var result = Result("DeliveryID", "RecordID", "PLUID", "PLUBarcode", "PLUDescription", "PLOFCode", "Outers", "Units", "FreeOuters", "FreeUnits",
                "Cost", "BinLocationID", "BinLocationDescription", "LocationID", "LocationDescription", "PLUOuterSizeID", "PLUOuterSizeDescription",
                "VATScaleEntryID", "VATPercentage", "UnitsInOuter", "CaseCode", "GroupID", "GroupDescription", "DepartmentID", "DepartmentDescription",
                "OrdOuters", "OrdUnits");
            if (this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"])) == null)
                return result;
            foreach (var line in this.DeliveryLines(r["DeliveryID"]))
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                var group = plu == null ? null : this.SelectOne("Groups", ("GroupID", Text(plu["GroupID"])));
                var size = this.SelectOne("PackSizes", ("PLUOuterSizeID", Text(line["PLUOuterSizeID"])));
                AddRow(result, line["DeliveryID"], line["RecordID"], line["PLUID"], line["PLUID"], plu?["Description"], plu?["PLOFCode"],
                    Amount(Number(line["Outers"]), "0"), Amount(Number(line["Units"])), "0", "0", Amount(Number(line["Cost"]), "0.00"),
                    "BLOC1", "BLOC1", "LOC1", "LOC1", line["PLUOuterSizeID"], size?["Description"], plu?["VATScaleEntryID"], plu?["VATPercentage"],
                    line["UnitsInOuter"], "", group?["GroupID"], group?["GroupName"], group?["DeptID"], group?["DeptName"], "0", "0");
            }
            return result;
        }

        /// <summary>PDADELPLUGET {SiteID, DeliveryID, PLUID}: the delivery's line of the product; no row when it is not on the delivery.</summary>
        private DataTable DeliveryLinePLUGet(Request r)
        {
            var result = Result("DeliveryRecordID", "Description", "DeliveryPackSize", "DeliveryOuters", "DeliveryUnits", "DeliveryCost");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            var line = this.Select("DeliveryLines", ("DeliveryID", r["DeliveryID"]), ("PLUID", Text(plu["PLUID"]))).FirstOrDefault();
            if (line != null && this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"])) != null)
                AddRow(result, line["RecordID"], plu["Description"], line["PLUOuterSizeID"], Amount(Number(line["Outers"]), "0"), Amount(Number(line["Units"])),
                    Amount(Number(line["Cost"]), "0.00"));
            return result;
        }

        /// <summary>
        /// PDADELUPD {SiteID, DeliveryID, SupplierID, DeliveryDate, DeliveryRef, OrderID, Op, RecordID, PLUID, PLUOuterSizeID, UnitsInOuter,
        /// Outers, Units, Cost}: saves one line of an open delivery: Op "DELETE" removes the line RecordID, RecordID 0 adds a line, another
        /// RecordID changes that line. A DeliveryID not on file starts a new delivery (DEL and 7 digits) with the supplier (which must be on file).
        /// Reply: DeliveryID, RecordID; no row when refused (an authorised delivery, a product not on file, a line not on the delivery).
        /// </summary>
        private DataTable DeliveryUpdate(Request r)
        {
            var result = Result("DeliveryID", "RecordID");
            var delivery = this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"]));
            if (delivery != null && !Same(delivery["Status"], "OPEN"))
                return result;
            string recordID = Amount(Number(r["RecordID"]), "0");
            bool delete = Same(r["Op"], "DELETE");
            if (delete)
            {
                if (delivery == null || this.Delete("DeliveryLines", ("DeliveryID", r["DeliveryID"]), ("RecordID", recordID)) == 0)
                    return result;
                AddRow(result, delivery["DeliveryID"], recordID);
                return result;
            }

            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null || (delivery == null && this.SelectOne("Suppliers", ("SupplierID", r["SupplierID"])) == null))
                return result;
            if (recordID != "0" && (delivery == null || this.SelectOne("DeliveryLines", ("DeliveryID", r["DeliveryID"]), ("RecordID", recordID)) == null))
                return result;
            if (delivery == null)
            {
                long last = this.Table("Deliveries").Rows.Cast<DataRow>()
                    .Select(d => long.TryParse(Text(d["DeliveryID"]).Substring(Math.Min(3, Text(d["DeliveryID"]).Length)), out long n) ? n : 0)
                    .DefaultIfEmpty(0).Max();
                delivery = this.Insert("Deliveries", ("DeliveryID", "DEL" + (last + 1).ToString("0000000", CultureInfo.InvariantCulture)),
                    ("SiteID", r["SiteID"]), ("SupplierID", r["SupplierID"].Trim()), ("DeliveryDate", r["DeliveryDate"]), ("DeliveryRef", r["DeliveryRef"]),
                    ("OrderID", r["OrderID"].Trim()), ("Status", "OPEN"), ("UnitID", r.UnitID), ("UserID", r.UserID));
            }
            string deliveryID = Text(delivery["DeliveryID"]);
            var values = new[] { ("PLUID", Text(plu["PLUID"])), ("PLUOuterSizeID", r["PLUOuterSizeID"].Trim()),
                ("UnitsInOuter", Amount(Number(r["UnitsInOuter"]))), ("Outers", Amount(Number(r["Outers"]))), ("Units", Amount(Number(r["Units"]))),
                ("Cost", Amount(Number(r["Cost"]), "0.00")) };
            if (recordID == "0")
            {
                recordID = this.NextNumber("DeliveryLines", "RecordID");
                this.Insert("DeliveryLines", new[] { ("DeliveryID", deliveryID), ("RecordID", recordID) }.Concat(values).ToArray());
            }
            else
            {
                this.Update("DeliveryLines", new[] { ("DeliveryID", deliveryID), ("RecordID", recordID) }, values);
            }
            AddRow(result, deliveryID, recordID);
            return result;
        }

        /// <summary>
        /// PDADELTOTALS {SiteID, DeliveryID}: the delivery's outers, units (outers as units and single units), lines, cost, retail value,
        /// and margin (%) of the retail value without VAT; no row when the delivery is not on file.
        /// </summary>
        private DataTable DeliveryTotals(Request r)
        {
            var result = Result("TotalOuters", "TotalUnits", "TotalLines", "TotalCost", "TotalPrice", "Margin");
            if (this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"])) == null)
                return result;
            decimal outers = 0m, units = 0m, cost = 0m, price = 0m, net = 0m;
            var lines = this.DeliveryLines(r["DeliveryID"]);
            foreach (var line in lines)
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                decimal lineUnits = LineUnits(line);
                decimal uio = Number(line["UnitsInOuter"]);
                outers += Number(line["Outers"]);
                units += lineUnits;
                cost += Number(line["Outers"]) * Number(line["Cost"]) + (uio > 0 ? Number(line["Units"]) * Number(line["Cost"]) / uio : 0m);
                if (plu != null)
                {
                    price += lineUnits * Number(plu["Price"]);
                    net += lineUnits * Number(plu["Price"]) * 100m / (100m + Number(plu["VATPercentage"]));
                }
            }
            AddRow(result, Amount(outers, "0"), Amount(units), lines.Count, Amount(cost, "0.00"), Amount(price, "0.00"),
                Amount(net > 0 ? (net - cost) / net * 100m : 0m, "0.00"));
            return result;
        }

        /// <summary>
        /// PDADELAUTH {SiteID, DeliveryID}: books an open delivery in: it becomes AUTHORISED and each line's product gains the line's units
        /// in stock. Reply: DeliveryID; no row when the delivery is not open.
        /// </summary>
        private DataTable DeliveryAuthorise(Request r)
        {
            var result = Result("DeliveryID");
            var delivery = this.OpenDelivery(r);
            if (delivery == null)
                return result;
            foreach (var line in this.DeliveryLines(Text(delivery["DeliveryID"])))
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                if (plu != null)
                    plu["UnitsInStock"] = Amount(Number(plu["UnitsInStock"]) + LineUnits(line));
            }
            delivery["Status"] = "AUTHORISED";
            delivery["AuthorisedDate"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            AddRow(result, delivery["DeliveryID"]);
            return result;
        }
    }
}
