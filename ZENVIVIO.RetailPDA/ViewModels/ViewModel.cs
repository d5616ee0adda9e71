/*
 * Base class shared by the app's view models. It provides property change notification, a busy
 * state with a countdown while the server is slow to answer, scan entry points that subclasses
 * override, and a lookup that groups the products matching one code. ScanAcquiredCommand passes a
 * camera result to execScanAcquiredCommand. Choosing an entry from GroupedMatches sends its PLU
 * back into processScanCode. The base scan methods do nothing, so every view model that scans has
 * to override them.
 */
namespace ZENVIVIO.RetailPDA.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using ZENVIVIO.RetailPDA.Helpers;
    using ZENVIVIO.RetailPDA.Interfaces;
    using ZENVIVIO.RetailPDA.Models;
    using ZENVIVIO.RetailPDA.Services.DataLayer;

    using Xamarin.Forms;

    public enum BarcodeProcessed
    {
        ScannedBarcode,
        KeyedBarcode
    }

    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when a setter calls this without an argument; the
        /// setters here pass their names explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The menu's view model; SettingsViewModel sets IsDismissed on it to close the menu.
        /// </summary>
        public MenuPageViewModel MdMenu { get; set; }

        // the page that shows this view model's alerts and action sheets
        public IDisplayActionSheet ActionSheetDisplayer { get; set; }

        public bool IsPhone => GlobalData.IsPhone;

        /// <summary>
        /// SelectedProduct reads this to decide whether the chosen product is processed as a keyed
        /// code.
        /// </summary>
        public BarcodeProcessed LastBarcodeProcessed { get; set; }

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

        private string _signalStrength;

        public string SignalStrength
        {
            get
            {
                return this._signalStrength;
            }
            set
            {
                this._signalStrength = value;
                this.OnPropertyChanged("SignalStrength");
            }
        }

        private string _cameraScanner;

        public string CameraScanner
        {
            get
            {
                return this._cameraScanner;
            }
            set
            {
                this._cameraScanner = value;
                this.OnPropertyChanged("CameraScanner");
            }
        }

        private string _cameraBarcode;

        public string CameraBarcode
        {
            get
            {
                return this._cameraBarcode;
            }
            set
            {
                this._cameraBarcode = value;
                this.OnPropertyChanged("CameraBarcode");
            }
        }

        private ZXing.Result _scanResult;

        public ZXing.Result ScanResult
        {
            get
            {
                return this._scanResult;
            }
            set
            {
                this._scanResult = value;
                this.OnPropertyChanged("ScanResult");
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
                        // The command parameter is passed on unchanged. The base method ignores
                        // it, and ProductScanViewModel acts on it only when it is a ZXing.Result
                        // with text.
                        this.execScanAcquiredCommand(obj);
                    }));
            }
        }

        protected virtual void execScanAcquiredCommand(object obj)
        {
        }

        /// <summary>
        /// Does nothing by default. Overrides look the code up, and keyboardPLU marks a code that
        /// was typed.
        /// </summary>
        public virtual Task processScanCode(string scanCode, bool keyboardPLU = false)
        {
            return Task.CompletedTask;
        }

        public virtual Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;
            return Task.CompletedTask;
        }

        #region Busy timer

        private bool isSlow;

        // the server is slow to answer: the page shows the seconds left
        public bool IsSlow
        {
            get
            {
                return this.isSlow;
            }
            set
            {
                this.isSlow = value;
                this.OnPropertyChanged("IsSlow");
            }
        }

        private int timerTicks;

        public int TimerTicks
        {
            get
            {
                return this.timerTicks;
            }
            set
            {
                this.timerTicks = value;
                this.OnPropertyChanged("TimerTicks");
            }
        }

        private int busyTimer;

        // counts down the Wi-Fi countdown setting (read at login) while the view model stays busy
        public async void StartBusyTimer()
        {
            // Each call takes a new generation number. An older countdown that is still running
            // sees busyTimer change and stops without touching IsSlow, so only the latest call
            // drives IsSlow and TimerTicks.
            int timer = ++this.busyTimer;
            this.IsSlow = false;
            // When the setting is missing, the count is 0, the loop never runs, and IsSlow stays
            // false.
            this.TimerTicks = Application.Current.Properties.ContainsKey("WIFICOUNTDOWN") ? System.Convert.ToInt32(Application.Current.Properties["WIFICOUNTDOWN"]) : 0;
            // The first second passes without showing the slow state, so a lookup that finishes
            // within a second never shows it.
            await Task.Delay(1000);
            // Example with WIFICOUNTDOWN 10 and a lookup taking 3.5 s. At 1 s IsSlow becomes true
            // and the count drops to 9, then 8 at 2 s and 7 at 3 s. At 4 s IsBusy is false, so the
            // loop ends and IsSlow is cleared. If the lookup runs past 11 s, the count reaches 0
            // and IsSlow is cleared while the view model is still busy.
            while (timer == this.busyTimer && this.IsBusy && this.TimerTicks > 0)
            {
                this.IsSlow = true;
                this.TimerTicks--;
                await Task.Delay(1000);
            }
            // Only the newest countdown clears IsSlow, so an older one cannot hide the state of a
            // lookup that has just started.
            if (timer == this.busyTimer)
                this.IsSlow = false;
        }

        #endregion

        #region Products matching a code

        private bool foundMultipleMatchingProducts;

        // raised even when unchanged: each time the page offers the matches
        public bool FoundMultipleMatchingProducts
        {
            get
            {
                return this.foundMultipleMatchingProducts;
            }
            set
            {
                this.foundMultipleMatchingProducts = value;
                this.OnPropertyChanged("FoundMultipleMatchingProducts");
            }
        }

        public ObservableRangeCollection<Grouping<string, IPLULookupEntry>> GroupedMatches { get; } = new ObservableRangeCollection<Grouping<string, IPLULookupEntry>>();

        private IPLULookupEntry selectedProduct;

        // the product chosen from the matches is processed as the code was (scanned or keyed)
        public IPLULookupEntry SelectedProduct
        {
            get
            {
                return this.selectedProduct;
            }
            set
            {
                this.selectedProduct = value;
                this.OnPropertyChanged("SelectedProduct");
                // Clearing the selection to null triggers no lookup.
                if (value != null)
                    this.processScanCode(value.PLUID, this.LastBarcodeProcessed == BarcodeProcessed.KeyedBarcode);
            }
        }

        // true when the code names one product (or none); else the matches, grouped by how they matched, wait in GroupedMatches
        public async Task<bool> PLUSearchAndConfirm(string scanCode)
        {
            List<IPLULookupEntry> matches = await GlobalData.DAL.GetPLUMatches(scanCode);
            // With zero or one match the method returns true and leaves GroupedMatches as it was.
            if (matches.Count <= 1)
                return true;

            // GroupedMatches gets one group per MatchType, in the order each type first appears.
            // For example, matches of types A, B, A give group A with two entries followed by
            // group B with one.
            this.GroupedMatches.ReplaceRange(matches.GroupBy(m => m.MatchType).Select(g => new Grouping<string, IPLULookupEntry>(g.Key, g)));
            return false;
        }

        #endregion

        public async Task ForceReconnect(IDataLayer dal)
        {
            await dal.ForceConnect();
        }
    }
}
