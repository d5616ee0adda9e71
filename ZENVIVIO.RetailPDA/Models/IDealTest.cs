/*
 * Shape of one tested product in a deal: PLU ID, description and quantity.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IDealTest
    {
        string TestPLUID { get; set; }
        string TestProductDescription { get; set; }
        int Quantity { get; set; }
    }
}
