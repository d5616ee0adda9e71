/*
 * DataLayerType names the kinds of back office a data layer can target. IDataLayer is the contract
 * a back-office adapter implements: connecting, then looking up products, users, privileges, menus
 * and settings. After that come grouped operations for orders, deliveries, price reductions, gap
 * checks, store setup, returns, transfers, stock sheets, adjustments, wastage and deal checks.
 * PriceCheck.GetPLUExtraDetails calls GetExtraPLUDetails with itself and treats a null result, or
 * the same instance coming back, as nothing to copy.
 */
using ZENVIVIO.RetailPDA.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    /// <summary>
    /// Kinds of back office a data layer can target.
    /// </summary>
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
        /// <summary>
        /// Resolves a scan code to a full IPriceCheck record.
        /// </summary>
        Task<IPriceCheck> GetPluDetails(string strScanCode);
        Task<IUser> GetUser(string userName);
        Task<Tuple<string, string>> GetUnitIdAndName();
        Task<List<IControlPrivileges>> GetUserPrivileges(string userName);
        Task<List<IMenuOptions>> GetMenuOptions(string userName);
        /// <summary>
        /// The caller supplies a default value alongside the setting ID.
        /// </summary>
        Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault);
        Task<string> GetWholesalerAddInfo(string flagID, string SupplierID, string Category, string settingDefault);
        Task<ILabelPrintBO> PrintPLULabel(string strScanCode);
        Task<bool> IsMultiSite();
        Task<decimal> GetMainCodeStock(string mainCode, string supplierID);
        Task ForceConnect();
        /// <summary>
        /// The only synchronous member; every other member returns a Task.
        /// </summary>
        bool IsConnectionLost();
        Task<List<IPLULookupEntry>> GetPLUMatches(string strScanCode);
        /// <summary>
        /// Implementations may either fill pc in place and return it, or return a new object.
        /// PriceCheck copies UnitsOnOrder, the four weekly sales figures and LastOrderDate only
        /// from a distinct, non-null result.
        /// </summary>
        Task<IPriceCheck> GetExtraPLUDetails(IPriceCheck pc);
        /// <summary>
        /// PLUAdd and PLUUpdate both take and return an IPriceCheck; callers should keep the
        /// returned record.
        /// </summary>
        Task<IPriceCheck> PLUAdd(IPriceCheck pc);
        Task<List<ISupplierLookup>> GetSuppliers(string supplierLookupID, string supplierType);
        Task<List<IPLUPackSizeEntry>> GetAvailablePackSizes();
        Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID);
        // Orders
        Task<List<IOrder>> GetOrderList(string siteID, string supplierType);
        /// <summary>
        /// GetOrderLines, OrderUpdate and GetOrderTotals each take an IOrder and return one.
        /// Whether it is the same instance depends on the implementation, so callers should use the
        /// returned value.
        /// </summary>
        Task<IOrder> GetOrderLines(IOrder order);
        Task<IOrder> OrderUpdate(IOrder order);
        Task<IOrder> GetOrderTotals(IOrder order);
        /// <summary>
        /// Takes only a site ID, yet returns an IOrder to carry the counts.
        /// </summary>
        Task<IOrder> GetOrderCounts(string siteID);
        /// <summary>
        /// Returns no result; completion of the task is the only signal.
        /// </summary>
        Task OrderAuthorise(IOrder order);
        Task<List<IPLUPackSizeEntry>> GetPackSizesForSuppliedPLU(string siteID, string pluID, string supplierID);
        // Deliveries
        Task<List<IDelivery>> GetDeliveryListNonOrder(string siteID);
        Task<IDelivery> GetDeliveryLines(IDelivery delivery);
        Task<List<IOrder>> GetOrderListForDelivery(string siteID, string supplierType);
        /// <summary>
        /// The match type is passed as a free-form string.
        /// </summary>
        Task<List<IDeliveryLine>> GetDeliveryOrderMatch(IDelivery delivery, string matchType);
        Task<IDeliveryLine> GetDeliveryLinePLU(IDelivery delivery, string pluID);
        Task<IDeliveryLine> GetOrderDeliveryPLU(IOrder order, IDeliveryLine line);
        /// <summary>
        /// DeliveryUpdate and GetDeliveryTotals follow the same take-and-return pattern as the
        /// order methods.
        /// </summary>
        Task<IDelivery> DeliveryUpdate(IDelivery delivery);
        Task<IDelivery> GetDeliveryTotals(IDelivery delivery);
        Task<IDelivery> GetDeliveryCounts(string siteID);
        Task DeliveryAuthorise(IDelivery delivery);
        // Price reductions
        Task<List<IReason>> ReductionReasonsGet();
        Task ReductionAdd(IReduction reduction);
        Task<List<IPLULookupEntry>> GetPluDetailsByDescription(string description);
        Task<IGapCheck> GetPluSLSDetails(string siteID, string pluID, string supplierID, string pluOuterSizeID);
        Task GapCheckProcess(IGapCheck gc);
        Task<List<IGroupDepartmentEntry>> GetPLUGroupsDepartments();
        Task<List<IVATScaleEntry>> GetVATScales();
        Task<List<ILabelType>> GetPLULabelTypes();
        Task<IPriceCheck> PLUUpdate(IPriceCheck pc);
        Task<List<IStoreSetupLabelEntry>> GetStoreSetupLastScannedPLUs(string unitID, string shelfID);
        Task StoreSetupAddShelfLabel(string unitID, string shelfID, string pluID);
        Task<IPriceCheck> GetPLUFromStoreSetupMaster(string pluID);
        Task<bool> AddStoreSetupPLUNotFound(string unitID, string pluID, string shelfID, string description, string comment);
        Task<List<IReturn>> GetReturns(string siteID);
        Task<IReturn> GetReturnLines(IReturn returnRecord);
        Task<IReturnLine> GetReturnLinePLU(IReturn returnRecord, string pluID);
        Task<IReturn> ReturnsUpdate(IReturn returnRecord);
        Task<List<ITransferSite>> GetTransferSiteList();
        Task<List<ITransfer>> GetTransferList(string siteID, string transferType);
        Task<ITransfer> GetTransferLines(ITransfer transfer);
        Task<ITransferLine> GetTransferPLU(ITransfer transfer, string pluID);
        Task<ITransfer> TransferUpdate(ITransfer transfer);
        /// <summary>
        /// Identifies the transfer by ID string and the action by an operation string, and reports
        /// the outcome as a bool.
        /// </summary>
        Task<bool> TransferCommit(string transferID, string operation);
        // Stock sheets, adjustments, wastage
        Task<List<IStockSheet>> GetStockSheetList(string siteID);
        Task<IStockSheet> GetStockSheetLines(IStockSheet sheet, string unitID);
        Task<List<IGroupDepartmentEntry>> GetGroupList();
        Task<IStockSheetLine> GetStockSheetPLU(IStockSheet sheet, string scanCode);
        /// <summary>
        /// The groups are typed only as IEnumerable&lt;object&gt;, so the compiler does not check
        /// their element type.
        /// </summary>
        Task<IStockSheet> StockSheetAdd(string note, IEnumerable<object> groups);
        Task<IStockSheet> StockSheetUpdate(IStockSheet sheet);
        Task<string> GetMostRecentZReadDate(string siteID);
        Task<List<IStockAdjustment>> StockAdjustmentGet(string siteID);
        Task StockAdjustmentAdd(IStockAdjustment adjustment);
        Task<List<IReason>> StockAdjustmentReasonsGet();
        Task<List<IWastage>> WastageGet(string siteID);
        Task WastageAdd(IWastage wastage);
        Task<List<IReason>> WastageReasonsGet();
        Task<decimal> GetNonPLUBarcodePrice(string barcode);
    
        // Deal check
        Task<List<IDealCheck>> getDealDetailsByPLU(string siteID, string pluID, string filter);
        /// <summary>
        /// Takes an IDealCheck and returns one holding the promoted PLUs.
        /// </summary>
        Task<IDealCheck> getPLUsOnPromotion(IDealCheck deal);
        /// <summary>
        /// Unlike the other members, it takes the concrete DealCheck type rather than an interface,
        /// and returns a string.
        /// </summary>
        Task<string> DealCheckProcess(DealCheck deal);
    }
}
