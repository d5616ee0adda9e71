/*
 * Describes one order line: product codes and descriptions, pack size, quantities, costs and
 * prices, and group and department. It also holds stock and on-order figures, four weeks of sales,
 * minimum stock, recommended outers, margin, RRP, last order and sale dates, and a selection flag.
 */
using System;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IOrderLine
    {
        string OrderID { get; set; }
        int RecordID { get; set; }
        string Op { get; set; }

        string PLUID { get; set; }
        string PLUBarcode { get; set; }

        string PLOFCode { get; set; }
        string CaseCode { get; set; }

        string PLUDescription { get; set; }
        string PLUOuterSizeID { get; set; }
        string PLUOuterSizeDescription { get; set; }

        decimal Outers { get; set; }
        decimal Units { get; set; }
        decimal OuterCost { get; set; }
        decimal OldCost { get; set; }
        decimal SellPrice { get; set; }

        string GroupID { get; set; }
        string GroupName { get; set; }

        string DepartmentID { get; set; }
        string DepartmentName { get; set; }

        decimal UnitsInOuter { get; set; }

        decimal UnitsInStock { get; set; }

        /// <summary>
        /// Last week's sales are decimal, while weeks two to four are int.
        /// </summary>
        decimal PLULastWeekSales { get; set; }
        int PLULastWeek2Sales { get; set; }
        int PLULastWeek3Sales { get; set; }
        int PLULastWeek4Sales { get; set; }

        int MinStockLevel { get; set; }

        decimal OutersOnOrder { get; set; }

        decimal UnitsOnOrder { get; set; }

        decimal RecOrderOuters { get; set; }

        decimal Margin { get; set; }

        decimal RRP { get; set; }

        /// <summary>
        /// These dates are nullable, so a product may have no recorded order or sale.
        /// </summary>
        DateTime? LastOrderDate { get; set; }

        DateTime? LastSoldDate { get; set; }

        bool IsSelected { get; set; }
    }

}
