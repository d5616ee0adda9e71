/*
 * Builds the new-order page entirely in code: it registers named styles, lays out a supplier
 * lookup grid, a bound supplier list and three buttons, and wires bindings to commands and
 * properties on the page's binding context. When the supplier entry is completed, OnTextCompleted
 * either resets the lookup on empty text or inserts an extra label and moves the order reference
 * fields down.
 */
using ZENVIVIO.RetailPDA.Behaviours;
using ZENVIVIO.RetailPDA.Data;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderAddPage : ContentPage
    {
        /// <summary>
        /// All layout comes from InitializeComponent, so bindings resolve once a BindingContext is
        /// assigned.
        /// </summary>
        public OrderAddPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();

            Style darkerButton = new Style(typeof(Button));
            darkerButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
            darkerButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Black });
            darkerButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 0 });
            darkerButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 20d });
            Resources.Add("darkerButton", darkerButton);

            Style orangeButton = new Style(typeof(Button));
            orangeButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#E8AD00") });
            orangeButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
            orangeButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 16 });
            orangeButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 20d });
            Resources.Add("orangeButton", orangeButton);

            Style darkerLabel = new Style(typeof(Label));
            darkerLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
            darkerLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            darkerLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            darkerLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            darkerLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });
            Resources.Add("darkerLabel", darkerLabel);

            Style blueLabel = new Style(typeof(Label));
            blueLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue });
            blueLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            blueLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            blueLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            blueLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            blueLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });
            Resources.Add("blueLabel", blueLabel);

            Style darkerEntryEditable = new Style(typeof(Entry));
            darkerEntryEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["EditableFieldColor"] });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 14d });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerEntryEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });
            Resources.Add("darkerEntryEditable", darkerEntryEditable);

            Style pickerGreenStyle = new Style(typeof(Picker));
            pickerGreenStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
            pickerGreenStyle.Setters.Add(new Setter { Property = Picker.FontAttributesProperty, Value = FontAttributes.Bold });
            pickerGreenStyle.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Large, typeof(Picker)) });
            Resources.Add("pickerGreenStyle", pickerGreenStyle);

            Style pickerStyle1 = new Style(typeof(Picker));
            pickerStyle1.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
            pickerStyle1.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 20d });
            Resources.Add("pickerStyle1", pickerStyle1);

            Title = "Order - New";
            AutomationId = "ContentPageOrderAdd";
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            StackLayout pageLayout = new StackLayout();

            newOrderGrid = new Grid
            {
                RowSpacing = 12,
                ColumnSpacing = 1,
                Margin = new Thickness(0, 12, 0, 0)
            };
            for (int row = 0; row < 5; row++)
                newOrderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            newOrderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            newOrderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            lblSupplier = new Label
            {
                Text = "Supplier:",
                Style = (Style)Resources["blueLabel"],
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            Grid.SetRow(lblSupplier, 0);
            Grid.SetColumnSpan(lblSupplier, 3);
            newOrderGrid.Children.Add(lblSupplier);

            entSupplier = new Entry
            {
                Placeholder = "Supplier Lookup",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(85, 0, 0, 0),
                WidthRequest = 180,
                AutomationId = "addOrderEntSuppllier",
                Style = (Style)Resources["darkerEntryEditable"]
            };
            entSupplier.SetBinding(Entry.TextProperty, "SelectedSupplier.SupplierID");
            entSupplier.Completed += OnTextCompleted;
            Grid.SetRow(entSupplier, 1);
            Grid.SetColumn(entSupplier, 1);
            newOrderGrid.Children.Add(entSupplier);

            lblSuppAssignedVal = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 220,
                HeightRequest = 38,
                Margin = new Thickness(85, 0, 0, 0),
                BackgroundColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Resources["blueLabel"],
                TextColor = Color.Black,
                IsVisible = false
            };
            lblSuppAssignedVal.SetBinding(Label.TextProperty, "SelectedSupplier.SupplierName", BindingMode.TwoWay);
            Grid.SetRow(lblSuppAssignedVal, 2);
            Grid.SetColumn(lblSuppAssignedVal, 1);
            newOrderGrid.Children.Add(lblSuppAssignedVal);

            lblOrderRef = new Label
            {
                Text = "Order Ref:",
                Style = (Style)Resources["blueLabel"],
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            Grid.SetRow(lblOrderRef, 3);
            Grid.SetColumnSpan(lblOrderRef, 3);
            newOrderGrid.Children.Add(lblOrderRef);

            entOrderRef = new Entry
            {
                Margin = new Thickness(85, 0, 0, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 220,
                AutomationId = "addOrderEntOrderRef",
                Style = (Style)Resources["darkerEntryEditable"]
            };
            entOrderRef.SetBinding(Entry.TextProperty, "InvoiceRef");
            entOrderRef.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 20 });
            Grid.SetColumn(entOrderRef, 1);
            Grid.SetRow(entOrderRef, 4);
            newOrderGrid.Children.Add(entOrderRef);

            pageLayout.Children.Add(newOrderGrid);

            lblChosenSupplier = new Label
            {
                Text = "Assign Supplier:",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0),
                Style = (Style)Resources["blueLabel"]
            };
            lblChosenSupplier.SetBinding(VisualElement.IsVisibleProperty, "RequiresQuantity");
            pageLayout.Children.Add(lblChosenSupplier);

            ActivityIndicator busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            pageLayout.Children.Add(busyIndicator);

            dividerSuppList = new BoxView
            {
                WidthRequest = 290,
                HeightRequest = 1,
                Color = Color.Black
            };
            pageLayout.Children.Add(dividerSuppList);

            SupplierListView = new ListView
            {
                Header = "",
                HasUnevenRows = true,
                Margin = new Thickness(20, 0),
                AutomationId = "addOrderSupplierListView",
                HeaderTemplate = new DataTemplate(LoadSupplierListHeader),
                FooterTemplate = new DataTemplate(LoadSupplierListFooter),
                ItemTemplate = new DataTemplate(LoadSupplierListItem)
            };
            SupplierListView.SetBinding(ListView.ItemsSourceProperty, "SupplierList");
            SupplierListView.ItemSelected += OnSelectedItem;
            pageLayout.Children.Add(SupplierListView);

            StackLayout buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 10)
            };

            Style standardButton = (Style)Application.Current.Resources["standardButton"];

            btnBack = new Button
            {
                Text = "< BACK",
                Style = standardButton,
                AutomationId = "ordAddBtnBack",
                IsVisible = true
            };
            btnBack.Clicked += OnBackClicked;
            buttonLayout.Children.Add(btnBack);

            btnSupplierConfirm = new Button
            {
                Text = "SELECT",
                Style = standardButton,
                AutomationId = "ordAddBtnSupplierConfirm",
                IsVisible = true
            };
            btnSupplierConfirm.SetBinding(Button.CommandProperty, "SupplierSelectCmd");
            buttonLayout.Children.Add(btnSupplierConfirm);

            btnCreateOrder = new Button
            {
                Text = "CONFIRM",
                Style = standardButton,
                AutomationId = "ordAddBtnCreateOrder",
                IsVisible = false
            };
            btnCreateOrder.SetBinding(Button.CommandProperty, "OrderRecordAddCmd");
            buttonLayout.Children.Add(btnCreateOrder);

            if (Device.RuntimePlatform == Device.iOS)
            {
                btnBack.Padding = new Thickness(8, 0);
                btnBack.WidthRequest = 80;
                btnSupplierConfirm.Padding = new Thickness(8, 0);
                btnSupplierConfirm.WidthRequest = 80;
                btnCreateOrder.Padding = new Thickness(8, 0);
                btnCreateOrder.WidthRequest = 80;
            }

            pageLayout.Children.Add(buttonLayout);

            Content = pageLayout;
        }

        private void OnTextCompleted(Object sender, EventArgs e)
        {
            Entry entry = (Entry)sender;
            string entryValue = entry.Text;

            // Null or empty text clears the order reference and supplier name, then returns before
            // any rows shift.
            if (entryValue == null || entryValue.Equals(""))
            {
                entSupplier.TextColor = Color.Black;
                entSupplier.Placeholder = "Supplier Lookup";

                //Reset vars
                newOrderGrid.Children.Remove(dividerSuppList);
                newOrderGrid.Children.Remove(SupplierListView);
                newOrderGrid.Children.Remove(lblChosenSupplier);
                newOrderGrid.Children.Remove(btnCreateOrder);

                entOrderRef.Text = "";

                newOrderGrid.Children.Remove(btnSupplierConfirm);
                newOrderGrid.Children.Remove(btnBack);

                lblSuppAssignedVal.Text = "";

                return;
            }

            // check if label is already present
 
            Grid.SetRow(lblSuppAllowPDA, 3);

            // IndexOf returns -1 only when the label is not yet a child, so repeated completions
            // add it once.
            if (newOrderGrid.Children.IndexOf(lblSuppAllowPDA) == -1) //if not add
                newOrderGrid.Children.Add(lblSuppAllowPDA);

            // The order reference label and entry move down one row, leaving row 3 for the
            // inserted label.
            Grid.SetRow(lblOrderRef, 4);
            Grid.SetRow(entOrderRef, 5);
            newOrderGrid.Children.Add(lblOrderRef); 
            newOrderGrid.Children.Add(entOrderRef);
        }
    }
}
