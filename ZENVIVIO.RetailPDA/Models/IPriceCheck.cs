/*
 * Product record that the data layer returns for a scanned code. It holds pricing, stock,
 * supplier, classification and recent sales figures. PriceCheck's constructors fill the core
 * fields, and the remaining fields are assigned separately. GetPLUExtraDetails is the member that
 * fills the ordering and weekly sales figures: it passes the record itself to the data layer and
 * copies the figures back.
 */
using System;
using System.Threading.Tasks;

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
        bool IsActiveProduct { get; set; }
        bool IsNonPLUBarcode { get; set; }
        string ScannedPLUCode { get; set; }
        decimal MainCodeUnitsInStock { get; set; }
        string GroupID { get; set; }
        string DepartmentID { get; set; }
        string ItemDesc { get; set; }
        string TillDesc { get; set; }
        string CatalogDetails { get; set; }
        string HelpMessage { get; set; }
        string PLUType { get; set; }
        string UnitVolumeID { get; set; }
        string VATScaleEntryID { get; set; }
        string DefLocationID { get; set; }
        string DefBinLocationID { get; set; }
        decimal NewPrice { get; set; }
        decimal MaxStockLevel { get; set; }
        decimal TargetGP { get; set; }
        int IncludeInStocktake { get; set; }
        int OutersToOrder { get; set; }
        int LocalProduct { get; set; }
        decimal UnitsOnOrder { get; set; }
        decimal Wk1Sales { get; set; }
        decimal Wk2Sales { get; set; }
        decimal Wk3Sales { get; set; }
        decimal Wk4Sales { get; set; }
        /// <summary>
        /// Nullable, unlike LastSold, so a record can carry no last order date at all.
        /// </summary>
        DateTime? LastOrderDate { get; set; }

        Task GetPLUExtraDetails();

    }
}
