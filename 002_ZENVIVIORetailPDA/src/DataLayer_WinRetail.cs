using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZENVIVIO.RetailPDA.Models;
using Microsoft.AppCenter.Analytics;
using System.Collections;
using Xamarin.Forms;
using System.Net.Sockets;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    public class DataLayer_WinRetail : IDataLayer
    {
        private NetworkStream ApplicationStream; 

        public string ServerIP;
        public int ServerPort;

        public DataLayer_WinRetail()
        {
            //use socketlite to communitcate
            ServerIP = Application.Current.Properties.ContainsKey("IPAddress") ? Application.Current.Properties["IPAddress"].ToString() : "10.10.190.70";
            ServerPort = Application.Current.Properties.ContainsKey("IPPort") ? Convert.ToInt32(Application.Current.Properties["IPPort"]) : GlobalData.SERVER_PORT;
            WRCommunication.ServerIP = ServerIP;
            WRCommunication.ServerPort = ServerPort;
            
            WRCommunication.bytesToSend = new byte[256];
            
            WRCommunication.buffer = new byte[WRCommunication.iBufferLength];
            WRCommunication.retryProvider = new RetryWithExponentialBackoff(20, 1000, 5000);
        }
        public async Task<List<IControlPrivileges>> GetUserPrivileges(string userName)
        {
            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("SiteID");
            alParameterNames.Add("UserName");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add("DEFST");
            alParameterValues.Add(userName);

            List<IControlPrivileges> controlPrivileges = new List<IControlPrivileges>();
            await Task.Delay(1);

            DataSet dataSet;
            try
            {
                dataSet = await WRCommunication.ExecuteStoredProcedure("PDAUSRPRV", alParameterNames, alParameterValues);
                if (dataSet == null)
                    return controlPrivileges;
            }
            catch (Exception)
            {
                return controlPrivileges;
            }
            if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    string siteID = row["SiteID"].ToString().Trim();
                    string user = row["UserName"].ToString().Trim();
                    string optionName = row["OptionName"].ToString().Trim();
                    string menuOptionID = row["MenuOptionID"].ToString().Trim();
                    string controlName = row["ControlName"].ToString().Trim();
                    bool isVisible = Convert.ToBoolean(row["IsVisible"]);
                    bool isEnabled = Convert.ToBoolean(row["IsEnabled"]);

                    IControlPrivileges controlPrivilege = new ControlPrivileges(siteID, user, optionName, menuOptionID, controlName, isVisible, isEnabled);
                    controlPrivileges.Add(controlPrivilege);
                }
                return controlPrivileges;
            }
            return controlPrivileges;
        }

        public async Task<List<IMenuOptions>> GetMenuOptions(string userName)
        {
            List<IMenuOptions> menuOptionList = new List<IMenuOptions>();

            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("UserName");
            alParameterNames.Add("Package");
            alParameterNames.Add("MenuID");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add(userName);
            alParameterValues.Add("WINPDA");
            alParameterValues.Add("cmdPricing");

            DataSet dataSet;
            try
            {
                dataSet = await WRCommunication.ExecuteStoredProcedure("USERACCESS", alParameterNames, alParameterValues);
                if (dataSet == null)
                    return menuOptionList;
            }
            catch (Exception)
            {
                return menuOptionList;
            }
            
            if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    string menuID = "cmdPricing";
                    string optionID = row["OptionID"].ToString().Trim();
                    string caption = row["Caption"].ToString().Trim();

                    IMenuOptions menuOptions = new MenuOptions(menuID, optionID, caption);
                    menuOptionList.Add(menuOptions);
                }
                return menuOptionList;
            }
            return menuOptionList;
        }
        public async Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault)
        {
            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("SystemSettingID");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add(strSystemSettingID);

            DataSet dsSetting;
            try
            {
                dsSetting = await WRCommunication.ExecuteStoredProcedure("SYSETADGET", alParameterNames, alParameterValues);
                if (dsSetting == null)
                return settingDefault;
            }
            catch (Exception)
            {
                return settingDefault;
            }
            alParameterNames.Clear();
            alParameterValues.Clear();

            if (dsSetting.Tables.Count > 0 && dsSetting.Tables[0].Rows.Count > 0)
                return dsSetting.Tables[0].Rows[0][0].ToString().Trim();
            else
                return settingDefault;
        }

        public async Task<string> GetWholesalerAddInfo(string strFlagID, string strSupplierID, string strCategoryID, string strDefault)
        {
            ArrayList alParameterNames = new ArrayList { "FlagID", "SupplierID", "CategoryID" };
            ArrayList alParameterValues = new ArrayList { strFlagID, strSupplierID, strCategoryID };

            DataSet dsSetting;
            try
            {
                dsSetting = await WRCommunication.ExecuteStoredProcedure("WHADDGET", alParameterNames, alParameterValues);
                if (dsSetting == null)
                    return strDefault;
            }
            catch (Exception)
            {
                return strDefault;
            }
            alParameterNames.Clear();
            alParameterValues.Clear();

            if (dsSetting.Tables.Count > 0 && dsSetting.Tables[0].Rows.Count > 0)
                return dsSetting.Tables[0].Rows[0]["Value"].ToString().Trim();
            else
                return strDefault;
        }

        public async Task<IPriceCheck> GetPluDetails(string strScanCode)
        {
            string Barcode = strScanCode.PadLeft(13, '0');

            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("SiteID");
            alParameterNames.Add("SupplierID");
            alParameterNames.Add("PLUID");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add("DEFST");
            alParameterValues.Add("DEFAULTSUPPLIER");
            alParameterValues.Add(Barcode);

            DataSet dsPriceCheck;
            try
            {
                dsPriceCheck = await WRCommunication.ExecuteStoredProcedure("PDAPLUGET", alParameterNames, alParameterValues);
                if (dsPriceCheck == null)
                    return new PriceCheck(Barcode, "NO RESULT.", "", "", 0.0M, 0.0M, 0.0M, 0.0M, "DEFAULT", DateTime.Now, 0.0M, 0.0M, 0.0M, "", "");

            }
            catch (Exception ex)
            {
                return new PriceCheck(Barcode, ex.Message, "", "", 0.0M, 0.0M, 0.0M, 0.0M, "DEFAULT", DateTime.Now, 0.0M, 0.0M, 0.0M, "", "");
            }
            alParameterNames.Clear();
            alParameterValues.Clear();

            if (dsPriceCheck.Tables.Count > 0 && dsPriceCheck.Tables[0].Rows.Count > 0)
            {
                string LabelTypeID = dsPriceCheck.Tables[0].Rows[0]["LabelTypeID"].ToString();
                string price = dsPriceCheck.Tables[0].Rows[0]["Price"].ToString();
                string rrp = dsPriceCheck.Tables[0].Rows[0]["RRP"].ToString();
                DataRow row = dsPriceCheck.Tables[0].Rows[0];

                PriceCheck pc = new PriceCheck(
                Barcode,
                dsPriceCheck.Tables[0].Rows[0]["Description"].ToString(),
                dsPriceCheck.Tables[0].Rows[0]["DepartmentDescription"].ToString(),
                dsPriceCheck.Tables[0].Rows[0]["ItemDesc"].ToString(),
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["Price"].ToString()),
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["Cost"].ToString()),
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["UnitsInStock"].ToString()),
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["VATPercentage"].ToString()),
                dsPriceCheck.Tables[0].Rows[0]["SupplierID"].ToString(),
                dsPriceCheck.Tables[0].Rows[0]["LastSold"].ToString().Trim().Length > 0 ? Convert.ToDateTime(dsPriceCheck.Tables[0].Rows[0]["LastSold"]) : DateTime.Now,
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["UnitsInOuter"].ToString()),
                Convert.ToDecimal(dsPriceCheck.Tables[0].Rows[0]["RRP"].ToString()),
                0.0M,
                dsPriceCheck.Tables[0].Rows[0]["LabelTypeID"].ToString(),
                row["MainCode"].ToString().Trim()
                );
                pc.PLUID = row["PLUID"].ToString().Trim();
                pc.PLOFCode = row["PLOFCode"].ToString().Trim();
                pc.PLUOuterSizeID = row["PLUOuterSizeID"].ToString().Trim();
                pc.IsActiveProduct = Convert.ToBoolean(row["IsActiveProduct"].ToString());
                pc.MinStockLevel = Convert.ToDecimal(row["MinStockLevel"].ToString());
                pc.MainCodeUnitsInStock = Convert.ToDecimal(row["MainCodeUnitsInStock"].ToString());
                pc.IsNonPLUBarcode = Convert.ToBoolean(row["IsNonPLUBarcode"].ToString());
                pc.ScannedPLUCode = strScanCode;
                return pc;
            }
            else
                return new PriceCheck(Barcode, "NOT ON FILE!", "", "", 0.0M, 0.0M, 0.0M, 0.0M, "DEFAULT", DateTime.Now, 0.0M, 0.0M, 0.0M, "", "");
        }

        public async Task<IPriceCheck> GetExtraPLUDetails(IPriceCheck pc)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, pc.PLUID };

            DataSet dsExtra;
            try
            {
                dsExtra = await WRCommunication.ExecuteStoredProcedure("PDAPLUEXTGET", alParameterNames, alParameterValues);
                if (dsExtra == null)
                    return pc;
            }
            catch (Exception)
            {
                return pc;
            }

            if (dsExtra.Tables.Count == 0 || dsExtra.Tables[0].Rows.Count == 0)
                return new PriceCheck(pc.PLUID, "NOT ON FILE!", "", "", 0.0M, 0.0M, 0.0M, 0.0M, "DEFAULT", DateTime.Now, 0.0M, 0.0M, 0.0M, "", "");

            DataRow row = dsExtra.Tables[0].Rows[0];
            PriceCheck extra = new PriceCheck(pc.PLUID, row["IsActiveProduct"].ToString() == "True", row["Description"].ToString().Trim(), pc.GroupDesc, pc.DepartmentDesc,
                Convert.ToDecimal(row["Price"].ToString()), pc.Cost, pc.UnitsInStock, pc.VATRate, pc.SupplierID, pc.LastSold, pc.UnitsInOuter, pc.PLUOuterSizeID,
                pc.RRP, pc.RRPMargin, pc.LabelType, pc.MainCode, pc.PLOFCode);
            extra.UnitsOnOrder = Convert.ToDecimal(row["UnitsOnOrder"].ToString());
            extra.Wk1Sales = Convert.ToDecimal(row["Wk1Sales"].ToString());
            extra.Wk2Sales = Convert.ToDecimal(row["Wk2Sales"].ToString());
            extra.Wk3Sales = Convert.ToDecimal(row["Wk3Sales"].ToString());
            extra.Wk4Sales = Convert.ToDecimal(row["Wk4Sales"].ToString());
            if (row["LastOrderDate"].ToString().Trim().Length > 0)
                extra.LastOrderDate = Convert.ToDateTime(row["LastOrderDate"].ToString());
            return extra;
        }

        public async Task<IPriceCheck> PLUAdd(IPriceCheck pc)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "Description", "ItemDesc", "TillDesc", "GroupID", "DepartmentID", "SupplierID", "Price", "Cost",
                "VATScaleEntryID", "PLUOuterSizeID", "UnitsInOuter", "RRP", "LabelTypeID", "PLOFCode", "MainCode", "PLUType", "IncludeInStocktake", "MinStockLevel", "MaxStockLevel" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, pc.PLUID, pc.Description, pc.ItemDesc, pc.TillDesc, pc.GroupID, pc.DepartmentID, pc.SupplierID, pc.NewPrice, pc.Cost,
                pc.VATScaleEntryID, pc.PLUOuterSizeID, pc.UnitsInOuter, pc.RRP, pc.LabelType, pc.PLOFCode, pc.MainCode, pc.PLUType, pc.IncludeInStocktake, pc.MinStockLevel, pc.MaxStockLevel };

            DataSet dsPLU = await WRCommunication.ExecuteStoredProcedure("PDAPLUADD", alParameterNames, alParameterValues);
            if (dsPLU != null && dsPLU.Tables.Count > 0 && dsPLU.Tables[0].Rows.Count > 0)
                pc.PLUID = dsPLU.Tables[0].Rows[0]["PLUID"].ToString().Trim();
            return pc;
        }

        public async Task<List<ISupplierLookup>> GetSuppliers(string supplierLookupID, string supplierType)
        {
            ArrayList alParameterNames = new ArrayList { "SupplierLookupID", "SupplierType" };
            ArrayList alParameterValues = new ArrayList { supplierLookupID, supplierType };

            List<ISupplierLookup> suppliers = new List<ISupplierLookup>();
            DataSet dsSuppliers;
            try
            {
                dsSuppliers = await WRCommunication.ExecuteStoredProcedure("PDASUPPLIST", alParameterNames, alParameterValues);
                if (dsSuppliers == null)
                    return suppliers;
            }
            catch (Exception)
            {
                return suppliers;
            }

            if (dsSuppliers.Tables.Count > 0)
            {
                foreach (DataRow row in dsSuppliers.Tables[0].Rows)
                    suppliers.Add(new SupplierLookup(row["SupplierID"].ToString().Trim(), row["Name"].ToString()));
            }
            return suppliers;
        }

        public async Task<List<IPLUPackSizeEntry>> GetAvailablePackSizes()
        {
            List<IPLUPackSizeEntry> packSizes = new List<IPLUPackSizeEntry>();
            DataSet dsPackSizes;
            try
            {
                dsPackSizes = await WRCommunication.ExecuteStoredProcedure("PDAPACKSIZES", new ArrayList(), new ArrayList());
                if (dsPackSizes == null)
                    return packSizes;
            }
            catch (Exception)
            {
                return packSizes;
            }

            if (dsPackSizes.Tables.Count > 0)
            {
                foreach (DataRow row in dsPackSizes.Tables[0].Rows)
                    packSizes.Add(new PLUPackSizeEntry(row["PLUOuterSizeID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        Convert.ToDecimal(row["UnitsInOuter"].ToString()), 0.0M));
            }
            return packSizes;
        }

        public async Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "SupplierID" };
            ArrayList alParameterValues = new ArrayList { siteID, pluID, supplierID };

            DataSet dsLinked = await WRCommunication.ExecuteStoredProcedure("PDASUPPPLU", alParameterNames, alParameterValues);
            return dsLinked != null && dsLinked.Tables.Count > 0 && dsLinked.Tables[0].Rows.Count > 0;
        }

        public async Task<ILabelPrintBO> PrintPLULabel(string strScanCode)
        {
            string Barcode = strScanCode.PadLeft(13, '0');

            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("SiteID");
            alParameterNames.Add("PDAID");
            alParameterNames.Add("PLUID");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add("DEFST");
            alParameterValues.Add(Application.Current.Properties["UnitID"]);
            alParameterValues.Add(strScanCode);

            DataSet dsPLULBL;
            try
            {
                dsPLULBL = await WRCommunication.ExecuteStoredProcedure("PDAPLULBL", alParameterNames, alParameterValues);
                if (dsPLULBL == null)
                    return new LabelPrintBO("000000");
            }
            catch (Exception ex)
            {
                return new LabelPrintBO("000000");
            }
            alParameterNames.Clear();
            alParameterValues.Clear();

            if (dsPLULBL.Tables.Count > 0 && dsPLULBL.Tables[0].Rows.Count > 0)
                return new LabelPrintBO(dsPLULBL.Tables[0].Rows[0]["PLUID"].ToString());
            else
                return new LabelPrintBO("000000");
        }


        public async Task<IUser> GetUser(string userName)
        {
            await Task.Delay(1);
            // USERGET
            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("UserName");
            alParameterNames.Add("App");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add(userName.ToLower());
            alParameterValues.Add("WinPDA");

            DataSet dsPasswordDetails;
            try
            {
                dsPasswordDetails = await WRCommunication.ExecuteStoredProcedure("USERGET", alParameterNames, alParameterValues);
                if (dsPasswordDetails == null)
                    return new User(userName, "NO RESULT.", "user", "one", false, true, "DEFST", "Def Store", false);
            }
            catch (Exception ex)
            {
                return new User(userName, ex.Message, "user", "one", false, true, "DEFST", "Def Store", false);
            }

            if (dsPasswordDetails.Tables.Count > 0 && dsPasswordDetails.Tables[0].Rows.Count > 0)
            {
                object firstname = dsPasswordDetails.Tables[0].Rows[0]["FirstName"];
                object lastname = dsPasswordDetails.Tables[0].Rows[0]["LastName"];
                object isSuperUser = dsPasswordDetails.Tables[0].Rows[0]["IsSuperUser"];
                int passwordLength = dsPasswordDetails.Tables[0].Rows[0]["Password"].ToString().Length;
                object isActive = dsPasswordDetails.Tables[0].Rows[0]["IsActive"];
                object withBO = dsPasswordDetails.Tables[0].Rows[0]["WithBO"];
                object siteID = dsPasswordDetails.Tables[0].Rows[0]["SiteID"];
                object sitedescription = dsPasswordDetails.Tables[0].Rows[0]["SiteDescription"];

                return new User(userName, dsPasswordDetails.Tables[0].Rows[0]["Password"].ToString(), firstname.ToString(), lastname.ToString(), Convert.ToBoolean(isSuperUser), Convert.ToBoolean(isActive), siteID.ToString().Trim(), sitedescription.ToString().Trim(), Convert.ToBoolean(withBO));
            }
            else
                return new User("1", "1", "user", "one", false, true, "DEFST", "Def Store", false);
        }

        public async Task<bool> IsMultiSite()
        {
            bool bMulti = false;
            DataSet dsPasswordDetails;

            ArrayList alParameterNames = new ArrayList();
            ArrayList alParameterValues = new ArrayList();

            try
            {
                dsPasswordDetails = await WRCommunication.ExecuteStoredProcedure("PDASITEGET", alParameterNames, alParameterValues);
                if (dsPasswordDetails == null)
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }

            if (dsPasswordDetails.Tables.Count > 0 && dsPasswordDetails.Tables[0].Rows.Count > 0)
            {
                if (dsPasswordDetails.Tables[0].Rows.Count > 1)
                {
                    bMulti = true;
                }
                else
                    bMulti = false;
            }
            return bMulti;
        }

        public async Task<decimal> GetMainCodeStock(string mainCode, string supplierID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "MainCode", "SupplierID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, mainCode, supplierID };

            DataSet dsStock;
            try
            {
                dsStock = await WRCommunication.ExecuteStoredProcedure("PDAMAINSTKGET", alParameterNames, alParameterValues);
                if (dsStock == null)
                    return 0.0M;
            }
            catch (Exception)
            {
                return 0.0M;
            }

            if (dsStock.Tables.Count > 0 && dsStock.Tables[0].Rows.Count > 0)
                return Convert.ToDecimal(dsStock.Tables[0].Rows[0]["UnitsInStock"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            else
                return 0.0M;
        }

        public async Task<List<IPLULookupEntry>> GetPLUMatches(string strScanCode)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, strScanCode };

            List<IPLULookupEntry> matches = new List<IPLULookupEntry>();
            DataSet dsMatches;
            try
            {
                dsMatches = await WRCommunication.ExecuteStoredProcedure("PDAPLUMATCH", alParameterNames, alParameterValues);
                if (dsMatches == null)
                    return matches;
            }
            catch (Exception)
            {
                return matches;
            }

            if (dsMatches.Tables.Count > 0)
            {
                foreach (DataRow row in dsMatches.Tables[0].Rows)
                    matches.Add(new PLULookupEntry(row["PLUID"].ToString().Trim(), row["Description"].ToString().Trim(), row["MatchType"].ToString().Trim()));
            }
            return matches;
        }

        public async Task ForceConnect()
        {
            await WRCommunication.EstablishConnection();
        }

        public bool IsConnectionLost()
        {
            return WRCommunication.sClient == null;
        }

        public async Task<bool> Connect()
        {
            try
            {
                await WRCommunication.EstablishConnection();
            }
            catch (Exception ex)
            {
                throw ex;
            }
             return true;
        }

        public async Task<Tuple<string, string>> GetUnitIdAndName()
        {            
            return  await WRCommunication.GetUnitIDAndName();       
        }       

        public async Task<List<ITransferSite>> GetTransferSiteList()
        {
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE };

            List<ITransferSite> sites = new List<ITransferSite>();
            DataSet dsSites;
            try
            {
                dsSites = await WRCommunication.ExecuteStoredProcedure("PDAXFERSITES", alParameterNames, alParameterValues);
                if (dsSites == null)
                    return sites;
            }
            catch (Exception)
            {
                return sites;
            }

            if (dsSites.Tables.Count > 0)
            {
                foreach (DataRow row in dsSites.Tables[0].Rows)
                    sites.Add(new TransferSite(row));
            }
            return sites;
        }

        public async Task<List<ITransfer>> GetTransferList(string siteID, string transferType)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "TransferType" };
            ArrayList alParameterValues = new ArrayList { siteID, transferType };

            List<ITransfer> transfers = new List<ITransfer>();
            DataSet dsTransfers;
            try
            {
                dsTransfers = await WRCommunication.ExecuteStoredProcedure("PDAXFERLIST", alParameterNames, alParameterValues);
                if (dsTransfers == null)
                    return transfers;
            }
            catch (Exception)
            {
                return transfers;
            }

            if (dsTransfers.Tables.Count > 0)
            {
                foreach (DataRow row in dsTransfers.Tables[0].Rows)
                    transfers.Add(new Transfer(row));
            }
            return transfers;
        }

        public async Task<ITransfer> GetTransferLines(ITransfer transfer)
        {
            ArrayList alParameterNames = new ArrayList { "TransferID" };
            ArrayList alParameterValues = new ArrayList { transfer.TransferID };

            DataSet dsLines = await WRCommunication.ExecuteStoredProcedure("PDAXFERLINES", alParameterNames, alParameterValues);

            transfer.Lines = new List<ITransferLine>();
            if (dsLines != null && dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    transfer.Lines.Add(new TransferLine(row));
            }
            return transfer;
        }

        public async Task<ITransferLine> GetTransferPLU(ITransfer transfer, string pluID)
        {
            ArrayList alParameterNames = new ArrayList { "TransferID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { transfer.TransferID, pluID };

            DataSet dsLine = await WRCommunication.ExecuteStoredProcedure("PDAXFERPLU", alParameterNames, alParameterValues);
            if (dsLine != null && dsLine.Tables.Count > 0 && dsLine.Tables[0].Rows.Count > 0)
                return new TransferLine(dsLine.Tables[0].Rows[0]);

            TransferLine line = new TransferLine(transfer.TransferID);
            line.PLUID = pluID;
            return line;
        }

        public async Task<ITransfer> TransferUpdate(ITransfer transfer)
        {
            ArrayList alParameterNames = new ArrayList { "TransferID", "FromSiteID", "ToSiteID", "Note" };
            ArrayList alParameterValues = new ArrayList { transfer.TransferID, transfer.FromSiteID, transfer.ToSiteID, transfer.Note };
            if (transfer.Lines.Count > 0)
            {
                ITransferLine line = transfer.Lines[0];
                alParameterNames.AddRange(new string[] { "Op", "RecordID", "PLUID", "Units", "Outers", "DeliveredUnits", "DeliveredOuters" });
                alParameterValues.AddRange(new object[] { line.Op ?? "", line.RecordID, line.PLUID, line.Units, line.Outers, line.DeliveredUnits, line.DeliveredOuters });
            }

            DataSet dsTransfer = await WRCommunication.ExecuteStoredProcedure("PDAXFERUPDATE", alParameterNames, alParameterValues);
            if (dsTransfer == null || dsTransfer.Tables.Count == 0 || dsTransfer.Tables[0].Rows.Count == 0)
                return null;

            DataRow row = dsTransfer.Tables[0].Rows[0];
            ITransfer updated = new Transfer(row);
            updated.TransferType = transfer.TransferType;
            if (transfer.Lines.Count > 0)
                updated.Lines.Add(new TransferLine(row));
            return updated;
        }

        public async Task<bool> TransferCommit(string transferID, string operation)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "TransferID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, transferID };

            DataSet dsCommit = await WRCommunication.ExecuteStoredProcedure(operation, alParameterNames, alParameterValues);
            return dsCommit != null && dsCommit.Tables.Count > 0 && dsCommit.Tables[0].Rows.Count > 0
                && Convert.ToBoolean(dsCommit.Tables[0].Rows[0]["Committed"].ToString());
        }
    }
}
