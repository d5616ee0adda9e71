/*
 * Builds the product setup form in code: a grid of labels, entries and pickers bound to view-model
 * properties, plus Cancel and Save buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class ProductSetupView : ContentPage
    {

        /// <summary>
        /// Cost, price, margin and PLOF entries start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            controlGrid = new global::Xamarin.Forms.Grid();
            lblPLUID = new global::Xamarin.Forms.Label();
            lblDescription = new global::Xamarin.Forms.Label();
            entDescription = new global::Xamarin.Forms.Entry();
            lblCostLabel = new global::Xamarin.Forms.Label();
            entCost = new global::Xamarin.Forms.Entry();
            lblUIOLabel = new global::Xamarin.Forms.Label();
            pickerPackSizes = new global::Xamarin.Forms.Picker();
            lblPrice = new global::Xamarin.Forms.Label();
            entPrice = new global::Xamarin.Forms.Entry();
            lblVATLabel = new global::Xamarin.Forms.Label();
            pickerVATScales = new global::Xamarin.Forms.Picker();
            lblMargin = new global::Xamarin.Forms.Label();
            entMargin = new global::Xamarin.Forms.Entry();
            lblPLOF = new global::Xamarin.Forms.Label();
            entPLOF = new global::Xamarin.Forms.Entry();
            lblGroupLabel = new global::Xamarin.Forms.Label();
            lblGroupValue = new global::Xamarin.Forms.Label();
            btnGroupSelect = new global::Xamarin.Forms.Button();
            lblSupplierID = new global::Xamarin.Forms.Label();
            lblSelectedSupplier = new global::Xamarin.Forms.Label();
            lblPLULabelType = new global::Xamarin.Forms.Label();
            pkrPLULabelTypeVal = new global::Xamarin.Forms.Picker();
            btnBack = new global::Xamarin.Forms.Button();
            btnSavePLU = new global::Xamarin.Forms.Button();
            var btnSupplierSelect = new global::Xamarin.Forms.Button();
            var horizontalLine = new global::Xamarin.Forms.BoxView();
            var stButtonContainer = new global::Xamarin.Forms.StackLayout();
            var controlSL = new global::Xamarin.Forms.StackLayout();
            var absoluteLayout = new global::Xamarin.Forms.AbsoluteLayout();

            var __resourceDictionary5 = new global::Xamarin.Forms.ResourceDictionary();
            __resourceDictionary5.Add("darkerLabel", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Label)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.BackgroundColorProperty, Value = global::Xamarin.Forms.Color.FromRgba(221, 221, 221, 255) }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.TextColorProperty, Value = global::Xamarin.Forms.Color.Black }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.View.MarginProperty, Value = new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,10,0") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.HeightRequestProperty, Value = 18d } } });
            __resourceDictionary5.Add("darkerLabelEditable", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Label)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.BackgroundColorProperty, Value = global::Xamarin.Forms.Application.Current.Resources["EditableFieldColor"] }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.TextColorProperty, Value = global::Xamarin.Forms.Color.Black }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.View.MarginProperty, Value = new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,5,0") } } });
            __resourceDictionary5.Add("darkerEntryEditable", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Entry)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.BackgroundColorProperty, Value = global::Xamarin.Forms.Application.Current.Resources["EditableFieldColor"] }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Entry.TextColorProperty, Value = global::Xamarin.Forms.Color.Black }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Entry.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Entry.HorizontalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.View.MarginProperty, Value = new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,10,0") } } });
            __resourceDictionary5.Add("pickerStyle1", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Picker)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.BackgroundColorProperty, Value = global::Xamarin.Forms.Application.Current.Resources["EditableFieldColor"] }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Picker.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("20") } } });
            __resourceDictionary5.Add("lighterLabel", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Label)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.TextColorProperty, Value = global::Xamarin.Forms.Color.Black }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start") } } });
            __resourceDictionary5.Add("blueLabel", new global::Xamarin.Forms.Style(typeof(global::Xamarin.Forms.Label)) { Setters = { new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.TextColorProperty, Value = global::Xamarin.Forms.Color.DarkBlue }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.FontSizeProperty, Value = new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.FontAttributesProperty, Value = new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, Value = new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start") }, new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.View.MarginProperty, Value = new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("10,0,0,0") } } });
            __resourceDictionary5.Add("rboolConvert", new global::ZENVIVIO.RetailPDA.Converters.ReverseBooleanConverter());
            this.Resources = __resourceDictionary5;
            this.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetValue(global::Xamarin.Forms.Page.TitleProperty, "Price Check");
            this.Resources = __resourceDictionary5;
            global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(controlSL, new global::Xamarin.Forms.Rectangle(0d, 0d, 1d, 1d));
            global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(controlSL, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
            controlGrid.RowSpacing = 6d;
            controlGrid.ColumnSpacing = 1d;
            global::Xamarin.Forms.RowDefinition __rowdefinition0 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition0.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("54"));
            controlGrid.RowDefinitions.Add(__rowdefinition0);
            global::Xamarin.Forms.RowDefinition __rowdefinition1 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("44"));
            controlGrid.RowDefinitions.Add(__rowdefinition1);
            global::Xamarin.Forms.RowDefinition __rowdefinition2 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition2.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition2);
            global::Xamarin.Forms.RowDefinition __rowdefinition3 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition3.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition3);
            global::Xamarin.Forms.RowDefinition __rowdefinition4 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition4.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition4);
            global::Xamarin.Forms.RowDefinition __rowdefinition5 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition5.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition5);
            global::Xamarin.Forms.RowDefinition __rowdefinition6 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition6.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition6);
            global::Xamarin.Forms.RowDefinition __rowdefinition7 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition7.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition7);
            global::Xamarin.Forms.RowDefinition __rowdefinition8 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition8.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition8);
            global::Xamarin.Forms.RowDefinition __rowdefinition9 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition9.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition9);
            global::Xamarin.Forms.RowDefinition __rowdefinition10 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition10.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition10);
            global::Xamarin.Forms.RowDefinition __rowdefinition11 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition11.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition11);
            global::Xamarin.Forms.RowDefinition __rowdefinition12 = new global::Xamarin.Forms.RowDefinition();
            __rowdefinition12.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            controlGrid.RowDefinitions.Add(__rowdefinition12);
            global::Xamarin.Forms.ColumnDefinition __columndefinition0 = new global::Xamarin.Forms.ColumnDefinition();
            __columndefinition0.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0.58*"));
            controlGrid.ColumnDefinitions.Add(__columndefinition0);
            global::Xamarin.Forms.ColumnDefinition __columndefinition1 = new global::Xamarin.Forms.ColumnDefinition();
            __columndefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
            controlGrid.ColumnDefinitions.Add(__columndefinition1);
            global::Xamarin.Forms.ColumnDefinition __columndefinition2 = new global::Xamarin.Forms.ColumnDefinition();
            __columndefinition2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("0.50*"));
            controlGrid.ColumnDefinitions.Add(__columndefinition2);
            global::Xamarin.Forms.ColumnDefinition __columndefinition3 = new global::Xamarin.Forms.ColumnDefinition();
            __columndefinition3.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
            controlGrid.ColumnDefinitions.Add(__columndefinition3);
            lblPLUID.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("PLUID", stringFormat: "New Product - {0}"));
            lblPLUID.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            lblPLUID.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.DarkBlue);
            lblPLUID.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("16"));
            lblPLUID.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblPLUID.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 4);
            lblPLUID.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerLabel"];
            lblPLUID.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.White);
            lblPLUID.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
            lblPLUID.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
            lblPLUID.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("10,5,10,0"));
            lblPLUID.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "lblPLUIDProductSetup");
            controlGrid.Children.Add(
            lblPLUID);
            lblDescription.SetValue(global::Xamarin.Forms.Label.TextProperty, "Desc:");
            lblDescription.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            lblDescription.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblDescription.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblDescription.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblDescription);
            entDescription.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("ProductDescription"));
            entDescription.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            entDescription.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            entDescription.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 3);
            entDescription.Completed +=
            new global::System.EventHandler(
            OnDecriptionCompleted);
            entDescription.Unfocused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnDescriptionUnfocussed);
            entDescription.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerEntryEditable"];
            entDescription.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("10,0,10,0"));
            entDescription.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("16"));
            entDescription.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "entDescriptionProductSetup");
            controlGrid.Children.Add(
            entDescription);
            lblCostLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, "Cost:");
            lblCostLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            lblCostLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblCostLabel.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblCostLabel.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblCostLabel);
            entCost.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("Cost", stringFormat: "{0:N2}"));
            entCost.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            entCost.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            entCost.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 1);
            entCost.Focused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnCostFocussed);
            entCost.TextChanged +=
            new global::System.EventHandler<global::Xamarin.Forms.TextChangedEventArgs>(
            OnCostTextChanged);
            entCost.Completed +=
            new global::System.EventHandler(
            OnCostCompleted);
            entCost.SetValue(global::Xamarin.Forms.Entry.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            entCost.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            entCost.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 36d);
            entCost.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerEntryEditable"];
            controlGrid.Children.Add(
            entCost);
            lblUIOLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, "UIO:");
            lblUIOLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            lblUIOLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
            lblUIOLabel.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblUIOLabel.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblUIOLabel);
            pickerPackSizes.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            pickerPackSizes.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
            pickerPackSizes.SetValue(global::Xamarin.Forms.Picker.TitleColorProperty, global::Xamarin.Forms.Color.Red);
            pickerPackSizes.SetBinding(global::Xamarin.Forms.Picker.ItemsSourceProperty, new global::Xamarin.Forms.Binding("AvailablePackSizes"));
            pickerPackSizes.ItemDisplayBinding =
            new global::Xamarin.Forms.Binding("PLUOuterSizeID");
            pickerPackSizes.SetBinding(global::Xamarin.Forms.Picker.SelectedItemProperty, new global::Xamarin.Forms.Binding("SelectedPackSize", global::Xamarin.Forms.BindingMode.TwoWay));
            controlGrid.Children.Add(
            pickerPackSizes);
            lblPrice.SetValue(global::Xamarin.Forms.Label.TextProperty, "Price:");
            lblPrice.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            lblPrice.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblPrice.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            controlGrid.Children.Add(
            lblPrice);
            entPrice.SetValue(global::Xamarin.Forms.InputView.KeyboardProperty, new global::Xamarin.Forms.KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            entPrice.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("RetailPrice", stringFormat: "{0:N2}"));
            entPrice.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            entPrice.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            entPrice.Focused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnPriceFocussed);
            entPrice.TextChanged +=
            new global::System.EventHandler<global::Xamarin.Forms.TextChangedEventArgs>(
            OnPriceTextChanged);
            entPrice.Unfocused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            UnfocussedEntPrice);
            entPrice.SetValue(global::Xamarin.Forms.Entry.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            entPrice.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 36d);
            entPrice.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            entPrice.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerEntryEditable"];
            controlGrid.Children.Add(
            entPrice);
            lblVATLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, "Vat:");
            lblVATLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            lblVATLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
            lblVATLabel.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblVATLabel.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblVATLabel);
            pickerVATScales.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            pickerVATScales.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
            pickerVATScales.SetValue(global::Xamarin.Forms.Picker.TitleColorProperty, global::Xamarin.Forms.Color.Red);
            pickerVATScales.SetBinding(global::Xamarin.Forms.Picker.ItemsSourceProperty, new global::Xamarin.Forms.Binding("AvailableVATScales"));
            pickerVATScales.ItemDisplayBinding =
            new global::Xamarin.Forms.Binding("Description");
            pickerVATScales.SetBinding(global::Xamarin.Forms.Picker.SelectedItemProperty, new global::Xamarin.Forms.Binding("SelectedVATRate", global::Xamarin.Forms.BindingMode.TwoWay));
            controlGrid.Children.Add(
            pickerVATScales);
            lblMargin.SetValue(global::Xamarin.Forms.Label.TextProperty, "Mgn:");
            lblMargin.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
            lblMargin.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblMargin.Focused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnMarginFocussed);
            lblMargin.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            controlGrid.Children.Add(
            lblMargin);
            entMargin.SetValue(global::Xamarin.Forms.InputView.KeyboardProperty, new global::Xamarin.Forms.KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            entMargin.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("Margin", stringFormat: "{0:N2}"));
            entMargin.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
            entMargin.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            entMargin.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,10,0"));
            entMargin.Focused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnMarginFocussed);
            entMargin.Unfocused +=
            new global::System.EventHandler<global::Xamarin.Forms.FocusEventArgs>(
            OnMarginUnfocussed);
            entMargin.TextChanged +=
            new global::System.EventHandler<global::Xamarin.Forms.TextChangedEventArgs>(
            OnMarginTextChanged);
            entMargin.SetValue(global::Xamarin.Forms.Entry.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            entMargin.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 36d);
            entMargin.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            entMargin.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerEntryEditable"];
            controlGrid.Children.Add(
            entMargin);
            lblPLOF.SetValue(global::Xamarin.Forms.Label.TextProperty, "PLOF:");
            lblPLOF.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
            lblPLOF.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
            lblPLOF.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            controlGrid.Children.Add(
            lblPLOF);
            entPLOF.SetValue(global::Xamarin.Forms.InputView.KeyboardProperty, new global::Xamarin.Forms.KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            entPLOF.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("PLOFCode"));
            entPLOF.SetValue(global::Xamarin.Forms.Grid.RowProperty, 4);
            entPLOF.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
            entPLOF.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,10,0"));
            entPLOF.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerEntryEditable"];
            entPLOF.SetValue(global::Xamarin.Forms.Entry.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            entPLOF.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 36d);
            entPLOF.SetValue(global::Xamarin.Forms.VisualElement.IsEnabledProperty, false);
            controlGrid.Children.Add(
            entPLOF);
            lblGroupLabel.SetValue(global::Xamarin.Forms.Label.TextProperty, "Grp:");
            lblGroupLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, 5);
            lblGroupLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblGroupLabel.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblGroupLabel.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblGroupLabel);
            lblGroupValue.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("SelectedGroupDept.GroupName"));
            lblGroupValue.SetValue(global::Xamarin.Forms.Grid.RowProperty, 5);
            lblGroupValue.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            lblGroupValue.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
            lblGroupValue.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,0,10,0"));
            lblGroupValue.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["darkerLabelEditable"];
            lblGroupValue.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Start"));
            lblGroupValue.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            lblGroupValue.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.LightGray);
            lblGroupValue.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 36d);
            controlGrid.Children.Add(
            lblGroupValue);
            btnGroupSelect.SetValue(global::Xamarin.Forms.Button.TextProperty, "...");
            btnGroupSelect.SetValue(global::Xamarin.Forms.Grid.RowProperty, 5);
            btnGroupSelect.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
            btnGroupSelect.Clicked +=
            new global::System.EventHandler(
            OnGroupSelectBtnClicked);
            btnGroupSelect.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 16d);
            btnGroupSelect.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 34d);
            var __busyTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Button)) { Binding = new global::Xamarin.Forms.Binding("IsBusy"), Value = "True" };
            __busyTrigger.Setters.Add(new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.IsEnabledProperty, Value = false });
            btnGroupSelect.Triggers.Add(__busyTrigger);
            var __idleTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Button)) { Binding = new global::Xamarin.Forms.Binding("IsBusy"), Value = "False" };
            __idleTrigger.Setters.Add(new global::Xamarin.Forms.Setter() { Property = global::Xamarin.Forms.VisualElement.IsEnabledProperty, Value = true });
            btnGroupSelect.Triggers.Add(__idleTrigger);
            controlGrid.Children.Add(
            btnGroupSelect);
            lblSupplierID.SetValue(global::Xamarin.Forms.Label.TextProperty, "Supp:");
            lblSupplierID.SetValue(global::Xamarin.Forms.Grid.RowProperty, 6);
            lblSupplierID.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblSupplierID.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblSupplierID.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblSupplierID);
            lblSelectedSupplier.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("SelectedSupplier.SupplierName"));
            lblSelectedSupplier.SetValue(global::Xamarin.Forms.Grid.RowProperty, 6);
            lblSelectedSupplier.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            lblSelectedSupplier.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
            lblSelectedSupplier.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            controlGrid.Children.Add(
            lblSelectedSupplier);
            btnSupplierSelect.SetValue(global::Xamarin.Forms.Button.TextProperty, "..");
            btnSupplierSelect.Clicked +=
            new global::System.EventHandler(
            OnSupplierSelectClicked);
            btnSupplierSelect.SetValue(global::Xamarin.Forms.Grid.RowProperty, 6);
            btnSupplierSelect.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
            btnSupplierSelect.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 11d);
            btnSupplierSelect.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 42d);
            controlGrid.Children.Add(
            btnSupplierSelect);
            lblPLULabelType.SetValue(global::Xamarin.Forms.Label.TextProperty, "Lbl:");
            lblPLULabelType.SetValue(global::Xamarin.Forms.Grid.RowProperty, 7);
            lblPLULabelType.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            lblPLULabelType.Style = (global::Xamarin.Forms.Style)__resourceDictionary5["blueLabel"];
            lblPLULabelType.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            controlGrid.Children.Add(
            lblPLULabelType);
            pkrPLULabelTypeVal.SetValue(global::Xamarin.Forms.Grid.RowProperty, 7);
            pkrPLULabelTypeVal.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            pkrPLULabelTypeVal.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 3);
            pkrPLULabelTypeVal.SetValue(global::Xamarin.Forms.Picker.TitleColorProperty, global::Xamarin.Forms.Color.Red);
            pkrPLULabelTypeVal.SetBinding(global::Xamarin.Forms.Picker.ItemsSourceProperty, new global::Xamarin.Forms.Binding("AvailableLabelTypes"));
            pkrPLULabelTypeVal.ItemDisplayBinding =
            new global::Xamarin.Forms.Binding("Description");
            pkrPLULabelTypeVal.SetBinding(global::Xamarin.Forms.Picker.SelectedItemProperty, new global::Xamarin.Forms.Binding("SelectedLabelType", global::Xamarin.Forms.BindingMode.TwoWay));
            controlGrid.Children.Add(
            pkrPLULabelTypeVal);
            controlSL.Children.Add(
            controlGrid);
            horizontalLine.SetValue(global::Xamarin.Forms.BoxView.ColorProperty, global::Xamarin.Forms.Color.Black);
            horizontalLine.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 1d);
            horizontalLine.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.EndAndExpand);
            horizontalLine.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("15,0"));
            controlSL.Children.Add(
            horizontalLine);
            stButtonContainer.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            stButtonContainer.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.EndAndExpand);
            stButtonContainer.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            stButtonContainer.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.ThicknessTypeConverter().ConvertFromInvariantString("0,5,0,10"));
            btnBack.SetValue(global::Xamarin.Forms.Button.TextProperty, "CANCEL");
            btnBack.Clicked +=
            new global::System.EventHandler(
            OnCancelClicked);
            btnBack.Style = (global::Xamarin.Forms.Style)global::Xamarin.Forms.Application.Current.Resources["standardButton"];
            btnBack.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            btnBack.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "btnBackPriceCheckScreen");
            stButtonContainer.Children.Add(
            btnBack);
            btnSavePLU.SetValue(global::Xamarin.Forms.Button.TextProperty, "Save");
            btnSavePLU.Style = (global::Xamarin.Forms.Style)global::Xamarin.Forms.Application.Current.Resources["standardButton"];
            btnSavePLU.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 80d);
            btnSavePLU.SetBinding(global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding("CmdSavePLU"));
            btnSavePLU.SetBinding(global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding("PLUID"));
            btnSavePLU.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "btnSavePLUProductSetup");
            btnSavePLU.SetValue(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            stButtonContainer.Children.Add(
            btnSavePLU);
            controlSL.Children.Add(
            stButtonContainer);
            absoluteLayout.Children.Add(
            controlSL);
            this.Content = 
            absoluteLayout;
        }
    }
}
