/*
 * Shapes one shelf label entry; DatePrinted is a nullable DateTime that can hold null, and
 * IsPrinted is a separate flag not derived from it.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models {
    public interface IStoreSetupLabelEntry {
        string ShelfID { get; set; }
        string PLUID { get; set; }
        DateTime? DatePrinted { get; set; }
        string LabelTypeID { get; set; }
        string PDAUnitID { get; set; }
        string Description { get; set; }
        bool IsPrinted { get; set; }
        decimal NewPrice { get; set; }
    }
}
