/*
 * Holds a prefix and a length, both as strings, for a non-PLU code.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface INonPLUCode
    {
        string NonPLUPrefix { get; set; }

        string NonPLULength { get; set; }
    }
}
