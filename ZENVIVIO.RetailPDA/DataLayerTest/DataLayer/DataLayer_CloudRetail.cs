/*
 * Supplies fixed sample data through the IDataLayer interface, so screens can run without a
 * server. Each method waits briefly (10 ms, or 1 ms for menu options) so callers still get a real
 * asynchronous wait. Each then returns hard-coded values whatever arguments it gets. The only
 * exception is GetPluDetails, which copies the scan code into the returned price check. The class
 * holds no state, so its methods can be called in any order.
 */
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataLayerTest.DataLayer
{
    public class DataLayer_CloudRetail :IDataLayer
    {
        public async Task<IPriceCheck> GetPluDetails(string strScanCode)
        {
            await Task.Delay(10);
            IPriceCheck myPriceCheckBo = new PriceCheck(strScanCode, "CloudRetail Coca Cola", "SOFT DRINKS", "BEVERAGES", 10.0M, 10.0M, 10.0M, 10.0M, "DEFAULT", DateTime.Now, 10.0M, 20.0M, 30.0M, "ESL", "");
            return myPriceCheckBo;
        }
        public async Task<IUser> GetUser(string userName)
        {
            await Task.Delay(10);
            return new User("2", "      ", "user", "one", true, true, "DEFST", "Def Store",false);   
        }
        public async Task<ILabelPrintBO>  PrintPLULabel(string strScanCode)
        {
            await Task.Delay(10);
            return new LabelPrintBO("0000000000000");
        }
        public async Task<bool> Connect()
        {
            await Task.Delay(10);
            // Connect reports success every time, so login flows never see a connection failure.
            return true;
        }
        public async Task<Tuple<string, string>> GetUnitIdAndName()
        {
            
            await Task.Delay(10);
            return Tuple.Create( "030", "Sample Unit");
        }

           public async Task<List<IControlPrivileges>> GetUserPrivileges(string userName)
        {
            await Task.Delay(10);
            // An empty list means the user gets no control privileges.
            return new List<IControlPrivileges>();
        }
        public async Task<List<IMenuOptions>> GetMenuOptions(string userName)
        {
            await Task.Delay(1);
            // All three options share the "cmdPricing" group, so they appear as pricing entries in
            // that order.
            var myMenuOptions = new List<IMenuOptions>();
            var MyMenuPriceCheck = new MenuOptions("cmdPricing", "cmdPriceCheck", "Price Check");
            var MyMenuLabelling = new MenuOptions("cmdPricing", "cmdLabelling", "Labelling");
            var MyMenuPriceReduction = new MenuOptions("cmdPricing", "cmdPriceReduction", "Reduction Labels");
            myMenuOptions.Add(MyMenuPriceCheck);
            myMenuOptions.Add(MyMenuLabelling);
            myMenuOptions.Add(MyMenuPriceReduction);
            return myMenuOptions;
        }
        public async Task<string> GetStringSystemSettingID(string strSystemSettingID, string settingDefault)
        {
            await Task.Delay(10);
            // The same value comes back whatever setting ID or default is passed.
            return  "SS";
        }
        public async Task<string> GetWholesalerAddInfo(string flagID, string SupplierID, string Category, string strDefault)
        {
            await Task.Delay(10);
            return "10";
        }
        public async Task<bool> IsMultiSite()
        {
            await Task.Delay(10);
            // False makes callers treat the store as a single site.
            return false;
        }

       }
}
