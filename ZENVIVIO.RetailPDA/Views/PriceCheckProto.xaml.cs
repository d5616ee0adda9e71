/*
 * Builds the price-check page in code, with fields bound to view-model properties.
 */
using Xamarin.Forms;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
	public partial class PriceCheckProto : ScanCapableView, IDisplayActionSheet
	{
		/// <summary>
		/// The overlay starts zero-sized, and its IsSlow trigger enlarges it to 0.6 by 0.3.
		/// </summary>
		private void InitializeComponent()
		{
			var plainButton = new Style(typeof(Button));
			plainButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#eee") });
			plainButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Black });
			plainButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 16 });
			plainButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 40d });

			var darkerButton = new Style(typeof(Button));
			darkerButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
			darkerButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Black });
			darkerButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 0 });
			darkerButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 25d });

			var orangeButton = new Style(typeof(Button));
			orangeButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#E8AD00") });
			orangeButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.White });
			orangeButton.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 16 });
			orangeButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 20d });

			var darkerLabel = new Style(typeof(Label));
			darkerLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
			darkerLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
			darkerLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
			darkerLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			darkerLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
			darkerLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });

			var darkerLabelEditable = new Style(typeof(Label));
			darkerLabelEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
			darkerLabelEditable.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
			darkerLabelEditable.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
			darkerLabelEditable.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			darkerLabelEditable.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
			darkerLabelEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });

			var darkerEntryEditable = new Style(typeof(Entry));
			darkerEntryEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
			darkerEntryEditable.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
			darkerEntryEditable.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 20d });
			darkerEntryEditable.Setters.Add(new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
			darkerEntryEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });

			var pickerStyle1 = new Style(typeof(Picker));
			pickerStyle1.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
			pickerStyle1.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 20d });

			var lighterLabel = new Style(typeof(Label));
			lighterLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
			lighterLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
			lighterLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			lighterLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });

			var blueLabel = new Style(typeof(Label));
			blueLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue });
			blueLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
			blueLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
			blueLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			blueLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
			blueLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });

			var resources = new ResourceDictionary();
			resources.Add("plainButton", plainButton);
			resources.Add("darkerButton", darkerButton);
			resources.Add("orangeButton", orangeButton);
			resources.Add("darkerLabel", darkerLabel);
			resources.Add("darkerLabelEditable", darkerLabelEditable);
			resources.Add("darkerEntryEditable", darkerEntryEditable);
			resources.Add("pickerStyle1", pickerStyle1);
			resources.Add("lighterLabel", lighterLabel);
			resources.Add("blueLabel", blueLabel);
			Resources = resources;

			Title = "Price Check";

			controlGrid = new Grid { RowSpacing = 6, ColumnSpacing = 1 };
			controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(54) });
			controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
			for (int i = 0; i < 10; i++)
			{
				controlGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.58, GridUnitType.Star) });
			controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.50, GridUnitType.Star) });
			controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var barcodeImage = new Image { Source = ImageSource.FromFile("BarcodeMetroBlu.png") };
			Grid.SetColumn(barcodeImage, 0);
			controlGrid.Children.Add(barcodeImage);

			var barcodeEntry = new Entry
			{
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = 25,
				Style = darkerEntryEditable,
				Placeholder = "Scan or enter Barcode",
				Margin = new Thickness(5, 5, 5, 0)
			};
			barcodeEntry.SetBinding(Entry.TextProperty, "PLUID");
			Grid.SetRow(barcodeEntry, 0);
			Grid.SetColumn(barcodeEntry, 1);
			Grid.SetColumnSpan(barcodeEntry, 3);
			controlGrid.Children.Add(barcodeEntry);

			lblDescription = new Label { Style = darkerLabel, Margin = new Thickness(5, 0, 5, 0) };
			lblDescription.SetBinding(Label.TextProperty, "ProductDescription");
			Grid.SetRow(lblDescription, 1);
			Grid.SetColumnSpan(lblDescription, 4);
			controlGrid.Children.Add(lblDescription);

			lblPrice = new Label { Text = "Price:", Style = blueLabel };
			Grid.SetRow(lblPrice, 3);
			Grid.SetColumn(lblPrice, 0);
			controlGrid.Children.Add(lblPrice);

			entPrice = new Entry { Keyboard = Keyboard.Numeric, Style = darkerEntryEditable, HorizontalTextAlignment = TextAlignment.End };
			entPrice.SetBinding(Entry.TextProperty, "RetailPrice");
			Grid.SetRow(entPrice, 3);
			Grid.SetColumn(entPrice, 1);
			controlGrid.Children.Add(entPrice);

			lblMargin = new Label { Text = "Mgn:", Style = blueLabel };
			Grid.SetRow(lblMargin, 3);
			Grid.SetColumn(lblMargin, 2);
			controlGrid.Children.Add(lblMargin);

			entMargin = new Entry { Keyboard = Keyboard.Numeric, Margin = new Thickness(0, 0, 10, 0), Style = darkerEntryEditable, HorizontalTextAlignment = TextAlignment.End };
			entMargin.SetBinding(Entry.TextProperty, new Binding("Margin", stringFormat: "{0:N2} %"));
			Grid.SetRow(entMargin, 3);
			Grid.SetColumn(entMargin, 3);
			controlGrid.Children.Add(entMargin);

			lblRRPLabel = new Label { Text = "RRP:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblRRPLabel, 4);
			Grid.SetColumn(lblRRPLabel, 0);
			controlGrid.Children.Add(lblRRPLabel);

			lblRRPValue = new Label { IsVisible = true, Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End };
			lblRRPValue.SetBinding(Label.TextProperty, "RRP");
			Grid.SetRow(lblRRPValue, 4);
			Grid.SetColumn(lblRRPValue, 1);
			controlGrid.Children.Add(lblRRPValue);

			lblRRPMgnLabel = new Label { Text = "Mgn:", IsVisible = true, Style = blueLabel };
			Grid.SetRow(lblRRPMgnLabel, 4);
			Grid.SetColumn(lblRRPMgnLabel, 2);
			controlGrid.Children.Add(lblRRPMgnLabel);

			lblRRPMgnValue = new Label { Margin = new Thickness(0, 0, 10, 0), IsVisible = true, Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End };
			lblRRPMgnValue.SetBinding(Label.TextProperty, new Binding("RRPMargin", stringFormat: "{0:N2} %"));
			Grid.SetRow(lblRRPMgnValue, 4);
			Grid.SetColumn(lblRRPMgnValue, 3);
			controlGrid.Children.Add(lblRRPMgnValue);

			lblGroupLabel = new Label { Text = "Grp:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblGroupLabel, 5);
			Grid.SetColumn(lblGroupLabel, 0);
			controlGrid.Children.Add(lblGroupLabel);

			lblGroupValue = new Label { Margin = new Thickness(0, 0, 10, 0), Style = darkerLabelEditable, HorizontalTextAlignment = TextAlignment.Start, IsVisible = true };
			lblGroupValue.SetBinding(Label.TextProperty, "GroupDescription");
			Grid.SetRow(lblGroupValue, 5);
			Grid.SetColumn(lblGroupValue, 1);
			Grid.SetColumnSpan(lblGroupValue, 3);
			controlGrid.Children.Add(lblGroupValue);

			lblLabelType = new Label { Text = "Label:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblLabelType, 6);
			Grid.SetColumn(lblLabelType, 0);
			controlGrid.Children.Add(lblLabelType);

			pckLabelType = new Picker
			{
				Margin = new Thickness(0, 0, 10, 0),
				Style = pickerStyle1,
				ItemsSource = new string[] { "Reduction Label", "Label Format 099", "Compact 003" }
			};
			pckLabelType.SetBinding(Picker.TitleProperty, "LabelType");
			Grid.SetRow(pckLabelType, 6);
			Grid.SetColumn(pckLabelType, 1);
			Grid.SetColumnSpan(pckLabelType, 3);
			controlGrid.Children.Add(pckLabelType);

			lblVATLabel = new Label { Text = "Vat:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblVATLabel, 7);
			Grid.SetColumn(lblVATLabel, 0);
			controlGrid.Children.Add(lblVATLabel);

			lblVATValue = new Label { Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblVATValue.SetBinding(Label.TextProperty, "VATRate");
			Grid.SetRow(lblVATValue, 7);
			Grid.SetColumn(lblVATValue, 1);
			Grid.SetColumnSpan(lblVATValue, 1);
			controlGrid.Children.Add(lblVATValue);

			lblCostLabel = new Label { Text = "Cost:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblCostLabel, 8);
			Grid.SetColumn(lblCostLabel, 0);
			controlGrid.Children.Add(lblCostLabel);

			lblCostValue = new Label { Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblCostValue.SetBinding(Label.TextProperty, new Binding("Cost", stringFormat: "{0:N2}"));
			Grid.SetRow(lblCostValue, 8);
			Grid.SetColumn(lblCostValue, 1);
			Grid.SetColumnSpan(lblCostValue, 1);
			controlGrid.Children.Add(lblCostValue);

			lblUIOLabel = new Label { Text = "UIO:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblUIOLabel, 8);
			Grid.SetColumn(lblUIOLabel, 2);
			var uioLabelTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("IsVisible", source: lblCostValue),
				Value = false
			};
			uioLabelTrigger.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 0 });
			lblUIOLabel.Triggers.Add(uioLabelTrigger);
			controlGrid.Children.Add(lblUIOLabel);

			lblUIOValue = new Label { Margin = new Thickness(0, 0, 10, 0), Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblUIOValue.SetBinding(Label.TextProperty, "UnitsInOuter");
			Grid.SetRow(lblUIOValue, 8);
			Grid.SetColumn(lblUIOValue, 3);
			Grid.SetColumnSpan(lblUIOValue, 1);
			var uioValueTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("IsVisible", source: lblCostValue),
				Value = false
			};
			uioValueTrigger.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 1 });
			lblUIOValue.Triggers.Add(uioValueTrigger);
			controlGrid.Children.Add(lblUIOValue);

			lblStockLabel = new Label { Text = "Stock:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblStockLabel, 9);
			Grid.SetColumn(lblStockLabel, 0);
			controlGrid.Children.Add(lblStockLabel);

			lblStockValue = new Label { Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblStockValue.SetBinding(Label.TextProperty, new Binding("UnitsInStock", stringFormat: "{0:N0}"));
			Grid.SetRow(lblStockValue, 9);
			Grid.SetColumn(lblStockValue, 1);
			Grid.SetColumnSpan(lblStockValue, 1);
			controlGrid.Children.Add(lblStockValue);

			lblLastSoldLabel = new Label { Text = "LSD:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblLastSoldLabel, 9);
			Grid.SetColumn(lblLastSoldLabel, 2);
			controlGrid.Children.Add(lblLastSoldLabel);

			lblLastSoldValue = new Label { Margin = new Thickness(0, 0, 10, 0), Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblLastSoldValue.SetBinding(Label.TextProperty, new Binding("LastSold", stringFormat: "{0:MM/dd/yy}"));
			Grid.SetRow(lblLastSoldValue, 9);
			Grid.SetColumn(lblLastSoldValue, 3);
			Grid.SetColumnSpan(lblLastSoldValue, 1);
			controlGrid.Children.Add(lblLastSoldValue);

			lblSuppLabel = new Label { Text = "Supp:", Style = blueLabel, IsVisible = true };
			Grid.SetRow(lblSuppLabel, 10);
			Grid.SetColumn(lblSuppLabel, 0);
			controlGrid.Children.Add(lblSuppLabel);

			lblSuppValue = new Label { Style = darkerLabel, HorizontalTextAlignment = TextAlignment.End, IsVisible = true };
			lblSuppValue.SetBinding(Label.TextProperty, "SupplierID");
			Grid.SetRow(lblSuppValue, 10);
			Grid.SetColumn(lblSuppValue, 1);
			Grid.SetColumnSpan(lblSuppValue, 1);
			controlGrid.Children.Add(lblSuppValue);

			var mainStack = new StackLayout();
			AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);
			mainStack.Children.Add(controlGrid);

			var separator = new BoxView
			{
				Color = Color.Black,
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(15, 0)
			};
			mainStack.Children.Add(separator);

			var buttonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 0, 0, 10)
			};

			btnBack = new Button { Text = "Back", Style = orangeButton, IsVisible = true };
			btnBack.Clicked += OnBackClicked;
			buttonStack.Children.Add(btnBack);

			btnLabel = new Button { Text = "Label", Style = orangeButton, IsVisible = true };
			buttonStack.Children.Add(btnLabel);

			btnModify = new Button { Text = "K", Style = orangeButton, IsVisible = true };
			btnModify.SetBinding(Button.CommandProperty, "ScanCommandDL2");
			btnModify.SetBinding(Button.CommandParameterProperty, "PLUID");
			buttonStack.Children.Add(btnModify);

			var busyIndicator = new ActivityIndicator();
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
			busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			Grid.SetRow(busyIndicator, 10);
			Grid.SetColumnSpan(busyIndicator, 4);
			buttonStack.Children.Add(busyIndicator);

			mainStack.Children.Add(buttonStack);

			var rootLayout = new AbsoluteLayout();
			rootLayout.Children.Add(mainStack);

			overlay = new ContentView
			{
				BackgroundColor = new Color(1, 1, 1, 0.9372549057006836),
				Padding = new Thickness(10, 0)
			};
			AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0.5, 0.2, 0, 0));
			AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.All);
			overlay.SetBinding(VisualElement.IsVisibleProperty, "IsSlow");
			var slowTrigger = new DataTrigger(typeof(ContentView))
			{
				Binding = new Binding("IsSlow"),
				Value = true
			};
			slowTrigger.Setters.Add(new Setter { Property = AbsoluteLayout.LayoutBoundsProperty, Value = new Rectangle(0.5, 0.2, 0.6, 0.3) });
			overlay.Triggers.Add(slowTrigger);

			var overlayStack = new StackLayout();

			var loadingLabel = new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "Loading...",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 30, 0, 0)
			};
			overlayStack.Children.Add(loadingLabel);

			var retryLabel = new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				Text = "WIFI Retry",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			overlayStack.Children.Add(retryLabel);

			var timerLabel = new Label
			{
				TextColor = Color.DarkBlue,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			timerLabel.SetBinding(Label.TextProperty, new Binding("TimerTicks", stringFormat: "Seconds Remaining {0:N0}"));
			overlayStack.Children.Add(timerLabel);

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
	}
}
