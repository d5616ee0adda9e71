/*
 * Exposes the shop type, Wi-Fi countdown, unit ID and unit name that LoginViewModel stored in
 * Application.Current.Properties as bindable strings for the About page. Its one command sets
 * MdMenu.IsDismissed.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Windows.Input;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public class AboutViewModel : ViewModel
    {
        /// <summary>
        /// Reads all four values once, at construction. Each key must already be in the Properties
        /// dictionary, because its indexer throws KeyNotFoundException for a missing key, so this
        /// view model only works after ExecLoginCommand has written them. WIFICOUNTDOWN is stored
        /// as an Int16, so a stored 10 is shown as "10".
        /// </summary>
        public AboutViewModel()
        {
            this.ShopType = Application.Current.Properties["SHOPTYPE"].ToString();
            this.WifiCountDown = Application.Current.Properties["WIFICOUNTDOWN"].ToString();
            this.UnitID = Application.Current.Properties["UnitID"].ToString();
            this.UnitName = Application.Current.Properties["UnitName"].ToString();
        }

        private string _shopType;

        public string ShopType
        {
            get
            {
                return this._shopType;
            }

            set
            {
                this._shopType = value;
                this.OnPropertyChanged("ShopType");
            }
        }

        private string _wifiCountDown;

        public string WifiCountDown
        {
            get
            {
                return this._wifiCountDown;
            }

            set
            {
                this._wifiCountDown = value;
                this.OnPropertyChanged("WifiCountDown");
            }
        }

        private string _unitId;

        public string UnitID
        {
            get
            {
                return this._unitId;
            }

            set
            {
                this._unitId = value;
                this.OnPropertyChanged("UnitID");
            }
        }

        private string _unitName;

        public string UnitName
        {
            get
            {
                return this._unitName;
            }

            set
            {
                this._unitName = value;
                this.OnPropertyChanged("UnitName");
            }
        }

        ICommand aboutComplete;

        public ICommand AboutCompleteCommand
        {
            get
            {
                // The Command is built on the first get and cached, so every binding that reads
                // AboutCompleteCommand gets the same instance.
                return this.aboutComplete ?? (this.aboutComplete = new Command(
                    () =>
                    {
                        MdMenu.IsDismissed = true;
                    }));
            }
        }
    }
}
