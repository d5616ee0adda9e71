/*
 * Runs the login screen. UserName, Password, IsBusy, LoginStatus and Dismissed raise
 * PropertyChanged so a bound view follows them. The login command builds a data layer, connects,
 * checks the password, then loads the unit, settings, privileges and menu options into GlobalData
 * and Application.Current.Properties. It sets LoginStatus and Dismissed last. Connect must succeed
 * before any other data-layer call. A failed connection shows an alert and stops; otherwise every
 * later step runs whether or not the password matched.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using ZENVIVIO.RetailPDA.Models;
    using ZENVIVIO.RetailPDA.Services.DataLayer;

    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;

    using Xamarin.Forms;

    public class LoginViewModel : INotifyPropertyChanged
    {
        public LoginViewModel()
        {
        }

        /// <summary>
        /// Private auto-property used only as the backing store for UserName.
        /// </summary>
        private string _userName { get; set; }

        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                this._userName = value;
                this.OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Set by processUserLogin but exposed through LoginStatus only at the very end, so the
        /// view sees the outcome after all loading has finished.
        /// </summary>
        private bool goodLogin;

        IDataLayer DAL;

        private bool isBusy;

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                this.isBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        private bool _loginStatus;

        private string _password = "";

        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                this._password = value;
                this.OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Backing store for Dismissed; it goes true when a login attempt completes.
        /// </summary>
        private bool _dismissed { get; set; }

        public bool Dismissed
        {
            get
            {
                return this._dismissed;
            }

            set
            {
                this._dismissed = value;
                this.OnPropertyChanged("Dismissed");
            }
        }

        public bool LoginStatus
        {
            get
            {
                return this._loginStatus;
            }

            set
            {
                this._loginStatus = value;
                this.OnPropertyChanged("LoginStatus");
            }
        }

        ICommand loginCommand;

        public ICommand LoginCommand
        {
            get
            {
                // Built on first read and cached, so every later read returns the same command
                // instance.
                return this.loginCommand ?? (this.loginCommand = new Command(
                    () =>
                    {
                        this.ExecLoginCommand();
                    }));
            }
        }

        /// <summary>
        /// Declared async void because the command's synchronous action calls it; nothing can await
        /// it, so completion shows only through LoginStatus and Dismissed.
        /// </summary>
        public async void ExecLoginCommand()
        {
            this.IsBusy = true;

            // A new data layer is made on each attempt and published to GlobalData, so other code
            // uses this same connection.
            this.DAL = new DataAccessLayer(DataLayerType.WinRetail);

            GlobalData.DAL = this.DAL;

            try
            {
                await this.DAL.Connect();
            }
            catch (Exception)
            {
                // Busy is cleared before the alert. The return leaves LoginStatus and Dismissed
                // unchanged, so the view stays open for a retry.
                this.IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Connection failed", "The server could not be reached. Please try again", "OK");
                return;
            }

            await this.processUserLogin(this.UserName);

            // Item1 is the unit id and Item2 the unit name; each is kept both in application
            // properties and in GlobalData.
            Tuple<string, string> t = await this.processUnitIdAndName();
            string unitId = t.Item1;
            string unitName = t.Item2;

            Application.Current.Properties["UnitID"] = unitId;
            Application.Current.Properties["UnitName"] = unitName;
            GlobalData.UNITID = WRCommunication.UnitID = unitId;
            GlobalData.UNITNAME = unitName;

            // Falls back to "BRANCH" when the setting is absent.
            Application.Current.Properties["SHOPTYPE"] = await this.processShopTypeSetting();
            GlobalData.HH_ALLOW_PRODUCT_SETUP = await this.processFlagSetting("HH_ALLOW_PRODUCT_SETUP");
            GlobalData.GAP_CHECK_LABEL = await this.processFlagSetting("GAP_CHECK_LABEL");
            GlobalData.WIRELESS_PRINTER_ENABLED = await this.processFlagSetting("WIRELESS_PRINTER_ENABLED");
            GlobalData.HH_ALLOW_DELIVERY_DELETE_LINE = await this.processFlagSetting("HH_ALLOW_DELIVERY_DELETE_LINE");
            GlobalData.RECORD_PRICE_EMBEDDED = await this.processFlagSetting("RECORD_PRICE_EMBEDDED");
            GlobalData.HH_Outers_Units_Prompt = await this.processFlagSetting("HH_Outers_Units_Prompt");
            // Read as a string with default "0" and then converted; a non-numeric value makes
            // Convert.ToInt32 throw a FormatException.
            GlobalData.HH_PROMPTUNITS_OUTERSCOUNT = System.Convert.ToInt32(await this.DAL.GetStringSystemSettingID("HH_PROMPTUNITS_OUTERSCOUNT", "0"));

            await this.processIsMultiSite();

            // Seconds value with default "10", converted to a 16-bit integer before storing.
            Application.Current.Properties["WIFICOUNTDOWN"] =
                System.Convert.ToInt16(await this.processWIFICountdownSetting());

            await this.processUserPrivileges();
            await this.processMenuOptions();

            // Published last, after every global and property above has been filled.
            this.LoginStatus = this.goodLogin;
            this.Dismissed = true;
        }

        private async Task processUserLogin(string userName)
        {
            IUser user = await this.DAL.GetUser(userName);
            // Both sides are trimmed, so a stored "abc " matches a typed " abc".
            if (user.Password.Trim() == this.Password.Trim())
            {
                this.goodLogin = true;
                // The chained assignment gives the trimmed user name to USERID, USERNAME and
                // WRCommunication.UserID at once.
                GlobalData.USERID = GlobalData.USERNAME = WRCommunication.UserID = user.UserName.Trim();
                GlobalData.ISSUPERUSER = user.IsSuperUser;
                GlobalData.SITECODE = user.SiteID;
                GlobalData.SITENAME = user.SiteDescription;
            }
            else
            {
                this.goodLogin = false;
            }

            // Busy is cleared here and again after the privileges and menu loads.
            this.IsBusy = false;

            // Recorded on every attempt that reaches this point, matched or not.
            Analytics.TrackEvent("login111");
        }

        private async Task<Tuple<string, string>> processUnitIdAndName()
        {
            return await this.DAL.GetUnitIdAndName();
        }

        private async Task processUserPrivileges()
        {
            // Privileges and menu options are both looked up by the trimmed user name.
            GlobalPrivileges.globalPrivileges = await this.DAL.GetUserPrivileges(this.UserName.Trim());

            this.IsBusy = false;
        }

        private async Task processMenuOptions()
        {
            GlobalPrivileges.globalMenuOptions = await this.DAL.GetMenuOptions(this.UserName.Trim());

            this.IsBusy = false;
        }

        private async Task<string> processShopTypeSetting()
        {
            return await this.DAL.GetStringSystemSettingID("SHOPTYPE", "BRANCH");
        }

        private async Task<string> processWIFICountdownSetting()
        {
            return await this.DAL.GetWholesalerAddInfo("WINPDA COUNTDOWN IN SECONDS", string.Empty, string.Empty, "10");
        }

        private async Task<bool> processIsMultiSite()
        {
            return await this.DAL.IsMultiSite();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the setters above
        /// pass it explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async Task<bool> processFlagSetting(string settingID)
        {
            // Compares without regard to case, so "true" and "TRUE" give true. Any other text,
            // including the default "False", gives false.
            return (await this.DAL.GetStringSystemSettingID(settingID, "False")).Equals("True", StringComparison.OrdinalIgnoreCase);
        }
    }
}
