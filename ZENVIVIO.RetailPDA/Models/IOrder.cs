/*
 * Describes a supplier order header. It holds order, due and delivery dates, site and supplier,
 * currency, references and note, aggregate totals, and per-source line counts. It also holds an
 * authorised flag and its list of IOrderLine entries.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models
{
    public interface IOrder
    {
        string OrderID { get; set; }

        DateTime OrderDate { get; set; }

        DateTime DueDate { get; set; }

        string SiteID { get; set; }
        string SupplierID { get; set; }

        string SupplierName { get; set; }

        int TotalOuters { get; set; }

        int LineCount { get; set; }

        /// <summary>
        /// An order also carries a DeliveryID, DeliveryDate and InvoiceRef, so one record can link
        /// the order to its delivery.
        /// </summary>
        string DeliveryID { get; set; }

        DateTime DeliveryDate { get; set; }

        string InvoiceRef { get; set; }

        bool IsCage { get; set; }

        string CurrencyID { get; set; }

        string Note { get; set; }

        string OrderRef { get; set; }

        decimal TotalUnits { get; set; }

        decimal TotalCost { get; set; }

        decimal TotalPrice { get; set; }

        decimal TotalMargin { get; set; }
        /// <summary>
        /// Takes a whole DataRow, so whichever class implements this decides which columns fill the
        /// totals.
        /// </summary>
        void SetOrderTotals(DataRow row);

        int WholesalerCount { get; set; }
        int CentralBillingCount { get; set; }
        int LocalCount { get; set; }
        int WarehouseCount { get; set; }
        bool Authorised { get; set; }

        List<IOrderLine> Lines { get; set; }        
    }
}
