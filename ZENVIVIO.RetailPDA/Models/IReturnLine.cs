/*
 * Shapes one return line as plain get/set members: item, outer-size, bin and location ids with
 * their descriptions, decimal quantities, costs, price and margin, grouping fields and a selection
 * flag. It holds no logic, so implementations decide how Outers, Units and UnitsInOuter relate.
 */
namespace ZENVIVIO.RetailPDA.Models {
    public interface IReturnLine {
        string ReturnID { get; set; }
        int RecordID { get; set; }
        string Op { get; set; }
        string PLUID { get; set; }
        string PLOFCode { get; set; }
        string CaseCode { get; set; }
        string PLUBarcode { get; set; }
        string PLUDescription { get; set; }
        string PLUOuterSizeID { get; set; }
        string PLUOuterSizeDescription { get; set; }
        string BinLocationID { get; set; }
        string BinLocationDescription { get; set; }
        string LocationID { get; set; }
        string LocationDescription { get; set; }
        decimal Outers { get; set; }
        decimal Units { get; set; }
        decimal UnitsInOuter { get; set; }
        decimal OuterCost { get; set; }
        decimal OldCost { get; set; }
        decimal SellPrice { get; set; }
        decimal Margin { get; set; }
        string GroupID { get; set; }
        string GroupName { get; set; }
        string DepartmentID { get; set; }
        string DepartmentName { get; set; }
        string PLUTypeID { get; set; }
        /// <summary>
        /// VATScaleEntryID is an int here, whereas IVATScaleEntry exposes its VATScaleEntryID as a
        /// string, so matching the two needs a conversion.
        /// </summary>
        int VATScaleEntryID { get; set; }
        string VATPercentDescription { get; set; }
        bool IsSelected { get; set; }
    }
}
