using ZENVIVIO.RetailPDA.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    public enum DataLayerType
    {
        WinRetail,
        CloudRetail,
        OtherBackOffice

    }
    public interface IDataLayer
    {
        /// <summary>
        /// Used to connect to BO. Eg: via DB/Sockets/Portal..etc.
        /// </summary>
        Task<bool> Connect();
        Task<IPriceCheck> GetPluDetails(string strScanCode);
        Task<IUser> GetUser(string userName);
        Task<Tuple<string, string>> GetUnitIdAndName();
        Task<List<IControlPrivileges>> GetUserPrivileges(string userName);
        Task<List<IMenuOptions>> GetMenuOptions(string userName);
        Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault);
        Task<string> GetWholesalerAddInfo(string flagID, string SupplierID, string Category, string settingDefault);
        Task<ILabelPrintBO> PrintPLULabel(string strScanCode);
        Task<bool> IsMultiSite();
        Task<decimal> GetMainCodeStock(string mainCode, string supplierID);
        Task ForceConnect();
        bool IsConnectionLost();
        Task<List<IPLULookupEntry>> GetPLUMatches(string strScanCode);
        Task<IPriceCheck> GetExtraPLUDetails(IPriceCheck pc);
        Task<IPriceCheck> PLUAdd(IPriceCheck pc);
        Task<List<ISupplierLookup>> GetSuppliers(string supplierLookupID, string supplierType);
        Task<List<IPLUPackSizeEntry>> GetAvailablePackSizes();
        Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID);
        Task<List<ITransferSite>> GetTransferSiteList();
        Task<List<ITransfer>> GetTransferList(string siteID, string transferType);
        Task<ITransfer> GetTransferLines(ITransfer transfer);
        Task<ITransferLine> GetTransferPLU(ITransfer transfer, string pluID);
        Task<ITransfer> TransferUpdate(ITransfer transfer);
        Task<bool> TransferCommit(string transferID, string operation);
    }
}
