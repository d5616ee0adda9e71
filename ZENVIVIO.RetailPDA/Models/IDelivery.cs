/*
 * Describes a supplier delivery header: identity, supplier, site and currency, invoice and order
 * references, and synchronisation and authorisation flags. It also holds aggregate totals,
 * per-source line counts and its list of IDeliveryLine entries. The totals can be set one by one
 * or filled together from a System.Data DataRow through SetDeliveryTotals.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IDelivery
    {
        string DeliveryID { get; set; }
        DateTime DeliveryDate { get; set; }
        string SupplierID { get; set; }
        string SupplierName { get; set; }
        string SiteID { get; set; }
        string CurrencyID { get; set; }
        string Note { get; set; }
        string OrderID { get; set; }
        bool IsInvMatched { get; set; }
        decimal ActualSupplierCharge { get; set; }
        bool Authorised { get; set; }
        bool HOSynched { get; set; }
        string InvoiceRef { get; set; }
        bool SageSynched { get; set; }
        bool IsDelOut { get; set; }
        /// <summary>
        /// Unlike DeliveryDate, this value is nullable, so a delivery can carry no authorise date.
        /// </summary>
        DateTime? AuthoriseDate { get; set; }
        int LineCount { get; set; }
        bool IsCage { get; set; }
        int TotalOuters { get; set; }
        decimal TotalUnits { get; set; }
        decimal TotalCost { get; set; }
        decimal TotalPrice { get; set; }
        decimal TotalMargin { get; set; }
        /// <summary>
        /// Takes a whole DataRow, so whichever class implements this decides which columns map to
        /// which total.
        /// </summary>
        void SetDeliveryTotals(DataRow row);
        List<IDeliveryLine> Lines { get; set; }
        int WholesalerCount { get; set; }
        int CentralBillingCount { get; set; }
        int LocalCount { get; set; }
        int WarehouseCount { get; set; }        
    }
}
