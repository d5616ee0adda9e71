/*
 * Keeps process-wide session state and settings in static fields: the logged-in user, the chosen
 * site and its defaults, device details, module switches and the one data layer instance in DAL.
 * Nothing here loads or saves these values; other code assigns them, and because they are static
 * every reader sees the latest assignment. GlobalPrivileges does the same for the user's privilege
 * rows and menu options, holding them in static lists.
 */
using ZENVIVIO.RetailPDA.Services.DataLayer;
using System.Data;
using System.Collections.Generic;
using System.IO;

namespace ZENVIVIO.RetailPDA.Models
{
    public class GlobalData
    {
        public static Stream ApplicationWriteStream;
        /// <summary>
        /// Used as the port when the app's stored Properties have no "IPPort" entry; the data layer
        /// constructor reads it there.
        /// </summary>
        public const int SERVER_PORT = 6767;
        public static string USERID;
        public static string USERNAME;
        public static string APP_PATH = "DPATH";
        public static bool ISMULTISITE = false;
        /// <summary>
        /// Sent as SiteID by most data-layer requests; it starts as the empty string and is sent
        /// exactly as it stands.
        /// </summary>
        public static string SITECODE = "";
        public static string SITENAME = "";
        public static string SITEDEFSUPPLIERID = "";
        public static string SITEDEFLOCATIONID = "";
        public static string SITEDEFBINLOCATIONID = "";
        public static string MASTERSITECODE = "";
        public static string SITECURRENCYCODE = "";
        public static string SITEUNC = "";
        public static string LABELPRINTERTYPE = "";
        public static bool WiFiPrintEnabled = false;
        public static bool WiFiPrint = false;
        public static string APP_TITLE = "ZENVIVIO WinRetail Mobile";
        public static bool ISSUPERUSER = false;
        public static int OPTIONS_PER_PAGE = 4;
        public static bool NEWSMODULE = false;
        public static bool ISWAREHSSITE = false;
        public static DataTable dtabCurrentOrderItems;
        public static bool MULTISITEBRANCHHHT = false;
        public static string NONPLUCODES;
        public static string NONPLULENGTHS;
        public static string DEVICETYPE;
        public static string DEVICESERIALNO;
        public static string DEVICEWINIMAGE;
        public static DataTable dtabCurrentTransferItems;
        public static string UNITNAME;
        public static string WAREHOUSESITECODE;
        public static string WAREHOUSESUPPLIERID;
        public static string SHOPTYPE;
        public static bool AUTOVERSIONUPDATE=false;
        public static bool CHARBARCODE = false;
        public static int WIFICOUNTDOWN = 0;
        public static int MAXSTKTAKEOUTERS = 999;
        public static int MAXSTKTAKEUNITS = 9999;
        public static bool USECAGEMANIFEST = false;
        /// <summary>
        /// The data layer that other code calls through; it is null until assigned, so any use
        /// before then throws NullReferenceException.
        /// </summary>
        public static IDataLayer DAL = null;
        public static bool IsPhone = false;
        public static bool usesDLScanner = false;
        public static bool USE_MAINCODE = false;
        /// <summary>
        /// Sent as PDAID by the gap-check, stock-sheet and stock-adjustment requests. A null value
        /// here makes building the request text throw NullReferenceException, because every
        /// parameter value has ToString called on it.
        /// </summary>
        public static string UNITID;

        // settings of the handheld's modules
        public static bool ALLOW_ORDER_IN_UNITS = false;
        /// <summary>
        /// Each module setting starts as false, zero or the empty string here and keeps that value
        /// until other code assigns it.
        /// </summary>
        public static bool COST_HIDDEN = false;
        public static bool EDN_SCAN_OUTERS_ALWAYS = false;
        public static bool GAP_CHECK_LABEL = false;
        public static bool GROUP_SELECTION_DEFAULT_DISABLE = false;
        public static bool HH_ALLOW_DELIVERY_DELETE_LINE = false;
        public static bool HH_ALLOW_DELIVERY_OTH_SUPPLIER = false;
        public static bool HH_ALLOW_PRODUCT_SETUP = false;
        public static bool HH_Outers_Units_Prompt = false;
        public static bool RECORD_PRICE_EMBEDDED = false;
        public static bool RETAIN_REDUCTION_PERCENTAGE = false;
        public static bool RTC_LABELS_OMIT_ORIGINAL_PRICE = false;
        public static bool SAVE_COUNTED_ITEMS_ONCLICK = false;
        public static bool SHOP_USES_PRICE_EMBEDDED = false;
        public static bool SHOP_USES_WEIGHT_EMBEDDED = false;
        public static bool WIRELESS_PRINTER_ENABLED = false;
        public static int ENTRY_FOCUS_DELAY = 0;
        public static int HH_PROMPTUNITS_OUTERSCOUNT = 0;
        public static int MINIMUM_SIGNAL_FOR_FORCE_CONNECTION = 0;
        public static int MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION = 0;
        public static string DEFAULT_REDUCTION_REASON = "";
        public static string INITIAL_QTY_FOCUS_DELIVERIES = "";
        public static string INITIAL_QTY_FOCUS_RETURNS = "";
        public static string INITIAL_QTY_FOCUS_STOCKTAKE = "";
        public static string INITIAL_QTY_FOCUS_TRANSFERS = "";

        /// <summary>
        /// Two store setup modes: scanning only, or scanning and then entering a price.
        /// </summary>
        public enum StoreSetupType
        {
            Scan,
            ScanAndEnterPrice
        }
    }

    // Making globals to avoid the model being created each time a page in navigation stack
    // such as userlogin is recreated each time the login page is created when navigating.
    public class GlobalPrivileges
    {
        /// <summary>
        /// Both lists start empty once per process and are never cleared here. List&lt;T&gt; is not
        /// safe for concurrent writes, so adding from several tasks at once needs outside locking.
        /// </summary>
        public static List<IControlPrivileges> globalPrivileges = new List<IControlPrivileges>();
        public static List<IMenuOptions> globalMenuOptions = new List<IMenuOptions>();
    }
}
