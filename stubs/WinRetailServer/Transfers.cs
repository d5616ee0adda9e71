// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>
    /// Transfers of stock between sites. A transfer is open (Status 0) while the sending site scans its lines, sent (1)
    /// once the sending site commits it, and received (2) once the receiving site has checked its lines and commits it.
    /// </summary>
    public partial class Server
    {
        private static readonly string[] TransferStatusText = { "Open", "Sent", "Received" };

        private static readonly string[] TransferColumns = { "TransferID", "TransferDate", "Note", "FromSiteID", "FromSiteDescription",
            "ToSiteID", "ToSiteDescription", "Status", "StatusText" };

        private static readonly string[] TransferLineColumns = { "TransferRecordID", "PLUID", "PLUBarcode", "PLUDescription", "PLUOuterSizeID",
            "DefPLUOuterSizeID", "Units", "Outers", "DeliveredUnits", "DeliveredOuters", "UnitsInOuter" };

        private object[] TransferValues(DataRow t)
        {
            var from = this.SelectOne("Sites", ("SiteID", Text(t["FromSiteID"])));
            var to = this.SelectOne("Sites", ("SiteID", Text(t["ToSiteID"])));
            int status = (int)Number(t["Status"]);
            return new object[] { t["TransferID"], t["TransferDate"], t["Note"], t["FromSiteID"], from == null ? "" : from["SiteName"],
                t["ToSiteID"], to == null ? "" : to["SiteName"], status, TransferStatusText[status] };
        }

        // a line of the transfer, or (line null) the product not yet on it
        private object[] TransferLineValues(DataRow line, DataRow plu)
        {
            return new object[] { line == null ? "0" : line["RecordID"], plu["PLUID"], plu["PLUID"], plu["Description"], plu["PLUOuterSizeID"],
                plu["PLUOuterSizeID"], line == null ? "0" : line["Units"], line == null ? "0" : line["Outers"],
                line == null ? "" : line["DeliveredUnits"], line == null ? "" : line["DeliveredOuters"], plu["UnitsInOuter"] };
        }

        /// <summary>PDAXFERSITES {SiteID}: the sites stock can be sent to (every site but this one).</summary>
        private DataTable TransferSites(Request r)
        {
            var result = Result("SiteID", "Description");
            foreach (var site in this.Table("Sites").Rows.Cast<DataRow>().Where(s => !Same(s["SiteID"], r["SiteID"])))
                AddRow(result, site["SiteID"], site["SiteName"]);
            return result;
        }

        /// <summary>PDAXFERLIST {SiteID, TransferType}: OUT, the site's open transfers; IN, the transfers sent to the site and not yet received.</summary>
        private DataTable TransferList(Request r)
        {
            bool incoming = r["TransferType"].Equals("IN", StringComparison.OrdinalIgnoreCase);
            var result = Result(TransferColumns);
            var transfers = incoming ? this.Select("Transfers", ("ToSiteID", r["SiteID"]), ("Status", "1"))
                                     : this.Select("Transfers", ("FromSiteID", r["SiteID"]), ("Status", "0"));
            foreach (var t in transfers)
                AddRow(result, this.TransferValues(t));
            return result;
        }

        /// <summary>PDAXFERLINES {TransferID}: the transfer's lines.</summary>
        private DataTable TransferLines(Request r)
        {
            var result = Result(new[] { "TransferID" }.Concat(TransferLineColumns).ToArray());
            foreach (var line in this.Select("TransferLines", ("TransferID", r["TransferID"])))
                AddRow(result, new object[] { line["TransferID"] }.Concat(this.TransferLineValues(line, this.FindPLU(Text(line["PLUID"])))).ToArray());
            return result;
        }

        /// <summary>PDAXFERPLU {TransferID, PLUID}: the product's line on the transfer, or a blank line for it (record 0); no row for an unknown product.</summary>
        private DataTable TransferPLU(Request r)
        {
            var result = Result(new[] { "TransferID" }.Concat(TransferLineColumns).ToArray());
            var plu = this.FindPLU(r["PLUID"]);
            if (plu == null)
                return result;
            var line = this.SelectOne("TransferLines", ("TransferID", r["TransferID"]), ("PLUID", Text(plu["PLUID"])));
            AddRow(result, new object[] { r["TransferID"] }.Concat(this.TransferLineValues(line, plu)).ToArray());
            return result;
        }

        /// <summary>
        /// PDAXFERUPDATE {TransferID, FromSiteID, ToSiteID, Note [, Op, RecordID, PLUID, Units, Outers, DeliveredUnits, DeliveredOuters]}:
        /// a new transfer (TransferID "TRN???????") is created open; a line is deleted (Op DELETE), or added or changed (by its record or
        /// its product): the sending site sets the quantities of an open transfer, the receiving site the quantities received of a sent one.
        /// Answers the transfer with the line.
        /// </summary>
        private DataTable TransferUpdate(Request r)
        {
            var result = Result(TransferColumns.Concat(TransferLineColumns).ToArray());
            var transfer = this.SelectOne("Transfers", ("TransferID", r["TransferID"]));
            if (transfer == null)
            {
                int next = this.Table("Transfers").Rows.Cast<DataRow>()
                    .Select(t => int.TryParse(Text(t["TransferID"]).Substring(3), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                transfer = this.Insert("Transfers", ("TransferID", "TRN" + next.ToString("0000000", CultureInfo.InvariantCulture)),
                    ("TransferDate", Now()),
                    ("FromSiteID", r["FromSiteID"]), ("ToSiteID", r["ToSiteID"]), ("Note", r["Note"].Trim()), ("Status", "0"));
            }
            string transferID = Text(transfer["TransferID"]);
            var plu = this.FindPLU(r["PLUID"]);
            if (!r.Has("PLUID") || plu == null)
            {
                AddRow(result, this.TransferValues(transfer).Concat(new object[TransferLineColumns.Length]).ToArray());
                return result;
            }

            var line = this.SelectOne("TransferLines", ("TransferID", transferID), ("RecordID", r["RecordID"]))
                ?? this.SelectOne("TransferLines", ("TransferID", transferID), ("PLUID", Text(plu["PLUID"])));
            if (r["Op"].Equals("DELETE", StringComparison.OrdinalIgnoreCase))
            {
                AddRow(result, this.TransferValues(transfer).Concat(this.TransferLineValues(line, plu)).ToArray());
                if (line != null)
                    this.Table("TransferLines").Rows.Remove(line);
                return result;
            }
            line ??= this.Insert("TransferLines", ("TransferID", transferID), ("RecordID", this.NextNumber("TransferLines", "RecordID")),
                ("PLUID", Text(plu["PLUID"])), ("Units", "0"), ("Outers", "0"));
            if (Same(transfer["Status"], "0"))
            {
                line["Units"] = Quantity(Number(r["Units"]));
                line["Outers"] = Quantity(Number(r["Outers"]));
            }
            else
            {
                line["DeliveredUnits"] = Quantity(Number(r["DeliveredUnits"]));
                line["DeliveredOuters"] = Quantity(Number(r["DeliveredOuters"]));
            }
            AddRow(result, this.TransferValues(transfer).Concat(this.TransferLineValues(line, plu)).ToArray());
            return result;
        }

        /// <summary>PDAXFEROUT {SiteID, TransferID}: the site sends its open transfer (one with lines): the stock leaves the shop.</summary>
        private DataTable TransferSend(Request r)
        {
            var transfer = this.SelectOne("Transfers", ("TransferID", r["TransferID"]), ("FromSiteID", r["SiteID"]), ("Status", "0"));
            var lines = this.Select("TransferLines", ("TransferID", r["TransferID"]));
            return this.TransferCommit(transfer, lines.Count > 0, "1", lines, -1);
        }

        /// <summary>PDAXFERIN {SiteID, TransferID}: the site receives a transfer sent to it: a line not checked is received as sent;
        /// the stock received comes into the shop.</summary>
        private DataTable TransferReceive(Request r)
        {
            var transfer = this.SelectOne("Transfers", ("TransferID", r["TransferID"]), ("ToSiteID", r["SiteID"]), ("Status", "1"));
            var lines = this.Select("TransferLines", ("TransferID", r["TransferID"]));
            if (transfer != null)
                foreach (var line in lines.Where(l => Text(l["DeliveredUnits"]).Length == 0 && Text(l["DeliveredOuters"]).Length == 0))
                {
                    line["DeliveredUnits"] = line["Units"];
                    line["DeliveredOuters"] = line["Outers"];
                }
            return this.TransferCommit(transfer, true, "2", lines, 1);
        }

        // moves the transfer on to the status and the stock of its lines in (+1, quantities received) or out (-1, quantities sent)
        private DataTable TransferCommit(DataRow transfer, bool ok, string status, System.Collections.Generic.List<DataRow> lines, int direction)
        {
            var result = Result("Committed");
            if (transfer == null || !ok)
            {
                AddRow(result, false);
                return result;
            }
            transfer["Status"] = status;
            foreach (var line in lines)
            {
                var plu = this.FindPLU(Text(line["PLUID"]));
                string prefix = direction > 0 ? "Delivered" : "";
                decimal units = Number(line[prefix + "Units"]) + Number(line[prefix + "Outers"]) * Number(plu["UnitsInOuter"]);
                plu["UnitsInStock"] = Text(Number(plu["UnitsInStock"]) + direction * units);
            }
            AddRow(result, true);
            return result;
        }
    }
}
