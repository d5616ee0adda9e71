// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace WinRetailServer
{
    /// <summary>
    /// The server's tables (all string columns, in <see cref="Data"/>) and the small helpers the handlers use on them.
    /// Values compare like the back office's SQL Server does by default: case-insensitive, trailing blanks ignored.
    /// </summary>
    public partial class Server
    {
        /// <summary>All tables, loaded from the seed file and changed by the requests.</summary>
        public DataSet Data { get; }

        /// <summary>The table of that name; throws when there is none.</summary>
        public DataTable Table(string name)
        {
            var table = this.Data.Tables[name];
            if (table == null)
                throw new ArgumentException("no table " + name);
            return table;
        }

        // ---- seed file ---------------------------------------------------------------------------------------------

        /// <summary>
        /// Reads a seed file: <c>[TableName]</c>, then a header line <c>Col|Col|...</c>, then one row per line.
        /// Cells are trimmed; blank lines and lines starting with # are skipped.
        /// </summary>
        private static DataSet LoadSeed(string path)
        {
            var data = new DataSet("WinRetail");
            DataTable table = null;
            bool needHeader = false;
            int lineNo = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    table = new DataTable(line.Substring(1, line.Length - 2).Trim());
                    data.Tables.Add(table);
                    needHeader = true;
                    continue;
                }
                if (table == null)
                    throw new FormatException(path + ":" + lineNo + ": row before any [Table] line");
                var cells = line.Split('|').Select(c => c.Trim()).ToArray();
                if (needHeader)
                {
                    foreach (var col in cells)
                        table.Columns.Add(col, typeof(string));
                    needHeader = false;
                    continue;
                }
                if (cells.Length != table.Columns.Count)
                    throw new FormatException(path + ":" + lineNo + ": " + cells.Length + " cells, table "
                        + table.TableName + " has " + table.Columns.Count + " columns");
                table.Rows.Add(cells);
            }
            return data;
        }

        // ---- looking up and changing rows ---------------------------------------------------------------------------

        /// <summary>Whether two values are equal the way the back office compares them (case-insensitive, trailing blanks ignored).</summary>
        public static bool Same(object a, object b)
        {
            return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture)?.TrimEnd(),
                                 Convert.ToString(b, CultureInfo.InvariantCulture)?.TrimEnd(),
                                 StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Rows of a table whose columns equal the given values, e.g. <c>Select("Users", ("UserName", name))</c>.</summary>
        public List<DataRow> Select(string table, params (string Column, string Value)[] where)
        {
            return this.Table(table).Rows.Cast<DataRow>()
                .Where(r => where.All(w => Same(r[w.Column], w.Value)))
                .ToList();
        }

        /// <summary>The first matching row, or null.</summary>
        public DataRow SelectOne(string table, params (string Column, string Value)[] where)
        {
            return this.Select(table, where).FirstOrDefault();
        }

        /// <summary>Adds a row; columns not named stay "".</summary>
        public DataRow Insert(string table, params (string Column, string Value)[] values)
        {
            var t = this.Table(table);
            var row = t.NewRow();
            foreach (DataColumn c in t.Columns)
                row[c] = "";
            foreach (var v in values)
                row[v.Column] = v.Value ?? "";
            t.Rows.Add(row);
            return row;
        }

        /// <summary>Sets columns on every matching row; returns how many rows changed.</summary>
        public int Update(string table, (string Column, string Value)[] where, params (string Column, string Value)[] values)
        {
            var rows = this.Select(table, where);
            foreach (var row in rows)
                foreach (var v in values)
                    row[v.Column] = v.Value ?? "";
            return rows.Count;
        }

        /// <summary>Removes every matching row; returns how many.</summary>
        public int Delete(string table, params (string Column, string Value)[] where)
        {
            var rows = this.Select(table, where);
            foreach (var row in rows)
                this.Table(table).Rows.Remove(row);
            return rows.Count;
        }

        /// <summary>
        /// The next number for an ID column: the highest numeric value + 1 (1 when there is none),
        /// left-padded with zeros to <paramref name="width"/> (e.g. "027" → "028" with width 3).
        /// </summary>
        public string NextNumber(string table, string column, int width = 0)
        {
            long max = 0;
            foreach (DataRow r in this.Table(table).Rows)
                if (long.TryParse(Convert.ToString(r[column]).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) && n > max)
                    max = n;
            return (max + 1).ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
        }

        // ---- building replies -----------------------------------------------------------------------------------------

        /// <summary>An empty reply table with these string columns.</summary>
        public static DataTable Result(params string[] columns)
        {
            var t = new DataTable("Table");
            foreach (var c in columns)
                t.Columns.Add(c, typeof(string));
            return t;
        }

        /// <summary>Adds a row of values (in column order) to a reply table.</summary>
        public static DataRow AddRow(DataTable result, params object[] values)
        {
            return result.Rows.Add(values.Select(v => (object)Text(v)).ToArray());
        }

        /// <summary>A reply table with these columns copied from the rows (same-named columns).</summary>
        public static DataTable Result(IEnumerable<DataRow> rows, params string[] columns)
        {
            var t = Result(columns);
            foreach (var r in rows)
                AddRow(t, columns.Select(c => r[c]).ToArray());
            return t;
        }

        /// <summary>A number sent or stored as text (invariant culture); 0 when it is none.</summary>
        public static decimal Number(object value) =>
            decimal.TryParse(Text(value), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

        /// <summary>A quantity as text, without trailing zeros.</summary>
        public static string Quantity(decimal value) => value.ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>A date as the back office stores and sends it (dd/MM/yyyy HH:mm:ss); DateTime.MinValue when it is none.</summary>
        public static DateTime Date(object value) =>
            DateTime.TryParseExact(Text(value).Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

        /// <summary>The server's time, as dates are stored.</summary>
        public static string Now() => DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>A boolean as the back office sends it, "True"/"False" (the handheld reads it with Convert.ToBoolean).</summary>
        public static string Flag(object value)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "";
            bool b = s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1"
                  || s.Equals("y", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
            return b ? "True" : "False";
        }

        /// <summary>A value as text for a reply (invariant culture for numbers).</summary>
        public static string Text(object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            if (value is bool b)
                return b ? "True" : "False";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The wire form of a reply: the header line, then one line per row, every line ending in CR LF
        /// (no rows: the header line alone). '|', CR, LF and NUL inside values become blanks.
        /// </summary>
        public static string Format(DataTable result)
        {
            if (result == null || result.Columns.Count == 0)
                return "";
            var sb = new StringBuilder();
            sb.Append(string.Join("|", result.Columns.Cast<DataColumn>().Select(c => Clean(c.ColumnName)))).Append("\r\n");
            foreach (DataRow r in result.Rows)
                sb.Append(string.Join("|", r.ItemArray.Select(v => Clean(Text(v))))).Append("\r\n");
            return sb.ToString();
        }

        private static string Clean(string s)
        {
            return (s ?? "").Replace('|', ' ').Replace('\r', ' ').Replace('\n', ' ').Replace('\0', ' ');
        }
    }
}
