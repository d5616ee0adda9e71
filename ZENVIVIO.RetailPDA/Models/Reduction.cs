/*
 * Carries one price-reduction record for a product at a site. It holds the current and reduced
 * sell prices, the unit cost, the discount percentage, the reason, and how many labels to print
 * with which barcode. Every property simply wraps its field with no validation or change
 * notification, so values are kept exactly as set. Because nothing links ReducedSellPrice,
 * CurrentSellPrice and DiscountPercent, callers must keep them consistent.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class Reduction : IReduction
    {
        private string _op;
        private string _siteId;
        private string _pluId;
        private string _pluDescription;
        private decimal _reducedSell;
        private decimal _currentSell;
        private decimal _unitCost;
        private string _reason;
        private int _labelQty;
        private string _labelBarcode;
        private bool _printed;
        private string _username;
        private string _unitId;
        private decimal _discountPercent;
        /// <summary>
        /// Starts empty rather than null and is never set by the constructor, so it holds a product
        /// ID only when a caller assigns one.
        /// </summary>
        private string _originalPLUID = string.Empty;

        /// <summary>
        /// Copies each argument into its property, with labelQty stored as LabelsToPrint. UnitID
        /// and Username are not parameters, so they stay null until assigned.
        /// </summary>
        public Reduction(string op, string siteID, string pluid, string pludescription, decimal reducedSell, decimal currentSell, decimal unitCost, string reason, int labelQty, string labelBarcode, bool printed, decimal discountPercent)
        {
            Op = op;
            SiteID = siteID;
            PLUID = pluid;
            PLUDescription = pludescription;
            ReducedSellPrice = reducedSell;
            CurrentSellPrice = currentSell;
            UnitCost = unitCost;
            Reason = reason;
            LabelsToPrint = labelQty;
            LabelBarcode = labelBarcode;
            Printed = printed;
            DiscountPercent = discountPercent;
        }

        public string Op
        {
            get { return _op; }
            set
            {
                _op = value;
            }
        }

        public string SiteID
        {
            get { return _siteId; }
            set
            {
                _siteId = value;
            }
        }

        public string PLUID
        {
            get { return _pluId; }
            set
            {
                _pluId = value;
            }
        }

        public string PLUDescription
        {
            get { return _pluDescription; }
            set { _pluDescription = value; }
        }

        public decimal ReducedSellPrice
        {
            get { return _reducedSell; }
            set
            {
                _reducedSell = value;
            }
        }

        public decimal CurrentSellPrice
        {
            get { return _currentSell; }
            set
            {
                _currentSell = value;
            }
        }

        public decimal UnitCost
        {
            get { return _unitCost; }
            set { _unitCost = value; }
        }

        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public int LabelsToPrint
        {
            get { return _labelQty; }
            set
            {
                _labelQty = value;
            }
        }

        public string LabelBarcode
        {
            get { return _labelBarcode; }
            set { _labelBarcode = value; }
        }

        public string OriginalPLUID
        {
            get { return _originalPLUID; }
            set { _originalPLUID = value; }
        }

        public bool Printed
        {
            get { return _printed; }
            set
            {
                _printed = value;
            }
        }

        public string UnitID
        {
            get { return _unitId; }
            set { _unitId = value; }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public decimal DiscountPercent
        {
            get { return _discountPercent; }
            set { _discountPercent = value; }
        }
    }
}
