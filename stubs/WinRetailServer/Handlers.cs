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
        };

        private Dictionary<string, Func<Request, DataTable>> _handlers;

        /// <summary>The RequestIDs answered.</summary>
        public IEnumerable<string> RequestIDs => this.Handlers.Keys;
    }
}
