/*
 * Lets a labelling page start a barcode scan and shows the PLU ID that the WinRetail data layer
 * returns for the scanned code. ScanCommand sets ScanningStatus to "Scanning" for the view to
 * react to. The scanned ZXing Result comes back through execScanAcquiredCommand, which marks the
 * scan complete and hands any non-empty text to processScanCode. ScanCommandDL throws and catches
 * a DivideByZeroException and passes it to App Center's Crashes.TrackError.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Threading.Tasks;
    using System.Windows.Input;

    using ZENVIVIO.RetailPDA.Models;
    using ZENVIVIO.RetailPDA.Services.DataLayer;

    using Microsoft.AppCenter.Crashes;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using ZXing;

    public class LabellingViewModel : ViewModel
    {
        public LabellingViewModel()
        {
        }

        private bool _isScanning { get; set; }

        public bool IsScanning
        {
            get
            {
                return this._isScanning;
            }

            set
            {
                this._isScanning = value;
                this.OnPropertyChanged("IsScanning");
            }
        }

        private string _pluid { get; set; }

        public string PLUID
        {
            get
            {
                return this._pluid;
            }

            set
            {
                this._pluid = value;
                this.OnPropertyChanged("PLUID");
            }
        }

        private bool _dismissScanner;

        public bool DismissScanner
        {
            get
            {
                return this._dismissScanner;
            }

            set
            {
                this._dismissScanner = value;
                this.OnPropertyChanged("DismissScanner");
            }
        }

        protected override async void execScanAcquiredCommand(object obj)
        {
            // obj must be a non-null ZXing Result. The `as` cast yields null for anything else,
            // and scanResult.Text would then throw.
            Result scanResult = obj as Result;

            // The status is set before the lookup, so the view can close the scanner page without
            // waiting for the data layer round trip.
            this.ScanningStatus = "ScanningComplete";

            if (!string.IsNullOrEmpty(scanResult.Text))
            {
                await this.processScanCode(scanResult.Text);
            }
        }

        /// <summary>
        /// Same flow as execScanAcquiredCommand, but it takes the code as a plain string and
        /// reports "ScanningCompleteDL" instead.
        /// </summary>
        private async void execScanAcquiredCommandDL(object obj)
        {
            string scanResult = obj as string;

            this.ScanningStatus = "ScanningCompleteDL";

            if (!string.IsNullOrEmpty(scanResult))
            {
                await this.processScanCode(scanResult);
            }
        }

        private void mapModelToViewModel(ILabelPrintBO lb)
        {
            this.PLUID = lb.PLUID;
        }

        /// <summary>
        /// Opens a new WinRetail connection for each scanned code. The PLUID of the returned label
        /// object then goes through the PLUID setter, which raises PropertyChanged for the binding.
        /// </summary>
        private async Task processScanCode(string scanCode)
        {
            IDataLayer DAL = new DataAccessLayer(DataLayerType.WinRetail);
            await DAL.Connect();

            ILabelPrintBO label = await DAL.PrintPLULabel(scanCode);

            this.mapModelToViewModel(label);            
        }

        ICommand scanCommand;
        ICommand scanCommandDL;

        public ICommand ScanCommand
        {
            get
            {
                return this.scanCommand ?? (this.scanCommand = new Command(
                    () =>
                    {
                        this.ScanningStatus = "Scanning";
                    }));
            }
        }

        public ICommand ScanCommandDL
        {
            get
            {
                return this.scanCommandDL ?? (this.scanCommandDL = new Command(
                    async () =>
                    {
                        // The result of IsEnabledAsync is awaited but not checked, so TrackError
                        // is called whether or not crash reporting is on.
                        await Crashes.IsEnabledAsync();

                        try
                        {
                            throw new System.DivideByZeroException("divzero");
                        }
                        catch (System.Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }));
            }
        }
    }
}
