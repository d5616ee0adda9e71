/*
 * Holds a prefix and a length that describe a non-PLU code, both kept as the strings passed in.
 * The length is not converted to a number here, so any numeric use needs parsing first.
 */
using Newtonsoft.Json;

namespace ZENVIVIO.RetailPDA.Models
{
    public class NonPLUCode : INonPLUCode
    {
        string _nonPLUPrefix;
        string _nonPLULength;

        public NonPLUCode(string nonPLUPrefix, string nonPLULength)
        {
            NonPLUPrefix = nonPLUPrefix;
            NonPLULength = nonPLULength;
        }

        #region Properties
        public string NonPLUPrefix
        {
            get { return _nonPLUPrefix; }
            set { _nonPLUPrefix = value; }
        }

        public string NonPLULength
        {
            get { return _nonPLULength; }
            set { _nonPLULength = value; }
        }
        #endregion
    }
}
