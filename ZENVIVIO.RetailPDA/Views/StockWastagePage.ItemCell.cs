/*
 * Builds the row template for the wastage item list: a one-row grid with the item description on
 * the left and the wastage units on the right, each bound by property name to the row's data
 * object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class StockWastagePage : ScanCapableView, IDisplayActionSheet
    {
        private static ViewCell CreateWastageItemCell()
        {
            var itemGrid = new Grid();
            // With only one star column, the 82 weight has no effect on its own: this column takes
            // whatever width is left after the Auto column.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(82, GridUnitType.Star) });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(5, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                HeightRequest = 38
            };
            descriptionLabel.SetBinding(Label.TextProperty, "PLUDescription");
            Grid.SetColumn(descriptionLabel, 0);
            itemGrid.Children.Add(descriptionLabel);

            var unitsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 0, 14, 0)
            };
            // Because its column is Auto, longer unit text narrows the description column.
            unitsLabel.SetBinding(Label.TextProperty, "WastageUnits");
            Grid.SetColumn(unitsLabel, 1);
            itemGrid.Children.Add(unitsLabel);

            // The AutomationId lets UI tests find these cells.
            return new ViewCell
            {
                AutomationId = "ViewCellAltStockWastage",
                View = itemGrid
            };
        }
    }
}
