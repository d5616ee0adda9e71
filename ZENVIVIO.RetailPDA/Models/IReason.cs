/*
 * Pairs a reason name with a flag for whether it requests a quantity.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IReason
    {
        string ReasonName { get; set; }
        bool RequestsQuantity { get; set; }
    }
}
