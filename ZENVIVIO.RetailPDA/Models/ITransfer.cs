/*
 * Shapes a transfer header between two sites, each with id and description, plus type, note,
 * status, two synch flags and a List of ITransferLine.
 */
using System;
using System.Collections.Generic;

namespace ZENVIVIO.RetailPDA.Models {
    public interface ITransfer {
        string TransferID { get; set; }
        DateTime TransferDate { get; set; }
        string FromSiteID { get; set; }
        string FromSiteDescription { get; set; }
        string ToSiteID { get; set; }
        string ToSiteDescription { get; set; }
        string TransferType { get; set; }
        string Note { get; set; }
        /// <summary>
        /// Status is an Int16 and StatusText a separate string; nothing here keeps them in
        /// agreement.
        /// </summary>
        Int16 Status { get; set; }
        string StatusText { get; set; }
        bool Synched { get; set; }
        bool SageSynched { get; set; }

        List<ITransferLine> Lines { get; set; }
    }
}
