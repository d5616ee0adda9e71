/*
 * Wraps the single product code that a label-print request returns; the data layer puts "000000"
 * here when printing yields no row.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class LabelPrintBO : ILabelPrintBO
    {
        private string _pluid;


        public LabelPrintBO(string pluid)
        {
            PLUID = pluid;
        }


        public string PLUID
        {
            get { return _pluid; }
            set { _pluid = value; }
        }


    }
}
