/*
 * Names one reason a scan can be recorded under and whether choosing it should ask the user for a
 * quantity.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public class Reason : IReason
    {
        private string _reasonName;
        private bool _requestsQuantity;

        public Reason(string scanType, bool requestsQuantity)
        {
            // The scanType argument is stored as the reason's name.
            ReasonName = scanType;
            RequestsQuantity = requestsQuantity;
        }

        public string ReasonName
        {
            get { return _reasonName; }
            set { _reasonName = value; }
        }

        public bool RequestsQuantity
        {
            get { return _requestsQuantity; }
            set { _requestsQuantity = value; }
        }

    }
}
