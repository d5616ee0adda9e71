/*
 * Picks the data layer for the chosen back office once, in the constructor. It then answers each
 * IDataLayer call by calling the same member on that layer with the same arguments and returning
 * its result or task unchanged. Only DataLayerType.WinRetail is accepted, so every instance that
 * exists has an inner layer. Nothing here awaits, checks arguments, retries or catches, so
 * results, nulls and exceptions all come from the inner layer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Models;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    // The data layer the view models use: hands each call on to the back office's own data layer.
    public class DataAccessLayer : IDataLayer
    {
        /// <summary>
        /// Set once by the constructor and never replaced, so every call on one instance reaches
        /// the same inner layer object.
        /// </summary>
        private readonly IDataLayer dataLayer;

        public DataAccessLayer(DataLayerType dataLayerType)
        {
            switch (dataLayerType)
            {
                case DataLayerType.WinRetail:
                    this.dataLayer = new DataLayer_WinRetail();
                    break;
                default:
                    // The message names the enum value, e.g. "<member> back office is not
                    // supported". The exception leaves the constructor, so the caller gets no
                    // object.
                    throw new NotSupportedException(dataLayerType + " back office is not supported");
            }
        }

        /// <summary>
        /// The members are expression-bodied, not async: each returns the inner task itself. An
        /// exception the inner method throws before it returns a task comes straight out of this
        /// call rather than out of an await.
        /// </summary>
        public Task<bool> Connect() => this.dataLayer.Connect();

        public Task<IPriceCheck> GetPluDetails(string strScanCode) => this.dataLayer.GetPluDetails(strScanCode);

        /// <summary>
        /// User, privilege and menu lookups pass the name on as given, so its case, spaces or
        /// emptiness reach the inner layer unchanged.
        /// </summary>
        public Task<IUser> GetUser(string userName) => this.dataLayer.GetUser(userName);

        public Task<Tuple<string, string>> GetUnitIdAndName() => this.dataLayer.GetUnitIdAndName();

        public Task<List<IControlPrivileges>> GetUserPrivileges(string userName) => this.dataLayer.GetUserPrivileges(userName);

        public Task<List<IMenuOptions>> GetMenuOptions(string userName) => this.dataLayer.GetMenuOptions(userName);

        /// <summary>
        /// The default value is passed on, not applied here; whether it is used is decided by the
        /// inner layer.
        /// </summary>
        public Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault) => this.dataLayer.GetStringSystemSettingID(strSystemSettingID, settingDefault);

        public Task<string> GetWholesalerAddInfo(string flagID, string SupplierID, string Category, string settingDefault) => this.dataLayer.GetWholesalerAddInfo(flagID, SupplierID, Category, settingDefault);

        public Task<ILabelPrintBO> PrintPLULabel(string strScanCode) => this.dataLayer.PrintPLULabel(strScanCode);

        public Task<bool> IsMultiSite() => this.dataLayer.IsMultiSite();

        public Task<decimal> GetMainCodeStock(string mainCode, string supplierID) => this.dataLayer.GetMainCodeStock(mainCode, supplierID);

        public Task ForceConnect() => this.dataLayer.ForceConnect();

        /// <summary>
        /// This is the only synchronous member: it returns the inner layer's answer at once, with
        /// no task to await.
        /// </summary>
        public bool IsConnectionLost() => this.dataLayer.IsConnectionLost();

        public Task<List<IPLULookupEntry>> GetPLUMatches(string strScanCode) => this.dataLayer.GetPLUMatches(strScanCode);

        /// <summary>
        /// Calls that take a model object, like this IPriceCheck or the IOrder, IDelivery and
        /// IReturn calls below, pass the same reference on. Any change the inner layer makes to
        /// that object is seen by the caller.
        /// </summary>
        public Task<IPriceCheck> GetExtraPLUDetails(IPriceCheck pc) => this.dataLayer.GetExtraPLUDetails(pc);

        public Task<IPriceCheck> PLUAdd(IPriceCheck pc) => this.dataLayer.PLUAdd(pc);

        public Task<List<ISupplierLookup>> GetSuppliers(string supplierLookupID, string supplierType) => this.dataLayer.GetSuppliers(supplierLookupID, supplierType);

        public Task<List<IPLUPackSizeEntry>> GetAvailablePackSizes() => this.dataLayer.GetAvailablePackSizes();

        public Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID) => this.dataLayer.IsPLULinkedToSupplier(siteID, pluID, supplierID);

        public Task<List<IOrder>> GetOrderList(string siteID, string supplierType) => this.dataLayer.GetOrderList(siteID, supplierType);

        public Task<IOrder> GetOrderLines(IOrder order) => this.dataLayer.GetOrderLines(order);

        /// <summary>
        /// The order calls return Task&lt;IOrder&gt;; whether that is the object passed in or a new
        /// one is decided by the inner layer, and nothing here guarantees either.
        /// </summary>
        public Task<IOrder> OrderUpdate(IOrder order) => this.dataLayer.OrderUpdate(order);

        public Task<IOrder> GetOrderTotals(IOrder order) => this.dataLayer.GetOrderTotals(order);

        public Task<IOrder> GetOrderCounts(string siteID) => this.dataLayer.GetOrderCounts(siteID);

        /// <summary>
        /// The authorise calls return a plain Task, so completion, or a fault from the inner layer,
        /// is all the caller learns.
        /// </summary>
        public Task OrderAuthorise(IOrder order) => this.dataLayer.OrderAuthorise(order);

        public Task<List<IPLUPackSizeEntry>> GetPackSizesForSuppliedPLU(string siteID, string pluID, string supplierID) => this.dataLayer.GetPackSizesForSuppliedPLU(siteID, pluID, supplierID);

        public Task<List<IDelivery>> GetDeliveryListNonOrder(string siteID) => this.dataLayer.GetDeliveryListNonOrder(siteID);

        public Task<IDelivery> GetDeliveryLines(IDelivery delivery) => this.dataLayer.GetDeliveryLines(delivery);

        public Task<List<IOrder>> GetOrderListForDelivery(string siteID, string supplierType) => this.dataLayer.GetOrderListForDelivery(siteID, supplierType);

        public Task<List<IDeliveryLine>> GetDeliveryOrderMatch(IDelivery delivery, string matchType) => this.dataLayer.GetDeliveryOrderMatch(delivery, matchType);

        public Task<IDeliveryLine> GetDeliveryLinePLU(IDelivery delivery, string pluID) => this.dataLayer.GetDeliveryLinePLU(delivery, pluID);

        public Task<IDeliveryLine> GetOrderDeliveryPLU(IOrder order, IDeliveryLine line) => this.dataLayer.GetOrderDeliveryPLU(order, line);

        public Task<IDelivery> DeliveryUpdate(IDelivery delivery) => this.dataLayer.DeliveryUpdate(delivery);

        public Task<IDelivery> GetDeliveryTotals(IDelivery delivery) => this.dataLayer.GetDeliveryTotals(delivery);

        public Task<IDelivery> GetDeliveryCounts(string siteID) => this.dataLayer.GetDeliveryCounts(siteID);

        public Task DeliveryAuthorise(IDelivery delivery) => this.dataLayer.DeliveryAuthorise(delivery);

        public Task<List<IReason>> ReductionReasonsGet() => this.dataLayer.ReductionReasonsGet();

        public Task ReductionAdd(IReduction reduction) => this.dataLayer.ReductionAdd(reduction);
        public Task<List<IPLULookupEntry>> GetPluDetailsByDescription(string description) => this.dataLayer.GetPluDetailsByDescription(description);

        public Task<IGapCheck> GetPluSLSDetails(string siteID, string pluID, string supplierID, string pluOuterSizeID) => this.dataLayer.GetPluSLSDetails(siteID, pluID, supplierID, pluOuterSizeID);

        public Task GapCheckProcess(IGapCheck gc) => this.dataLayer.GapCheckProcess(gc);

        public Task<List<IGroupDepartmentEntry>> GetPLUGroupsDepartments() => this.dataLayer.GetPLUGroupsDepartments();

        public Task<List<IVATScaleEntry>> GetVATScales() => this.dataLayer.GetVATScales();

        public Task<List<ILabelType>> GetPLULabelTypes() => this.dataLayer.GetPLULabelTypes();

        public Task<IPriceCheck> PLUUpdate(IPriceCheck pc) => this.dataLayer.PLUUpdate(pc);

        public Task<List<IStoreSetupLabelEntry>> GetStoreSetupLastScannedPLUs(string unitID, string shelfID) => this.dataLayer.GetStoreSetupLastScannedPLUs(unitID, shelfID);

        public Task StoreSetupAddShelfLabel(string unitID, string shelfID, string pluID) => this.dataLayer.StoreSetupAddShelfLabel(unitID, shelfID, pluID);

        public Task<IPriceCheck> GetPLUFromStoreSetupMaster(string pluID) => this.dataLayer.GetPLUFromStoreSetupMaster(pluID);

        public Task<bool> AddStoreSetupPLUNotFound(string unitID, string pluID, string shelfID, string description, string comment) => this.dataLayer.AddStoreSetupPLUNotFound(unitID, pluID, shelfID, description, comment);

        public Task<List<IReturn>> GetReturns(string siteID) => this.dataLayer.GetReturns(siteID);

        public Task<IReturn> GetReturnLines(IReturn returnRecord) => this.dataLayer.GetReturnLines(returnRecord);

        public Task<IReturnLine> GetReturnLinePLU(IReturn returnRecord, string pluID) => this.dataLayer.GetReturnLinePLU(returnRecord, pluID);

        public Task<IReturn> ReturnsUpdate(IReturn returnRecord) => this.dataLayer.ReturnsUpdate(returnRecord);

        public Task<List<ITransferSite>> GetTransferSiteList() => this.dataLayer.GetTransferSiteList();

        public Task<List<ITransfer>> GetTransferList(string siteID, string transferType) => this.dataLayer.GetTransferList(siteID, transferType);

        public Task<ITransfer> GetTransferLines(ITransfer transfer) => this.dataLayer.GetTransferLines(transfer);

        public Task<ITransferLine> GetTransferPLU(ITransfer transfer, string pluID) => this.dataLayer.GetTransferPLU(transfer, pluID);

        public Task<ITransfer> TransferUpdate(ITransfer transfer) => this.dataLayer.TransferUpdate(transfer);

        /// <summary>
        /// TransferCommit's bool comes straight from the inner layer; this class gives no meaning
        /// to true or false.
        /// </summary>
        public Task<bool> TransferCommit(string transferID, string operation) => this.dataLayer.TransferCommit(transferID, operation);

        public Task<List<IStockSheet>> GetStockSheetList(string siteID) => this.dataLayer.GetStockSheetList(siteID);

        public Task<IStockSheet> GetStockSheetLines(IStockSheet sheet, string unitID) => this.dataLayer.GetStockSheetLines(sheet, unitID);

        public Task<List<IGroupDepartmentEntry>> GetGroupList() => this.dataLayer.GetGroupList();

        public Task<IStockSheetLine> GetStockSheetPLU(IStockSheet sheet, string scanCode) => this.dataLayer.GetStockSheetPLU(sheet, scanCode);

        /// <summary>
        /// The groups arrive as IEnumerable&lt;object&gt; and are not enumerated here, so a lazy
        /// sequence runs only if and when the inner layer reads it.
        /// </summary>
        public Task<IStockSheet> StockSheetAdd(string note, IEnumerable<object> groups) => this.dataLayer.StockSheetAdd(note, groups);

        public Task<IStockSheet> StockSheetUpdate(IStockSheet sheet) => this.dataLayer.StockSheetUpdate(sheet);

        public Task<string> GetMostRecentZReadDate(string siteID) => this.dataLayer.GetMostRecentZReadDate(siteID);

        public Task<List<IStockAdjustment>> StockAdjustmentGet(string siteID) => this.dataLayer.StockAdjustmentGet(siteID);

        public Task StockAdjustmentAdd(IStockAdjustment adjustment) => this.dataLayer.StockAdjustmentAdd(adjustment);

        public Task<List<IReason>> StockAdjustmentReasonsGet() => this.dataLayer.StockAdjustmentReasonsGet();

        public Task<List<IWastage>> WastageGet(string siteID) => this.dataLayer.WastageGet(siteID);

        public Task WastageAdd(IWastage wastage) => this.dataLayer.WastageAdd(wastage);

        public Task<List<IReason>> WastageReasonsGet() => this.dataLayer.WastageReasonsGet();

        /// <summary>
        /// This asks the inner layer for the price as a decimal, apart from
        /// Utilities.GetNonPLUBarcodePrice, which works out a double from the barcode's own digits.
        /// </summary>
        public Task<decimal> GetNonPLUBarcodePrice(string barcode) => this.dataLayer.GetNonPLUBarcodePrice(barcode);
    

        public Task<List<IDealCheck>> getDealDetailsByPLU(string siteID, string pluID, string filter) => this.dataLayer.getDealDetailsByPLU(siteID, pluID, filter);

        public Task<IDealCheck> getPLUsOnPromotion(IDealCheck deal) => this.dataLayer.getPLUsOnPromotion(deal);

        /// <summary>
        /// Unlike the deal lookups above, this takes the concrete DealCheck type rather than
        /// IDealCheck, so a caller holding only an IDealCheck must cast.
        /// </summary>
        public Task<string> DealCheckProcess(DealCheck deal) => this.dataLayer.DealCheckProcess(deal);
    }
}
