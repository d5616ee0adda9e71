/*
 * Runs a stock adjustment screen: a product code typed or scanned into entPLUID is looked up, its
 * current stock on hand is shown, and a receipt for the adjustment is then printed. Text changes
 * in entPLUID go to CodeTextChanged, which calls ItemResult or ItemAdded. ItemResult fills
 * selectedStockControl, and PopulateSelectedStockControl and FillProductDetailRow then read the
 * stock-holding record into addStock, selPLU and addStocktakeInput. BtnBeginPressed builds the six
 * receipt lines and swaps the two list views. CommitPressed runs a chain of printer checks, prints
 * those lines through printerHelper and copies them to App for later reprints. The caption of
 * btnCommit1 is shared state that decides whether CommitPressed prints or navigates back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Data;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.ComponentModel;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdjustmentPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Repository shared by the lookup, printing and stock methods below; the constructor
        /// assigns a fresh instance to it again after the settings load has started.
        /// </summary>
        Data.SettingsRepository settingsRepository = new Data.SettingsRepository();
        UserSettingService userSettingService;
        private LocalService _readingService;

        public StockAdjustmentPage()
        {
            

            // The XAML controls only exist after this call, so it must come before base.Init and
            // before the handlers below are attached to btnBack, btnCommit1 and entPLUID.
            this.InitializeComponent();
            
            base.Init();
            savedReasonLabel = new Label();
            btnBack.Pressed += BtnBeginPressed;
            btnCommit1.Pressed += CommitPressed;
            entPLUID.TextChanged += CodeTextChanged;

            // entNewStockVal is pointed at a numeric entry built here; BtnBeginPressed puts its
            // Text on the receipt and ShowMenu parses it as the new stock level.
            entNewStockVal = new CustomEntry
            {
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.White,
            };

            // userSettingService has to be set before PopulateScanTypes, which reads
            // AcceptScanType to pick the starting scan type.
            userSettingService = ((App)App.Current).UserSettingService;
            _readingService = new LocalService();
            // InitializeSettings is async void, so the constructor does not wait for the settings
            // and tax lookups; they finish later and update the page then.
            InitializeSettings();



            Status = ApplicationStates.Stocktake;

            settingsRepository = new Data.SettingsRepository();
            // The navigation bar back arrow is hidden, so leaving the page goes through the Back
            // caption handled in CommitPressed.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            PopulateScanTypes();
        }

        /// <summary>
        /// Builds the header row for a list: a bold Description label in a star-sized column and a
        /// right-aligned Reason label in an auto-sized column.
        /// </summary>
        private DataTemplate CreateDescriptionReasonTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(82, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var descriptionLabel = new Label
                {
                    Text = "Description",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 0),
                };
                grid.Children.Add(descriptionLabel, 0, 0);

                var reasonLabel = new Label
                {
                    Text = "Reason",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 3, 0),
                    HorizontalTextAlignment = TextAlignment.End,
                };
                // The Reason header is shown only while the bound item's RequiresQuantity is true;
                // the binding resolves against whatever context the template is given.
                reasonLabel.SetBinding(VisualElement.IsVisibleProperty, "RequiresQuantity");
                grid.Children.Add(reasonLabel, 1, 0);

                return grid;
            });
        }

        /// <summary>
        /// Builds a footer template that holds only a single fixed label.
        /// </summary>
        private DataTemplate CreateFooterTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Children.Add(new Label { Text = "Footer" });
                return grid;
            });
        }

        /// <summary>
        /// Fills the scan type picker from every ScanTypeEnum value and selects Barcode or PLU to
        /// match the user's saved AcceptScanType.
        /// </summary>
        private async void PopulateScanTypes()
        {
            // Clearing ItemsSource first makes the picker rebuild its items when the list is
            // assigned again.
            pckScanType.ItemsSource = null;
            pckScanType.ItemsSource = Enum.GetValues(typeof(ScanTypeEnum));

            // Casting the enum value to an index only picks the matching entry when the enum
            // values run 0, 1, 2… in order, because GetValues lists them sorted by value.
            if (userSettingService.AcceptScanType == ScanTypeEnum.Barcode)
            {
                pckScanType.SelectedIndex = (int)ScanTypeEnum.Barcode;
            }
            else
            {
                pckScanType.SelectedIndex = (int)ScanTypeEnum.PLU;
            }

            await Task.FromResult(0);
        }

        /// <summary>
        /// Sets the App-level reprint lines from the stored settings and fills the address labels
        /// from the first tax authority. It runs unawaited from the constructor.
        /// </summary>
        private async void InitializeSettings()
        {
            // The sale and return receipt reprint lines are always cleared and disabled; only the
            // general reprint line can become active below.
            this.App.saleReprintLine.Text = "";
            this.App.saleReprintLine.IsEnabled = false;
            this.App.returnReceiptReprintLine.Text = "";
            this.App.returnReceiptReprintLine.IsEnabled = false;
            var settingsRepository = new SettingsRepository();
            var settings = await settingsRepository.Get();
            var taxSettings = await settingsRepository.GetTaxSetting();
            if (settings != null)
            {
                // CaptureReceipt off greys out the general reprint line and disables it, no matter
                // what ReprintLastReceipt says.
                if (!settings.CaptureReceipt)
                {
                    this.App.generalReprintLine.IsEnabled = false;
                    this.App.generalReprintLine.BackgroundColor = Color.Gray;
                    this.App.generalReprintLine.Text = "";
                }
                else if (settings.ReprintLastReceipt)
                {
                    Debug.WriteLine(this.App.Receipt6 + this.App.title);
                    // App.Receipt6 is copied from this page by CommitPressed after a print, so the
                    // reprint line is enabled only once a receipt has been printed and Receipt6 is
                    // not null.
                    if (this.App.Receipt6 != null)
                    {
                        this.App.generalReprintLine.Text = this.App.Receipt6;
                        this.App.generalReprintLine.IsEnabled = true;
                    }
                    else
                    {
                        this.App.generalReprintLine.BackgroundColor = Color.Gray;
                        this.App.generalReprintLine.Text = "";
                        this.App.generalReprintLine.IsEnabled = false;
                    }

                }
                else
                {
                    // CaptureReceipt on without ReprintLastReceipt leaves the line enabled but
                    // empty, on a white background.
                    this.App.generalReprintLine.BackgroundColor = Color.White;
                    this.App.generalReprintLine.Text = "";
                    this.App.generalReprintLine.IsEnabled = true;
                }
            }


            // Only the first tax authority is used. Any() also guards the [0] index below, so an
            // empty list goes to the alert and not to an exception.
            if (taxSettings != null && taxSettings.TaxAuthorities.Any())
            {
                List<Tax> taxAuthorities = taxSettings.TaxAuthorities.ToList();

                // When display_address2 already holds a phone line, the business name, PIN and VAT
                // lines move down one label, to 3–5 instead of 2–4.
                if (display_address2.Text.Contains("Phone:"))
                {
                    display_address3.Text = taxAuthorities[0].BusinessName.ToString();
                    display_address4.Text = "PIN No: " + taxAuthorities[0].TaxNumber.ToString();
                    display_address5.Text = "VAT Authorized: " + (bool)taxAuthorities[0].Charge;
                }
                else
                {
                    display_address2.Text = taxAuthorities[0].BusinessName.ToString();
                    display_address3.Text = "PIN No: " + taxAuthorities[0].TaxNumber.ToString();
                    display_address4.Text = "VAT Authorized: " + (bool)taxAuthorities[0].Charge;
                }
            }
            else
            {
                await DisplayAlert("Error", "No tax settings found", "Ok");
            }


        }


        /// <summary>
        /// Switches to the receipt preview: it shows the overlay, hides the controls, animates the
        /// second list view into place and builds Receipt1–Receipt6 from the entries. The commit
        /// button caption becomes "Back".
        /// </summary>
        async void BtnBeginPressed(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            controlGrid.IsVisible = false;
            // The animation tasks start as soon as they are created, so they run while the receipt
            // lines are being built and are awaited only at the end.
            var tasks = new List<Task>
            {
                
                MainListView.AnimateProperty("WidthRequest",Double.NaN,0,0x14,10,Easing.Linear),
                MainListView2.AnimateProperty("WidthRequest",Double.NaN,MainListView.Width,0x14,10,Easing.Linear),
                MainListView2.ScaleTo(1, 500),

            };
           btnCommit1.Text= "Back";
            // The timestamp is formatted as hours:minutes:seconds day/month/year and put on the
            // same receipt line as the salesperson's name.
            var timestamp = DateTime.Now.ToString("HH:mm:ss dd/MM/yyyy");
            var user = await settingsRepository.GetSalesPersonAsync();
            Receipt1 = "             Retail PDA";
            Receipt2 = "      Stock Adjustment Receipt";
            // Receipt3 holds the scanned or typed code as entered, not the product description.
            Receipt3 = entPLUID.Text.ToString();
            Receipt4 = "Date: " + timestamp + " " + user.Name ;
            Receipt5 = "New count: " + entNewStockVal.Text.ToString();
            // The reason line is printed only for products that require a reason; with no product
            // selected the null check sends it to the empty branch.
            if (selectedStockControl?.RequiresCaptureReason == true)
            {
                Receipt6 = "Reason " + savedReasonText.Text.ToString();
            }
            else
            {
                Receipt6 = "";
            }
            // The list views are swapped only after every animation has finished, so the old view
            // stays visible while it shrinks.
            await Task.WhenAll(tasks);

            MainListView.IsVisible = false;
            MainListView2.IsVisible = true;
        }

        public static readonly BindableProperty ServerIPbasedestinationAddressProperty =
       BindableProperty.Create("ServerIPbasedestinationAddress", typeof(decimal), typeof(string), null);

        public decimal ServerIPbasedestinationAddress
        {
            get { return (decimal)GetValue(ServerIPbasedestinationAddressProperty); }
            set { SetValue(ServerIPbasedestinationAddressProperty, value); }
        }

        public Models.PrinterSettings PrinterSettings { get; set; }

        private decimal _serverPort;

        public decimal ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        

        /// <summary>
        /// A caption of "Back" navigates away. Any other caption starts a chain of printer checks:
        /// connection state, printer profile, state text and then hardware status. Each failure
        /// shows its own alert and stops the chain.
        /// </summary>
        private async void CommitPressed(object sender, EventArgs e)
        {
            Debug.WriteLine(btnCommit1.Text);
            if (btnCommit1.Text == "Back")
            {
                OnBackButtonPressed();
            }
            else
            {
            
                // CheckPrinterState returns true when printerHelper reports no problem. On an
                // exception it returns false and writes the message into PrinterState.
                if (await CheckPrinterState())
                {
                    // CheckPrinterProfile also resets Receipt1 and Receipt2 to the printed header
                    // text, replacing the values BtnBeginPressed set.
                    if (await CheckPrinterProfile())
                    {
                        // PrinterState can still hold text from an earlier check; a state text
                        // containing any of these three phrases blocks printing and is shown in
                        // the alert.
                        if (!(PrinterState ?? "").Contains("Reconnecting") &&
                            !(PrinterState ?? "").Contains("Removed") &&
                            !(PrinterState ?? "").Contains("Value of type"))
                        {
                            userSettingService.Connected = printerHelper.Connected;
                            //Check Printer State Again After Connecting Printer
                            

                            #region Print Sale Docket
                            if (await CheckPrinterState())
                            {

                                // Hardware status passes whenever the printer returns at least
                                // four status bytes. Only the status text depends on their values.
                                if (await CheckPrinterHardwareStatus())
                                {
                                    // The receipt width is read before any text is sent.
                                    await printerHelper.GetReceiptWidth();

                                    System.Collections.Generic.List<byte> buffer;
                                    System.Collections.Generic.List<byte> bufferCut = printerHelper.BufferCut();

                                    // to open cash drawer before print,
                                    buffer = printerHelper.BufferCashDrawerForPrint();

                                    Debug.WriteLine("Printer Width" + Width);
                                    

                                    // Each Receipt line is sent after a half-size character
                                    // setting call; Receipt4–Receipt6 go through PrintCharSizeHalf
                                    // with blank spacer lines between them.
                                    await printerHelper.PrintCharSizeHalfOnly();
                                    await printerHelper.PrintStore(Receipt1);

                                    await printerHelper.PrintCharSizeHalfOnly();
                                    await printerHelper.PrintStore(Receipt2);
                                    await printerHelper.PrintCharSizeHalfOnly();
                                    await printerHelper.PrintChar(Receipt3);
                                    await printerHelper.PrintCharSizeHalfOnly();


                                    await printerHelper.PrintCharSizeHalf(Receipt4);



                                    await printerHelper.PrintCharSizeHalf(Receipt5);


                                    await printerHelper.PrintCharSizeHalf(" ");
                                    await printerHelper.PrintCharSizeHalf(Receipt6);

                                    await printerHelper.PrintCharSizeHalf(" ");

                                    #region Print Cash if any, 23-09-2020
                                    // Payment types other than cash, EFT and VALE print one line
                                    // with the total tendered. For example, two card entries of
                                    // 10.00 and 5.50 print "15.50", formatted with two decimals.
                                    if (PaymentDict != null)
                                    {
                                        foreach (PaymentTypes _pDT in PaymentDict.Keys.ToList())
                                        {
                                            PaymentDict[_pDT].ForEach(x => Debug.WriteLine($"PAYMENT - AFTER CONFIRM: {_pDT}:{x.Tendered}:{x.Text}:{x.CHANGE}"));

                                            if (_pDT != PaymentTypes.CASH && _pDT != PaymentTypes.EFT && _pDT != PaymentTypes.VALE)
                                            {
                                                await printerHelper.PrintStdMsg(_pDT.ToString(), string.Format("{0:0.00}", PaymentDict[_pDT].Sum(s => s.Tendered)));
                                            }
                                        }
                                    }
                                    #endregion

                                    await printerHelper.PrintCharSizeHalfOnly();
                                    // The order number is printed after a "000" prefix, so an
                                    // Ordernumber of 42 prints as 00042.
                                    await printerHelper.PrintChar("000" + Ordernumber);
                                    await printerHelper.PrintEmptyLine();

                                    #region Footer Line
                                    // Copying the lines to App keeps them after this page is gone;
                                    // InitializeSettings reads App.Receipt6 to decide whether the
                                    // reprint line is enabled.
                                    this.App.Receipt1 = Receipt1;
                                    this.App.Receipt2 = Receipt2;
                                    this.App.Receipt3 = Receipt3;
                                    this.App.Receipt4 = Receipt4;
                                    this.App.Receipt5 = Receipt5;
                                    this.App.Receipt6 = Receipt6;

                                    // Settings are read again here so the footer lines and the
                                    // reprint flags match what is stored at print time.
                                    Settings settings = await settingsRepository.Get();


                                    // Each footer line has its own try block, so a failure on one
                                    // line still lets the others print.
                                    try
                                    {
                                        await printerHelper.PrintStringSecond(settings.FooterLine1);
                                    }
                                    catch { }
                                    try
                                    {
                                        await printerHelper.PrintStringSecond(settings.FooterLine2);
                                    }
                                    catch { }
                                    try
                                    {
                                        await printerHelper.PrintStringSecond(settings.FooterLine3);
                                    }
                                    catch { }
                                    #endregion

                                    #region Last print from memory
                                    await printerHelper.PrintCharSizeHalfOnly();
                                    // The memory copy is printed when CaptureReceipt is off, or
                                    // when both CaptureReceipt and ReprintLastReceipt are on.
                                    // CaptureReceipt on with ReprintLastReceipt off prints nothing
                                    // here.
                                    if (settings.CaptureReceipt)
                                    {
                                        if (settings.ReprintLastReceipt)
                                        {
                                            await printerHelper.PrintStdMsg(Receipt1, Receipt2);
                                            await printerHelper.PrintStdMsg(Receipt3, Receipt4);
                                            await printerHelper.PrintStdMsg(Receipt5, "");
                                            await printerHelper.PrintStdMsg(Receipt6, "");
                                        }
                                    }
                                    else
                                    {
                                        // Same four paired lines as above; Receipt5 and Receipt6
                                        // each print with an empty second part.
                                        await printerHelper.PrintStdMsg(Receipt1, Receipt2);
                                        await printerHelper.PrintStdMsg(Receipt3, Receipt4);
                                        await printerHelper.PrintStdMsg(Receipt5, "");
                                        await printerHelper.PrintStdMsg(Receipt6, "");
                                    }

                                    #endregion
                                    // The discount is reset once the receipt body is done and
                                    // before the paper is fed and cut.
                                    DiscountAmount = 0;
                                    await printerHelper.FeedNCut();
                                }
                            }

                            #endregion
                            // The view is restored and the caption set back to "Commit" whenever
                            // the state text check passed, even if the printer state or hardware
                            // check above skipped printing.
                            btnCommit1.Text = "Commit";
                            MainListView.IsVisible = true;
                            MainListView2.IsVisible = false;
                            overlay.IsVisible = false;
                            this.controlGrid.IsEnabled = true;

                        }
                        else
                        {
                           
                            // The alert shows whatever PrinterState text blocked printing.
                            await App.Current.MainPage.DisplayAlert("Printer Error", PrinterState, "OK");
                        }

                    }
                    else
                    {
                        
                        await App.Current.MainPage.DisplayAlert("Printer Error", "No Printer Profile Found", "OK");
                    }
                }
                else
                {
                    
                    // A failed connection check shows the text held in LAN_Error.
                    await App.Current.MainPage.DisplayAlert("LAN Error", LAN_Error, "OK");
                }

            }
           
        }

        public async Task<bool> CheckInternetAccess()
        {
            return true;
        }

        #region Printer Handler Methods
        /// <summary>
        /// Inverts printerHelper.PrinterStateCheck: a false result from the helper means the
        /// printer is usable.
        /// </summary>
        private async Task<bool> CheckPrinterState()
        {
            try
            {
                if (!printerHelper.PrinterStateCheck())
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                // The method name is put before the exception text so the alert in CommitPressed
                // shows where the failure came from.
                PrinterState = "CheckPrinterState"+ex.Message;
                Debug.WriteLine(ex.Message.ToString());
                return false;
            }

          
        }

        private bool _PrinterWifiEnabled = false;

        /// <summary>
        /// Like the other backed properties here, this raises a change notification only when the
        /// value really changes.
        /// </summary>
        public bool PrinterWifiEnabled
        {
            get { return _PrinterWifiEnabled; }
            set
            {
                if (_PrinterWifiEnabled != value)
                {
                    _PrinterWifiEnabled = value;
                    OnPropertyChanged();
                }
            }
        }



        /// <summary>
        /// Three results: null or false from the printer property lookup gives false; true sets the
        /// header lines and gives true.
        /// </summary>
        private async Task<bool> CheckPrinterProfile()
        {
            var res = await printerHelper.GetCurrentPrinterProperty();
            if(res!=null)
            {
                if (res)
                {
                    // These header lines replace the ones from BtnBeginPressed; the second one
                    // starts with a newline, so it prints on a line of its own.
                    Receipt1 = $"            Retail PDA";
                    Receipt2 = $"\n        Stock Adjustment Receipt";
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        private bool _isPrintConfigButtonEnabled = true;
        public bool IsPrintConfigButtonEnabled
        {
            get { return _isPrintConfigButtonEnabled; }
            set
            {
                if (value != _isPrintConfigButtonEnabled)
                {
                    _isPrintConfigButtonEnabled = value;
                    OnPropertyChanged();
                }
            }
        }



        private string LAN_Error = "";
        private string printerState;

        public string PrinterState
        {
            get { return printerState; }
            set
            {
                if (value != printerState)
                {
                    printerState = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns false when no status array comes back or it holds fewer than four bytes, and
        /// true in every other case.
        /// </summary>
        private async Task<bool> CheckPrinterHardwareStatus()
        {
            byte[] arrPrinterHardwareStatus = await printerHelper.Check_Printer_Hardware_Status();

            if (arrPrinterHardwareStatus != null)
            {
                if (arrPrinterHardwareStatus.Length >= 4)
                {
                    // PrinterHardwareStatus text is set only when the first two bytes match these
                    // values; otherwise it keeps its previous text while the method still returns
                    // true.
                    if (arrPrinterHardwareStatus[0] == 20 && arrPrinterHardwareStatus[1] == 1)
                    {
                        if (arrPrinterHardwareStatus[2] == 16 || (arrPrinterHardwareStatus[2] == 18 && arrPrinterHardwareStatus[3] == 18))
                            PrinterHardwareStatus = "Printer Hardware status: normal";
                        else
                            PrinterHardwareStatus = "Printer Hardware status: Error";

                        return true;
                    }
                    return true;
                }
            }

            return false;
        }

        private string printerHardwareStatus;

        public string PrinterHardwareStatus
        {
            get
            {
                return printerHardwareStatus;
            }
            set
            {
                if (value != printerHardwareStatus)
                {
                    printerHardwareStatus = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion
        /// <summary>
        /// Remembers the last orientation seen, so OnSizeAllocated can react to rotation and ignore
        /// plain resizes.
        /// </summary>
        DeviceOrientation _lastOrientation = DeviceOrientation.Undefined;

        public static readonly BindableProperty CameraPaddingProperty =
       BindableProperty.Create("CameraPadding", typeof(double), typeof(View), null);

        public double CameraPadding
        {
            get { return (double)GetValue(CameraPaddingProperty); }
            set { SetValue(CameraPaddingProperty, value); }
        }

        /// <summary>
        /// On rotation the row spacing is reset to MarginY.
        /// </summary>
        public void RePositionCamera()
        {
            RowSpacing = MarginY;



        }

        public static readonly BindableProperty scanResultProperty =
       BindableProperty.Create("scanResultText", typeof(int), typeof(string), null);

        public int scanResultText
        {
            get { return (int)GetValue(scanResultProperty); }
            set { SetValue(scanResultProperty, value); }
        }

        /// <summary>
        /// The first layout only records the orientation; later layouts call RePositionCamera only
        /// when it differs from the stored one.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.Idiom == TargetIdiom.Phone || Device.Idiom == TargetIdiom.Tablet)
            {
                // Xamarin.Forms Orientation resets to "Undefined" if navigating to another screen for an Android device
                if (DeviceOrientation.Undefined == _lastOrientation)
                    _lastOrientation = Orientation;

                // Detect if the device's orientation has changed
                if (Orientation != _lastOrientation)
                {
                    _lastOrientation = Orientation;
                    RePositionCamera();
                }
            }
        }

        private void OnBackButtonPressed(object sender)
        {
            //Navigate back to home page
            Navi_back();
        }

        private void OnBackButtonPressed()
        {
            //Navigate back to home page
            Navi_back();
        }
        /// <summary>
        /// Time before which a PLU text change does not add the item again; ItemAdded sets it 0.75
        /// seconds ahead.
        /// </summary>
        DateTime nextEntry;
        /// <summary>
        /// Routes every edit of the code entry. Text equal to PriorEntryText either commits
        /// (preview showing) or may add the item (PLU mode). Any other text starts a lookup through
        /// ItemResult.
        /// </summary>
        private void CodeTextChanged(object sender, TextChangedEventArgs e)
        {
            Debug.WriteLine(entPLUID.Text);
            if (entPLUID.Text == PriorEntryText)
            {
                // With MainListView hidden the receipt preview is on screen, so the repeated entry
                // triggers CommitPressed with both buttons disabled first to block a second press.
                if (MainListView.IsVisible == false)
                {
                    btnBack.IsEnabled = false;
                    btnCommit1.IsEnabled = false;
                    // CommitPressed is async void, so this call returns before printing ends.
                    CommitPressed(this, null);
                }
                else
                {
                    if (ScanType == ScanTypeEnum.Barcode)
                    {
                    }
                    else
                    {
                        // Debounce: if ItemAdded ran at t = 10.00 s, nextEntry is 10.75 s and a
                        // repeat at 10.50 s is ignored.
                        if (DateTime.Now > nextEntry)
                        {
                            // IsBusy is set while ItemResult runs its lookup, which blocks a
                            // second add during it.
                            if (!IsBusy)
                            {
                               
                                ItemAdded(this, null);
                            }
                        }
                    }
                }
            }
            else
            {
                // A changed code starts a new database lookup straight away, even in the middle of
                // typing.
                ItemResult(this, null);
            }
        }

        #region Barcode Methods

        private string _capturedReceiptNo;
        public string CapturedReceiptNo
        {
            get { return _capturedReceiptNo; }
            set
            {
                if (value != _capturedReceiptNo)
                {
                    _capturedReceiptNo = value;
                    OnPropertyChanged();
                }
            }
        }

        protected override async Task<Models.SaleReceiptItem> ProcessItem(string item, string saleType = SALEKEYS.SALE)
        {
            return base.ProcessItem(item, saleType).Result;
        }

        /// <summary>
        /// Only PLU mode acts here. It moves the debounce time forward, trims the entry and looks
        /// the code up if anything is left.
        /// </summary>
        protected override async void ItemAdded(object sender, EventArgs e)
        {
            if(ScanType==ScanTypeEnum.PLU)
            {
                nextEntry = DateTime.Now + TimeSpan.FromSeconds(.75);
                // Trimming changes Text, which fires CodeTextChanged again; the new nextEntry set
                // just above keeps that call from adding the item a second time.
                entPLUID.Text = entPLUID.Text.Trim();
                Debug.WriteLine(entPLUID.Text.Length);
                if (entPLUID.Text.Length > 0)
                {
                    ItemResult(this, null);
                }
            }
            
        }



        // GET ITEM INFO FROM DB AND DISPLAY RESULT
        public override async void ItemResult(object sender, EventArgs e)
        {
       
            try
            {
                // IsBusy is cleared on every path: in the empty branch, after a normal lookup and
                // after the catch block.
                IsBusy = true;
                SoundPlayer.PlaySoundFromFileName("beep.wav");


                // An empty code clears the selection through ItemNotFound without querying the
                // repository.
                if (entPLUID.Text.Length > 0)
                {

                    ProductDetail product = await settingsRepository.FindGOODS_MASTERSTOCKBYPLUAsync(entPLUID.Text);

                    if (product != null)
                    {
                        // Assigning the backing property directly skips the SelectedStockControl
                        // setter, so no change notification is raised; Populate is called
                        // explicitly instead.
                        selectedStockControl = product;
                        PopulateSelectedStockControl(selectedStockControl);
                    }
                    else
                    {
                        // A missing product leaves the previous selection and the fields as they
                        // were.
                        await DisplayAlert("Scan Error", "Product Not Found!", "Ok");
                    }
                }
                else
                {
                    ItemNotFound();
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
                return;
            }
            catch (Exception ex)
            {
            }

            // Reached only after an exception in the try block, so the page is not left busy.
            IsBusy = false;

        }
        #region item processing not found
        private void ItemNotFound()
        {
            selectedStockControl = null;


            
        }

        private void ItemNotFoundOnline()
        {
            selectedStockControl = null;

           
        }
        #endregion
        /// <summary>
        /// Holds the current product; outside code can only change it through SelectedStockControl.
        /// </summary>
        public ProductDetail selectedStockControl { get; private set; }

        GOODS_MASTERSTOCK addStock;
        /// <summary>
        /// Setting this to a new value notifies bindings and refills the fields. Setting it to
        /// null, as ItemAdded does, notifies but fills nothing, because Populate ignores null.
        /// </summary>
        public Models.ProductDetail SelectedStockControl
        {
            get { return selectedStockControl; }
            set
            {
                if (value != selectedStockControl)
                {
                    selectedStockControl = value;
                    
                    OnPropertyChanged();

                    PopulateSelectedStockControl(value);
                }
            }
        }


        /// <summary>
        /// Item ID of the stock-holding record chosen in FillProductDetailRow.
        /// </summary>
        long selPLU;

        string savedReason="";

        public string SavedReason
        {
            get { return savedReason; }
            set
            {
                if (value != savedReason)
                {
                    savedReason = value;
                    OnPropertyChanged();
                }
            }
        }

        

        /// <summary>
        /// Shows the product: the detail row is filled, the current and new stock start at the
        /// product's EditableStock, quantity is reset to 0 and minimum stock to 10, and focus moves
        /// to quantity.
        /// </summary>
        private void PopulateSelectedStockControl(Models.ProductDetail stockControl)
        {

            if (stockControl != null)
            {

                // FillProductDetailRow is async void and is not awaited; it runs until its first
                // database call, then the lines below run, and its later stock values overwrite
                // entCurrentStockVal when the lookups finish.
                FillProductDetailRow(stockControl);

                entCurrentStockVal.Text = stockControl.EditableStock.ToString();
                entNewStockVal.Text = stockControl.EditableStock.ToString();
                SavedReason = stockControl.Reason.ToString();
                // The minimum stock default of 10 matches the floor CheckMinVal uses.
                entQuantity.Text = "0";
                entMinStock.Text = "10";
                // Removing focus from both entries before focusing quantity makes sure the
                // quantity entry really gets the focus.
                entQuantity.Unfocus();
                entPLUID.Unfocus();
                entQuantity.Focus();
            }
        }


        /// <summary>
        /// Finds the stock-holding record for the product and fills the description, the current
        /// stock and addStocktakeInput. The path depends on HasAttribute, IsStockHoldingItemLookup
        /// and IsPLU. Inputs are disabled while it runs; entPLUID and lblDescription are enabled
        /// again at the end.
        /// </summary>
        private async void FillProductDetailRow(Models.ProductDetail stockControl)
        {
            // controlGrid and pckScanType stay disabled after this method; controlGrid is only
            // enabled again in CommitPressed after a print.
            this.pckScanType.IsEnabled = false;
            this.controlGrid.IsEnabled = false;
            this.entPLUID.IsEnabled = false;
            this.lblDescription.IsEnabled = false;
            StockLevelDetail addStockLevelDetail;
            // Attribute items need CurrentAttributeValues; when it is null, neither attribute
            // branch changes anything.
            if (selectedStockControl.HasAttribute) //Is HasAttribute
            {
                // Root item: the stock holder is the item with the attribute's PLUItemID.
                if (selectedStockControl.IsStockHoldingItemLookup == false) // if it is stock holding Root Item
                {
                    if (CurrentAttributeValues != null)
                    {
                        selPLU = CurrentAttributeValues.PLUItemID;
                        var GetSM = await settingsRepository.GetStockManagementItems(selPLU); // search the child to display
                        StockLevelDetail stockLevelItem = new StockLevelDetail();
                        // Takes the second entry, so the lookup must return at least two; its
                        // DisplayName is added after the product name.
                        stockLevelItem = GetSM[1];
                        lblDescription.Text = stockControl.DisplayName + " " + stockLevelItem.DisplayName;
                        lblDescription.IsEnabled = false;
                        addStock = await settingsRepository.FindSMStockItemAsync(selPLU); // search the child
                        lblDescription.IsEnabled = false;
                        // The stock level detail is built from addStock before the null check
                        // below, so a missing record also reaches PopulateStockLevelDetail.
                        addStockLevelDetail= settingsRepository.PopulateStockLevelDetail(addStock, stockControl.PLUCode);

                       
                        // NSOH is the stock value shown; with no stock record, stock is set to the
                        // string "0" for the product and the entry.
                        if (addStock != null)
                        {
                            selectedStockControl.EditableStock = addStock.NSOH;
                            entCurrentStockVal.Text = addStock.NSOH.ToString();
                           
                        }
                        else
                        {

                            selectedStockControl.EditableStock = 0.ToString();
                            entCurrentStockVal.Text = 0.ToString();
                            

                        }

                        // The input detail is filled with department data first, then with the
                        // stock-add details for the product's code.
                        await settingsRepository.FillProductInputDetailWithDepartmentData(addStocktakeInput, addStockLevelDetail);
                        await settingsRepository.FillProductInputDetailWithStockAddDetailData(addStocktakeInput, stockControl.PLUCode);
                    }

                }
                else // if Sell item
                {
                    // Sell item: the stock holder is looked up by the product code together with
                    // the attribute's item ID.
                    if (CurrentAttributeValues != null)
                    {
                        // Builds a query for the master stock row that matches both the code and
                        // the attribute item ID.
                        var args = $"{"SELECT * FROM Goods_MasterStock WHERE CPluCode = "}'{stockControl.PLUCode.ToString().Replace("'", "''")}'{" AND NItemID = "}{CurrentAttributeValues.PLUItemID.ToString()}{""}";

                        addStock = await settingsRepository.FindSMStockItemAsync(args); //  find the StockHolder of Selected Item



                        if (addStock != null)
                        {
                            // The stock holder's item ID becomes selPLU, and its stock-management
                            // rows give the description suffix from the second entry.
                            selPLU = addStock.NItemID;
                            var GetSM = await settingsRepository.GetStockManagementItems(selPLU); // search the child
                            StockLevelDetail stockLevelItem = new StockLevelDetail();
                            stockLevelItem = GetSM[1];
                            lblDescription.Text = stockControl.DisplayName + " " + stockLevelItem.DisplayName;
                            lblDescription.IsEnabled = false;
                            selectedStockControl.EditableStock = addStock.NSOH; // set the Child stock value to control
                            // For sell items the current stock entry is locked, so only the
                            // holder's value is shown.
                            entCurrentStockVal.IsEnabled = false;
                            entCurrentStockVal.Text = addStock.NSOH.ToString(); // set the Child stock value to entCurrentStockVal
                        }
                        else // if Child does not exist, set value to zero
                        {
                          
                            selectedStockControl.EditableStock = 0.ToString();
                            entCurrentStockVal.Text = 0.ToString();
                        }

                        // Built after the null branch as well, so a missing holder still fills the
                        // input detail, from a null record.
                        StockLevelDetail addStockLevelDetail2 = settingsRepository.PopulateStockLevelDetail(addStock, stockControl.PLUCode);

                        await settingsRepository.FillProductInputDetailWithDepartmentData(addStocktakeInput, addStockLevelDetail2);
                        await settingsRepository.FillProductInputDetailWithStockAddDetailData(addStocktakeInput, stockControl.PLUCode);
                    }

                }
            }
            else if (selectedStockControl.IsPLU == true) //if is No Attribute
            {
              
                // Items without attributes are found by code alone, and the first matching stock
                // row is used.
                var args = $"{"SELECT * FROM Goods_MasterStock WHERE CPluCode = "}'{stockControl.PLUCode.ToString().Replace("'", "''")}'{""}";
                var GetSM = await settingsRepository.GetStockManagementItems(args);
                // An empty result skips the stock lookup and shows an alert, but the input detail
                // below is still filled.
                if (GetSM.Count != 0)
                {
                    StockLevelDetail stockLevelItem = new StockLevelDetail();
                    stockLevelItem = GetSM[0];
                    selPLU = stockLevelItem.PluId;
                    lblDescription.Text = stockLevelItem.DisplayName;//set Display from stockholding table to label
                    var stockholder = settingsRepository.PopulateStockLevelDetail(stockLevelItem, stockControl.PLUCode);
                    // The stock record is looked up by the holder's PluId taken from the first
                    // row.
                    addStock = await settingsRepository.FindSMStockItemAsync(stockholder.PluId);  

                    if (addStock != null)
                    {
                        selectedStockControl.EditableStock = addStock.NSOH;//set the Child stock value to control
                        entCurrentStockVal.Text = addStock.NSOH.ToString(); //set the Child stock value to entCurrentStockVal
                    }
                    else // if Child does not exist, set value to zero
                    {

                        selectedStockControl.EditableStock = 0.ToString();
                        entCurrentStockVal.Text = 0.ToString();
            

                    }
                }
                else
                {
                    // This alert is not awaited, so the method goes on and fills the input detail
                    // while it is showing.
                    DisplayAlert("Sale Error!", "Invaild PLU.", "Cancel");
                }

                // Here the detail comes from the selected product itself, not from a stock record.
                StockLevelDetail addStockLevelDetail2 = settingsRepository.PopulateStockLevelDetail(selectedStockControl, stockControl.PLUCode);
                await settingsRepository.FillProductInputDetailWithDepartmentData(addStocktakeInput, addStockLevelDetail2);
                await settingsRepository.FillProductInputDetailWithStockAddDetailData(addStocktakeInput, stockControl.PLUCode);

            }
            // When the product is neither an attribute item nor a PLU, only these final lines run
            // and the product detail row is left unfilled.
            this.entPLUID.IsEnabled = true;
            PLULabel.IsVisible = false;
            lblDescription.IsEnabled = true;
        }

       
        #endregion

        private bool _isdataRetActDetailsUpdate = false;

        /// <summary>
        /// Unlike the other properties here, this raises a change notification on every set, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsdataRetActDetailsUpdate
        {
            get
            {
                return _isdataRetActDetailsUpdate;
            }
            set
            {
                _isdataRetActDetailsUpdate = value;
                OnPropertyChanged();
            }
        }

        bool next = false;

        /// <summary>
        /// Passes every change to the base class and also logs when BarcodeString changes.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if(propertyName== "BarcodeString")
            {
                Debug.WriteLine("SetLower");
                
            }
        }

        /// <summary>
        /// Builds a new addStocktakeInput holding only the new stock and minimum stock entered,
        /// which replaces anything FillProductDetailRow filled, and then calls Navi_up.
        /// </summary>
        private  void ShowMenu()
        {
            StockLevelDetail stockLevelUpdateDetail;
            stockLevelUpdateDetail = new StockLevelDetail() { StockLevel = Convert.ToDouble(entNewStockVal.Text), MinimumStockLevel = Double.Parse(entMinStock.Text) };
            addStocktakeInput = new ProductInputDetail() { StockLevelDetail = stockLevelUpdateDetail };
            Navi_up();
        }

        

        /// <summary>
        /// Applies a floor of 10 to a minimum stock value: 7 gives 10, 15 gives 15.
        /// </summary>
        private double CheckMinVal(double _current)
        {
            double _val = 10;
            if (_current >= 10)
            {
                _val = _current;
            }
            return _val;
        }

        private void save_StockUpdateDetails()
        {
        }

        private ProductInputDetail addStocktakeInput;
        /// <summary>
        /// Clears every entry, the barcode text and the selection after an item is handled, then
        /// puts focus back on the code entry for the next scan.
        /// </summary>
        private  void ItemAdded(Models.ProductDetail product, bool isNewStock)
        {
            Debug.WriteLine("Old: "+entQuantity.Text);
            IsBusy = true;
            entQuantity.Unfocus();
            entPLUID.Unfocus();
            save_StockUpdateDetails();

            // Clearing entPLUID fires CodeTextChanged; with PriorEntryText still set, the empty
            // text differs from it and runs ItemResult, whose empty branch clears the selection.
            entPLUID.Text = "";
            entCurrentStockVal.Text = "";
            entNewStockVal.Text = "";
            SavedReason = "";
            entQuantity.Text = "";
            lblDescription.Text = "";
            entMinStock.Text = "";
            BarcodeString = "";
            // Going through the public setter raises the change notification; Populate ignores the
            // null value.
            SelectedStockControl = null;
            IsBusy = false;
            // Clearing PriorEntryText means the next entry can never match the previous one by
            // accident.
            PriorEntryText = null;
            entPLUID.Unfocus();
            entPLUID.Focus();
        }

        public Label savedReasonLabel;

        /// <summary>
        /// Defaults to PLU, the mode in which CodeTextChanged and ItemAdded act on typed codes.
        /// </summary>
        public static readonly BindableProperty scanTypeProperty =
        BindableProperty.Create("ScanType", typeof(ScanTypeEnum), typeof(View), ScanTypeEnum.PLU, BindingMode.OneWay);

        public ScanTypeEnum ScanType
        {
            get
            {
                return (ScanTypeEnum)GetValue(scanTypeProperty);
            }
            // Setting ScanType from code also moves the picker, using the same enum-value-as-index
            // rule as PopulateScanTypes.
            set
            {
                SetValue(scanTypeProperty, value);
                pckScanType.SelectedIndex = (int)ScanType;
            }
        }
    }
}
