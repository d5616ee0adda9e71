namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    using Xamarin.Forms;

    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MenuPageViewModel MdMenu { get; set; }

        private string _scanningStatus;

        // raised even when unchanged, so that the camera page opens again after Back
        public string ScanningStatus
        {
            get
            {
                return this._scanningStatus;
            }
            set
            {
                this._scanningStatus = value;
                this.OnPropertyChanged("ScanningStatus");
            }
        }

        ICommand scanAcquiredCommand;

        // the camera page's result (a ZXing.Result)
        public ICommand ScanAcquiredCommand
        {
            get
            {
                return this.scanAcquiredCommand ?? (this.scanAcquiredCommand = new Command(
                    (obj) =>
                    {
                        this.execScanAcquiredCommand(obj);
                    }));
            }
        }

        protected virtual void execScanAcquiredCommand(object obj)
        {
        }
    }
}
