/*
 * Holds a stock transfer header between two sites with its date, note, status, sync flags and
 * lines. The value constructor starts a new transfer with status 0 and both sync flags false. The
 * DataRow constructor loads a stored transfer, parsing its date and status, and starts with an
 * empty line list. Properties are plain field reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ZENVIVIO.RetailPDA.Models
{
    public class Transfer : ITransfer
    {
        private string _transferID;
        private DateTime _transferDate;
        private string _fromSiteID;
        private string _fromSiteDescription;
        private string _toSiteID;
        private string _toSiteDescription;        
        private string _transferType;
        private string _note;
        private List<ITransferLine> _lines;
        private bool _synced;
        private bool _sageSynced;
        private short _status;
        private string _statusText;

        /// <summary>
        /// Site descriptions start empty; Lines, TransferType and StatusText are not set and stay
        /// null.
        /// </summary>
        public Transfer(string transferID, DateTime transferDate,
            string fromSiteID, string toSiteID, string note)
        {
            TransferID = transferID;
            TransferDate = transferDate;
            Note = note;
            FromSiteID = fromSiteID;
            FromSiteDescription = "";
            ToSiteID = toSiteID;
            ToSiteDescription = "";
            Status = 0;
            Synched = false;
            SageSynched = false;
        }

        public Transfer(DataRow row)
        {
            TransferID = row["TransferID"].ToString();
            // The day-first pattern is tried first, so a date whose first two fields are both 12
            // or less reads day-first; an unmatched date leaves dt at DateTime.MinValue, which the
            // catch also uses for lookup exceptions.
            string[] formats = { "dd/MM/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss" };
            DateTime dt;
            try
            {
                DateTime.TryParseExact(row["TransferDate"].ToString(), 
                                                formats,
                                                CultureInfo.InvariantCulture, 
                                                DateTimeStyles.None, 
                                                out dt);
            }
            catch (Exception)
            {
                dt = DateTime.MinValue;
            }
            TransferDate = dt;
            // Only the note is trimmed; site IDs and descriptions keep any padding from the row.
            Note = row["Note"].ToString().Trim();
            FromSiteID = row["FromSiteID"].ToString();
            FromSiteDescription = row["FromSiteDescription"].ToString();
            ToSiteID = row["ToSiteID"].ToString();
            ToSiteDescription = row["ToSiteDescription"].ToString(); 
            // Convert.ToInt16 throws FormatException for empty or DBNull-derived text and
            // OverflowException outside -32768 to 32767, so a row without a valid status makes the
            // constructor throw.
            Status = Convert.ToInt16(row["Status"].ToString());
            StatusText = row["StatusText"].ToString();
            // Lines starts empty rather than null; TransferType is not read and stays null, and
            // both sync flags stay false.
            Lines = new List<ITransferLine>();
        }

        public string TransferID
        {
            get => _transferID;
            set => _transferID = value;
        }

        public string FromSiteID
        {
            get => _fromSiteID;
            set => _fromSiteID = value;
        }

        public string ToSiteID
        {
            get => _toSiteID;
            set => _toSiteID = value;
        }

        public string FromSiteDescription
        {
            get => _fromSiteDescription;
            set => _fromSiteDescription = value;
        }

        public string ToSiteDescription
        {
            get => _toSiteDescription;
            set => _toSiteDescription = value;
        }        

        public string Note
        {
            get => _note;
            set => _note = value;
        }

        public string TransferType
        {
            get => _transferType;
            set => _transferType = value;
        }

        public DateTime TransferDate
        {
            get => _transferDate;
            set => _transferDate = value;
        }

        public List<ITransferLine> Lines
        {
            get => _lines;
            set => _lines = value;
        }

        public bool Synched
        {
            get => _synced;
            set => _synced = value;
        }

        public bool SageSynched
        {
            get => _sageSynced;
            set => _sageSynced = value;
        }

        public short Status
        {
            get => _status;
            set => _status = value;
        }

        public string StatusText
        {
            get => _statusText;
            set => _statusText = value;
        }
    }
}
