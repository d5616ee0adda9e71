using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Models;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    // The data layer the view models use: hands each call on to the back office's own data layer.
    public class DataAccessLayer : IDataLayer
    {
        private readonly IDataLayer dataLayer;

        public DataAccessLayer(DataLayerType dataLayerType)
        {
            switch (dataLayerType)
            {
                case DataLayerType.WinRetail:
                    this.dataLayer = new DataLayer_WinRetail();
                    break;
                default:
                    throw new NotSupportedException(dataLayerType + " back office is not supported");
            }
        }

        public Task<bool> Connect() => this.dataLayer.Connect();

        public Task<IPriceCheck> GetPluDetails(string strScanCode) => this.dataLayer.GetPluDetails(strScanCode);

        public Task<IUser> GetUser(string userName) => this.dataLayer.GetUser(userName);

        public Task<Tuple<string, string>> GetUnitIdAndName() => this.dataLayer.GetUnitIdAndName();

        public Task<List<IControlPrivileges>> GetUserPrivileges(string userName) => this.dataLayer.GetUserPrivileges(userName);

        public Task<List<IMenuOptions>> GetMenuOptions(string userName) => this.dataLayer.GetMenuOptions(userName);

        public Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault) => this.dataLayer.GetStringSystemSettingID(strSystemSettingID, settingDefault);

        public Task<string> GetWholesalerAddInfo(string flagID, string SupplierID, string Category, string settingDefault) => this.dataLayer.GetWholesalerAddInfo(flagID, SupplierID, Category, settingDefault);

        public Task<ILabelPrintBO> PrintPLULabel(string strScanCode) => this.dataLayer.PrintPLULabel(strScanCode);

        public Task<bool> IsMultiSite() => this.dataLayer.IsMultiSite();

        public Task<decimal> GetMainCodeStock(string mainCode, string supplierID) => this.dataLayer.GetMainCodeStock(mainCode, supplierID);

        public Task ForceConnect() => this.dataLayer.ForceConnect();

        public bool IsConnectionLost() => this.dataLayer.IsConnectionLost();

        public Task<List<IPLULookupEntry>> GetPLUMatches(string strScanCode) => this.dataLayer.GetPLUMatches(strScanCode);

        public Task<IPriceCheck> GetExtraPLUDetails(IPriceCheck pc) => this.dataLayer.GetExtraPLUDetails(pc);

        public Task<IPriceCheck> PLUAdd(IPriceCheck pc) => this.dataLayer.PLUAdd(pc);

        public Task<List<ISupplierLookup>> GetSuppliers(string supplierLookupID, string supplierType) => this.dataLayer.GetSuppliers(supplierLookupID, supplierType);

        public Task<List<IPLUPackSizeEntry>> GetAvailablePackSizes() => this.dataLayer.GetAvailablePackSizes();

        public Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID) => this.dataLayer.IsPLULinkedToSupplier(siteID, pluID, supplierID);

        public Task<List<ITransferSite>> GetTransferSiteList() => this.dataLayer.GetTransferSiteList();

        public Task<List<ITransfer>> GetTransferList(string siteID, string transferType) => this.dataLayer.GetTransferList(siteID, transferType);

        public Task<ITransfer> GetTransferLines(ITransfer transfer) => this.dataLayer.GetTransferLines(transfer);

        public Task<ITransferLine> GetTransferPLU(ITransfer transfer, string pluID) => this.dataLayer.GetTransferPLU(transfer, pluID);

        public Task<ITransfer> TransferUpdate(ITransfer transfer) => this.dataLayer.TransferUpdate(transfer);

        public Task<bool> TransferCommit(string transferID, string operation) => this.dataLayer.TransferCommit(transferID, operation);
    }
}
