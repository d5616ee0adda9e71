/*
 * Builds the stock wastage screen in code: page styles and a reverse-boolean converter, a wastage
 * reason picker, a product detail grid, two lists over the same wastage lines, Back and Scan
 * buttons, and a loading overlay. Controls bind to view-model properties such as PLUID,
 * ScanQuantity and IsSlow, and picker changes and keyed barcodes reach commands through
 * EventToCommandBehavior.
 */
using ZENVIVIO.RetailPDA.Behaviours;
using ZENVIVIO.RetailPDA.Converters;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockWastagePage : ScanCapableView, IDisplayActionSheet
    {
        #region Properties
        private Picker pckScanType;
        private Grid controlGrid;
        private Entry entPLUID;
        private Label lblDescription;
        private Label lblNewStock;
        private Entry entNewStockVal;
        private Label lblCurrentStock;
        private Entry entCurrentStockVal;
        private Label lblQuantity;
        /// <summary>
        /// Starts disabled, is two-way bound to ScanQuantity and is limited by MaxQuantityBehavior.
        /// </summary>
        private CustomEntry entQuantity;
        private Label lblPrice;
        private Entry entPrice;
        private Label lblRSP;
        private Label lblRSPValue;
        /// <summary>
        /// Both lists show WastageLines, and RequiresQuantity keeps only one of them visible
        /// because this second list binds it through the reverse converter.
        /// </summary>
        private ListView MainListView;
        private ListView MainListView2;
        private Button btnBack;
        /// <summary>
        /// Zero-sized until IsSlow is true, when the trigger sizes it to 60% by 30% of the page.
        /// </summary>
        private ContentView overlay;
        #endregion Properties

        #region Layout
        /// <summary>
        /// Application resources must hold EditableFieldColor and standardButton.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var darkerLabel = new Style(typeof(Label));
            darkerLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
            darkerLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            darkerLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            darkerLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            darkerLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });
            resources.Add("darkerLabel", darkerLabel);

            var blueLabel = new Style(typeof(Label));
            blueLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue });
            blueLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            blueLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            blueLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            blueLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            blueLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });
            resources.Add("blueLabel", blueLabel);

            var darkerEntryEditable = new Style(typeof(Entry));
            darkerEntryEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["EditableFieldColor"] });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 14d });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerEntryEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });
            resources.Add("darkerEntryEditable", darkerEntryEditable);

            var pickerGreenStyle = new Style(typeof(Picker));
            pickerGreenStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["EditableFieldColor"] });
            pickerGreenStyle.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Picker)) });
            resources.Add("pickerGreenStyle", pickerGreenStyle);

            var rboolConvert = new ReverseBooleanConverter();
            resources.Add("rboolConvert", rboolConvert);

            Resources = resources;
            SetValue(iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Stock Wastage";

            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // wastage reason picker
            var pickerFrame = new Frame
            {
                HasShadow = true,
                CornerRadius = 8,
                BorderColor = Color.DarkBlue,
                BackgroundColor = Color.FromHex("#F7F7F7"),
                Margin = new Thickness(10, 6, 10, 6),
                Padding = new Thickness(6)
            };
            var pickerStack = new StackLayout { Spacing = 1 };

            pckScanType = new Picker();
            pckScanType.SetBinding(Picker.SelectedIndexProperty, "ScanType");
            pckScanType.Style = pickerGreenStyle;
            pckScanType.SelectedIndexChanged += OnSelectionIndexChanged;
            pckScanType.SetBinding(Picker.ItemsSourceProperty, "ScanTypes");
            pckScanType.ItemDisplayBinding = new Binding("ReasonName");
            pckScanType.SetValue(iOSSpecific.Picker.UpdateModeProperty, iOSSpecific.UpdateMode.WhenFinished);
            pckScanType.SetBinding(VisualElement.IsEnabledProperty, "PickerEnabled");
            pckScanType.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker));
            pckScanType.Margin = new Thickness(5, 0);
            pckScanType.Title = "Select wastage reason ...";
            var scanTypeChangedBehavior = new EventToCommandBehavior();
            scanTypeChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "SelectedIndexChanged");
            scanTypeChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ScanTypeChangedCmd");
            pckScanType.Behaviors.Add(scanTypeChangedBehavior);
            pickerStack.Children.Add(pckScanType);
            pickerFrame.Content = pickerStack;
            mainStack.Children.Add(pickerFrame);

            // product details grid
            controlGrid = new Grid { RowSpacing = 6, ColumnSpacing = 1 };
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            entPLUID = new Entry();
            entPLUID.SetBinding(Entry.TextProperty, "PLUID");
            Grid.SetRow(entPLUID, 0);
            entPLUID.HorizontalTextAlignment = TextAlignment.Start;
            entPLUID.Margin = new Thickness(10, 5, 10, 0);
            entPLUID.Placeholder = "Scan Barcode";
            entPLUID.AutomationId = "entPLUIDStkWastage";
            entPLUID.FontSize = 16;
            Grid.SetColumn(entPLUID, 0);
            Grid.SetColumnSpan(entPLUID, 4);
            entPLUID.Style = darkerEntryEditable;
            var barcodeCompletedBehavior = new EventToCommandBehavior();
            barcodeCompletedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Completed");
            barcodeCompletedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "KeyedBarcodeCompleteCmd");
            entPLUID.Behaviors.Add(barcodeCompletedBehavior);
            controlGrid.Children.Add(entPLUID);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            Grid.SetRow(busyIndicator, 0);
            Grid.SetColumnSpan(busyIndicator, 1);
            busyIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            controlGrid.Children.Add(busyIndicator);

            lblDescription = new Label();
            lblDescription.SetBinding(Label.TextProperty, "ProductDescription");
            Grid.SetRow(lblDescription, 1);
            Grid.SetColumnSpan(lblDescription, 4);
            lblDescription.Style = darkerLabel;
            lblDescription.Margin = new Thickness(10, 2, 10, 0);
            controlGrid.Children.Add(lblDescription);

            lblNewStock = new Label { Text = "Adjusted:" };
            Grid.SetRow(lblNewStock, 3);
            Grid.SetColumn(lblNewStock, 2);
            lblNewStock.Margin = new Thickness(18, 0, 0, 0);
            lblNewStock.Style = blueLabel;
            controlGrid.Children.Add(lblNewStock);

            entNewStockVal = new Entry { Text = "0", Keyboard = Keyboard.Numeric };
            Grid.SetRow(entNewStockVal, 3);
            Grid.SetColumn(entNewStockVal, 3);
            entNewStockVal.Style = darkerEntryEditable;
            entNewStockVal.HorizontalTextAlignment = TextAlignment.Start;
            entNewStockVal.IsEnabled = true;
            entNewStockVal.IsReadOnly = true;
            entNewStockVal.BackgroundColor = Color.LightGray;
            controlGrid.Children.Add(entNewStockVal);

            lblCurrentStock = new Label { Text = "Current:" };
            Grid.SetRow(lblCurrentStock, 2);
            Grid.SetColumn(lblCurrentStock, 2);
            lblCurrentStock.HorizontalTextAlignment = TextAlignment.Start;
            lblCurrentStock.Margin = new Thickness(18, 0, 0, 0);
            lblCurrentStock.Style = blueLabel;
            controlGrid.Children.Add(lblCurrentStock);

            entCurrentStockVal = new Entry();
            entCurrentStockVal.SetBinding(Entry.TextProperty, "MergedStockLevel");
            Grid.SetRow(entCurrentStockVal, 2);
            Grid.SetColumn(entCurrentStockVal, 3);
            entCurrentStockVal.AutomationId = "entCurrentStockValWastage";
            entCurrentStockVal.Style = darkerEntryEditable;
            entCurrentStockVal.HorizontalTextAlignment = TextAlignment.Start;
            entCurrentStockVal.IsEnabled = true;
            entCurrentStockVal.IsReadOnly = true;
            entCurrentStockVal.BackgroundColor = Color.LightGray;
            controlGrid.Children.Add(entCurrentStockVal);

            lblQuantity = new Label { Text = "Waste:" };
            Grid.SetRow(lblQuantity, 3);
            Grid.SetColumn(lblQuantity, 0);
            lblQuantity.Margin = new Thickness(18, 0, 0, 0);
            lblQuantity.Style = blueLabel;
            controlGrid.Children.Add(lblQuantity);

            entQuantity = new CustomEntry();
            entQuantity.SetBinding(Entry.TextProperty, new Binding("ScanQuantity", BindingMode.TwoWay));
            entQuantity.Keyboard = Keyboard.Numeric;
            Grid.SetRow(entQuantity, 3);
            Grid.SetColumn(entQuantity, 1);
            entQuantity.Style = darkerEntryEditable;
            entQuantity.HorizontalTextAlignment = TextAlignment.End;
            entQuantity.IsEnabled = false;
            entQuantity.AutomationId = "entQuantityWastage";
            entQuantity.TextChanged += OnWasteQtyChanged;
            entQuantity.Focused += OnQtyFocussed;
            entQuantity.Completed += Entry_Completed;
            entQuantity.Behaviors.Add(new MaxQuantityBehavior());
            controlGrid.Children.Add(entQuantity);

            lblPrice = new Label { Margin = new Thickness(18, 0, 0, 0), Text = "Price:" };
            Grid.SetRow(lblPrice, 2);
            Grid.SetColumn(lblPrice, 0);
            lblPrice.Style = blueLabel;
            controlGrid.Children.Add(lblPrice);

            entPrice = new Entry();
            entPrice.SetBinding(Entry.TextProperty, new Binding("RetailPrice", stringFormat: "{0:N2}"));
            Grid.SetRow(entPrice, 2);
            Grid.SetColumn(entPrice, 1);
            entPrice.HorizontalTextAlignment = TextAlignment.End;
            entPrice.Style = darkerEntryEditable;
            entPrice.IsEnabled = true;
            entPrice.IsReadOnly = true;
            entPrice.BackgroundColor = Color.LightGray;
            controlGrid.Children.Add(entPrice);

            var gridSeparator = new BoxView
            {
                Color = Color.Black,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0)
            };
            Grid.SetRow(gridSeparator, 5);
            Grid.SetColumn(gridSeparator, 0);
            Grid.SetColumnSpan(gridSeparator, 4);
            controlGrid.Children.Add(gridSeparator);

            lblRSP = new Label { Text = "RSP:" };
            Grid.SetRow(lblRSP, 4);
            Grid.SetColumn(lblRSP, 0);
            lblRSP.Margin = new Thickness(18, 0, 0, 0);
            lblRSP.Style = blueLabel;
            controlGrid.Children.Add(lblRSP);

            lblRSPValue = new Label();
            lblRSPValue.SetBinding(Label.TextProperty, new Binding("RRP", stringFormat: "{0:N2}"));
            Grid.SetRow(lblRSPValue, 4);
            Grid.SetColumn(lblRSPValue, 1);
            lblRSPValue.Style = darkerLabel;
            lblRSPValue.Margin = new Thickness(0, 0, 5, 0);
            lblRSPValue.FontSize = 16;
            lblRSPValue.HeightRequest = 36;
            controlGrid.Children.Add(lblRSPValue);

            mainStack.Children.Add(controlGrid);

            // wastage lines shown when a quantity is required
            MainListView = new ListView { Header = "", HasUnevenRows = true };
            MainListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "WastageLines");
            MainListView.SetBinding(VisualElement.IsVisibleProperty, "RequiresQuantity");
            MainListView.ItemSelected += OnItemSelectedL1;
            var tapL1 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapL1.Tapped += OnTapGestureRecognizerTappedL1;
            MainListView.GestureRecognizers.Add(tapL1);
            MainListView.HeaderTemplate = new DataTemplate(LoadHeaderTemplateL1);
            MainListView.FooterTemplate = new DataTemplate(LoadFooterTemplateL1);
            MainListView.ItemTemplate = new DataTemplate(LoadItemTemplateL1);
            mainStack.Children.Add(MainListView);

            // wastage lines shown when no quantity is required
            MainListView2 = new ListView { Header = "", HasUnevenRows = true };
            MainListView2.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "WastageLines");
            MainListView2.SetBinding(VisualElement.IsVisibleProperty, new Binding("RequiresQuantity", converter: rboolConvert));
            MainListView2.ItemSelected += OnItemSelectedL2;
            var tapL2 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapL2.Tapped += OnTapGestureRecognizerTappedL2;
            MainListView2.GestureRecognizers.Add(tapL2);
            MainListView2.HeaderTemplate = new DataTemplate(LoadHeaderTemplateL2);
            MainListView2.FooterTemplate = new DataTemplate(LoadFooterTemplateL2);
            MainListView2.ItemTemplate = new DataTemplate(LoadItemTemplateL2);
            mainStack.Children.Add(MainListView2);

            var bottomSeparator = new BoxView
            {
                Color = Color.Black,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(15, 0)
            };
            mainStack.Children.Add(bottomSeparator);

            // buttons
            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 10)
            };

            btnBack = new Button { Text = "< BACK" };
            btnBack.Clicked += OnBackButtonPressed;
            btnBack.AutomationId = "btnBackStkWastage";
            btnBack.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0) : default(Thickness);
            btnBack.WidthRequest = Device.RuntimePlatform == Device.iOS ? 80d : -1d;
            btnBack.Style = (Style)Application.Current.Resources["standardButton"];
            btnBack.IsVisible = true;
            buttonStack.Children.Add(btnBack);

            var btnScan = new Button { Text = "SCAN" };
            btnScan.SetBinding(VisualElement.IsVisibleProperty, "IsPhone");
            btnScan.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0) : default(Thickness);
            btnScan.WidthRequest = Device.RuntimePlatform == Device.iOS ? 80d : -1d;
            btnScan.Style = (Style)Application.Current.Resources["standardButton"];
            btnScan.Clicked += OnClickedScan;
            buttonStack.Children.Add(btnScan);

            mainStack.Children.Add(buttonStack);
            rootLayout.Children.Add(mainStack);

            // slow connection overlay
            overlay = new ContentView();
            AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0.5, 0.2, 0, 0));
            AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.All);
            overlay.SetBinding(VisualElement.IsVisibleProperty, "IsSlow");
            overlay.BackgroundColor = Color.FromHex("#EFFFFFFF");
            overlay.Padding = new Thickness(10, 0);
            var slowTrigger = new DataTrigger(typeof(ContentView))
            {
                Binding = new Binding("IsSlow"),
                Value = "True"
            };
            slowTrigger.Setters.Add(new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0.5, 0.2, 0.6, 0.3) });
            overlay.Triggers.Add(slowTrigger);

            var overlayStack = new StackLayout();

            var lblLoading = new Label
            {
                TextColor = Color.DarkBlue,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = "Loading.. Please wait",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 30, 0, 0)
            };
            overlayStack.Children.Add(lblLoading);

            var lblSignal = new Label
            {
                TextColor = Color.DarkBlue,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblSignal.SetBinding(Label.TextProperty, new Binding("SignalStrength", stringFormat: "Signal Strength {0}%"));
            lblSignal.HorizontalOptions = LayoutOptions.Center;
            lblSignal.VerticalOptions = LayoutOptions.Center;
            overlayStack.Children.Add(lblSignal);

            var lblTimer = new Label
            {
                TextColor = Color.DarkBlue,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblTimer.SetBinding(Label.TextProperty, new Binding("TimerTicks", stringFormat: "Seconds Remaining {0:N0}"));
            lblTimer.HorizontalOptions = LayoutOptions.Center;
            lblTimer.VerticalOptions = LayoutOptions.Center;
            overlayStack.Children.Add(lblTimer);

            var slowIndicator = new ActivityIndicator();
            slowIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsSlow");
            slowIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            Grid.SetRow(slowIndicator, 10);
            Grid.SetColumnSpan(slowIndicator, 4);
            overlayStack.Children.Add(slowIndicator);

            overlay.Content = overlayStack;
            rootLayout.Children.Add(overlay);

            Content = rootLayout;
        }
        #endregion Layout

        #region Event Handlers
        private void OnClickedScan(object sender, EventArgs e)
        {
            // start scanning
            ScanBarcode(entPLUID);
        }
        #endregion Event Handlers

        #region Templates
        private object LoadHeaderTemplateL1()
        {
            return CreateHeaderTemplate();
        }

        private object LoadFooterTemplateL1()
        {
            return CreateFooterTemplate();
        }

        private object LoadItemTemplateL1()
        {
            return CreateWastageItemTemplate().CreateContent();
        }

        private object LoadHeaderTemplateL2()
        {
            return CreateWastageHeaderTemplate().CreateContent();
        }

        private object LoadFooterTemplateL2()
        {
            return CreateFooterTemplate();
        }

        private object LoadItemTemplateL2()
        {
            return CreateWastageItemCell();
        }
        #endregion Templates
    }
}
