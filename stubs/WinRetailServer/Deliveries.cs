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
    /// and authorised (booked in: the products' stock goes up by what was delivered). A delivery against an authorised order
    /// (Deliveries.OrderID) is compared with the order's lines; authorising it marks the order DELIVERED.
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

        private static readonly string[] DeliveryLineColumns = { "DeliveryID", "RecordID", "PLUID", "PLUBarcode", "PLUDescription", "PLOFCode",
            "Outers", "Units", "FreeOuters", "FreeUnits", "Cost", "BinLocationID", "BinLocationDescription", "LocationID", "LocationDescription",
            "PLUOuterSizeID", "PLUOuterSizeDescription", "VATScaleEntryID", "VATPercentage", "UnitsInOuter", "CaseCode", "GroupID", "GroupDescription",
            "DepartmentID", "DepartmentDescription", "OrdOuters", "OrdUnits" };

        /// <summary>The order line of the product on the delivery's order; null when the delivery is not against an order or the product is not on it.</summary>
        private DataRow OrderLineOf(DataRow delivery, object pluID) =>
            this.SelectOne("OrderLines", ("OrderID", Text(delivery["OrderID"])), ("PLUID", Text(pluID)));

        /// <summary>
        /// Adds a reply row of <see cref="DeliveryLineColumns"/> (then the extra values): the delivery's line, or the order line when the
        /// product was not delivered (line null), with the ordered outers and units of the order line (0 when there is none).
        /// </summary>
        private void AddDeliveryLineRow(DataTable result, object deliveryID, DataRow line, DataRow orderLine, params object[] extra)
        {
            var source = line ?? orderLine;
            var plu = this.FindPLU(Text(source["PLUID"]));
            var group = plu == null ? null : this.SelectOne("Groups", ("GroupID", Text(plu["GroupID"])));
            var size = this.SelectOne("PackSizes", ("PLUOuterSizeID", Text(source["PLUOuterSizeID"])));
            AddRow(result, new object[] { deliveryID, line == null ? "0" : line["RecordID"], source["PLUID"], source["PLUID"],
                plu?["Description"], plu?["PLOFCode"], Amount(Number(source["Outers"]), "0"), Amount(Number(source["Units"])), "0", "0",
                Amount(Number(source["Cost"]), "0.00"), "BLOC1", "BLOC1", "LOC1", "LOC1", source["PLUOuterSizeID"], size?["Description"],
                plu?["VATScaleEntryID"], plu?["VATPercentage"], source["UnitsInOuter"], "", group?["GroupID"], group?["GroupName"], group?["DeptID"],
                group?["DeptName"], Amount(Number(orderLine?["Outers"]), "0"), Amount(Number(orderLine?["Units"])) }.Concat(extra).ToArray());
        }

        /// <summary>PDADELLINES {SiteID, DeliveryID}: the delivery's lines with their products' details (and what its order asked for).</summary>
        private DataTable DeliveryLinesGet(Request r)
        {
            var result = Result(DeliveryLineColumns);
            var delivery = this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"]));
            if (delivery == null)
                return result;
            foreach (var line in this.DeliveryLines(r["DeliveryID"]))
                this.AddDeliveryLineRow(result, delivery["DeliveryID"], line, this.OrderLineOf(delivery, line["PLUID"]));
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
        /// PDADELAUTH {SiteID, DeliveryID}: books an open delivery in: it becomes AUTHORISED, each line's product gains the line's units
        /// in stock, and the order it was made against becomes DELIVERED. Reply: DeliveryID; no row when the delivery is not open.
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
            this.Update("Orders", new[] { ("OrderID", Text(delivery["OrderID"])), ("SiteID", r["SiteID"]) }, ("Status", "DELIVERED"));
            delivery["Status"] = "AUTHORISED";
            delivery["AuthorisedDate"] = Now();
            AddRow(result, delivery["DeliveryID"]);
            return result;
        }

        /// <summary>The site's authorised orders (awaiting their delivery) with suppliers of the type.</summary>
        private IEnumerable<DataRow> OrdersAwaitingDelivery(string siteID, string supplierType) =>
            this.Select("Orders", ("SiteID", siteID), ("Status", OrderAuthorised)).Where(o => Same(this.SupplierType(o["SupplierID"]), supplierType));

        /// <summary>
        /// PDAORDDELLIST {SiteID, SupplierType}: the site's authorised orders with suppliers of the type awaiting delivery, with their outers and
        /// lines, and the open delivery started against each (DeliveryID, DeliveryDate, DeliveryRef; blank when none).
        /// </summary>
        private DataTable OrderListForDelivery(Request r)
        {
            var result = Result("OrderID", "OrderDate", "DueDate", "SupplierID", "Name", "SiteID", "DeliveryID", "DeliveryDate", "DeliveryRef",
                "TotalOuters", "TotalLines");
            foreach (var order in this.OrdersAwaitingDelivery(r["SiteID"], r["SupplierType"]))
            {
                var lines = this.OrderLines(order);
                var supplier = this.SelectOne("Suppliers", ("SupplierID", Text(order["SupplierID"])));
                var delivery = this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("OrderID", Text(order["OrderID"])), ("Status", "OPEN"));
                AddRow(result, order["OrderID"], order["OrderDate"], order["DueDate"], order["SupplierID"], supplier?["Name"], order["SiteID"],
                    delivery?["DeliveryID"], delivery?["DeliveryDate"], delivery?["DeliveryRef"], Whole(lines.Sum(l => Number(l["Outers"]))), lines.Count);
            }
            return result;
        }

        /// <summary>
        /// PDADELORDMATCH {SiteID, DeliveryID, OrderID, MatchType}: the delivery compared with the order, as delivery lines with the ordered
        /// quantities, pack and cost: MatchType O the order's lines not on the delivery (with the ordered quantities), N the delivery's lines
        /// not on the order, D the delivery's lines on the order in another quantity (in units) than ordered.
        /// </summary>
        private DataTable DeliveryOrderMatch(Request r)
        {
            var result = Result(DeliveryLineColumns
                .Concat(new[] { "OrderOuters", "OrderUnits", "OrderPLUOuterSizeID", "OrderCost", "OnOrder", "OnDelivery" }).ToArray());
            var order = this.FindOrder(r);
            if (order == null)
                return result;
            // a delivery not started yet (the handheld's "DEL???????") has no lines
            var lines = this.SelectOne("Deliveries", ("SiteID", r["SiteID"]), ("DeliveryID", r["DeliveryID"])) == null
                ? new List<DataRow>() : this.DeliveryLines(r["DeliveryID"]);
            var orderLines = this.OrderLines(order);
            var pairs = lines.Select(l => (Line: l, OrderLine: orderLines.FirstOrDefault(o => Same(o["PLUID"], l["PLUID"]))))
                .Concat(orderLines.Where(o => !lines.Any(l => Same(l["PLUID"], o["PLUID"]))).Select(o => ((DataRow)null, o)));
            foreach (var (line, orderLine) in pairs)
            {
                bool match = Same(r["MatchType"], "O") ? line == null
                           : Same(r["MatchType"], "N") ? orderLine == null
                           : Same(r["MatchType"], "D") && line != null && orderLine != null && LineUnits(line) != LineUnits(orderLine);
                if (match)
                    this.AddDeliveryLineRow(result, r["DeliveryID"], line, orderLine, Amount(Number(orderLine?["Outers"]), "0"),
                        Amount(Number(orderLine?["Units"])), orderLine?["PLUOuterSizeID"], Amount(Number(orderLine?["Cost"]), "0.00"),
                        orderLine != null, line != null);
            }
            return result;
        }

        /// <summary>
        /// PDAORDDELPLU {SiteID, OrderID, PLUID}: what the order asked for of the product: OrderOuters, OrderUnits, OrderPLUOuterSizeID
        /// and OrderCost (of one outer); no row when the product is not on the order.
        /// </summary>
        private DataTable OrderDeliveryPLU(Request r)
        {
            var result = Result("OrderOuters", "OrderUnits", "OrderPLUOuterSizeID", "OrderCost");
            var order = this.FindOrder(r);
            var plu = this.FindPLU(r["PLUID"]);
            var line = order == null || plu == null ? null : this.OrderLines(order).FirstOrDefault(l => Same(l["PLUID"], plu["PLUID"]));
            if (line != null)
                AddRow(result, Amount(Number(line["Outers"]), "0"), Amount(Number(line["Units"])), line["PLUOuterSizeID"], Amount(Number(line["Cost"]), "0.00"));
            return result;
        }

        /// <summary>PDADELCOUNTS {SiteID}: how many authorised orders the site awaits the delivery of from wholesalers (W), central billing (C) and local suppliers (L).</summary>
        private DataTable DeliveryCounts(Request r)
        {
            var result = Result("WholesalerCount", "CentralBillingCount", "LocalCount");
            AddRow(result, this.OrdersAwaitingDelivery(r["SiteID"], "W").Count(), this.OrdersAwaitingDelivery(r["SiteID"], "C").Count(),
                this.OrdersAwaitingDelivery(r["SiteID"], "L").Count());
            return result;
        }
    }
}
