using System;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Constants;
using ZENVIVIO.RetailPDA.Behaviours;
using System.Linq;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;
using ZENVIVIO.RetailPDA.Converters;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanEditTransferItemPage : ScanCapableView, IDisplayActionSheet
    {
        private Grid controlGrid;
        private Entry entPLUID;
        private Label lblDescription;
        private Entry entUnits;
        private Entry entOuters;
        private Label lblGrpName;
        private Label lblUIO;
        private Label lblUIOValue;
        private Label lblRetailPrice;
        private Label lblRetailPriceVal;
        private Label lblPLOFCode;
        private Label lblPLOFCodeValue;
        private Button btnBack;
        private Button btnSave;

        public ScanEditTransferItemPage () : base()
        {
            InitializeComponent();
            this.SetBinding(Page.TitleProperty, new Binding("CurrentTransfersRecord.TransferID", BindingMode.OneWay, null, null, "Transfer - {0}"));
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("darkerLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 18d }
                }
            });

            resources.Add("darkerLabelEditable", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) }
                }
            });

            resources.Add("darkerEntryEditable", new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = LookupResource("EditableFieldColor") },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Entry.FontSizeProperty, Value = 14d },
                    new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) }
                }
            });

            resources.Add("pickerStyle1", new Style(typeof(Picker))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") },
                    new Setter { Property = Picker.FontSizeProperty, Value = 20d }
                }
            });

            resources.Add("lighterLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start }
                }
            });

            resources.Add("blueLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue },
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) }
                }
            });

            resources.Add("greenButton", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Green },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.BorderRadiusProperty, Value = 16 },
                    new Setter { Property = Button.FontSizeProperty, Value = 20d }
                }
            });

            var rboolConvert = new ReverseBooleanConverter();
            resources.Add("percentConvert", new PercentValueConverter());
            resources.Add("rboolConvert", rboolConvert);

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetBinding(Page.TitleProperty, new Binding("CurrentTransfersRecord.TransferID", stringFormat: "Transfer - {0}"));

            controlGrid = new Grid
            {
                RowSpacing = 6,
                ColumnSpacing = 1,
                RowDefinitions =
                {
                    new RowDefinition { Height = 54 },
                    new RowDefinition { Height = 44 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.58, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.50, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            Label CaptionLabel(string text, int row, int column)
            {
                var caption = new Label
                {
                    Text = text,
                    Style = (Style)LookupResource("blueLabel"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(6, 0, 0, 0)
                };
                Grid.SetRow(caption, row);
                Grid.SetColumn(caption, column);
                controlGrid.Children.Add(caption);
                return caption;
            }

            Label ValueLabel(string path, string stringFormat, int row, int column, Thickness margin)
            {
                var value = new Label
                {
                    Style = (Style)LookupResource("darkerLabel"),
                    Margin = margin,
                    FontSize = 16
                };
                value.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
                Grid.SetRow(value, row);
                Grid.SetColumn(value, column);
                controlGrid.Children.Add(value);
                return value;
            }

            Entry QuantityEntry(string path, string stringFormat, int column, string automationId)
            {
                var entry = new Entry
                {
                    Keyboard = Keyboard.Numeric,
                    AutomationId = automationId,
                    Style = (Style)LookupResource("darkerEntryEditable"),
                    HorizontalTextAlignment = TextAlignment.End,
                    IsEnabled = true
                };
                entry.SetBinding(Entry.TextProperty, new Binding(path, stringFormat: stringFormat));
                Grid.SetRow(entry, 2);
                Grid.SetColumn(entry, column);
                entry.Behaviors.Add(new MaxQuantityBehavior());
                return entry;
            }

            entPLUID = new Entry
            {
                Keyboard = Keyboard.Default,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 16,
                Style = (Style)LookupResource("darkerEntryEditable"),
                Placeholder = "Scan or enter Barcode",
                AutomationId = "entPLUIDScanTferItem",
                Margin = new Thickness(5, 5, 5, 0)
            };
            entPLUID.SetBinding(Entry.TextProperty, "SelectedTransferLine.PLUID", BindingMode.TwoWay);
            Grid.SetRow(entPLUID, 0);
            Grid.SetColumn(entPLUID, 0);
            Grid.SetColumnSpan(entPLUID, 4);
            entPLUID.Completed += OnPLUIDEntryCompleted;
            entPLUID.Triggers.Add(new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("PageCommand"),
                Value = "SCANNEW",
                Setters =
                {
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = true },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black }
                }
            });
            entPLUID.Triggers.Add(new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("PageCommand"),
                Value = "EDITLINE",
                Setters =
                {
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.Black },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightGray }
                }
            });
            controlGrid.Children.Add(entPLUID);

            var busyIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.CenterAndExpand };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            Grid.SetRow(busyIndicator, 0);
            Grid.SetColumnSpan(busyIndicator, 1);
            controlGrid.Children.Add(busyIndicator);

            lblDescription = ValueLabel("SelectedTransferLine.PLUDescription", null, 1, 0, new Thickness(5, 0, 5, 0));
            Grid.SetColumnSpan(lblDescription, 4);

            CaptionLabel("Units:", 2, 0);

            entUnits = QuantityEntry("SelectedTransferLine.Units", "{0:N2}", 1, "entUnitsScanTferItem");
            entUnits.Focused += OnFocussedUnits;
            entUnits.TextChanged += OnTextChangedEntUnits;
            entUnits.Unfocused += OnUnFocussedUnits;
            entUnits.Completed += OnCompletedEntUnits;
            controlGrid.Children.Add(entUnits);

            CaptionLabel("Outers:", 2, 2);

            entOuters = QuantityEntry("SelectedTransferLine.Outers", "{0:N0}", 3, "entOutersScanTferItem");
            entOuters.Focused += OnFocussedOuters;
            entOuters.Unfocused += OnUnFocussedOuters;
            entOuters.TextChanged += OnTextChangedEntOuters;
            entOuters.Completed += OnCompletedEntOuters;
            controlGrid.Children.Add(entOuters);

            CaptionLabel("GRP:", 3, 0);

            lblGrpName = ValueLabel("SelectedTransferLine.GroupName", null, 3, 1, new Thickness(0, 0, 5, 0));
            Grid.SetColumnSpan(lblGrpName, 3);
            lblGrpName.HeightRequest = 36;

            lblUIO = CaptionLabel("UIO:", 5, 0);

            lblUIOValue = ValueLabel("SelectedTransferLine.UnitsInOuter", "{0:N0}", 5, 1, new Thickness(5, 0, 5, 0));
            lblUIOValue.HeightRequest = 36;

            lblRetailPrice = CaptionLabel("SP:", 6, 0);

            lblRetailPriceVal = ValueLabel("SelectedTransferLine.SellPrice", "{0:N2}", 6, 1, new Thickness(5, 0, 5, 0));
            lblRetailPriceVal.HeightRequest = 36;

            lblPLOFCode = CaptionLabel("PLOF:", 6, 2);

            lblPLOFCodeValue = ValueLabel("SelectedTransferLine.PLOFCode", null, 6, 3, new Thickness(5, 0, 5, 0));
            lblPLOFCodeValue.HeightRequest = 36;

            void ApplyPlatformSize(Button button)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    button.Padding = new Thickness(8, 0);
                    button.WidthRequest = 80;
                }
            }

            var buttonBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 10)
            };

            btnBack = new Button
            {
                Text = "< BACK",
                AutomationId = "btnBackScanTferItem",
                Style = (Style)LookupResource("standardButton"),
                IsVisible = true
            };
            ApplyPlatformSize(btnBack);
            btnBack.Clicked += OnBackButtonPressed;
            buttonBar.Children.Add(btnBack);

            btnSave = new Button
            {
                Text = "SAVE",
                AutomationId = "btnSaveScanTferItem",
                Style = (Style)LookupResource("standardButton"),
                IsVisible = true
            };
            ApplyPlatformSize(btnSave);
            btnSave.SetBinding(Button.CommandProperty, "LineSaveCmd");
            btnSave.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("TransferItemSaveSuccess"),
                Value = "True",
                Setters =
                {
                    new Setter { Property = Button.TextProperty, Value = "SAVED" },
                    new Setter { Property = VisualElement.StyleProperty, Value = LookupResource("actionButton") }
                }
            });
            btnSave.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding("TransferItemSaveSuccess", converter: rboolConvert),
                Value = "True",
                Setters =
                {
                    new Setter { Property = Button.TextProperty, Value = "SAVE" },
                    new Setter { Property = VisualElement.StyleProperty, Value = LookupResource("standardButton") },
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = true }
                }
            });
            buttonBar.Children.Add(btnSave);

            var btnScan = new Button
            {
                Text = "SCAN",
                Style = (Style)LookupResource("standardButton")
            };
            btnScan.SetBinding(VisualElement.IsVisibleProperty, "IsPhone");
            ApplyPlatformSize(btnScan);
            btnScan.Clicked += OnClickedScan;
            buttonBar.Children.Add(btnScan);

            Content = new StackLayout
            {
                Children = { controlGrid, buttonBar }
            };
        }

        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private async Task SaveLine(bool showCompletionMessage)
        {
            if (string.IsNullOrEmpty(entPLUID.Text))
            {
                await CancelAndScanNext();
                await DisplayAlert(strWord_Error.Translate(), strField_PLU_V2.Translate() + " " + strWord_cannot_be_blank.Translate(), strWord_OK.Translate());
                var backgroundcolor = entPLUID.BackgroundColor;
                entPLUID.BackgroundColor = Color.Yellow;

                await Task.Delay(500);
                entPLUID.BackgroundColor = backgroundcolor;
                return;
            }

            RetailViewModel.SelectedTransferLine.PLUID = entPLUID.Text;
            if (double.TryParse(entUnits.Text, out var units))
                RetailViewModel.SelectedTransferLine.Units = units;
            if (double.TryParse(entOuters.Text, out var outers))
                RetailViewModel.SelectedTransferLine.Outers = outers;

            RetailViewModel.SelectedTransferLine.ScanTime = DateTime.Now;

            RetailViewModel.TransferItemSaveSuccess = await RetailViewModel.SaveSelectedTransferItem();

            if (RetailViewModel.TransferItemSaveSuccess)
                RetailViewModel.AddTransferItemInTransfer(RetailViewModel.SelectedTransferLine);
        }

        public async void OnPLUIDEntryCompleted(object sernder, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entPLUID.Text))
            {
                PageCommand = EDITLINE;
                await CancelAndScanNext();
            }
        }

        private void CancelScanning()
        {
#if __IOS__
            ScanHelper.CancelScanning("ScanItemTransfer");
#endif
        }

        private async Task CancelAndScanNext()
        {
            CancelScanning();
            await Task.Delay(UtilsConstants.DELAYBEFORECANCELSCAN);
            this.IsBusy = false;
            this.SetScanMode(0);
        }

        private async Task SuccessSaveLineBeep()
        {
            if (!HasShownDialog)
            {
                HasShownDialog = true;
                await ScanHelper.BeepSuccess();
                await Task.Delay(UtilsConstants.BEEPTIMEALLOWANCE);
                HasShownDialog = false;
            }
        }

        private void UpdateTextLabel(Label label, string text)
        {
            label.Text = text;
        }

        private void UpdateEntry(Entry entry, string text)
        {
            entry.Text = text;
        }

        public async void OnBackButtonPressed(object sender, EventArgs e)
        {
            await GoBack();
        }

        public async void OnClickedSave(object sender, EventArgs e)
        {

            PageCommand = EDITLINE;

            await SaveLine(true);
        }

        public async Task<bool> GoBack()
        {
            var ret = false;
            PageCommand = EDITLINE;
            CancelScanning();
            // Get back to Item list view

            var numberOfViews = AppShell.Current.Navigation.NavigationStack.Count;

            var view = AppShell.Current.Navigation.NavigationStack[numberOfViews - 2] as ScanItemTransferPage;

            if (view != null)
            {
                ret = true;
                await Navigation.PopAsync();
            }

            return ret;
        }

        public void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            switch (PageCommand)
            {
                case EDITLINE:
                case ADDNEWLINE:
                    RetailViewModel.TransferItemSaveSuccess = false;
                    break;
                default:
                    break;
            }
        }

        public async void OnClickedScan(object sender, EventArgs e)
        {
            PageCommand = EDITLINE;
            _ = SaveLine(false);

            await StartScanning(Source.ButtonScan);
        }

        public async void OnCompletedEntUnits(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entUnits.Text))
            {
                PageCommand = EDITLINE;
                if (UnitsHasChanged)
                    await CancelAndScanNext();
            }
        }

        public async void OnCompletedEntOuters(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entOuters.Text))
            {
                PageCommand = EDITLINE;
                if(OutersHasChanged) 
                    await CancelAndScanNext();
            }
        }

        // Need to distinguish focus from tab pressed in iPad just wanting to adjust value and escape not do a save!
        public void OnFocussedUnits(object sender, EventArgs e)
        {
            UnitsHasChanged = false;
        }

        public void OnFocussedOuters(object sender, EventArgs e)
        {
            OutersHasChanged = false;
        }

        public void OnUnFocussedUnits(object sender, EventArgs e)
        {
            UnitsHasChanged = true;
        }

        public void OnUnFocussedOuters(object sender, EventArgs e)
        {
            OutersHasChanged = true;
        }

        public void OnTextChangedEntUnits(object sender, EventArgs e)
        {
            UnitsHasChanged = true;
        }

        public void OnTextChangedEntOuters(object sender, EventArgs e)
        {
            OutersHasChanged = true;
        }

        /// <summary>
        /// Called directly from barcode scanner
        /// </summary>
        public override async Task<bool> RecordScan(string barcode)
        {
            //Stop scanning to allow screen to update and ready for next scan.
            switch (PageCommand)
            {
                case SCANNEW:
                case CANCELSCAN:
                    PageCommand = EDITLINE;
                    await SaveLine(false);
                    if (RetailViewModel.TransferItemSaveSuccess)
                    {
                        PageCommand = ADDNEWLINE;
                        RetailViewModel.IniTransferItem(false);
                        await CancelAndScanNext();

                        RetailViewModel.SelectedTransferLine.PLUID = barcode;
                        await RetailViewModel.SelectedTransferLine.StockLookUp();

                        entUnits.Focus();
                        entUnits.CursorPosition = 0;
                        entUnits.SelectionLength = entUnits.Text.Length;

                        return true;
                    }
                    else
                    {
                        await CancelAndScanNext();
                        await DisplayAlert(strWord_Save_Error_V2.Translate(), strWord_Click_OK_to_try_again.Translate(), strWord_OK.Translate());
                        return false;
                    }
                default:
                    return false;
            }
        }

    }
}
