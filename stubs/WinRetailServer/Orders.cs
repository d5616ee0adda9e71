// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>
    /// Supplier orders: an order (Orders) is OPEN while the handheld adds its lines (OrderLines, Cost per outer),
    /// AUTHORISED once sent to the supplier, DELIVERED when its delivery is in. Outers and units are whole numbers.
    /// </summary>
    public partial class Server
    {
        private const string OrderOpen = "OPEN";
        private const string OrderAuthorised = "AUTHORISED";

        private static string Whole(object value) => Math.Round(Number(value)).ToString("0", CultureInfo.InvariantCulture);

        private DataRow FindOrder(Request r) => this.SelectOne("Orders", ("OrderID", r["OrderID"]), ("SiteID", r["SiteID"]));

        private List<DataRow> OrderLines(DataRow order) => this.Select("OrderLines", ("OrderID", Text(order["OrderID"])));

        private string SupplierType(object supplierID) => Text(this.SelectOne("Suppliers", ("SupplierID", Text(supplierID)))?["SupplierType"]);

        /// <summary>The next order number, ORD and seven digits.</summary>
        private string NextOrderID()
        {
            long max = this.Table("Orders").Rows.Cast<DataRow>()
                .Select(o => long.TryParse(Text(o["OrderID"]).Trim().Replace("ORD", ""), out long n) ? n : 0)
                .DefaultIfEmpty(0).Max();
            return "ORD" + (max + 1).ToString("0000000", CultureInfo.InvariantCulture);
        }

        /// <summary>PDAORDLIST {SiteID, SupplierType}: the site's open orders with suppliers of the type, with their outers and lines.</summary>
        private DataTable OrderList(Request r)
        {
            var result = Result("OrderID", "OrderDate", "DueDate", "SupplierID", "Name", "SiteID", "OrderRef", "TotalOuters", "TotalLines");
            foreach (var order in this.Select("Orders", ("SiteID", r["SiteID"]), ("Status", OrderOpen))
                         .Where(o => Same(this.SupplierType(o["SupplierID"]), r["SupplierType"])))
            {
                var lines = this.OrderLines(order);
                var supplier = this.SelectOne("Suppliers", ("SupplierID", Text(order["SupplierID"])));
                AddRow(result, order["OrderID"], order["OrderDate"], order["DueDate"], order["SupplierID"], supplier?["Name"], order["SiteID"],
                    order["OrderRef"], Whole(lines.Sum(l => Number(l["Outers"]))), lines.Count);
            }
            return result;
        }

        /// <summary>PDAORDLINES {SiteID, OrderID}: the order's lines with their products' details and pack.</summary>
        private DataTable OrderLinesGet(Request r)
        {
            var result = Result("OrderID", "RecordID", "PLUID", "PLUBarcode", "PLUDescription", "PLOFCode", "Outers", "Units", "Cost", "Price",
                "GroupID", "GroupDescription", "DepartmentID", "DepartmentDescription", "PLUOuterSizeID", "PLUOuterSizeDescription", "UnitsInOuter",
                "PLULastWeekSales", "PLULastWeek2Sales", "PLULastWeek3Sales", "PLULastWeek4Sales", "OutersOnOrder");
            var order = this.FindOrder(r);
            if (order == null)
                return result;
            foreach (var line in this.OrderLines(order))
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                var group = plu == null ? null : this.SelectOne("Groups", ("GroupID", Text(plu["GroupID"])));
                var pack = this.SelectOne("PackSizes", ("PLUOuterSizeID", Text(line["PLUOuterSizeID"])));
                decimal unitsInOuter = Math.Max(1, Number(plu?["UnitsInOuter"]));
                AddRow(result, line["OrderID"], line["RecordID"], line["PLUID"], line["PLUID"], plu?["Description"], plu?["PLOFCode"],
                    Whole(line["Outers"]), Whole(line["Units"]), line["Cost"], plu?["Price"],
                    group?["GroupID"], group?["GroupName"], group?["DeptID"], group?["DeptName"], line["PLUOuterSizeID"], pack?["Description"],
                    line["UnitsInOuter"], plu?["Wk1Sales"], plu?["Wk2Sales"], plu?["Wk3Sales"], plu?["Wk4Sales"],
                    Whole(Math.Floor(Number(plu?["UnitsOnOrder"]) / unitsInOuter)));
            }
            return result;
        }

        /// <summary>
        /// PDAORDUPD {SiteID, OrderID, SupplierID, OrderDate, DueDate, OrderRef, Op, RecordID, PLUID, PLUOuterSizeID, UnitsInOuter, Outers, Units, Cost}:
        /// saves one line of an open order: Op DELETE removes line RecordID, RecordID 0 adds the line, else line RecordID is updated.
        /// An OrderID not on file (the handheld's "ORD???????") creates the order for the supplier with the dates and reference sent.
        /// Reply: OrderID, RecordID; no row when refused (order not open, unknown supplier, product or line).
        /// </summary>
        private DataTable OrderUpdate(Request r)
        {
            var result = Result("OrderID", "RecordID");
            bool delete = Same(r["Op"], "DELETE");
            string recordID = Whole(r["RecordID"]);
            var plu = this.FindPLU(r["PLUID"]);
            if (!delete && recordID == "0" && plu == null)
                return result;
            var order = this.FindOrder(r);
            if (order == null)
            {
                if (delete || recordID != "0" || this.SelectOne("Suppliers", ("SupplierID", r["SupplierID"])) == null)
                    return result;
                order = this.Insert("Orders", ("OrderID", this.NextOrderID()), ("SiteID", r["SiteID"]), ("SupplierID", r["SupplierID"].Trim()),
                    ("OrderDate", r["OrderDate"]), ("DueDate", r["DueDate"]), ("OrderRef", r["OrderRef"]), ("Status", OrderOpen),
                    ("UnitID", r.UnitID), ("UserID", r.UserID));
            }
            if (!Same(order["Status"], OrderOpen))
                return result;
            string orderID = Text(order["OrderID"]);

            if (delete)
            {
                if (this.Delete("OrderLines", ("OrderID", orderID), ("RecordID", recordID)) == 0)
                    return result;
                AddRow(result, orderID, recordID);
                return result;
            }

            var values = new[] { ("PLUOuterSizeID", r["PLUOuterSizeID"].Trim()), ("UnitsInOuter", Whole(r["UnitsInOuter"])),
                ("Outers", Whole(r["Outers"])), ("Units", Whole(r["Units"])), ("Cost", r["Cost"].Trim()) };
            if (recordID == "0")
            {
                recordID = Whole(this.OrderLines(order).Select(l => Number(l["RecordID"])).DefaultIfEmpty(0).Max() + 1);
                this.Insert("OrderLines", new[] { ("OrderID", orderID), ("RecordID", recordID), ("PLUID", Text(plu["PLUID"])) }.Concat(values).ToArray());
            }
            else if (this.Update("OrderLines", new[] { ("OrderID", orderID), ("RecordID", recordID) }, values) == 0)
                return result;
            AddRow(result, orderID, recordID);
            return result;
        }

        /// <summary>
        /// PDAORDTOTALS {SiteID, OrderID}: the order's outers, units (outers in units and loose units), lines, cost,
        /// retail value at the products' prices and margin (% of the retail value); no row for an unknown order.
        /// </summary>
        private DataTable OrderTotals(Request r)
        {
            var result = Result("OrderID", "SupplierID", "TotalOuters", "TotalUnits", "TotalLines", "TotalCost", "TotalPrice", "Margin");
            var order = this.FindOrder(r);
            if (order == null)
                return result;
            decimal outers = 0, units = 0, cost = 0, price = 0;
            var lines = this.OrderLines(order);
            foreach (var line in lines)
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                decimal unitsInOuter = Math.Max(1, Number(line["UnitsInOuter"]));
                decimal lineUnits = Number(line["Outers"]) * unitsInOuter + Number(line["Units"]);
                outers += Number(line["Outers"]);
                units += lineUnits;
                cost += Number(line["Outers"]) * Number(line["Cost"]) + Number(line["Units"]) * Number(line["Cost"]) / unitsInOuter;
                price += lineUnits * Number(plu?["Price"]);
            }
            AddRow(result, order["OrderID"], order["SupplierID"], Whole(outers), Whole(units), lines.Count, Math.Round(cost, 2), Math.Round(price, 2),
                price == 0 ? 0m : Math.Round(100 * (price - cost) / price, 2));
            return result;
        }

        /// <summary>PDAORDCOUNTS {SiteID}: how many open orders the site has with wholesalers (W), central billing (C) and local suppliers (L).</summary>
        private DataTable OrderCounts(Request r)
        {
            var types = this.Select("Orders", ("SiteID", r["SiteID"]), ("Status", OrderOpen)).Select(o => this.SupplierType(o["SupplierID"])).ToList();
            var result = Result("WholesalerCount", "CentralBillingCount", "LocalCount");
            AddRow(result, types.Count(t => Same(t, "W")), types.Count(t => Same(t, "C")), types.Count(t => Same(t, "L")));
            return result;
        }

        /// <summary>PDAORDAUTH {SiteID, OrderID}: authorises an open order that has lines; reply its OrderID, no row when refused.</summary>
        private DataTable OrderAuthorise(Request r)
        {
            var result = Result("OrderID");
            var order = this.FindOrder(r);
            if (order == null || !Same(order["Status"], OrderOpen) || this.OrderLines(order).Count == 0)
                return result;
            order["Status"] = OrderAuthorised;
            order["AuthorisedDate"] = Now();
            AddRow(result, order["OrderID"]);
            return result;
        }

        /// <summary>PDAPLUSUPPPACKS {SiteID, PLUID, SupplierID}: the packs the supplier ("" for every supplier) supplies the product in, with their cost.</summary>
        private DataTable PLUSupplierPacks(Request r)
        {
            var result = Result("SupplierID", "PLUID", "PLUOuterSizeID", "Description", "UnitsInOuter", "PackCost");
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            foreach (var sp in this.Select("SupplierPLUs", ("PLUID", Text(plu["PLUID"])))
                         .Where(s => r["SupplierID"].Trim().Length == 0 || Same(s["SupplierID"], r["SupplierID"])))
            {
                var pack = this.SelectOne("PackSizes", ("PLUOuterSizeID", Text(sp["PLUOuterSizeID"])));
                AddRow(result, sp["SupplierID"], sp["PLUID"], sp["PLUOuterSizeID"], pack?["Description"], pack?["UnitsInOuter"] ?? "1", sp["PackCost"]);
            }
            return result;
        }
    }
}
