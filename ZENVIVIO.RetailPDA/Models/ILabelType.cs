/*
 * Describes a label type: its ID, description and how many labels fit on a page.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface ILabelType
    {
        string LabelTypeID { get; set; }
        string Description { get; set; }
        int NumberLabelsOnPage { get; set; }
    }
}
