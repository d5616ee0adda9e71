/*
 * Drives a handheld price-reduction screen. A scanned or keyed code is looked up through the data
 * layer, and the product's price, VAT, cost, stock and margin figures are copied into bindable
 * properties. The user then edits either the new price or the percentage, and each edit
 * recalculates the other value and the margin. A reduction command checks the prices, builds a
 * label barcode and a Reduction record, optionally prints it over Wi-Fi and saves it. Construction
 * starts an async load of reduction reasons. On hardware-scanner devices, each finished lookup
 * re-arms the scanner, giving a continuous scan, look-up and re-scan cycle guarded by IsBusy and
 * ScanningProgress.
 */
using ZENVIVIO.RetailPDA.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Exceptions;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class PriceReductionsViewModel : ViewModel
    {
        /// <summary>
        /// Set from the looked-up product in mapModelToViewModel.
        /// </summary>
        private bool isCurrentPLUActive;

        /// <summary>
        /// Assigned from GlobalData.DAL in processGetScanTypes and later used by
        /// processPriceReduction to save reductions. processScanCode uses its own local copy
        /// instead.
        /// </summary>
        private IDataLayer DAL;
        DateTime? _lastSold;
        string _priceEmbeddedBarcode;
        string _retailPrice;
        string _retailPriceNew;
        string _percentReduction;
        decimal _margin;
        decimal _marginNew;
        /// <summary>
        /// Written by the MergedStockLevel setter, but the getter builds its text from the two
        /// stock properties and does not read this field.
        /// </summary>
        string _mergedStockLevel;
        bool _scanningProgress;
        bool _dismissScanner;
        ObservableRangeCollection<IReason> scanTypes;
        string _scanTypeDescription;

        ICommand camScanCmd, scanTypeChangedCmd, reductionCmd, newRetailPriceEnteredCmd, newPercentReductionEnteredCmd, keyedBarcodeCompleteCmd;
        ICommand clearCmd;

        /// <summary>
        /// Sets the starting texts and leaves the reason picker disabled. StartScanning is async
        /// void, so the constructor returns before the reasons arrive; the picker is enabled once
        /// they have loaded.
        /// </summary>
        public PriceReductionsViewModel()
        {
            this.ProductDescription = "";
            RetailPriceNew = "0.0";
            LabelsToPrint = "1";
            ScanTypes = new ObservableRangeCollection<IReason>();
            ReductionSuccess = false;
            WifiPrintingOn = GlobalData.WIRELESS_PRINTER_ENABLED;

            WifiPrintingOn = GlobalData.WIRELESS_PRINTER_ENABLED;
            this.PickerEnabled = false;

            // Not awaited. Loading reasons and, on hardware-scanner devices, waiting for the first
            // barcode both run after construction ends.
            this.StartScanning();

        }

        string _pluid;
        public string PLUID
        {
            get { return _pluid; }
            set
            {
                _pluid = value;
                OnPropertyChanged("PLUID");
            }
        }

        string _currentScanCode;
        /// <summary>
        /// Holds the scanned text with CR and LF removed, including any 20-character code starting
        /// with "94". The pricing branches in mapModelToViewModel and processPriceReduction inspect
        /// it. No change event is raised.
        /// </summary>
        public string CurrentScanCode
        {
            get { return _currentScanCode; }
            set
            {
                _currentScanCode = value;
            }
        }

        string _productDescription;
        public string ProductDescription
        {
            get { return _productDescription; }
            set
            {
                _productDescription = value;
                OnPropertyChanged("ProductDescription");
            }
        }

        string _groupDescription;
        public string GroupDescription
        {
            get { return _groupDescription; }
            set
            {
                _groupDescription = value;
                OnPropertyChanged("GroupDescription");
            }
        }


        string _supplierID;
        public string SupplierID
        {
            get { return _supplierID; }
            set
            {
                _supplierID = value;
                OnPropertyChanged("SupplierID");
            }
        }



        public DateTime? LastSold
        {
            get { return _lastSold; }
            set
            {
                _lastSold = value;
                OnPropertyChanged("LastSold");
            }
        }

        /// <summary>
        /// Keeps the scanned code of a non-PLU barcode so the label barcode can reuse it. Raises no
        /// change event because no view binds to it.
        /// </summary>
        public string PriceEmbeddedBarcode
        {
            get { return _priceEmbeddedBarcode; }
            set
            {
                _priceEmbeddedBarcode = value;
               
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even an unchanged one, so the view refreshes
        /// after re-entry of the same price.
        /// </summary>
        public string RetailPrice
        {
            get { return _retailPrice; }
            set
            {
                if (_retailPrice != value)
                {
                    _retailPrice = value;
                }
                OnPropertyChanged("RetailPrice");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, which stops a recalculation
        /// that yields the same text from notifying again.
        /// </summary>
        public string RetailPriceNew
        {
            get { return _retailPriceNew; }
            set
            {
                if (_retailPriceNew != value)
                {
                    _retailPriceNew = value;
                    OnPropertyChanged("RetailPriceNew");
                }
            }
        }



        decimal _unitCost;
        public decimal Cost
        {
            get { return _unitCost; }
            set
            {
                _unitCost = value;
                OnPropertyChanged("Cost");
            }
        }


        /// <summary>
        /// Percentage margin on the VAT-exclusive selling price, recalculated from the new price by
        /// CalculateNewMargin and from the looked-up price by mapModelToViewModel.
        /// </summary>
        public decimal Margin
        {
            get
            {
                return _margin;
            }
            set
            {

                if (_margin != value)
                {
                    _margin = value;
                }
                OnPropertyChanged("Margin");
            }
        }

        public decimal MarginNew
        {
            get
            {
                
                return _marginNew;

            }
            set
            {
                if (_marginNew != value)
                {
                    _marginNew = value;
                }
                OnPropertyChanged("MarginNew");
            }
        }
        decimal _rrpMargin;
        public decimal RRPMargin
        {
            get { return _rrpMargin; }
            set
            {
                _rrpMargin = value;
                OnPropertyChanged("RRPMargin");
            }
        }

        decimal _vatRate;
        public decimal VATRate
        {
            get { return _vatRate; }
            set
            {
                _vatRate = value;
                OnPropertyChanged("VATRate");
            }
        }


        decimal _unitsInOuter;
        public decimal UnitsInOuter
        {
            get { return _unitsInOuter; }
            set
            {
                _unitsInOuter = value;
                OnPropertyChanged("UnitsInOuter");
            }
        }


        decimal _unitsInStock;
        public decimal UnitsInStock
        {
            get { return _unitsInStock; }
            set
            {
                _unitsInStock = value;
                OnPropertyChanged("UnitsInStock");
            }
        }


        decimal _mainCodeUnitsInStock;
        public decimal MainCodeUnitsInStock
        {
            get { return _mainCodeUnitsInStock; }
            set
            {
                _mainCodeUnitsInStock = value;
                OnPropertyChanged("MainCodeUnitsInStock");
            }
        }

        public string MergedStockLevel
        {
            // Always derived from the two stock values, e.g. 12 in stock and 40 on the main code
            // gives "12 / 40". Assigning the property only raises the change event.
            get { return $"{UnitsInStock:N0} / {MainCodeUnitsInStock:N0}"; }
            set
            {
                _mergedStockLevel = value;
                OnPropertyChanged("MergedStockLevel");
            }
        }

        decimal _rrp;
        public decimal RRP
        {
            get { return _rrp; }
            set
            {
                _rrp = value;
                OnPropertyChanged("RRP");
            }
        }


        decimal _reducedSellPrice;
        public decimal ReducedSellPrice
        {
            get { return _reducedSellPrice; }
            set
            {
                _reducedSellPrice = value;
                OnPropertyChanged("ReducedSellPrice");
            }
        }



        decimal _reducedMargin;
        public decimal ReducedMargin
        {
            get
            {
                return _reducedMargin;
            }
            set
            {
                if (_reducedMargin != value)
                {
                    _reducedMargin = value;
                }
                OnPropertyChanged("ReducedMargin");
            }
        }



        string _labelType;
        public string LabelType
        {
            get { return _labelType; }
            set
            {
                _labelType = value;
                OnPropertyChanged("LabelType");
            }
        }

        bool _reductionSuccess;
        public bool ReductionSuccess
        {
            get { return _reductionSuccess; }
            set
            {
                _reductionSuccess = value;
                OnPropertyChanged("ReductionSuccess");
            }
        }





        bool _pickerEnabled;
        public bool PickerEnabled
        {
            get { return _pickerEnabled; }
            set
            {
                _pickerEnabled = value;
                OnPropertyChanged("PickerEnabled");
            }
        }




        bool _wifiPrintingOn;
        public bool WifiPrintingOn
        {
            get { return _wifiPrintingOn; }
            set
            {
                _wifiPrintingOn = value;
                OnPropertyChanged("WifiPrintingOn");
            }
        }

        bool _printingRequested;
        public bool PrintingRequested
        {
            get { return _printingRequested; }
            set
            {
                _printingRequested = value;
                OnPropertyChanged("PrintingRequested");
            }
        }

        string _labelsToPrint;
        public string LabelsToPrint
        {
            get { return _labelsToPrint; }
            set
            {
                _labelsToPrint = value;
                OnPropertyChanged("LabelsToPrint");
            }
        }

        public bool ScanningProgress
        {
            get { return _scanningProgress; }
            set
            {
                _scanningProgress = value;
                OnPropertyChanged("ScanningProgress");
            }
        }

        /// <summary>
        /// Recomputes the margin for the entered new price. It needs a positive cost and a
        /// non-empty price text. A zero or negative price shows an alert, and text that does not
        /// parse is logged and ignored.
        /// </summary>
        public void CalculateNewMargin()
        {
            
            try
            {
                
                if ((Cost > 0) && (RetailPriceNew.Length > 0))
                {
                    if (Convert.ToDecimal(RetailPriceNew) > 0)
                    {
                        // Example: with a new price of 12.00, cost 6.00 and GetVATAdded returning
                        // 2.00, margin = 100 * (12 - 2 - 6) / (12 - 2) = 40. Both Margin and
                        // MarginNew then hold 40.
                        decimal vatAdded = Utilities.GetVATAdded(VATRate, Convert.ToDecimal(RetailPriceNew));
                        Margin = 100 * ((Convert.ToDecimal(RetailPriceNew) - vatAdded - Cost) / (Convert.ToDecimal(RetailPriceNew) - vatAdded));
                        MarginNew = Margin;

                    }
                    else
                    {
                        ActionSheetDisplayer.DisplayAlert("Invalid Price", "Please enter a valid price", "OK");
                    }
                }
            }
            catch (FormatException fe)
            {
                
                WRCommunication.AnalyticsLogException(fe);
            }
        }

        /// <summary>
        /// Derives the percentage from the old and new prices when the user edits the new price.
        /// </summary>
        public void CalculatePercentReduction()
        {



            // When reduction percentages are retained between scans, a user-entered percentage
            // that does not start with "0" is kept rather than overwritten by the price edit.
            if (GlobalData.RETAIN_REDUCTION_PERCENTAGE && !string.IsNullOrEmpty(PercentReduction) && !PercentReduction.StartsWith("0"))
                return;

            // Only price texts of one to five characters are used, so "99.99" is handled but a
            // six-character text such as "100.00" is skipped.
            if (RetailPriceNew.Length > 0 && RetailPriceNew.Length < 6)
            {
                try
                {
                    decimal rp = Convert.ToDecimal(RetailPriceNew);
                    decimal ra = Convert.ToDecimal(RetailPrice);
                    if (ra > 0.0M)
                    {
                        // Example: old 10.00, new 7.50 gives 100 * 2.50 / 10.00 = 25, formatted as
                        // "25". A zero old price skips the calculation, so there is no division by
                        // zero.
                        decimal saving = 100 * (ra - rp) / ra;
                        // Math.Round with no mode rounds halves to even, so 12.5 becomes 12 and
                        // 13.5 becomes 14.
                        PercentReduction = DoFormat(Math.Round(Convert.ToDecimal(saving)));
                    }
                }
                catch (FormatException fe)
                {
                    WRCommunication.AnalyticsLogException(fe);
                }
            }
        }

        /// <summary>
        /// Formats with two decimals and drops them when both are zero: 25 gives "25", while 2.5
        /// keeps "2.50".
        /// </summary>
        private static string DoFormat(decimal myNumber)
        {
            string s = string.Format("{0:0.00}", myNumber);

            if (s.EndsWith("00"))
            {
                return ((int)myNumber).ToString();
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Derives the new price from the old price and the entered percentage.
        /// </summary>
        public void CalculateRetailPrice()
        {
            try
            {
                if (PercentReduction != null)
                {
                    if (PercentReduction.Length > 0)
                    {
                        string rs = PercentReduction.ToString();
                        if (rs.Length == 0)
                        {
                            rs = "0.0";
                        }
                        decimal fPR = Convert.ToDecimal(rs) / 100;
                        decimal retailPrice = Convert.ToDecimal(RetailPrice);
                        // Example: old price 10.00 and percentage "25" give fPR 0.25, then 1000 -
                        // 250 = 750, and 750 / 100 is formatted with N2 as "7.50". N2 adds group
                        // separators, e.g. "1,234.50".
                        decimal newPrice = retailPrice * 100 - retailPrice * 100 * fPR;
                        RetailPriceNew = string.Format("{0:N2}", newPrice / 100);
                    }
                }
            }
            catch (FormatException fe)
            {
                WRCommunication.AnalyticsLogException(fe);
            }
        }

        /// <summary>
        /// Derives a new price that gives the MarginNew margin at the current cost and VAT rate. It
        /// runs only while a percentage text is present.
        /// </summary>
        public void CalculateNewRetailPriceFromMargin()
        {
            try
            {
                if (PercentReduction != null)
                {
                    if (PercentReduction.Length > 0)
                    {
                        string rs = PercentReduction.ToString();
                        if (rs.Length == 0)
                        {
                            rs = "0.0";
                        }
                        decimal fPR = Convert.ToDecimal(rs) / 100;
                        decimal retailPrice = Convert.ToDecimal(RetailPrice);
                        // Example: cost 6.00, MarginNew 40 and VAT 20 give 600 / 0.6 = 1000, then
                        // 1000 * 1.2 = 1200, and 1200 / 100 is formatted as "12.00".
                        decimal newPriceToCalculate = Cost * 100 / (1 - (MarginNew / 100)) * (1 + (VATRate / 100));
                        RetailPriceNew = string.Format("{0:N2}", newPriceToCalculate / 100);
                    }
                }
            }
            catch (FormatException fe)
            {
                WRCommunication.AnalyticsLogException(fe);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so setting the same percentage again does
        /// not re-trigger bindings.
        /// </summary>
        public string PercentReduction
        {
            get
            {
                return _percentReduction;
            }
            set
            {
                if (_percentReduction != value)
                {
                    _percentReduction = value;
                    OnPropertyChanged("PercentReduction");
                }
            }
        }

        public bool DismissScanner
        {
            get
            {
                return _dismissScanner;
            }
            set
            {
                _dismissScanner = value;
                OnPropertyChanged("DismissScanner");
            }
        }

        public ObservableRangeCollection<IReason> ScanTypes
        {
            get { return scanTypes; }
            set
            {
                scanTypes = value;
                OnPropertyChanged("ScanTypes");
            }
        }

        string _scanType;
        /// <summary>
        /// Holds the picker index as text, e.g. "2" for the third reason, and
        /// SetScanTypeDescription turns it into a reason name.
        /// </summary>
        public string ScanType
        {
            get { return _scanType; }
            set
            {
                _scanType = value;
                OnPropertyChanged("ScanType");
            }
        }

        public string ScanTypeDescription
        {
            get
            {
                return _scanTypeDescription;
            }
            set
            {
                _scanTypeDescription = value;
                OnPropertyChanged("ScanTypeDescription");
            }
        }

        /// <summary>
        /// Re-reads the global wireless-printer switch so the view can reflect a change made
        /// elsewhere.
        /// </summary>
        public void CheckWifiPrintingEnabled()
        {
            WifiPrintingOn = GlobalData.WIRELESS_PRINTER_ENABLED;
        }


        /// <summary>
        /// Looks up a code and loads the product into the view model. A call made while another
        /// lookup is busy returns right away, although CurrentScanCode has already been
        /// overwritten.
        /// </summary>
        public override async Task processScanCode(string scanCode, bool keyboardPLU = false)
        {

            // Signal strength is read before the lookup so the value the view binds to is current.
            SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();



            IDataLayer DAL = GlobalData.DAL;
            string strCR = "\r";
            string strLF = "\n";

            //replace LF(Line Feed) & CR (Chariot Return)
            this.CurrentScanCode = scanCode.Replace(strCR, "").Replace(strLF, "");

            // IsBusy acts as the re-entry guard, and it also keeps the retry loop below running.
            if (IsBusy)
                return;

            IsBusy = true;
            IPriceCheck pc = null;
            // The loop repeats only after a data-layer timeout the user has acknowledged. Any
            // other exception is logged and ends the loop with pc still null, so no product is
            // mapped.
            while (IsBusy == true)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        scanCode = scanCode.Replace(strCR, "").Replace(strLF, "");
                        // A 20-character code starting with "94" carries five digits after the
                        // prefix. The lookup uses the 13 characters from index 7, so "94" +
                        // "00750" + a 13-digit code is looked up on those 13 digits.
                        if (scanCode.Length == 20 && scanCode.StartsWith("94"))
                        {
                            decimal embeddedPrice = Convert.ToDecimal(scanCode.Substring(2, 5)) / 100;
                            scanCode = scanCode.Substring(7, 13);
                        }

                        // The strings "\r" and "\n" are stripped twice, once for CurrentScanCode
                        // and once here for the local copy used in the lookup.
                        pc = await DAL.GetPluDetails(scanCode);

                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                    }
                }
                finally
                {
                    // The finally block decides whether the loop ends. After a timeout it rechecks
                    // the signal, and if the strength parses and meets the force-connection
                    // threshold, it reconnects before retrying.
                    if (retry == false)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        //Update Signal Strength to See if ForceConnect is Applicable 
                        SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();
                        int ss;
                        if (int.TryParse(SignalStrength, out ss))
                            if (ss >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                                await DAL.ForceConnect();
                    }
                }

            }
            // Runs before mapping so a hardware scanner can start waiting for the next code.
            // ReEnableScan is async void, so this method continues once the scanner wait begins.
            ReEnableScan();

            // An inactive product is not mapped. If its description starts with "NOT ON FILE",
            // that text alone is shown; otherwise the user is told to activate the product and
            // every field is cleared.
            if ((pc != null) && (!pc.IsActiveProduct))
            {
                if (pc.Description.StartsWith("NOT ON FILE"))
                {
                    ProductDescription = pc.Description;
                }
                else
                {
                    await ActionSheetDisplayer.DisplayAlert("Inactive product", "You need to activate product before reducing", "OK");
                    clearAllFields();
                }
                // The "K" suffix tells the view that the code was keyed rather than scanned.
                if (!keyboardPLU)
                {
                    ScanningStatus = "ScanningProcessed";
                }
                else
                {
                    ScanningStatus = "ScanningProcessedK";
                }
                IsBusy = false;
                return;

            }

            // A failed lookup leaves pc null, so the fields keep whatever clearDataFields set
            // before the call.
            if (pc != null)
                mapModelToViewModel(pc);

            if (!keyboardPLU)
            {
                ScanningStatus = "ScanningProcessed";
            }
            else
            {
                ScanningStatus = "ScanningProcessedK";
            }

            IsBusy = false;


        }


        /// <summary>
        /// Handles a code from the hardware scanner or from SetCameraBarcode. The picker stays
        /// disabled while the code is checked, and only a non-empty string is looked up.
        /// </summary>
        private async void execScanAcquiredCommandDL(Object obj)
        {

            PickerEnabled = false;
            string codeScanned = obj as String;
            // This status is the condition ReEnableScan checks before re-arming the hardware
            // scanner.
            ScanningStatus = "ScanningCompleteDL";
            if (! String.IsNullOrEmpty(codeScanned))
            {

                // Clearing first leaves PLUID holding the scanned code, so values from the
                // previous product do not show while the new one loads.
                clearDataFields(codeScanned);
                LastBarcodeProcessed = BarcodeProcessed.ScannedBarcode;

                SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();
                int signalNumber;
                // A signal below the normal-connection threshold, or one that does not parse as an
                // integer, skips the lookup and shows the strength to the user.
                if (int.TryParse(SignalStrength, out signalNumber) && signalNumber >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                {
                    try
                    {

                        // When PLUSearchAndConfirm returns true the code is processed directly.
                        // Otherwise FoundMultipleMatchingProducts is set for the view, and the
                        // scanner is re-armed because processScanCode, which would otherwise do
                        // it, is not called.
                        if (await PLUSearchAndConfirm(codeScanned))
                        {
                            PickerEnabled = true;
                            await processScanCode(codeScanned, false);
                        }
                        else
                        {
                            PickerEnabled = true;
                            ReEnableScan();
                            FoundMultipleMatchingProducts = true;
                            
                        }

                    }
                    catch (DALTimeoutException dt)
                    {
                        PickerEnabled = true;

                        SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();

                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Connection Timeout", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                        
                        
                    }
                    catch (Exception ex)
                    {
                        PickerEnabled = true;
                        WRCommunication.AnalyticsLogException(ex);
                    }

                }
                else
                {
                    PickerEnabled = true;
                    await ActionSheetDisplayer.DisplayAlert("Poor Connection", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again", "OK");
                    clearDataFields("");
                    
                }


            }
        }

        /// <summary>
        /// Starts the next hardware-scanner read on devices that are not phones, but only after a
        /// code from that path has set the "ScanningCompleteDL" status.
        /// </summary>
        async void ReEnableScan()
        {
            if (!GlobalData.IsPhone && ScanningStatus == "ScanningCompleteDL")
            {
                // ScanningProgress stops a second wait from starting while one is already pending.
                // It is cleared once execScanAcquiredCommandDL has reached its first await.
                if (!ScanningProgress)
                {
                    ScanningProgress = true;
                    var codeForProcessing = await DependencyService.Get<Interfaces.IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance).GetResult();
                    execScanAcquiredCommandDL(codeForProcessing);
                    ScanningProgress = false;
                }
            }
        }

        /// <summary>
        /// Copies a looked-up product into the bindable properties and derives the prices and
        /// margins.
        /// </summary>
        void mapModelToViewModel(IPriceCheck pc)
        {

            isCurrentPLUActive = pc.IsActiveProduct;
            ProductDescription = pc.Description;
            GroupDescription = pc.GroupDesc;
            PLUID = pc.PLUID;
            // For a 20-character "94" code, the new price comes from the scanned code. The old
            // price also comes from the code when the PLUID is a non-PLU barcode; otherwise it is
            // the product's own price.
            if (CurrentScanCode.StartsWith("94") && CurrentScanCode.Length == 20)
            {
                if (Utilities.IsNonPLUBarcode(pc.PLUID))
                {
                    double embeddedPrice = Utilities.GetNonPLUBarcodeWasPrice(CurrentScanCode, pc.PLUID);
                    RetailPrice = string.Format("{0:N2}", embeddedPrice);
                }
                else
                {
                    RetailPrice = pc.RetailPrice.ToString("f2");
                }

                double newPrice = Utilities.GetNonPLUBarcodeNowPrice(CurrentScanCode, pc.PLUID);
                RetailPriceNew = string.Format("{0:N2}", newPrice);
            }
            else if (Utilities.IsNonPLUBarcode(CurrentScanCode) && CurrentScanCode.Length > 12)
            {
                double embeddedPrice = Utilities.GetNonPLUBarcodePrice(CurrentScanCode);
                RetailPrice = string.Format("{0:N2}", embeddedPrice);
            }
            else
            {
                RetailPrice = pc.RetailPrice.ToString("f2");


            }

            // When the new price text is exactly "0.00", it starts equal to the old price, giving
            // a zero reduction until the user edits it.
            if (!string.IsNullOrEmpty(RetailPrice) && RetailPriceNew.Equals("0.00"))
            {
                RetailPriceNew = RetailPrice;
            }
            SupplierID = pc.SupplierID;
            VATRate = pc.VATRate;
            // An outer quantity of zero is shown as 1.
            UnitsInOuter = pc.UnitsInOuter == 0.0M ? 1 : pc.UnitsInOuter;
            RRP = pc.RRP;
            Cost = pc.Cost;
            // Margins are derived only for a positive cost. Otherwise Margin keeps its previous
            // value, which is 0 after clearing.
            if (Cost > 0)
            {
                decimal vatAdded = Utilities.GetVATAdded(pc.VATRate, pc.RetailPrice);
                // When the shown price differs from the product's price text, the cost is scaled
                // by their ratio. Example: product price 10, cost 5 and a scanned price of 5 give
                // a cost of 5 * 5 / 10 = 2.5. vatAdded is still computed from the product price.
                if ((pc.RetailPrice.ToString() != RetailPrice) && (pc.RetailPrice > 0.0M))
                {
                    Margin = 100 * ((Convert.ToDecimal(RetailPrice) - vatAdded - (Convert.ToDecimal(RetailPrice) / pc.RetailPrice) * pc.Cost) / ((Convert.ToDecimal(RetailPrice) - vatAdded)));
                }
                else
                {
                    Margin = 100 * ((pc.RetailPrice - vatAdded - pc.Cost) / (pc.RetailPrice - vatAdded));
                }
                MarginNew = Margin;

            }
            UnitsInStock = pc.UnitsInStock;
            MainCodeUnitsInStock = pc.MainCodeUnitsInStock;

            if (Cost > 0)
            {
                // Markup on cost rather than on price: RRP 12 and cost 6 give 100 * 6 / 6 = 100.
                RRPMargin = 100 * ((RRP - Cost) / Cost);
            }

            LabelType = pc.LabelType;
            LastSold = pc.LastSold;

            ReducedMargin = Margin;

            ReducedSellPrice = Convert.ToDecimal(RetailPrice);

            // A missing percentage starts at "0.0" so the percentage field never binds to null.
            if ((PercentReduction == null) || (PercentReduction == ""))
            {
                PercentReduction = "0.0";
            }
            LabelsToPrint = "1";
            // Reading and re-assigning the property raises its change event, so the view refreshes
            // the stock text derived from the values just set.
            string val = MergedStockLevel;// need to initialise this in the VM
            MergedStockLevel = val;

            // The scanned non-PLU code is kept for the label barcode only when labels are allowed
            // to show the original price.
            if (pc.IsNonPLUBarcode && !GlobalData.RTC_LABELS_OMIT_ORIGINAL_PRICE)
            {
                PriceEmbeddedBarcode = pc.ScannedPLUCode;
            }
        }


        //None Zebra Codes
        protected override async void execScanAcquiredCommand(Object obj)
        {
            ZXing.Result codeScanned = obj as ZXing.Result;
            ScanningStatus = "ScanningComplete";


            if (!string.IsNullOrEmpty(codeScanned.Text))
                await processScanCode(codeScanned.Text, false);
        }

        /// <summary>
        /// Fills ScanTypes with reduction reasons, using the same timeout, retry and force-connect
        /// loop as processScanCode. A non-timeout failure is logged and leaves the list as it was.
        /// </summary>
        private async Task processGetScanTypes()
        {
            SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();



            // Stores the data layer in the field that processPriceReduction uses later to save
            // reductions.
            DAL = GlobalData.DAL;
            IsBusy = true;
            List<IReason> Reasons = null;

            while (IsBusy == true)
            {
                bool retry = false;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        Reasons = await DAL.ReductionReasonsGet();

                        // ReplaceRange swaps the whole list in one step, so the picker does not
                        // receive one change per reason.
                        ScanTypes.ReplaceRange(Reasons);
                    }
                    catch (DALTimeoutException dt)
                    {
                        WRCommunication.AnalyticsLogException(dt);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    catch (Exception ex)
                    {
                        WRCommunication.AnalyticsLogException(ex);
                    }
                }
                finally
                {
                    if (retry == false)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        //Update Signal Strength to See if ForceConnect is Applicable 
                        SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();
                        int ss;
                        if (int.TryParse(SignalStrength, out ss))
                            if (ss >= GlobalData.MINIMUM_SIGNAL_FOR_FORCE_CONNECTION)
                                await DAL.ForceConnect();
                    }
                }

            }
        }


        /// <summary>
        /// Resets the product fields before a new lookup and puts the scanned code into PLUID.
        /// Unlike clearAllFields, it leaves MarginNew, LabelsToPrint and the main-code stock alone.
        /// </summary>
        private void clearDataFields(string scannedPLUCode)

        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = scannedPLUCode;
            RetailPrice = "0.0";
            RetailPriceNew = "0.0";
            SupplierID = "";
            VATRate = 0.0M;
            UnitsInOuter = 0;
            RRP = 0.0M;
            Cost = 0.0M;
            Margin = 0.0M;
            UnitsInStock = 0;
            RRPMargin = 0.0M;
            LabelType = "Unknown";
            LastSold = null;
            // When reduction percentages are retained, the last entered percentage carries over to
            // the next product.
            if (!GlobalData.RETAIN_REDUCTION_PERCENTAGE)
            {
                PercentReduction = "0.0";
            }
        }

        /// <summary>
        /// Full reset after a save, an inactive product or the Clear command. PLUID becomes empty,
        /// which processPriceReduction treats as "nothing scanned", and the label quantity is set
        /// to "0".
        /// </summary>
        public void clearAllFields()
        {
            ProductDescription = "";
            GroupDescription = "";
            PLUID = "";
            RetailPrice = "0.0";
            RetailPriceNew = "0.0";
            if (!GlobalData.RETAIN_REDUCTION_PERCENTAGE)
            {
                PercentReduction = "0.0";
            }
            MarginNew = 0.0M;
            SupplierID = "";
            VATRate = 0.0M;
            UnitsInOuter = 0;
            RRP = 0.0M;
            Cost = 0.0M;
            Margin = 0.0M;
            UnitsInStock = 0;
            RRPMargin = 0.0M;
            LabelType = "Unknown";
            LabelsToPrint = "0";
            LastSold = null;
        }

        /// <summary>
        /// ScanType is an index into the reason list, so "2" selects the third reason's name. A
        /// text that does not parse, or an index out of range, throws.
        /// </summary>
        void SetScanTypeDescription(string scanID)
        {

            List<IReason> items = scanTypes.ToList<IReason>();
            int id = Convert.ToInt16(scanID);

            ScanTypeDescription = items.ElementAt<IReason>(id).ReasonName;
        }

        /// <summary>
        /// Validates the prices, builds the label barcode and reduction record, prints it when
        /// Wi-Fi printing is on, then saves it. Each validation failure shows an alert and clears
        /// PrintingRequested before returning.
        /// </summary>
        async Task processPriceReduction()
        {

            if ((PLUID == null) || (PLUID.Length == 0))
            {
                await ActionSheetDisplayer.DisplayAlert("No Reduction", "Please scan a barcode before attempting to print reduction label", "OK");
                PrintingRequested = false;
                return;
            };

            if (GlobalData.WIRELESS_PRINTER_ENABLED)
            {
                PrintingRequested = true;
            }
            decimal RetailPriceD;
            // TryParse leaves 0 for unparsable text. With both prices at 0 the "not lower" check
            // below rejects the reduction.
            decimal.TryParse(RetailPrice, out RetailPriceD);
            decimal RetailPriceNewD;
            decimal.TryParse(RetailPriceNew, out RetailPriceNewD);

            // The new price must be strictly lower: old 10.00 and new 10.00 is refused, while old
            // 10.00 and new 9.99 is accepted.
            if (RetailPriceNewD >= RetailPriceD)
            {
                await ActionSheetDisplayer.DisplayAlert("No Reduction", "Price Reductions require that new price is lower than old price", "OK");
                PrintingRequested = false;
                return;
            }
            if (RetailPriceNewD <= 0)
            {
                await ActionSheetDisplayer.DisplayAlert("Invalid Price", "Price should be greater than zero", "OK");
                PrintingRequested = false;
                return;
            }
            var displayDescription = ProductDescription;

            try
            {
                try
                {

                    var labelBarcode = string.Empty;
                    // For PLUIDs beginning "02" or "20", the barcode embeds the scanned code kept
                    // in PriceEmbeddedBarcode, unless labels omit the original price. Every other
                    // code uses the PLUID.
                    if ((PLUID.StartsWith("02")) || (PLUID.StartsWith("20")))
                    {
                        if (!GlobalData.RTC_LABELS_OMIT_ORIGINAL_PRICE)
                        {
                            // The label barcode is "94", then the new price in hundredths padded
                            // to five digits, then the code. Example: 7.50 gives 750, written
                            // "00750", so the result is "9400750" followed by the code.
                            labelBarcode = "94" + (Convert.ToDouble(RetailPriceNew) * 100).ToString("00000") + PriceEmbeddedBarcode;
                        }
                        else
                        {
                            labelBarcode = "94" + (Convert.ToDouble(RetailPriceNew) * 100).ToString("00000") + PLUID;
                        }
                    }
                    else
                    {
                        labelBarcode = "94" + (Convert.ToDouble(RetailPriceNew) * 100).ToString("00000") + PLUID;
                    }

                    int iLabelsToPrint = Convert.ToInt32(Convert.ToDecimal(LabelsToPrint));

                    // Percentage saving, rounded half to even: old 10.00 and new 7.50 give 25.
                    decimal percSaving = Math.Round(Convert.ToDecimal(100 * ((RetailPriceD - RetailPriceNewD) / RetailPriceD)));

                    Reduction currentReduction = new Reduction(
                            "INSERT",
                            GlobalData.SITECODE,
                            PLUID,
                            displayDescription,
                            Convert.ToDecimal(RetailPriceNew),
                            Convert.ToDecimal(RetailPrice),
                            Cost,
                            ScanTypeDescription,
                            iLabelsToPrint,
                            labelBarcode,
                            false,
                            Convert.ToDecimal(percSaving));

                    // When the scan itself was a "94" code, the record keeps the full scanned code
                    // as its PLUID and the looked-up PLUID as OriginalPLUID. Otherwise both hold
                    // the PLUID.
                    if (CurrentScanCode.StartsWith("94"))
                    {
                        
                        currentReduction.OriginalPLUID = currentReduction.PLUID;
                        currentReduction.PLUID = CurrentScanCode;
                    }
                    else
                    {
                        currentReduction.OriginalPLUID = currentReduction.PLUID;
                    }


                    if (GlobalData.WIRELESS_PRINTER_ENABLED)
                    {
                        // A print failure is reported and logged but does not stop the save. In
                        // that case Printed stays unset on the record.
                        try
                        {
                            await WRCommunication.WiFiPrint("ReductionLabel", currentReduction);
                            currentReduction.Printed = true;
                        }
                        catch (Exception e)
                        {
                            await ActionSheetDisplayer.DisplayAlert("Failed to print.", "Communication error: \nPrinter may be offline or not reachable via network.", "OK");
                            PrintingRequested = false;
                            WRCommunication.AnalyticsLogException(e);
                        }
                    }

                    // Uses the DAL field that processGetScanTypes set when the reasons were
                    // loaded.
                    await DAL.ReductionAdd(currentReduction);

                    // The success flag stays up for 1300 ms and then drops, and the fields are
                    // cleared straight after the save. If the save fails, the fields stay as they
                    // were for another attempt.
                    ReductionSuccess = true;
                    clearAllFields();
                    await WaitAndExecute(1300, () =>
                    {
                        ReductionSuccess = false;

                    });

                }
                catch (Exception ex)
                {
                    await ActionSheetDisplayer.DisplayAlert("Comms Issue", "Encountered DB/comms issue add item(s) to scan list", "OK");
                    WRCommunication.AnalyticsLogException(ex);
                }
            }
            finally
            {
                // Clears the printing indicator whether the work succeeded or failed.
                if (GlobalData.WIRELESS_PRINTER_ENABLED)
                {
                    PrintingRequested = false;
                }
            }
        }

        /// <summary>
        /// Waits the given number of milliseconds and then runs the action on the awaiting
        /// continuation.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            await Task.Delay(milisec);
            actionToExecute.Invoke();
        }

        /// <summary>
        /// Each command is created on first access and cached in its field. Here the camera is
        /// requested only when no hardware scanner is in use.
        /// </summary>
        public ICommand CamScanCmd
        {
            get
            {
                return camScanCmd ?? (camScanCmd = new Command(async () =>
                {
                    if (!GlobalData.usesDLScanner)
                    {
                        CameraScanner = "enableCamera";
                    }
                    
                }));
            }
        }
        public ICommand ScanTypeChangedCmd
        {
            get
            {
                // Runs when the reason picker changes, keeping ScanTypeDescription in step with
                // the selected index.
                return scanTypeChangedCmd ?? (scanTypeChangedCmd = new Command(async () =>
                {
                    SetScanTypeDescription(ScanType);
                }));
            }
        }

        public ICommand ReductionCmd
        {
            get
            {
                // Refuses an empty label quantity and a missing reason before any price checks.
                // The printing indicator is raised early so it shows during validation.
                return reductionCmd ?? (reductionCmd = new Command(async () =>
                {

                    if (LabelsToPrint.Length == 0)
                    {
                        await ActionSheetDisplayer.DisplayAlert("Label Quantity", "Please enter a valid number of labels to save/print", "OK");
                        return;
                    }
                    if (GlobalData.WIRELESS_PRINTER_ENABLED)
                    {
                        PrintingRequested = true;
                    }
                    if (ScanType != null)
                    {
                        await processPriceReduction();

                    }
                    else
                    {
                        PrintingRequested = false;
                        await ActionSheetDisplayer.DisplayAlert("Reduction Reason", "Please select a reduction reason", "OK");
                    }
                }));
            }
        }

        public ICommand NewRetailPriceEnteredCmd
        {
            get
            {
                // Order matters: the percentage is derived from the new price first, then the
                // margin uses that same price.
                return newRetailPriceEnteredCmd ?? (newRetailPriceEnteredCmd = new Command(() =>
                {
                    CalculatePercentReduction();
                    CalculateNewMargin();
                }));
            }
        }

        public ICommand NewPercentReductionEnteredCmd
        {
            get
            {
                // Order matters: the new price is derived from the percentage first, so
                // CalculateNewMargin sees the updated price.
                return newPercentReductionEnteredCmd ?? (newPercentReductionEnteredCmd = new Command(() =>
                {
                    CalculateRetailPrice();
                    CalculateNewMargin();
                }));
            }
        }

        public ICommand KeyedBarcodeCompleteCmd
        {
            get
            {
                // Treats the PLUID typed by the user as the code, passing the same signal check
                // and search as scanned codes. Processing is flagged as keyed. An empty PLUID does
                // nothing.
                return keyedBarcodeCompleteCmd ?? (keyedBarcodeCompleteCmd = new Command(async () =>
                {
                    if (PLUID != null && PLUID.Length > 0)
                    {

                        SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();
                        int signalNumber;
                        if (int.TryParse(SignalStrength, out signalNumber) && signalNumber >= GlobalData.MINIMUM_SIGNAL_FOR_NORMAL_CONNECTION)
                        { 
                            try
                            {

                                if (await PLUSearchAndConfirm(PLUID))
                                    await processScanCode(PLUID, true);
                                else
                                {
                                    // Records that the ambiguous code was keyed, so the view can
                                    // tell it apart from a scanned one.
                                    LastBarcodeProcessed = BarcodeProcessed.KeyedBarcode;
                                    FoundMultipleMatchingProducts = true;
                                }
                            }
                            catch (DALTimeoutException dt)
                            {

                                SignalStrength = Xamarin.Forms.DependencyService.Get<Interfaces.IWifiSignalStrengthResult>(DependencyFetchTarget.GlobalInstance).GetWifiStrength();

                                WRCommunication.AnalyticsLogException(dt);
                                await ActionSheetDisplayer.DisplayAlert("Connection Timeout", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again ", "OK");
                            }
                            catch (Exception ex)
                            {
                                WRCommunication.AnalyticsLogException(ex);
                            }
                           
                        }
                        else
                        {
                            await ActionSheetDisplayer.DisplayAlert("Poor Connection", "Wifi Signal Strength is " + SignalStrength + "%. Click back and try again", "OK");
                            clearDataFields("");
                            
                        }
                    }
                }));
            }
        }



        //Clear Command VM
        public ICommand ClearCmd
        {
            get
            {
                return clearCmd ?? (clearCmd = new Command(() =>
                {
                    clearAllFields();

                }));
            }
        }

       /// <summary>
       /// Loads the reasons, enables the picker and preselects the configured default reason, then
       /// on hardware-scanner devices waits for the first code.
       /// </summary>
       private async void StartScanning()
        {
            //Fill reductionReasons Picker with reduction Reasons
            await processGetScanTypes();
            this.PickerEnabled = true;
            if (GlobalData.DEFAULT_REDUCTION_REASON.Length > 0)
            {
                List<IReason> items = scanTypes.ToList<IReason>();
                int itemNumber = 0;
                foreach (var item in items)
                {

                    // Names are trimmed before they are compared. If several reasons match, the
                    // last one wins.
                    if (item.ReasonName.Trim().Equals(GlobalData.DEFAULT_REDUCTION_REASON))
                    {
                        ScanType = itemNumber.ToString().Trim();
                    }
                    itemNumber++;
                }

            }
            if (GlobalData.usesDLScanner)
            {
                var c = DependencyService.Get<Interfaces.IBarcodeStringResult>(DependencyFetchTarget.GlobalInstance);
                var codeScanned = await c.GetResult();
                execScanAcquiredCommandDL(codeScanned);
            }

            }

        /// <summary>
        /// Sends a camera-read code down the same path as a hardware-scanner code, so it gets the
        /// same signal check and search.
        /// </summary>
        public override async Task SetCameraBarcode(string code)
        {
            CameraBarcode = code;
            execScanAcquiredCommandDL(code);
        }

    }
}
