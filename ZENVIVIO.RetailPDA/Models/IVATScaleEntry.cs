/*
 * Shapes a VAT entry with a string id, a description and a decimal percentage.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface IVATScaleEntry {
        string VATScaleEntryID { get; set; }
        string Description { get; set; }
        decimal Percentage { get; set; }
    }
}
