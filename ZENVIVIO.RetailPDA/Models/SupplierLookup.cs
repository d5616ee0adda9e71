/*
 * Pairs a supplier ID with its name; the constructor sets both, and the properties simply read and
 * write their fields.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class SupplierLookup : ISupplierLookup
    {
        private string _supplierID;
        private string _supplierName;

        public SupplierLookup(string supplierID, string supplierName)
        {
            SupplierName = supplierName;
            SupplierID = supplierID;
        }

        public string SupplierName
        {
            get => _supplierName;
            set => _supplierName = value;
        }

        public string SupplierID
        {
            get => _supplierID;
            set => _supplierID = value;
        }       

    }
}
