/*
 * Edits the server address and port that are kept in the application's persisted properties. The
 * constructor loads "IPAddress" and "IPPort" when they exist, and SubmitSettings writes both back
 * trimmed, saves them, and dismisses the menu.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Windows.Input;

    using Xamarin.Forms;

    public class SettingsViewModel : ViewModel
    {
        public SettingsViewModel()
        {
            // A key that was never saved leaves its field null.
            if (Application.Current.Properties.ContainsKey("IPAddress"))
                this.ServerIP = Application.Current.Properties["IPAddress"]?.ToString();
            if (Application.Current.Properties.ContainsKey("IPPort"))
                this.ServerPort = Application.Current.Properties["IPPort"]?.ToString();
        }

        private string _serverIP;

        public string ServerIP
        {
            get
            {
                return this._serverIP;
            }

            set
            {
                this._serverIP = value;
                this.OnPropertyChanged("ServerIP");
            }
        }

        private string _serverPort;

        public string ServerPort
        {
            get
            {
                return this._serverPort;
            }

            set
            {
                this._serverPort = value;
                this.OnPropertyChanged("ServerPort");
            }
        }

        ICommand submitSettings;

        public ICommand SubmitSettings
        {
            get
            {
                return this.submitSettings ?? (this.submitSettings = new Command(
                    async () =>
                    {
                        Application.Current.Properties["IPAddress"] = this.ServerIP?.Trim();
                        Application.Current.Properties["IPPort"] = this.ServerPort?.Trim();
                        // The properties are saved to storage before the menu is dismissed.
                        await Application.Current.SavePropertiesAsync();
                        MdMenu.IsDismissed = true;
                    }));
            }
        }
    }
}
