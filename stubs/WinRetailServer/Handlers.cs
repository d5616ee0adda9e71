// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System;
using System.Collections.Generic;
using System.Data;

namespace WinRetailServer
{
    public partial class Server
    {
        /// <summary>
        /// Every RequestID the server answers, and its handler. A new request: add a line here and the method
        /// in the file of its area (Login.cs, Pricing.cs, Stock.cs, Orders.cs, ...).
        /// A handler returns the reply table (see Result/AddRow in Tables.cs); a table with no rows is the header alone.
        /// </summary>
        private Dictionary<string, Func<Request, DataTable>> Handlers => this._handlers ??= new Dictionary<string, Func<Request, DataTable>>(StringComparer.OrdinalIgnoreCase)
        {
            // Login.cs
            ["USERGET"] = this.UserGet,
            ["SYSETADGET"] = this.SystemSettingGet,
            ["WHADDGET"] = this.WholesalerAddInfoGet,
            ["PDASITEGET"] = this.SiteGet,
            ["PDAUSRPRV"] = this.UserPrivileges,
            ["USERACCESS"] = this.UserAccess,
            // Pricing.cs
            ["PDAPLUGET"] = this.PLUGet,
            ["PDAPLUMATCH"] = this.PLUMatch,
            ["PDAPLUEXTGET"] = this.PLUExtraGet,
            ["PDAMAINSTKGET"] = this.MainCodeStockGet,
            ["PDAPLULBL"] = this.PLULabel,
            ["PDAPLUADD"] = this.PLUAdd,
            ["PDASUPPLIST"] = this.SupplierList,
            ["PDAPACKSIZES"] = this.PackSizes,
            ["PDASUPPPLU"] = this.SupplierPLU,
            // Transfers.cs
            ["PDAXFERSITES"] = this.TransferSites,
            ["PDAXFERLIST"] = this.TransferList,
            ["PDAXFERLINES"] = this.TransferLines,
            ["PDAXFERPLU"] = this.TransferPLU,
            ["PDAXFERUPDATE"] = this.TransferUpdate,
            ["PDAXFEROUT"] = this.TransferSend,
            ["PDAXFERIN"] = this.TransferReceive,
            // Reductions.cs
            ["PDARDNREASONS"] = this.ReductionReasonsGet,
            ["PDARDNADD"] = this.ReductionAdd,
            ["PDAWIFIPRINT"] = this.WiFiPrint,
            // GapCheck.cs
            ["PDAPLUDESC"] = this.PLUDescriptionSearch,
            ["PDAPLUSLSGET"] = this.PLUStockLevelGet,
            ["PDAGAPCHECK"] = this.GapCheckAdd,
            ["PDAGRPDEPTLIST"] = this.GroupDepartmentList,
            ["PDAVATSCALES"] = this.VATScaleList,
            ["PDALBLTYPES"] = this.LabelTypeList,
            // StoreSetup.cs
            ["PDAPLUUPD"] = this.PLUUpdate,
            ["PDASTSETLBLGET"] = this.StoreSetupLabelsGet,
            ["PDASTSETLBLADD"] = this.StoreSetupLabelAdd,
            ["PDASTSETMSTGET"] = this.StoreSetupMasterGet,
            ["PDASTSETNFADD"] = this.StoreSetupNotFoundAdd,
            // Deals.cs
            ["PDADEALPLUGET"] = this.DealsOfPLUGet,
            ["PDADEALPLUS"] = this.DealPLUsGet,
            ["PDADEALCHECK"] = this.DealCheck,
            // Stock.cs
            ["PDASTKSHTLIST"] = this.StockSheetList,
            ["PDASTKSHTLINES"] = this.StockSheetLines,
            ["PDASTKSHTPLU"] = this.StockSheetPLU,
            ["PDASTKSHTADD"] = this.StockSheetAdd,
            ["PDASTKSHTUPD"] = this.StockSheetUpdate,
            ["PDAZREADGET"] = this.ZReadGet,
            ["PDASTKADJREASONS"] = this.StockAdjustmentReasons,
            ["PDASTKADJGET"] = this.StockAdjustmentGet,
            ["PDASTKADJADD"] = this.StockAdjustmentAdd,
            ["PDAWSTREASONS"] = this.WastageReasons,
            ["PDAWSTGET"] = this.WastageGet,
            ["PDAWSTADD"] = this.WastageAdd,
            ["PDANONPLUPRICE"] = this.NonPLUBarcodePrice,
            // Orders.cs
            ["PDAORDLIST"] = this.OrderList,
            ["PDAORDLINES"] = this.OrderLinesGet,
            ["PDAORDUPD"] = this.OrderUpdate,
            ["PDAORDTOTALS"] = this.OrderTotals,
            ["PDAORDCOUNTS"] = this.OrderCounts,
            ["PDAORDAUTH"] = this.OrderAuthorise,
            ["PDAPLUSUPPPACKS"] = this.PLUSupplierPacks,
            // Deliveries.cs
            ["PDADELLIST"] = this.DeliveryListNonOrder,
            ["PDADELLINES"] = this.DeliveryLinesGet,
            ["PDADELPLUGET"] = this.DeliveryLinePLUGet,
            ["PDADELUPD"] = this.DeliveryUpdate,
            ["PDADELTOTALS"] = this.DeliveryTotals,
            ["PDADELAUTH"] = this.DeliveryAuthorise,
            // Returns.cs
            ["PDARTNLIST"] = this.ReturnList,
            ["PDARTNLINES"] = this.ReturnLines,
            ["PDARTNPLUGET"] = this.ReturnPLUGet,
            ["PDARTNUPD"] = this.ReturnUpdate,
            // Deliveries.cs: deliveries against orders
            ["PDAORDDELLIST"] = this.OrderListForDelivery,
            ["PDADELORDMATCH"] = this.DeliveryOrderMatch,
            ["PDAORDDELPLU"] = this.OrderDeliveryPLU,
            ["PDADELCOUNTS"] = this.DeliveryCounts,
        };

        private Dictionary<string, Func<Request, DataTable>> _handlers;
    }
}
