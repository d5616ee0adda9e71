/*
 * A PLU lookup entry: ID, description, match type and a read-only sort key.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IPLULookupEntry
    {
        string PLUID { get; set; }
        string Description { get; set; }
        string NameSort { get; }
        string MatchType { get; set; }
    }
}
