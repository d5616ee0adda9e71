/*
 * Holds one scan header with its site, device unit, user, type, date, status flags and the list of
 * scanned lines. It is a plain value holder: the constructor copies each argument into a property,
 * and each property reads or writes its backing field with no validation or derived values.
 */
using System;
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models
{
    public class ScanExtract : IScanExtract
    {
        private long _scanId;
        private string _siteId;
        private string _unitId;
        private string _username;
        private string _scanType;
        private DateTime _scanDate;
        private bool _isCompleted;
        private bool _isExtracted;
        private bool _hoSynched;
        private List<IScanExtractLine> _lines;

        /// <summary>
        /// The lines list is stored by reference, so later changes the caller makes to that list
        /// show up in Lines, and a null argument leaves Lines null.
        /// </summary>
        public ScanExtract(long scanid, string siteid, string unitid, string username,
            string scantype, DateTime scandate, bool completed, bool extracted,
            bool synched, List<IScanExtractLine> lines)
        {
            ScanID = scanid;
            SiteID = siteid;
            UnitID = unitid;
            Username = username;
            ScanType = scantype;
            ScanDate = scandate;
            IsCompleted = completed;
            IsExtracted = extracted;
            HOSynched = synched;
            Lines = lines;
        }

        public long ScanID
        {
            get => _scanId;
            set => _scanId = value;
        }
        public string SiteID
        {
            get => _siteId;
            set => _siteId = value;
        }
        public string UnitID
        {
            get => _unitId;
            set => _unitId = value;
        }
        public string Username
        {
            get => _username;
            set => _username = value;
        }
        public string ScanType
        {
            get => _scanType;
            set => _scanType = value;
        }
        public DateTime ScanDate
        {
            get => _scanDate;
            set => _scanDate = value;
        }
        public bool IsCompleted
        {
            get => _isCompleted;
            set => _isCompleted = value;
        }
        public bool IsExtracted
        {
            get => _isExtracted;
            set => _isExtracted = value;
        }
        /// <summary>
        /// IsCompleted, IsExtracted and HOSynched are independent flags; nothing here keeps them
        /// consistent with one another.
        /// </summary>
        public bool HOSynched
        {
            get => _hoSynched;
            set => _hoSynched = value;
        }

        public List<IScanExtractLine> Lines
        {
            get => _lines;
            set => _lines = value;
        }
    }
}
