/*
 * Describes one pack size of a product: its outer-size ID, description, how many units an outer
 * holds and the cost of one pack. Values are stored as given, with no checks.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class PLUPackSizeEntry : IPLUPackSizeEntry
    {
        private string _pluOuterSizeID;
    	private string _description;
        private decimal _unitsInOuter;
        private decimal _packCost;
        /// <summary>
        /// Not set by the constructor, so it stays empty unless assigned afterwards.
        /// </summary>
        string _supplierID = string.Empty;

        public PLUPackSizeEntry(string pluOuterSizeID, string description, decimal unitsInOuter, decimal packCost)
        {
            PLUOuterSizeID = pluOuterSizeID;
            Description = description;
            UnitsInOuter = unitsInOuter;
            PackCost = packCost;
        }

        public string PLUOuterSizeID
        {
            get { return _pluOuterSizeID; }
            set { _pluOuterSizeID = value; }
        }

        public string SupplierID
        {
            get { return _supplierID; }
            set { _supplierID = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set { _unitsInOuter = value; }
        }

        public decimal PackCost
        {
            get { return _packCost; }
            set { _packCost = value; }
        }
    }
}
