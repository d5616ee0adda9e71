// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WinRetailServer
{
    /// <summary>
    /// One ExecuteStoredProcedure request as the handheld sends it:
    /// <c>ExecuteStoredProcedure|unit|user|Exec WRSP_ProcessRequest @DataXML='&lt;RequestData RequestID="X"&gt; &lt;CustomData A="v" ...&gt; &lt;/CustomData&gt; &lt;/RequestData&gt;'</c>
    /// </summary>
    public class Request
    {
        public string RequestID { get; }
        public string UnitID { get; }
        public string UserID { get; }

        /// <summary>The CustomData attributes in the order sent, values XML-unescaped.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Parameters { get; }

        private readonly Dictionary<string, string> _byName;

        public Request(string requestID, string unitID, string userID, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            this.RequestID = requestID ?? "";
            this.UnitID = unitID ?? "";
            this.UserID = userID ?? "";
            this.Parameters = (parameters ?? Enumerable.Empty<KeyValuePair<string, string>>()).ToList();
            this._byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in this.Parameters)
                this._byName[p.Key] = p.Value;
        }

        /// <summary>A parameter's value; "" when the request did not send it.</summary>
        public string this[string name] => this._byName.TryGetValue(name, out var v) ? v : "";

        public bool Has(string name) => this._byName.ContainsKey(name);

        /// <summary>
        /// Parses the text after the command word, i.e. <c>unit|user|Exec WRSP_ProcessRequest @DataXML='...'</c>
        /// split already into unit, user and the SQL text. Throws FormatException when the XML can't be read.
        /// </summary>
        public static Request Parse(string unitID, string userID, string sql)
        {
            int start = sql.IndexOf('\'');
            int end = sql.LastIndexOf('\'');
            if (start < 0 || end <= start)
                throw new FormatException("no @DataXML='...' in: " + sql);
            string xml = sql.Substring(start + 1, end - start - 1);

            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (Exception ex)
            {
                throw new FormatException("bad DataXML: " + ex.Message, ex);
            }
            string requestID = (string)root.Attribute("RequestID") ?? "";
            var custom = root.Element("CustomData");
            var parameters = custom == null
                ? new List<KeyValuePair<string, string>>()
                : custom.Attributes().Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value)).ToList();
            return new Request(requestID.Trim(), unitID.Trim(), userID.Trim(), parameters);
        }

        public override string ToString()
        {
            return this.RequestID + " (unit " + this.UnitID + ", user " + this.UserID + ")"
                + string.Concat(this.Parameters.Select(p => " " + p.Key + "=\"" + p.Value + "\""));
        }
    }
}
