/*
 * Describes one line of a delivery. It holds product codes and descriptions, location and bin,
 * pack size, and delivered and free quantities. It also holds costs and sell price, group,
 * department and VAT details, and the matching order quantities and cost, with flags for
 * selection, printing and deletion.
 */
namespace ZENVIVIO.RetailPDA.Models
{
    public interface IDeliveryLine
    {
        /// <summary>
        /// Ties the line to its header through the same key as IDelivery.DeliveryID.
        /// </summary>
        string DeliveryID { get; set; }

        int RecordID { get; set; }

        string Op { get; set; }

        string BinLocationID { get; set; }
        string LocationID { get; set; }

        string PLUID { get; set; }
        string PLUBarcode { get; set; }

        string PLOFCode { get; set; }
        string CaseCode { get; set; }

        string PLUDescription { get; set; }
        string PLUOuterSizeID { get; set; }
        string PLUOuterSizeDescription { get; set; }

        string BinLocationDescription { get; set; }
        string LocationDescription { get; set; }

        /// <summary>
        /// Quantities are decimal, so fractional outers and units can be held.
        /// </summary>
        decimal Outers { get; set; }
        decimal Units { get; set; }
        decimal OuterCost { get; set; }
        decimal OldCost { get; set; }
        decimal SellPrice { get; set; }

        string GroupID { get; set; }
        string GroupName { get; set; }

        string DepartmentID { get; set; }
        string DepartmentName { get; set; }
        string PLUTypeID { get; set; }

        int VATScaleEntryID { get; set; }
        string VATPercentDescription { get; set; }

        decimal FreeOuters { get; set; }
        decimal FreeUnits { get; set; }

        bool IsPrinted { get; set; }
        int BatchNo { get; set; }

        decimal DeliveryCost { get; set; }
        decimal UnitsInOuter { get; set; }

        /// <summary>
        /// Order-side quantities, pack size and cost sit next to the delivered ones. One line can
        /// therefore hold both, alongside the OnDelivery and OnOrder flags.
        /// </summary>
        decimal OrderOuters { get; set; }
        decimal OrderUnits { get; set; }
        bool OnDelivery { get; set; }
        bool OnOrder { get; set; }
        string OrderPLUOuterSizeID { get; set; }
        decimal OrderCost { get; set; }

        string OrderID { get; set; }
        bool IsSelected { get; set; }
        bool IsDeliveryLineDel { get; set; }
    }

}
