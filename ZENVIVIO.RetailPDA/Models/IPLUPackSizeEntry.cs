/*
 * Describes one pack size: outer-size ID, supplier, description, units per outer and pack cost.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IPLUPackSizeEntry
    {
        string PLUOuterSizeID { get; set; }
        string SupplierID { get; set; }
        string Description { get; set; }
        decimal UnitsInOuter { get; set; }
        decimal PackCost { get; set; }
    }
}
