/*
 * Holds one scanned product line, tied to a scan header by ScanID, with its description, retail
 * price, quantity and the code that was scanned. The two constructors differ only in
 * ScannedPLUCode, which the shorter one sets to an empty string rather than leaving null; each
 * property is a plain read and write of its field.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class ScanExtractLine :IScanExtractLine
    {
        private long _scanLineId;
        private long _scanId;
        private string _pluId;
        private string _pluDescription;
        private decimal _retailPrice;
        private decimal _itemQuantity;
        private string _scannedPLUCode;

        public ScanExtractLine(long scanid, long scanlineid, string pluid, string description,
            decimal retailPrice, decimal itemquantity)
        {
            ScanID = scanid;
            ScanLineID = scanlineid;
            PLUID = pluid;
            PLUDescription = description;
            RetailPrice = retailPrice;
            ItemQuantity = itemquantity;
            ScannedPLUCode = "";
        }

        /// <summary>
        /// Use this overload when the raw scanned code is known; it is stored as given, null
        /// included.
        /// </summary>
        public ScanExtractLine(long scanid, long scanlineid, string pluid, string description,
            decimal retailPrice, decimal itemquantity, string scannedCode)
        {
            ScanID = scanid;
            ScanLineID = scanlineid;
            PLUID = pluid;
            PLUDescription = description;
            RetailPrice = retailPrice;
            ItemQuantity = itemquantity;
            ScannedPLUCode = scannedCode;
        }

        public long ScanID
        {
            get => _scanId;
            set => _scanId = value;
        }

        public long ScanLineID
        {
            get => _scanLineId;
            set => _scanLineId = value;
        }

        public string PLUID
        {
            get => _pluId;
            set => _pluId = value;
        }

        public string PLUDescription
        {
            get => _pluDescription;
            set => _pluDescription = value;
        }

        public decimal RetailPrice
        {
            get => _retailPrice;
            set => _retailPrice = value;
        }
        /// <summary>
        /// A decimal, so fractional quantities are kept exactly as passed.
        /// </summary>
        public decimal ItemQuantity
        {
            get => _itemQuantity;
            set => _itemQuantity = value;
        }

        public string ScannedPLUCode
        {
            get => _scannedPLUCode;
            set => _scannedPLUCode = value;
        }
    }
}
