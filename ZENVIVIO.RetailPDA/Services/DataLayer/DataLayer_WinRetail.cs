/*
 * Implements the data layer over the back-office server. Each method pairs parameter names and
 * values by position in two ArrayLists, sends them as one stored-procedure request through
 * WRCommunication.ExecuteStoredProcedure, and maps rows of the first returned table onto model
 * objects. The constructor must run before any request, since it sets WRCommunication's shared
 * address, buffers and retry provider, and the socket must then be opened with Connect or
 * ForceConnect. Most lookups catch failures and return an empty list, a default object or their
 * input. Several saves throw when no row comes back. Most site codes come from
 * GlobalData.SITECODE; a few requests send the fixed "DEFST".
 */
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

        /// <summary>
        /// The constructor copies these into WRCommunication's static fields, so changing them
        /// afterwards does not affect requests.
        /// </summary>
        public string ServerIP;
        public int ServerPort;

        /// <summary>
        /// Takes the server address and port from the app's stored Properties under "IPAddress" and
        /// "IPPort", falling back to a built-in address and GlobalData.SERVER_PORT. WRCommunication
        /// is static, so creating a second instance replaces the shared address, buffers and retry
        /// provider for every caller.
        /// </summary>
        public DataLayer_WinRetail()
        {
            //use socketlite to communitcate
            ServerIP = Application.Current.Properties.ContainsKey("IPAddress") ? Application.Current.Properties["IPAddress"].ToString() : "10.10.190.70";
            // Convert.ToInt32 throws FormatException when the stored port is not numeric text, so
            // the constructor fails instead of falling back.
            ServerPort = Application.Current.Properties.ContainsKey("IPPort") ? Convert.ToInt32(Application.Current.Properties["IPPort"]) : GlobalData.SERVER_PORT;
            WRCommunication.ServerIP = ServerIP;
            WRCommunication.ServerPort = ServerPort;
            
            WRCommunication.bytesToSend = new byte[256];
            
            WRCommunication.buffer = new byte[WRCommunication.iBufferLength];
            // Every ExecuteStoredProcedure call retries IOExceptions through this provider.
            WRCommunication.retryProvider = new RetryWithExponentialBackoff(20, 1000, 5000);
        }
        /// <summary>
        /// Fetches the user's control privileges through PDAUSRPRV, always for site "DEFST" rather
        /// than GlobalData.SITECODE, and builds one ControlPrivileges per row from trimmed strings.
        /// A failed request, a null reply and an empty table all return the same empty list, so a
        /// communication failure looks like a user with no privileges.
        /// </summary>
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
                    // Convert.ToBoolean on the text column accepts "True" or "False" in any letter
                    // case. Any other text, such as "1", throws FormatException, and since this
                    // happens outside the try the exception leaves the method.
                    bool isVisible = Convert.ToBoolean(row["IsVisible"]);
                    bool isEnabled = Convert.ToBoolean(row["IsEnabled"]);

                    IControlPrivileges controlPrivilege = new ControlPrivileges(siteID, user, optionName, menuOptionID, controlName, isVisible, isEnabled);
                    controlPrivileges.Add(controlPrivilege);
                }
                return controlPrivileges;
            }
            return controlPrivileges;
        }

        /// <summary>
        /// Lists the options the user may use on menu "cmdPricing" of a fixed package through
        /// USERACCESS. Every MenuOptions gets "cmdPricing" as its MenuID whatever the row holds;
        /// failures and empty replies give an empty list.
        /// </summary>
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
        /// <summary>
        /// Reads one system setting through SYSETADGET and returns the first column of the first
        /// row, trimmed. On failure, a null reply or no rows it returns settingDefault. For
        /// example, a reply "Value\r\n 5 \r\n" yields "5".
        /// </summary>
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

        /// <summary>
        /// Works like GetStringSystemSettingID but sends flag, supplier and category to WHADDGET
        /// and returns the "Value" column of the first row, or strDefault. A reply without a
        /// "Value" column makes the row lookup throw ArgumentException outside the try.
        /// </summary>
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

        /// <summary>
        /// Looks up a scanned code through PDAPLUGET for site "DEFST" and supplier
        /// "DEFAULTSUPPLIER", after left-padding the code with zeros to 13 characters; "12345" is
        /// sent as "0000000012345". A null reply returns a PriceCheck whose description is "NO
        /// RESULT.". An exception puts its message there, which for a communication failure is
        /// "Invoker failure". An empty reply gives "NOT ON FILE!".
        /// </summary>
        public async Task<IPriceCheck> GetPluDetails(string strScanCode)
        {
            // PadLeft leaves codes of 13 characters or more unchanged.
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

                // Convert.ToDecimal and Convert.ToDateTime here parse with the device's current
                // culture, unlike GetMainCodeStock, which passes InvariantCulture. A blank
                // LastSold falls back to DateTime.Now.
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
                // PLUID takes the server's trimmed value, while ScannedPLUCode keeps the code
                // exactly as scanned, before padding. The boolean columns throw FormatException
                // unless they read True or False.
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

        /// <summary>
        /// Refreshes a product through PDAPLUEXTGET for the current site. It builds a new
        /// PriceCheck that takes the active flag, description and price from the reply and every
        /// other field from the object passed in, then adds units on order and four weeks of sales.
        /// A failed or null request returns the input unchanged. An empty reply returns a new "NOT
        /// ON FILE!" object, so in that case the input's details are not carried over.
        /// </summary>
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
            // The active flag is compared with the exact text "True", so "true" or "1" counts as
            // inactive.
            PriceCheck extra = new PriceCheck(pc.PLUID, row["IsActiveProduct"].ToString() == "True", row["Description"].ToString().Trim(), pc.GroupDesc, pc.DepartmentDesc,
                Convert.ToDecimal(row["Price"].ToString()), pc.Cost, pc.UnitsInStock, pc.VATRate, pc.SupplierID, pc.LastSold, pc.UnitsInOuter, pc.PLUOuterSizeID,
                pc.RRP, pc.RRPMargin, pc.LabelType, pc.MainCode, pc.PLOFCode);
            extra.UnitsOnOrder = Convert.ToDecimal(row["UnitsOnOrder"].ToString());
            extra.Wk1Sales = Convert.ToDecimal(row["Wk1Sales"].ToString());
            extra.Wk2Sales = Convert.ToDecimal(row["Wk2Sales"].ToString());
            extra.Wk3Sales = Convert.ToDecimal(row["Wk3Sales"].ToString());
            extra.Wk4Sales = Convert.ToDecimal(row["Wk4Sales"].ToString());
            // LastOrderDate is set only when the column is not blank. The text must then match
            // dd/MM/yyyy HH:mm:ss exactly under the invariant culture; any other layout throws
            // FormatException out of the method.
            if (row["LastOrderDate"].ToString().Trim().Length > 0)
                extra.LastOrderDate = DateTime.ParseExact(row["LastOrderDate"].ToString().Trim(), "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            return extra;
        }

        /// <summary>
        /// Creates a product through PDAPLUADD. It sends 21 names and 21 values in matching
        /// positions, with NewPrice going out as the Price parameter, so adding a parameter means
        /// inserting into both lists at the same index. There is no catch: a communication failure
        /// throws, and so does any null value, because every value is turned into text. When the
        /// reply has a row, its PLUID replaces the input's; otherwise the input comes back as sent.
        /// </summary>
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

        /// <summary>
        /// Lists suppliers for a lookup ID and type through PDASUPPLIST, trimming supplier IDs but
        /// keeping names as sent. Only the table's existence is checked, because an empty table
        /// simply adds no entries.
        /// </summary>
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

        /// <summary>
        /// Fetches every pack size through PDAPACKSIZES with no parameters. The fourth
        /// PLUPackSizeEntry argument is 0 here, whereas GetPackSizesForSuppliedPLU passes PackCost
        /// in that position. Failures give an empty list.
        /// </summary>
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

        /// <summary>
        /// Returns true when PDASUPPPLU returns at least one row for the site, product and
        /// supplier. There is no catch, so a communication failure throws "Invoker failure" instead
        /// of returning false.
        /// </summary>
        public async Task<bool> IsPLULinkedToSupplier(string siteID, string pluID, string supplierID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "SupplierID" };
            ArrayList alParameterValues = new ArrayList { siteID, pluID, supplierID };

            DataSet dsLinked = await WRCommunication.ExecuteStoredProcedure("PDASUPPPLU", alParameterNames, alParameterValues);
            return dsLinked != null && dsLinked.Tables.Count > 0 && dsLinked.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Sends a label request through PDAPLULBL for the zero-padded code, with site "DEFST" and
        /// the handheld's stored "UnitID" as PDAID. A failure or an empty reply gives a
        /// LabelPrintBO with PLUID "000000"; otherwise the reply's PLUID is used untrimmed.
        /// </summary>
        public async Task<ILabelPrintBO> PrintPLULabel(string strScanCode)
        {
            string Barcode = strScanCode.PadLeft(13, '0');

            ArrayList alParameterNames = new ArrayList();
            alParameterNames.Add("SiteID");
            alParameterNames.Add("PDAID");
            alParameterNames.Add("PLUID");
            ArrayList alParameterValues = new ArrayList();
            alParameterValues.Add("DEFST");
            // Indexing Properties throws KeyNotFoundException when "UnitID" was never stored, and
            // this happens before the try.
            alParameterValues.Add(Application.Current.Properties["UnitID"]);
            alParameterValues.Add(Barcode);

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


        /// <summary>
        /// Fetches the user's record through USERGET, sending the name lower-cased together with a
        /// fixed app value. The User is built from the first row with the given name, the row's
        /// password text, both names, three flags and trimmed site fields. On a failed request the
        /// password position holds "NO RESULT." or the exception message. An unknown user returns a
        /// placeholder whose first two values are both "1".
        /// </summary>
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

                // IsSuperUser, IsActive and WithBO go through Convert.ToBoolean, which throws
                // FormatException unless each reads True or False; this happens outside the try.
                return new User(userName, dsPasswordDetails.Tables[0].Rows[0]["Password"].ToString(), firstname.ToString(), lastname.ToString(), Convert.ToBoolean(isSuperUser), Convert.ToBoolean(isActive), siteID.ToString().Trim(), sitedescription.ToString().Trim(), Convert.ToBoolean(withBO));
            }
            else
                return new User("1", "1", "user", "one", false, true, "DEFST", "Def Store", false);
        }

        /// <summary>
        /// Returns true only when PDASITEGET returns more than one row. One row, no rows, a null
        /// reply or any error all give false.
        /// </summary>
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

        /// <summary>
        /// Returns the UnitsInStock that PDAMAINSTKGET reports for the main code and supplier at
        /// the current site. It parses with the invariant culture, so "12.5" reads as 12.5 on any
        /// device. Failures and empty replies give 0.
        /// </summary>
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

        /// <summary>
        /// Sends the code unpadded, unlike GetPluDetails, and turns each PDAPLUMATCH row into a
        /// PLULookupEntry that includes its MatchType. Any failure gives an empty list.
        /// </summary>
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

        /// <summary>
        /// Reopens the shared socket, dropping any current one; errors from connecting reach the
        /// caller.
        /// </summary>
        public async Task ForceConnect()
        {
            await WRCommunication.EstablishConnection();
        }

        /// <summary>
        /// Tests only whether a client object exists, not whether the socket still works.
        /// EstablishConnection never sets sClient back to null, even when connecting fails.
        /// </summary>
        public bool IsConnectionLost()
        {
            return WRCommunication.sClient == null;
        }

        /// <summary>
        /// Returns true when the connection opens. A failure is rethrown, so this method never
        /// returns false.
        /// </summary>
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

        /// <summary>
        /// Passes the result through unchanged; WRCommunication yields ("-1", "-1") when the server
        /// gives no usable reply.
        /// </summary>
        public async Task<Tuple<string, string>> GetUnitIdAndName()
        {            
            return  await WRCommunication.GetUnitIDAndName();       
        }       

        // PDAORDLIST: the site's open (not yet authorised) orders with suppliers of the type (W, C, L)
        public async Task<List<IOrder>> GetOrderList(string siteID, string supplierType)
        {
            // Each row becomes an Order built from both the table and the row. Any failure or null
            // reply gives an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID", "SupplierType" };
            ArrayList alParameterValues = new ArrayList { siteID, supplierType };

            List<IOrder> orders = new List<IOrder>();
            DataSet dsOrders;
            try
            {
                dsOrders = await WRCommunication.ExecuteStoredProcedure("PDAORDLIST", alParameterNames, alParameterValues);
                if (dsOrders == null)
                    return orders;
            }
            catch (Exception)
            {
                return orders;
            }

            if (dsOrders.Tables.Count > 0)
            {
                foreach (DataRow row in dsOrders.Tables[0].Rows)
                    orders.Add(new Order(dsOrders.Tables[0], row));
            }
            return orders;
        }

        // PDAORDLINES: the order's lines
        public async Task<IOrder> GetOrderLines(IOrder order)
        {
            // order.Lines is replaced with a fresh list before the request, so on failure the
            // order comes back with no lines. LineCount is only updated after a successful read,
            // so after a failure it can still hold the earlier count.
            ArrayList alParameterNames = new ArrayList { "SiteID", "OrderID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, order.OrderID };

            order.Lines = new List<IOrderLine>();
            DataSet dsLines;
            try
            {
                dsLines = await WRCommunication.ExecuteStoredProcedure("PDAORDLINES", alParameterNames, alParameterValues);
                if (dsLines == null)
                    return order;
            }
            catch (Exception)
            {
                return order;
            }

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    order.Lines.Add(new OrderLine(row));
            }
            order.LineCount = order.Lines.Count;
            return order;
        }

        // PDAORDUPD: saves the order's one line (Lines[0]): Op "DELETE" removes it, RecordID 0 adds it, else it is updated;
        // an OrderID not on file (a new order, "ORD???????") creates the order first. Reply: OrderID, RecordID of the line.
        public async Task<IOrder> OrderUpdate(IOrder order)
        {
            // Only Lines[0] is sent, so an order with no lines throws ArgumentOutOfRangeException
            // here. There is no catch: a communication failure or a reply without a row throws.
            // Dates go out day-first under the invariant culture, and a null OrderRef or Op is
            // sent as empty text.
            IOrderLine line = order.Lines[0];
            ArrayList alParameterNames = new ArrayList { "SiteID", "OrderID", "SupplierID", "OrderDate", "DueDate", "OrderRef",
                "Op", "RecordID", "PLUID", "PLUOuterSizeID", "UnitsInOuter", "Outers", "Units", "Cost" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, order.OrderID, order.SupplierID,
                order.OrderDate.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                order.DueDate.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), order.OrderRef ?? "",
                line.Op ?? "", line.RecordID, line.PLUID, line.PLUOuterSizeID, line.UnitsInOuter, line.Outers, line.Units, line.OuterCost };

            DataSet dsOrder = await WRCommunication.ExecuteStoredProcedure("PDAORDUPD", alParameterNames, alParameterValues);
            if (dsOrder == null || dsOrder.Tables.Count == 0 || dsOrder.Tables[0].Rows.Count == 0)
                throw new Exception("Order line not saved");

            DataRow row = dsOrder.Tables[0].Rows[0];
            order.OrderID = row["OrderID"].ToString().Trim();
            line.OrderID = order.OrderID;
            // Storing the server's RecordID makes the next save of this line update it instead of
            // adding another. The order's new OrderID also replaces a placeholder ID for every
            // later line.
            line.RecordID = Convert.ToInt32(row["RecordID"].ToString());
            return order;
        }

        // PDAORDTOTALS: the order's totals
        public async Task<IOrder> GetOrderTotals(IOrder order)
        {
            // On success the first row goes to order.SetOrderTotals; any failure returns the order
            // unchanged.
            ArrayList alParameterNames = new ArrayList { "SiteID", "OrderID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, order.OrderID };

            DataSet dsTotals;
            try
            {
                dsTotals = await WRCommunication.ExecuteStoredProcedure("PDAORDTOTALS", alParameterNames, alParameterValues);
                if (dsTotals == null)
                    return order;
            }
            catch (Exception)
            {
                return order;
            }

            if (dsTotals.Tables.Count > 0 && dsTotals.Tables[0].Rows.Count > 0)
                order.SetOrderTotals(dsTotals.Tables[0].Rows[0]);
            return order;
        }

        // PDAORDCOUNTS: the number of the site's open orders with suppliers of each type
        public async Task<IOrder> GetOrderCounts(string siteID)
        {
            // Returns a new Order used only to carry the three counts. On failure the counts keep
            // the values a new Order starts with, and the count columns must be whole-number text.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            IOrder counts = new Order();
            DataSet dsCounts;
            try
            {
                dsCounts = await WRCommunication.ExecuteStoredProcedure("PDAORDCOUNTS", alParameterNames, alParameterValues);
                if (dsCounts == null)
                    return counts;
            }
            catch (Exception)
            {
                return counts;
            }

            if (dsCounts.Tables.Count > 0 && dsCounts.Tables[0].Rows.Count > 0)
            {
                DataRow row = dsCounts.Tables[0].Rows[0];
                counts.WholesalerCount = Convert.ToInt32(row["WholesalerCount"].ToString());
                counts.CentralBillingCount = Convert.ToInt32(row["CentralBillingCount"].ToString());
                counts.LocalCount = Convert.ToInt32(row["LocalCount"].ToString());
            }
            return counts;
        }

        // PDAORDAUTH: authorises (closes) the order. Reply: its OrderID; no row = not authorised.
        public async Task OrderAuthorise(IOrder order)
        {
            // There is no catch, so a communication failure surfaces as "Invoker failure" and an
            // empty reply as "Order not authorised".
            ArrayList alParameterNames = new ArrayList { "SiteID", "OrderID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, order.OrderID };

            DataSet dsOrder = await WRCommunication.ExecuteStoredProcedure("PDAORDAUTH", alParameterNames, alParameterValues);
            if (dsOrder == null || dsOrder.Tables.Count == 0 || dsOrder.Tables[0].Rows.Count == 0)
                throw new Exception("Order not authorised");
        }

        // PDAPLUSUPPPACKS: the packs each supplier supplies the product in (every supplier when SupplierID is "")
        public async Task<List<IPLUPackSizeEntry>> GetPackSizesForSuppliedPLU(string siteID, string pluID, string supplierID)
        {
            // The fourth PLUPackSizeEntry argument is PackCost here. SupplierID is set on each
            // entry, so when every supplier is listed each pack still shows whose it is. Failures
            // give an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "SupplierID" };
            ArrayList alParameterValues = new ArrayList { siteID, pluID, supplierID };

            List<IPLUPackSizeEntry> packSizes = new List<IPLUPackSizeEntry>();
            DataSet dsPackSizes;
            try
            {
                dsPackSizes = await WRCommunication.ExecuteStoredProcedure("PDAPLUSUPPPACKS", alParameterNames, alParameterValues);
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
                {
                    PLUPackSizeEntry packSize = new PLUPackSizeEntry(row["PLUOuterSizeID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        Convert.ToDecimal(row["UnitsInOuter"].ToString()), Convert.ToDecimal(row["PackCost"].ToString()));
                    packSize.SupplierID = row["SupplierID"].ToString().Trim();
                    packSizes.Add(packSize);
                }
            }
            return packSizes;
        }

        // PDADELLIST: the site's open (not yet authorised) deliveries not made against an order
        public async Task<List<IDelivery>> GetDeliveryListNonOrder(string siteID)
        {
            // One Delivery per row; any failure or null reply gives an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            List<IDelivery> deliveries = new List<IDelivery>();
            DataSet dsDeliveries;
            try
            {
                dsDeliveries = await WRCommunication.ExecuteStoredProcedure("PDADELLIST", alParameterNames, alParameterValues);
                if (dsDeliveries == null)
                    return deliveries;
            }
            catch (Exception)
            {
                return deliveries;
            }

            if (dsDeliveries.Tables.Count > 0)
            {
                foreach (DataRow row in dsDeliveries.Tables[0].Rows)
                    deliveries.Add(new Delivery(row));
            }
            return deliveries;
        }

        // PDADELLINES: the delivery's lines
        public async Task<IDelivery> GetDeliveryLines(IDelivery delivery)
        {
            // As in GetOrderLines, Lines is reset before the request and LineCount is set only
            // after a successful read, so a failure returns the delivery with no lines.
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID };

            delivery.Lines = new List<IDeliveryLine>();
            DataSet dsLines;
            try
            {
                dsLines = await WRCommunication.ExecuteStoredProcedure("PDADELLINES", alParameterNames, alParameterValues);
                if (dsLines == null)
                    return delivery;
            }
            catch (Exception)
            {
                return delivery;
            }

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    delivery.Lines.Add(new DeliveryLine(row));
            }
            delivery.LineCount = delivery.Lines.Count;
            return delivery;
        }

        // PDAORDDELLIST: the site's authorised orders with suppliers of the type (W, C, L) still to be delivered,
        // each with the delivery started against it (DeliveryID "" when none)
        public async Task<List<IOrder>> GetOrderListForDelivery(string siteID, string supplierType)
        {
            // Same shape as GetOrderList but reads PDAORDDELLIST; any failure gives an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID", "SupplierType" };
            ArrayList alParameterValues = new ArrayList { siteID, supplierType };

            List<IOrder> orders = new List<IOrder>();
            DataSet dsOrders;
            try
            {
                dsOrders = await WRCommunication.ExecuteStoredProcedure("PDAORDDELLIST", alParameterNames, alParameterValues);
                if (dsOrders == null)
                    return orders;
            }
            catch (Exception)
            {
                return orders;
            }

            if (dsOrders.Tables.Count > 0)
            {
                foreach (DataRow row in dsOrders.Tables[0].Rows)
                    orders.Add(new Order(dsOrders.Tables[0], row));
            }
            return orders;
        }

        // PDADELORDMATCH: the delivery compared with its order, MatchType "O" ordered but not delivered,
        // "N" delivered but not ordered, "D" delivered in another quantity
        public async Task<List<IDeliveryLine>> GetDeliveryOrderMatch(IDelivery delivery, string matchType)
        {
            // Sends both the delivery's ID and its order's ID, and returns a new list of
            // DeliveryLine rows without touching delivery.Lines.
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID", "OrderID", "MatchType" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID, delivery.OrderID, matchType };

            List<IDeliveryLine> lines = new List<IDeliveryLine>();
            DataSet dsLines;
            try
            {
                dsLines = await WRCommunication.ExecuteStoredProcedure("PDADELORDMATCH", alParameterNames, alParameterValues);
                if (dsLines == null)
                    return lines;
            }
            catch (Exception)
            {
                return lines;
            }

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    lines.Add(new DeliveryLine(row));
            }
            return lines;
        }

        // PDADELPLUGET: the delivery's line for the product; a blank line (no description) when it is not on the delivery yet
        public async Task<IDeliveryLine> GetDeliveryLinePLU(IDelivery delivery, string pluID)
        {
            // Starts from a DeliveryLine that holds only the delivery ID and PLUID, and loads
            // details only when a row comes back. A failed request therefore looks the same as a
            // product not yet on the delivery.
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID, pluID };

            DeliveryLine line = new DeliveryLine(delivery.DeliveryID);
            line.PLUID = pluID;
            DataSet dsLine;
            try
            {
                dsLine = await WRCommunication.ExecuteStoredProcedure("PDADELPLUGET", alParameterNames, alParameterValues);
                if (dsLine == null)
                    return line;
            }
            catch (Exception)
            {
                return line;
            }

            if (dsLine.Tables.Count > 0 && dsLine.Tables[0].Rows.Count > 0)
                line.LoadPLUDetails(dsLine.Tables[0].Rows[0]);
            return line;
        }

        // PDAORDDELPLU: what the order asked for of the line's product, set on the line
        public async Task<IDeliveryLine> GetOrderDeliveryPLU(IOrder order, IDeliveryLine line)
        {
            // OnOrder becomes true only when the order has a row for the product. Otherwise the
            // line keeps whatever order values it already had, including on failure.
            ArrayList alParameterNames = new ArrayList { "SiteID", "OrderID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, order.OrderID, line.PLUID };

            DataSet dsOrderLine;
            try
            {
                dsOrderLine = await WRCommunication.ExecuteStoredProcedure("PDAORDDELPLU", alParameterNames, alParameterValues);
                if (dsOrderLine == null)
                    return line;
            }
            catch (Exception)
            {
                return line;
            }

            if (dsOrderLine.Tables.Count > 0 && dsOrderLine.Tables[0].Rows.Count > 0)
            {
                DataRow row = dsOrderLine.Tables[0].Rows[0];
                line.OrderOuters = Convert.ToDecimal(row["OrderOuters"].ToString());
                line.OrderUnits = Convert.ToDecimal(row["OrderUnits"].ToString());
                line.OrderPLUOuterSizeID = row["OrderPLUOuterSizeID"].ToString().Trim();
                line.OrderCost = Convert.ToDecimal(row["OrderCost"].ToString());
                line.OnOrder = true;
            }
            return line;
        }

        // PDADELUPD: saves the delivery's one line (Lines[0]): Op "DELETE" removes it, RecordID 0 adds it, else it is updated;
        // a DeliveryID not on file (a new delivery, "DEL???????") creates the delivery first. Reply: DeliveryID, RecordID of the line.
        public async Task<IDelivery> DeliveryUpdate(IDelivery delivery)
        {
            // Like OrderUpdate, this sends only Lines[0], formats the date day-first under the
            // invariant culture, and writes the server's DeliveryID and RecordID back. InvoiceRef
            // goes out as DeliveryRef. Op falls back to empty text, but a null InvoiceRef or
            // OrderID makes building the request throw NullReferenceException. Communication
            // failures and empty replies throw.
            IDeliveryLine line = delivery.Lines[0];
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID", "SupplierID", "DeliveryDate", "DeliveryRef", "OrderID",
                "Op", "RecordID", "PLUID", "PLUOuterSizeID", "UnitsInOuter", "Outers", "Units", "Cost" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID, delivery.SupplierID,
                delivery.DeliveryDate.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), delivery.InvoiceRef, delivery.OrderID,
                line.Op ?? "", line.RecordID, line.PLUID, line.PLUOuterSizeID, line.UnitsInOuter, line.Outers, line.Units, line.OuterCost };

            DataSet dsDelivery = await WRCommunication.ExecuteStoredProcedure("PDADELUPD", alParameterNames, alParameterValues);
            if (dsDelivery == null || dsDelivery.Tables.Count == 0 || dsDelivery.Tables[0].Rows.Count == 0)
                throw new Exception("Delivery line not saved");

            DataRow row = dsDelivery.Tables[0].Rows[0];
            delivery.DeliveryID = row["DeliveryID"].ToString().Trim();
            line.DeliveryID = delivery.DeliveryID;
            line.RecordID = Convert.ToInt32(row["RecordID"].ToString());
            return delivery;
        }

        // PDADELTOTALS: the delivery's totals
        public async Task<IDelivery> GetDeliveryTotals(IDelivery delivery)
        {
            // On success the first row goes to delivery.SetDeliveryTotals; any failure returns the
            // delivery unchanged.
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID };

            DataSet dsTotals;
            try
            {
                dsTotals = await WRCommunication.ExecuteStoredProcedure("PDADELTOTALS", alParameterNames, alParameterValues);
                if (dsTotals == null)
                    return delivery;
            }
            catch (Exception)
            {
                return delivery;
            }

            if (dsTotals.Tables.Count > 0 && dsTotals.Tables[0].Rows.Count > 0)
                delivery.SetDeliveryTotals(dsTotals.Tables[0].Rows[0]);
            return delivery;
        }

        // PDADELCOUNTS: the number of the site's orders still to be delivered, with suppliers of each type
        public async Task<IDelivery> GetDeliveryCounts(string siteID)
        {
            // Same as GetOrderCounts, but the three counts are carried on a new Delivery.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            IDelivery counts = new Delivery();
            DataSet dsCounts;
            try
            {
                dsCounts = await WRCommunication.ExecuteStoredProcedure("PDADELCOUNTS", alParameterNames, alParameterValues);
                if (dsCounts == null)
                    return counts;
            }
            catch (Exception)
            {
                return counts;
            }

            if (dsCounts.Tables.Count > 0 && dsCounts.Tables[0].Rows.Count > 0)
            {
                DataRow row = dsCounts.Tables[0].Rows[0];
                counts.WholesalerCount = Convert.ToInt32(row["WholesalerCount"].ToString());
                counts.CentralBillingCount = Convert.ToInt32(row["CentralBillingCount"].ToString());
                counts.LocalCount = Convert.ToInt32(row["LocalCount"].ToString());
            }
            return counts;
        }

        // PDADELAUTH: authorises the delivery (books it in). Reply: its DeliveryID; no row = not authorised.
        public async Task DeliveryAuthorise(IDelivery delivery)
        {
            // There is no catch: communication failures throw "Invoker failure" and empty replies
            // throw "Delivery not authorised". Success returns nothing.
            ArrayList alParameterNames = new ArrayList { "SiteID", "DeliveryID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, delivery.DeliveryID };

            DataSet dsDelivery = await WRCommunication.ExecuteStoredProcedure("PDADELAUTH", alParameterNames, alParameterValues);
            if (dsDelivery == null || dsDelivery.Tables.Count == 0 || dsDelivery.Tables[0].Rows.Count == 0)
                throw new Exception("Delivery not authorised");
        }

        // PDARDNREASONS: the reasons a price can be reduced for
        public async Task<List<IReason>> ReductionReasonsGet()
        {
            // Each Reason gets its trimmed name and whether it requests a quantity.
            // RequestsQuantity is parsed by Convert.ToBoolean, which throws FormatException unless
            // it reads True or False.
            List<IReason> reasons = new List<IReason>();
            DataSet dsReasons;
            try
            {
                dsReasons = await WRCommunication.ExecuteStoredProcedure("PDARDNREASONS", new ArrayList(), new ArrayList());
                if (dsReasons == null)
                    return reasons;
            }
            catch (Exception)
            {
                return reasons;
            }

            if (dsReasons.Tables.Count > 0)
            {
                foreach (DataRow row in dsReasons.Tables[0].Rows)
                    reasons.Add(new Reason(row["ReasonName"].ToString().Trim(), Convert.ToBoolean(row["RequestsQuantity"].ToString())));
            }
            return reasons;
        }

        // PDARDNADD: records a price reduction (its labels). Reply: its ReductionID; no row = not recorded.
        public async Task ReductionAdd(IReduction reduction)
        {
            // Sends the thirteen reduction fields in matching positions, taking the site from the
            // reduction rather than GlobalData. Communication failures and empty replies both
            // throw.
            ArrayList alParameterNames = new ArrayList { "Op", "SiteID", "PLUID", "OriginalPLUID", "PLUDescription", "ReducedSellPrice", "CurrentSellPrice",
                "UnitCost", "Reason", "LabelsToPrint", "LabelBarcode", "Printed", "DiscountPercent" };
            ArrayList alParameterValues = new ArrayList { reduction.Op, reduction.SiteID, reduction.PLUID, reduction.OriginalPLUID, reduction.PLUDescription, reduction.ReducedSellPrice, reduction.CurrentSellPrice,
                reduction.UnitCost, reduction.Reason, reduction.LabelsToPrint, reduction.LabelBarcode, reduction.Printed, reduction.DiscountPercent };

            DataSet dsReduction = await WRCommunication.ExecuteStoredProcedure("PDARDNADD", alParameterNames, alParameterValues);
            if (dsReduction == null || dsReduction.Tables.Count == 0 || dsReduction.Tables[0].Rows.Count == 0)
                throw new Exception("Reduction not recorded");
        }

        /// <summary>
        /// Searches products by description through PDAPLUDESC for the current site. Each entry
        /// carries only the trimmed PLUID and description, and failures give an empty list.
        /// </summary>
        public async Task<List<IPLULookupEntry>> GetPluDetailsByDescription(string description)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "Description" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, description };

            List<IPLULookupEntry> plus = new List<IPLULookupEntry>();
            DataSet dsPLUs;
            try
            {
                dsPLUs = await WRCommunication.ExecuteStoredProcedure("PDAPLUDESC", alParameterNames, alParameterValues);
                if (dsPLUs == null)
                    return plus;
            }
            catch (Exception)
            {
                return plus;
            }

            if (dsPLUs.Tables.Count > 0)
            {
                foreach (DataRow row in dsPLUs.Tables[0].Rows)
                    plus.Add(new PLULookupEntry(row["PLUID"].ToString().Trim(), row["Description"].ToString().Trim()));
            }
            return plus;
        }

        /// <summary>
        /// Returns a GapCheck built from the first PDAPLUSLSGET row, or null when there is none.
        /// Communication failures throw.
        /// </summary>
        public async Task<IGapCheck> GetPluSLSDetails(string siteID, string pluID, string supplierID, string pluOuterSizeID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "SupplierID", "PLUOuterSizeID" };
            ArrayList alParameterValues = new ArrayList { siteID, pluID, supplierID, pluOuterSizeID };

            DataSet dsSLS = await WRCommunication.ExecuteStoredProcedure("PDAPLUSLSGET", alParameterNames, alParameterValues);
            if (dsSLS != null && dsSLS.Tables.Count > 0 && dsSLS.Tables[0].Rows.Count > 0)
                return new GapCheck(dsSLS.Tables[0].Rows[0]);
            return null;
        }

        /// <summary>
        /// Records a gap check through PDAGAPCHECK and ignores the reply. GapCheckDate is formatted
        /// without InvariantCulture, so the '/' in the pattern becomes the device's own date
        /// separator.
        /// </summary>
        public async Task GapCheckProcess(IGapCheck gc)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "PLUID", "PLUOuterSizeID", "GapCheckDate", "StkAtTimeOfCheck", "MinStock", "StockAdjustment", "UnitsInStock" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, GlobalData.UNITID, gc.PLUID, gc.PLUOuterSizeID, gc.GapCheckDate.ToString("dd/MM/yyyy HH:mm:ss"),
                gc.StkAtTimeOfCheck, gc.MinStock, gc.StockAdjustment, gc.UnitsInStock };

            await WRCommunication.ExecuteStoredProcedure("PDAGAPCHECK", alParameterNames, alParameterValues);
        }

        /// <summary>
        /// Each row gives department ID and name, then group ID and name, passed in that order to
        /// GroupDeparmentEntry. Failures give an empty list.
        /// </summary>
        public async Task<List<IGroupDepartmentEntry>> GetPLUGroupsDepartments()
        {
            List<IGroupDepartmentEntry> groups = new List<IGroupDepartmentEntry>();
            DataSet dsGroups;
            try
            {
                dsGroups = await WRCommunication.ExecuteStoredProcedure("PDAGRPDEPTLIST", new ArrayList(), new ArrayList());
                if (dsGroups == null)
                    return groups;
            }
            catch (Exception)
            {
                return groups;
            }

            if (dsGroups.Tables.Count > 0)
            {
                foreach (DataRow row in dsGroups.Tables[0].Rows)
                    groups.Add(new GroupDeparmentEntry(row["DeptID"].ToString().Trim(), row["DeptName"].ToString().Trim(),
                        row["GroupID"].ToString().Trim(), row["GroupName"].ToString().Trim()));
            }
            return groups;
        }

        /// <summary>
        /// Each entry gets its ID, description and Percentage, the last parsed by Convert.ToDecimal
        /// under the current culture. Failures give an empty list.
        /// </summary>
        public async Task<List<IVATScaleEntry>> GetVATScales()
        {
            List<IVATScaleEntry> vatScales = new List<IVATScaleEntry>();
            DataSet dsVATScales;
            try
            {
                dsVATScales = await WRCommunication.ExecuteStoredProcedure("PDAVATSCALES", new ArrayList(), new ArrayList());
                if (dsVATScales == null)
                    return vatScales;
            }
            catch (Exception)
            {
                return vatScales;
            }

            if (dsVATScales.Tables.Count > 0)
            {
                foreach (DataRow row in dsVATScales.Tables[0].Rows)
                    vatScales.Add(new VATScaleEntry(row["VATScaleEntryID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        Convert.ToDecimal(row["Percentage"].ToString())));
            }
            return vatScales;
        }

        /// <summary>
        /// LabelsOnPage must be whole-number text, or Convert.ToInt32 throws FormatException
        /// outside the try.
        /// </summary>
        public async Task<List<ILabelType>> GetPLULabelTypes()
        {
            List<ILabelType> labelTypes = new List<ILabelType>();
            DataSet dsLabelTypes;
            try
            {
                dsLabelTypes = await WRCommunication.ExecuteStoredProcedure("PDALBLTYPES", new ArrayList(), new ArrayList());
                if (dsLabelTypes == null)
                    return labelTypes;
            }
            catch (Exception)
            {
                return labelTypes;
            }

            if (dsLabelTypes.Tables.Count > 0)
            {
                foreach (DataRow row in dsLabelTypes.Tables[0].Rows)
                    labelTypes.Add(new LabelType(row["LabelTypeID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        Convert.ToInt32(row["LabelsOnPage"].ToString())));
            }
            return labelTypes;
        }

        /// <summary>
        /// Sends the current site, PLUID, active flag and NewPrice through PDAPLUUPD, ignores the
        /// reply and returns the same object. Communication failures reach the caller.
        /// </summary>
        public async Task<IPriceCheck> PLUUpdate(IPriceCheck pc)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "IsActiveProduct", "NewPrice" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, pc.PLUID, pc.IsActiveProduct, pc.NewPrice };

            await WRCommunication.ExecuteStoredProcedure("PDAPLUUPD", alParameterNames, alParameterValues);
            return pc;
        }

        /// <summary>
        /// Lists this handheld's labels for the shelf through PDASTSETLBLGET. A blank DatePrinted
        /// becomes null; otherwise it must match dd/MM/yyyy HH:mm:ss exactly. A null reply gives an
        /// empty list, but communication failures throw.
        /// </summary>
        public async Task<List<IStoreSetupLabelEntry>> GetStoreSetupLastScannedPLUs(string unitID, string shelfID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "ShelfID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, unitID, shelfID };

            List<IStoreSetupLabelEntry> labels = new List<IStoreSetupLabelEntry>();
            DataSet dsLabels = await WRCommunication.ExecuteStoredProcedure("PDASTSETLBLGET", alParameterNames, alParameterValues);
            if (dsLabels == null)
                return labels;

            if (dsLabels.Tables.Count > 0)
            {
                foreach (DataRow row in dsLabels.Tables[0].Rows)
                    labels.Add(new StoreSetupLabelEntry(row["ShelfID"].ToString().Trim(), row["PLUID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        row["LabelTypeID"].ToString().Trim(), Convert.ToBoolean(row["IsPrinted"].ToString()),
                        row["DatePrinted"].ToString().Trim().Length > 0 ? DateTime.ParseExact(row["DatePrinted"].ToString().Trim(), "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : (DateTime?)null,
                        row["PDAID"].ToString().Trim(), Convert.ToDecimal(row["NewPrice"].ToString())));
            }
            return labels;
        }

        /// <summary>
        /// Sends site, handheld, shelf and product through PDASTSETLBLADD and ignores the reply;
        /// failures throw.
        /// </summary>
        public async Task StoreSetupAddShelfLabel(string unitID, string shelfID, string pluID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "ShelfID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, unitID, shelfID, pluID };

            await WRCommunication.ExecuteStoredProcedure("PDASTSETLBLADD", alParameterNames, alParameterValues);
        }

        /// <summary>
        /// Builds a PriceCheck from the store setup master row, or returns null when there is none;
        /// communication failures throw. Stock, supplier, outer size and label fields start empty
        /// or zero. NewPrice copies RetailPrice and IncludeInStocktake is set to 1, which are the
        /// values PLUAdd sends as Price and IncludeInStocktake.
        /// </summary>
        public async Task<IPriceCheck> GetPLUFromStoreSetupMaster(string pluID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, pluID };

            DataSet dsMaster = await WRCommunication.ExecuteStoredProcedure("PDASTSETMSTGET", alParameterNames, alParameterValues);
            if (dsMaster == null || dsMaster.Tables.Count == 0 || dsMaster.Tables[0].Rows.Count == 0)
                return null;

            DataRow row = dsMaster.Tables[0].Rows[0];
            PriceCheck pc = new PriceCheck(row["PLUID"].ToString().Trim(), false, row["Description"].ToString().Trim(), row["GroupDescription"].ToString(),
                row["DepartmentDescription"].ToString(), Convert.ToDecimal(row["Price"].ToString()), Convert.ToDecimal(row["Cost"].ToString()), 0.0M,
                Convert.ToDecimal(row["VATPercentage"].ToString()), "", DateTime.Now, Convert.ToDecimal(row["UnitsInOuter"].ToString()), "",
                Convert.ToDecimal(row["RRP"].ToString()), 0.0M, "", "", "");
            pc.GroupID = row["GroupID"].ToString().Trim();
            pc.DepartmentID = row["DepartmentID"].ToString().Trim();
            pc.VATScaleEntryID = row["VATScaleEntryID"].ToString().Trim();
            pc.NewPrice = pc.RetailPrice;
            pc.IncludeInStocktake = 1;
            return pc;
        }

        /// <summary>
        /// Returns true when PDASTSETNFADD replies with at least one row. There is no catch, so
        /// communication failures throw.
        /// </summary>
        public async Task<bool> AddStoreSetupPLUNotFound(string unitID, string pluID, string shelfID, string description, string comment)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "PLUID", "ShelfID", "Description", "Comment" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, unitID, pluID, shelfID, description, comment };

            DataSet dsNotFound = await WRCommunication.ExecuteStoredProcedure("PDASTSETNFADD", alParameterNames, alParameterValues);
            return dsNotFound != null && dsNotFound.Tables.Count > 0 && dsNotFound.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// One Return per PDARTNLIST row; any failure gives an empty list.
        /// </summary>
        public async Task<List<IReturn>> GetReturns(string siteID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            List<IReturn> returns = new List<IReturn>();
            DataSet dsReturns;
            try
            {
                dsReturns = await WRCommunication.ExecuteStoredProcedure("PDARTNLIST", alParameterNames, alParameterValues);
                if (dsReturns == null)
                    return returns;
            }
            catch (Exception)
            {
                return returns;
            }

            if (dsReturns.Tables.Count > 0)
            {
                foreach (DataRow row in dsReturns.Tables[0].Rows)
                    returns.Add(new Return(row));
            }
            return returns;
        }

        /// <summary>
        /// Lines is replaced only after a successful read, so unlike GetOrderLines and
        /// GetDeliveryLines a failure leaves the existing lines in place.
        /// </summary>
        public async Task<IReturn> GetReturnLines(IReturn returnRecord)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "ReturnID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, returnRecord.ReturnID };

            List<IReturnLine> lines = new List<IReturnLine>();
            DataSet dsLines;
            try
            {
                dsLines = await WRCommunication.ExecuteStoredProcedure("PDARTNLINES", alParameterNames, alParameterValues);
                if (dsLines == null)
                    return returnRecord;
            }
            catch (Exception)
            {
                return returnRecord;
            }

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    lines.Add(new ReturnLine(row));
            }
            returnRecord.Lines = lines;
            return returnRecord;
        }

        /// <summary>
        /// Also sends the return's supplier. When the request fails or finds nothing, the result is
        /// a blank line holding only the return ID and PLUID.
        /// </summary>
        public async Task<IReturnLine> GetReturnLinePLU(IReturn returnRecord, string pluID)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "ReturnID", "SupplierID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, returnRecord.ReturnID, returnRecord.SupplierID, pluID };

            ReturnLine line = new ReturnLine(returnRecord.ReturnID);
            line.PLUID = pluID;
            DataSet dsLine;
            try
            {
                dsLine = await WRCommunication.ExecuteStoredProcedure("PDARTNPLUGET", alParameterNames, alParameterValues);
                if (dsLine == null)
                    return line;
            }
            catch (Exception)
            {
                return line;
            }

            if (dsLine.Tables.Count > 0 && dsLine.Tables[0].Rows.Count > 0)
                line.LoadPLUDetails(dsLine.Tables[0].Rows[0]);
            return line;
        }

        /// <summary>
        /// Sends every line of the return as its own PDARTNUPD request, in order, and gathers the
        /// lines the server echoes back into a new Return. Lines whose reply has no row are left
        /// out of the result. For example, three lines where the second gets no reply give a result
        /// with two lines. Communication failures throw part-way through, after earlier lines were
        /// already sent.
        /// </summary>
        public async Task<IReturn> ReturnsUpdate(IReturn returnRecord)
        {
            IReturn returned = new Return(returnRecord.ReturnID, returnRecord.ReturnDate, returnRecord.SupplierID, returnRecord.SupplierName, returnRecord.ReturnRef, returnRecord.Note);
            returned.Lines = new List<IReturnLine>();

            foreach (IReturnLine line in returnRecord.Lines)
            {
                ArrayList alParameterNames = new ArrayList { "SiteID", "ReturnID", "SupplierID", "ReturnRef", "Note", "Op", "RecordID", "PLUID",
                    "PLUOuterSizeID", "Units", "Outers", "UnitsInOuter", "Cost" };
                // The ID sent is returned.ReturnID, not returnRecord.ReturnID, so each request
                // carries the ID set by the previous reply. A new return's ID from the first reply
                // is therefore sent with the second line.
                ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, returned.ReturnID, returnRecord.SupplierID, returnRecord.ReturnRef, returnRecord.Note, line.Op ?? "", line.RecordID, line.PLUID,
                    line.PLUOuterSizeID ?? "", line.Units, line.Outers, line.UnitsInOuter, line.OuterCost };

                DataSet dsLine = await WRCommunication.ExecuteStoredProcedure("PDARTNUPD", alParameterNames, alParameterValues);
                if (dsLine != null && dsLine.Tables.Count > 0 && dsLine.Tables[0].Rows.Count > 0)
                {
                    returned.ReturnID = dsLine.Tables[0].Rows[0]["ReturnID"].ToString().Trim();
                    returned.Lines.Add(new ReturnLine(dsLine.Tables[0].Rows[0]));
                }
            }
            return returned;
        }

        /// <summary>
        /// One TransferSite per PDAXFERSITES row for the current site; any failure gives an empty
        /// list.
        /// </summary>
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

        /// <summary>
        /// One Transfer per row for the given site and transfer type; any failure gives an empty
        /// list.
        /// </summary>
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

        /// <summary>
        /// There is no catch, so a communication failure throws. A null reply or a reply with no
        /// table leaves an empty Lines list.
        /// </summary>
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

        /// <summary>
        /// Returns the server's line when there is one; otherwise a new TransferLine with only the
        /// transfer ID and PLUID. Communication failures throw.
        /// </summary>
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

        /// <summary>
        /// Always sends the header fields, and adds the first line's fields when the transfer has
        /// any lines. The reply row is read as the new Transfer and, when a line was sent, as its
        /// line too. TransferType is copied from the input. Returns null when the reply has no row;
        /// communication failures throw.
        /// </summary>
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

        /// <summary>
        /// The caller chooses which stored procedure runs through operation. Returns true only when
        /// the first row's Committed reads True; other text throws FormatException, and
        /// communication failures throw.
        /// </summary>
        public async Task<bool> TransferCommit(string transferID, string operation)
        {
            ArrayList alParameterNames = new ArrayList { "SiteID", "TransferID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, transferID };

            DataSet dsCommit = await WRCommunication.ExecuteStoredProcedure(operation, alParameterNames, alParameterValues);
            return dsCommit != null && dsCommit.Tables.Count > 0 && dsCommit.Tables[0].Rows.Count > 0
                && Convert.ToBoolean(dsCommit.Tables[0].Rows[0]["Committed"].ToString());
        }

        // PDASTKSHTLIST: the site's open stock sheets, a row for each sheet and group it counts
        public async Task<List<IStockSheet>> GetStockSheetList(string siteID)
        {
            // Groups rows by StocktakeSheetID. The first row of a sheet creates its StockSheet
            // together with a group list held in the dictionary, and every row, the first
            // included, adds its group to that list. For example, rows (S1,G1), (S1,G2), (S2,G1)
            // give two sheets, S1 with two groups and S2 with one. Sheets keep the order in which
            // they first appear.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            List<IStockSheet> sheets = new List<IStockSheet>();
            DataSet dsSheets;
            try
            {
                dsSheets = await WRCommunication.ExecuteStoredProcedure("PDASTKSHTLIST", alParameterNames, alParameterValues);
                if (dsSheets == null)
                    return sheets;
            }
            catch (Exception)
            {
                return sheets;
            }

            if (dsSheets.Tables.Count > 0)
            {
                Dictionary<string, List<IGroupDepartmentEntry>> sheetGroups = new Dictionary<string, List<IGroupDepartmentEntry>>();
                foreach (DataRow row in dsSheets.Tables[0].Rows)
                {
                    string sheetID = row["StocktakeSheetID"].ToString().Trim();
                    if (!sheetGroups.ContainsKey(sheetID))
                    {
                        sheetGroups[sheetID] = new List<IGroupDepartmentEntry>();
                        sheets.Add(new StockSheet(row, sheetGroups[sheetID]));
                    }
                    sheetGroups[sheetID].Add(new GroupDeparmentEntry("", "", row["GroupID"].ToString().Trim(), row["GroupName"].ToString().Trim()));
                }
            }
            return sheets;
        }

        // PDASTKSHTLINES: the sheet's counts, of one handheld (PDAID) or of all ("ALL")
        public async Task<IStockSheet> GetStockSheetLines(IStockSheet sheet, string unitID)
        {
            // Lines is reset before the request, so a failure returns the sheet with no lines.
            ArrayList alParameterNames = new ArrayList { "SiteID", "StocktakeSheetID", "PDAID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, sheet.StockSheetID, unitID };

            sheet.Lines = new List<IStockSheetLine>();
            DataSet dsLines;
            try
            {
                dsLines = await WRCommunication.ExecuteStoredProcedure("PDASTKSHTLINES", alParameterNames, alParameterValues);
                if (dsLines == null)
                    return sheet;
            }
            catch (Exception)
            {
                return sheet;
            }

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    sheet.Lines.Add(new StockSheetLine(row));
            }
            return sheet;
        }

        // the groups a stock sheet can count (PDAGRPDEPTLIST)
        public async Task<List<IGroupDepartmentEntry>> GetGroupList()
        {
            // Returns GetPLUGroupsDepartments' result unchanged, including its empty list on
            // failure.
            return await this.GetPLUGroupsDepartments();
        }

        // PDASTKSHTPLU: the product a code names, with its count on the sheet so far (RecordID 0: not counted); null when not on file
        public async Task<IStockSheetLine> GetStockSheetPLU(IStockSheet sheet, string scanCode)
        {
            // Builds a line with LoadPLUDetails from the first row, then sets the stocktake flag,
            // prices and outer cost from the same row. A communication failure also returns null,
            // which looks the same as a code not on file.
            ArrayList alParameterNames = new ArrayList { "SiteID", "StocktakeSheetID", "PLUID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, sheet.StockSheetID, scanCode };

            DataSet dsLine;
            try
            {
                dsLine = await WRCommunication.ExecuteStoredProcedure("PDASTKSHTPLU", alParameterNames, alParameterValues);
                if (dsLine == null || dsLine.Tables.Count == 0 || dsLine.Tables[0].Rows.Count == 0)
                    return null;
            }
            catch (Exception)
            {
                return null;
            }

            DataRow row = dsLine.Tables[0].Rows[0];
            StockSheetLine line = new StockSheetLine(sheet.StockSheetID);
            line.LoadPLUDetails(row);
            line.IncludeInStockTake = Convert.ToInt32(row["IncludeInStocktake"].ToString());
            line.SellPrice = Convert.ToDecimal(row["Price"].ToString());
            line.RRP = Convert.ToDecimal(row["RRP"].ToString());
            line.OuterCost = Convert.ToDecimal(row["OuterCost"].ToString());
            return line;
        }

        // PDASTKSHTADD: opens a stock sheet counting the groups (codes comma separated, "ALL" for every group). Reply: the new sheet.
        public async Task<IStockSheet> StockSheetAdd(string note, IEnumerable<object> groups)
        {
            // Each group is cast with as, so an item that is not an IGroupDepartmentEntry becomes
            // null and reading its GroupCode throws NullReferenceException. Codes are trimmed and
            // joined with commas: " 10" and "20 " give "10,20", and an empty sequence sends "".
            // Throws when no row comes back.
            List<IGroupDepartmentEntry> sheetGroups = new List<IGroupDepartmentEntry>();
            string groupCodes = "";
            foreach (object grp in groups)
            {
                IGroupDepartmentEntry entry = grp as IGroupDepartmentEntry;
                sheetGroups.Add(entry);
                groupCodes += (groupCodes.Length > 0 ? "," : "") + entry.GroupCode.Trim();
            }
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "UserID", "Note", "Groups" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, GlobalData.UNITID, GlobalData.USERID, note, groupCodes };

            DataSet dsSheet = await WRCommunication.ExecuteStoredProcedure("PDASTKSHTADD", alParameterNames, alParameterValues);
            if (dsSheet == null || dsSheet.Tables.Count == 0 || dsSheet.Tables[0].Rows.Count == 0)
                throw new Exception("Stock sheet not added");
            return new StockSheet(dsSheet.Tables[0].Rows[0], sheetGroups);
        }

        // PDASTKSHTUPD: saves the sheet's one line (Lines[0]): RecordID 0 adds a count, else the count is replaced. Reply: StocktakeSheetID, RecordID.
        public async Task<IStockSheet> StockSheetUpdate(IStockSheet sheet)
        {
            // Only Lines[0] is sent, using the handheld and user stored on the line itself.
            // Writing back the reply's RecordID makes the next save of this count replace it.
            // Communication failures and empty replies throw.
            IStockSheetLine line = sheet.Lines[0];
            ArrayList alParameterNames = new ArrayList { "SiteID", "StocktakeSheetID", "RecordID", "PDAID", "UserID", "PLUID", "PLUBarcode",
                "PLUOuterSizeID", "BinLocationID", "Outers", "Units", "RRP" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, sheet.StockSheetID, line.RecordID, line.UnitID, line.UserID, line.PLUID, line.PLUBarcode,
                line.PLUOuterSizeID, line.BinLocationID, line.Outers, line.Units, line.RRP };

            DataSet dsSheet = await WRCommunication.ExecuteStoredProcedure("PDASTKSHTUPD", alParameterNames, alParameterValues);
            if (dsSheet == null || dsSheet.Tables.Count == 0 || dsSheet.Tables[0].Rows.Count == 0)
                throw new Exception("Stock count not saved");
            line.RecordID = Convert.ToInt32(dsSheet.Tables[0].Rows[0]["RecordID"].ToString());
            return sheet;
        }

        // PDAZREADGET: when the site's last end of day (Z read) ran, "dd/MM/yyyy HH:mm:ss"; "" when never
        public async Task<string> GetMostRecentZReadDate(string siteID)
        {
            // Returns the trimmed text exactly as sent, without parsing. Communication failures
            // throw rather than returning "".
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            DataSet dsZRead = await WRCommunication.ExecuteStoredProcedure("PDAZREADGET", alParameterNames, alParameterValues);
            if (dsZRead == null || dsZRead.Tables.Count == 0 || dsZRead.Tables[0].Rows.Count == 0)
                return "";
            return dsZRead.Tables[0].Rows[0]["ZReadDate"].ToString().Trim();
        }

        // PDASTKADJGET: the site's stock adjustments of today
        public async Task<List<IStockAdjustment>> StockAdjustmentGet(string siteID)
        {
            // One StockAdjustment per row; any failure gives an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            List<IStockAdjustment> adjustments = new List<IStockAdjustment>();
            DataSet dsAdjustments;
            try
            {
                dsAdjustments = await WRCommunication.ExecuteStoredProcedure("PDASTKADJGET", alParameterNames, alParameterValues);
                if (dsAdjustments == null)
                    return adjustments;
            }
            catch (Exception)
            {
                return adjustments;
            }

            if (dsAdjustments.Tables.Count > 0)
            {
                foreach (DataRow row in dsAdjustments.Tables[0].Rows)
                    adjustments.Add(new StockAdjustment(row));
            }
            return adjustments;
        }

        // PDASTKADJADD: adjusts the product's stock by AdjustUnits (with a reason) and sets its minimum stock. Reply: its AdjustmentID; no row = not adjusted.
        public async Task StockAdjustmentAdd(IStockAdjustment adjustment)
        {
            // The site comes from the adjustment, but PDAID comes from GlobalData.UNITID. A null
            // reason is sent as empty text, and communication failures and empty replies throw.
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "PLUID", "PLUBarcode", "LocationID", "BinLocationID", "AdjustUnits",
                "AdjustReason", "MinStockLevel", "UserName" };
            ArrayList alParameterValues = new ArrayList { adjustment.SiteID, GlobalData.UNITID, adjustment.PLUID, adjustment.PLUBarcode, adjustment.LocationID,
                adjustment.BinLocationID, adjustment.AdjustUnits, adjustment.AdjustReason ?? "", adjustment.MinStockLevel, adjustment.UserName };

            DataSet dsAdjustment = await WRCommunication.ExecuteStoredProcedure("PDASTKADJADD", alParameterNames, alParameterValues);
            if (dsAdjustment == null || dsAdjustment.Tables.Count == 0 || dsAdjustment.Tables[0].Rows.Count == 0)
                throw new Exception("Stock adjustment not recorded");
        }

        // PDASTKADJREASONS: the reasons a stock adjustment can have
        public async Task<List<IReason>> StockAdjustmentReasonsGet()
        {
            // Parsed like ReductionReasonsGet: each row gives a trimmed name and a True or False
            // quantity flag.
            List<IReason> reasons = new List<IReason>();
            DataSet dsReasons;
            try
            {
                dsReasons = await WRCommunication.ExecuteStoredProcedure("PDASTKADJREASONS", new ArrayList(), new ArrayList());
                if (dsReasons == null)
                    return reasons;
            }
            catch (Exception)
            {
                return reasons;
            }

            if (dsReasons.Tables.Count > 0)
            {
                foreach (DataRow row in dsReasons.Tables[0].Rows)
                    reasons.Add(new Reason(row["ReasonName"].ToString().Trim(), Convert.ToBoolean(row["RequestsQuantity"].ToString())));
            }
            return reasons;
        }

        // PDAWSTGET: the site's wastage of today
        public async Task<List<IWastage>> WastageGet(string siteID)
        {
            // One Wastage per row; any failure gives an empty list.
            ArrayList alParameterNames = new ArrayList { "SiteID" };
            ArrayList alParameterValues = new ArrayList { siteID };

            List<IWastage> wastage = new List<IWastage>();
            DataSet dsWastage;
            try
            {
                dsWastage = await WRCommunication.ExecuteStoredProcedure("PDAWSTGET", alParameterNames, alParameterValues);
                if (dsWastage == null)
                    return wastage;
            }
            catch (Exception)
            {
                return wastage;
            }

            if (dsWastage.Tables.Count > 0)
            {
                foreach (DataRow row in dsWastage.Tables[0].Rows)
                    wastage.Add(new Wastage(row));
            }
            return wastage;
        }

        // PDAWSTADD: records wasted units of a product (with a reason), taken off its stock. Reply: its WastageID; no row = not recorded.
        public async Task WastageAdd(IWastage wastage)
        {
            // Unlike StockAdjustmentAdd, PDAID comes from the wastage's own UnitID. A null reason
            // or label barcode is sent as empty text, and failures throw.
            ArrayList alParameterNames = new ArrayList { "SiteID", "PDAID", "PLUID", "PLUBarcode", "LocationID", "BinLocationID", "WastageUnits",
                "WastageReason", "LabelBarcode", "UserName" };
            ArrayList alParameterValues = new ArrayList { wastage.SiteID, wastage.UnitID, wastage.PLUID, wastage.PLUBarcode, wastage.LocationID,
                wastage.BinLocationID, wastage.WastageUnits, wastage.WastageReason ?? "", wastage.LabelBarcode ?? "", wastage.Username };

            DataSet dsWastage = await WRCommunication.ExecuteStoredProcedure("PDAWSTADD", alParameterNames, alParameterValues);
            if (dsWastage == null || dsWastage.Tables.Count == 0 || dsWastage.Tables[0].Rows.Count == 0)
                throw new Exception("Wastage not recorded");
        }

        // PDAWSTREASONS: the reasons wastage can have
        public async Task<List<IReason>> WastageReasonsGet()
        {
            // Parsed like the other reason lists: a trimmed name and a True or False quantity flag
            // per row.
            List<IReason> reasons = new List<IReason>();
            DataSet dsReasons;
            try
            {
                dsReasons = await WRCommunication.ExecuteStoredProcedure("PDAWSTREASONS", new ArrayList(), new ArrayList());
                if (dsReasons == null)
                    return reasons;
            }
            catch (Exception)
            {
                return reasons;
            }

            if (dsReasons.Tables.Count > 0)
            {
                foreach (DataRow row in dsReasons.Tables[0].Rows)
                    reasons.Add(new Reason(row["ReasonName"].ToString().Trim(), Convert.ToBoolean(row["RequestsQuantity"].ToString())));
            }
            return reasons;
        }

        // PDANONPLUPRICE: the price a price-embedded (non-PLU) barcode carries
        public async Task<decimal> GetNonPLUBarcodePrice(string barcode)
        {
            // Returns 0 when no row comes back, but communication failures throw. The price is
            // parsed under the current culture.
            ArrayList alParameterNames = new ArrayList { "SiteID", "Barcode" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, barcode };

            DataSet dsPrice = await WRCommunication.ExecuteStoredProcedure("PDANONPLUPRICE", alParameterNames, alParameterValues);
            if (dsPrice == null || dsPrice.Tables.Count == 0 || dsPrice.Tables[0].Rows.Count == 0)
                return 0.0M;
            return Convert.ToDecimal(dsPrice.Tables[0].Rows[0]["Price"].ToString());
        }
    

        // PDADEALPLUGET: the site's deals on the product, of one kind (ALL, ACTIVE, INACTIVE, FUTURE, EXPIRED)
        public async Task<List<IDealCheck>> getDealDetailsByPLU(string siteID, string pluID, string filter)
        {
            // Keeps the dates, price and quantity as trimmed text without parsing them, and sets
            // PromotionID after construction. A null reply gives an empty list; communication
            // failures throw.
            ArrayList alParameterNames = new ArrayList { "SiteID", "PLUID", "Filter" };
            ArrayList alParameterValues = new ArrayList { siteID, pluID, filter };

            List<IDealCheck> deals = new List<IDealCheck>();
            DataSet dsDeals = await WRCommunication.ExecuteStoredProcedure("PDADEALPLUGET", alParameterNames, alParameterValues);
            if (dsDeals == null)
                return deals;

            if (dsDeals.Tables.Count > 0)
            {
                foreach (DataRow row in dsDeals.Tables[0].Rows)
                {
                    DealCheck deal = new DealCheck(row["InternalPromotionID"].ToString().Trim(), row["PLUID"].ToString().Trim(), row["Description"].ToString().Trim(),
                        row["StartDate"].ToString().Trim(), row["EndDate"].ToString().Trim(), row["Price"].ToString().Trim(), row["DealType"].ToString().Trim(),
                        row["MatchType"].ToString().Trim(), row["Quantity"].ToString().Trim());
                    deal.PromotionId = row["PromotionID"].ToString().Trim();
                    deals.Add(deal);
                }
            }
            return deals;
        }

        // PDADEALPLUS: the products on the deal
        public async Task<IDealCheck> getPLUsOnPromotion(IDealCheck deal)
        {
            // AllLines is reset before the request and each RecordID must be whole-number text.
            // LineCount follows the loaded lines, but a null reply returns with AllLines empty and
            // LineCount unchanged.
            ArrayList alParameterNames = new ArrayList { "SiteID", "InternalPromotionID" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, deal.InternalPromotionId };

            deal.AllLines = new List<DealTestLine>();
            DataSet dsLines = await WRCommunication.ExecuteStoredProcedure("PDADEALPLUS", alParameterNames, alParameterValues);
            if (dsLines == null)
                return deal;

            if (dsLines.Tables.Count > 0)
            {
                foreach (DataRow row in dsLines.Tables[0].Rows)
                    deal.AllLines.Add(new DealTestLine(row) { RecordID = Convert.ToInt32(row["RecordID"].ToString()) });
            }
            deal.LineCount = deal.AllLines.Count;
            return deal;
        }

        // PDADEALCHECK: whether the test lines (PLUIDn, Quantityn) trigger the deal. Reply: Triggered "1" or "0".
        public async Task<string> DealCheckProcess(DealCheck deal)
        {
            // Flattens the test lines into numbered parameters after LineCount: two lines send
            // PLUID1, Quantity1, PLUID2, Quantity2. Returns the trimmed Triggered text, or "0"
            // when no row comes back; communication failures throw.
            ArrayList alParameterNames = new ArrayList { "SiteID", "InternalPromotionID", "Description", "LineCount" };
            ArrayList alParameterValues = new ArrayList { GlobalData.SITECODE, deal.InternalPromotionId, deal.Description, deal.TestLines.Count };
            for (int i = 0; i < deal.TestLines.Count; i++)
            {
                alParameterNames.Add("PLUID" + (i + 1));
                alParameterValues.Add(deal.TestLines[i].TestPLUID);
                alParameterNames.Add("Quantity" + (i + 1));
                alParameterValues.Add(deal.TestLines[i].Quantity);
            }

            DataSet dsCheck = await WRCommunication.ExecuteStoredProcedure("PDADEALCHECK", alParameterNames, alParameterValues);
            if (dsCheck == null || dsCheck.Tables.Count == 0 || dsCheck.Tables[0].Rows.Count == 0)
                return "0";
            return dsCheck.Tables[0].Rows[0]["Triggered"].ToString().Trim();
        }
    }
}
