/*
 * Shapes a supplier lookup entry: a display name and its id.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface ISupplierLookup {
        string SupplierName { get; set; }
        string SupplierID { get; set; }
    }
}
