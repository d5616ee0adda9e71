// Part of the stand-in for the shop's WinRetail back-office server (the real server can't be had).
using System.Data;
using System.Linq;

namespace WinRetailServer
{
    /// <summary>The requests of the handheld's login (LoginViewModel.ExecLoginCommand), in the order it sends them.</summary>
    public partial class Server
    {
        /// <summary>USERGET {UserName (lower-cased by the handheld), App}: the user's row, found case-insensitively.</summary>
        private DataTable UserGet(Request r)
        {
            var result = Result("FirstName", "LastName", "IsSuperUser", "Password", "IsActive", "WithBO", "SiteID", "SiteDescription");
            var user = this.SelectOne("Users", ("UserName", r["UserName"]));
            if (user == null)
                return result;
            var site = this.SelectOne("Sites", ("SiteID", Text(user["SiteID"])));
            AddRow(result, user["FirstName"], user["LastName"], Flag(user["IsSuperUser"]), user["Password"],
                Flag(user["IsActive"]), Flag(user["WithBO"]), user["SiteID"], site == null ? "" : site["SiteName"]);
            return result;
        }

        /// <summary>SYSETADGET {SystemSettingID}: the setting's value (the handheld reads column 0).</summary>
        private DataTable SystemSettingGet(Request r)
        {
            return Result(this.Select("SystemSettings", ("SystemSettingID", r["SystemSettingID"])), "Value");
        }

        /// <summary>WHADDGET {FlagID, SupplierID, CategoryID}: column Value of the matching wholesaler add info.</summary>
        private DataTable WholesalerAddInfoGet(Request r)
        {
            return Result(this.Select("WholesalerAddInfo",
                ("FlagID", r["FlagID"]), ("SupplierID", r["SupplierID"]), ("CategoryID", r["CategoryID"])), "Value");
        }

        /// <summary>PDASITEGET {}: all sites (the handheld counts them to know whether the shop is multi-site).</summary>
        private DataTable SiteGet(Request r)
        {
            return Result(this.Table("Sites").Rows.Cast<DataRow>(), "SiteID", "SiteName", "CurrencyID");
        }

        /// <summary>PDAUSRPRV {SiteID, UserName}: the user's control privileges at that site.</summary>
        private DataTable UserPrivileges(Request r)
        {
            var result = Result("SiteID", "UserName", "OptionName", "MenuOptionID", "ControlName", "IsVisible", "IsEnabled");
            foreach (var p in this.Select("ControlPrivileges", ("SiteID", r["SiteID"]), ("UserName", r["UserName"])))
                AddRow(result, p["SiteID"], p["UserName"], p["OptionName"], p["MenuOptionID"], p["ControlName"],
                    Flag(p["IsVisible"]), Flag(p["IsEnabled"]));
            return result;
        }

        /// <summary>
        /// USERACCESS {UserName, Package, MenuID}: the user's granted menu options of the package.
        /// The handheld always sends MenuID "cmdPricing" and then uses the rows for every menu of the app
        /// (main tiles and every option menu), so MenuID does not filter: all granted options of the Package come back.
        /// </summary>
        private DataTable UserAccess(Request r)
        {
            var result = Result("OptionID", "Caption");
            var granted = this.Select("UserMenuAccess", ("UserName", r["UserName"]));
            foreach (var option in this.Select("MenuOptions", ("Package", r["Package"])))
                if (granted.Any(g => Same(g["OptionID"], option["OptionID"])))
                    AddRow(result, option["OptionID"], option["Caption"]);
            return result;
        }
    }
}
