/*
 * Pairs a product ID with its description and, optionally, the kind of match that found it, for
 * product search results. NameSort gives an upper-case key built from the ID.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class PLULookupEntry : IPLULookupEntry
    {
        private string _pluid;
        private string _description;
        private string _matchType;

        public PLULookupEntry(string pluid, string description)
        {
            PLUID = pluid;
            Description = description;
        }

        public PLULookupEntry(string pluid, string description, string matchType)
        {
            PLUID = pluid;
            Description = description;
            MatchType = matchType;
        }

        public string PLUID
        {
            get { return _pluid; }
            set { _pluid = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string MatchType
        {
            get { return _matchType; }
            set { _matchType = value; }
        }

        public string NameSort
        {
            // A null, empty or whitespace-only ID gives "?"; otherwise the ID is upper-cased using
            // the current culture, so "ab12" becomes "AB12".
            get { return string.IsNullOrWhiteSpace(PLUID) || PLUID.Length == 0 ? "?" : PLUID.ToString().ToUpper(); }
        }
    }
}
