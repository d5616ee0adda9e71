/*
 * Holds one VAT scale entry, its identifier, description and percentage, all set together by the
 * constructor and changeable afterwards through plain property setters.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class VATScaleEntry : IVATScaleEntry
    {
       
        private string _vatScaleEntryID;
        private string _description;
        private decimal _percentage;

        public VATScaleEntry(string vatScaleEntryID, string description, decimal percentage)
        {
            // The constructor assigns through the properties, so any logic placed in a setter also
            // runs at construction.
            VATScaleEntryID = vatScaleEntryID;
            Description = description;
            Percentage = percentage;
        }

        public string VATScaleEntryID {
            get
            {
                return _vatScaleEntryID;
            }
            set
            {
                _vatScaleEntryID = value;
            }
        }

        public  string Description {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// The percentage is stored exactly as passed, with no range check or conversion.
        /// </summary>
        public decimal Percentage {
            get
            {
                return _percentage;
            }
            set
            {
                _percentage = value;
            }
        }
    }
}
