/*
 * Describes a label layout by its ID, its description and the number of labels on a page, all set
 * through the constructor. The count is stored as given, with no check on zero or negative values.
 */
using Newtonsoft.Json;

namespace ZENVIVIO.RetailPDA.Models
{
    public class LabelType : ILabelType
    {

        string _labelTypeID;
        string _description;
        int _numberLabelsOnPage;

        public LabelType (string labelTypeID, string description, int numberLabelsOnPage)
        {
            LabelTypeID = labelTypeID;
            Description = description;
            NumberLabelsOnPage = numberLabelsOnPage;
        }


        #region Properties
        public string LabelTypeID
        {
            get { return _labelTypeID; }
            set { _labelTypeID = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public int NumberLabelsOnPage
        {
            get { return _numberLabelsOnPage; }
            set { _numberLabelsOnPage = value; }
        }
        #endregion
    }
}
