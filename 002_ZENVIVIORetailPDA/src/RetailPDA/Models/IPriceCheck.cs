using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IPriceCheck
    {
        //Properties
        string Description { get; set; }
        string PLUID { get; set; }
        string DepartmentDesc { get; set; }
        string GroupDesc { get; set; }
        decimal RetailPrice { get; set; }
        decimal Cost { get; set; }
        decimal UnitsInStock { get; set; }
        string SupplierID { get; set; }
        decimal VATRate { get; set; }
        DateTime LastSold { get; set; }
        decimal UnitsInOuter { get; set; }
        decimal RRP { get; set; }
        decimal RRPMargin { get; set; }
        string LabelType { get; set; }

        string MainCode { get; set; }
        string PLOFCode { get; set; }
        string PLUOuterSizeID { get; set; }
        decimal MinStockLevel { get; set; }

    }
}
