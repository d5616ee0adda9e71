/*
 * Builds a stock adjustment list row in code as a one-row grid, with the item description on the
 * left and its adjustment units on the right. Each call returns a new cell whose labels bind to
 * the row's data item.
 */
using ZENVIVIO.RetailPDA.CustomControls;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class StockAdjustmentPage : ScanCapableView, IDisplayActionSheet
    {
        private static ViewCell CreateStockAdjustAlternativeCell()
        {
            var grid = new Grid();
            // The star column takes whatever width the auto-sized units column leaves, so a long
            // description is cut off with an ellipsis rather than pushing the units out of view.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(82, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                HeightRequest = 38
            };
            // No binding source is given, so the label reads PLUDescription from the cell's
            // binding context, which is the row's item.
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("PLUDescription"));
            descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, descriptionLabel);
            Grid.SetColumn(descriptionLabel, 0);
            grid.Children.Add(descriptionLabel);

            var unitsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };
            // "{0:N}" formats with group separators and two decimals in the current culture, so
            // 1234.5 shows as 1,234.50.
            unitsLabel.SetBinding(Label.TextProperty, new Binding("AdjustUnits", stringFormat: "{0:N}"));
            unitsLabel.FontSize = Device.GetNamedSize(NamedSize.Small, unitsLabel);
            Grid.SetColumn(unitsLabel, 1);
            grid.Children.Add(unitsLabel);

            // The AutomationId gives UI tests a fixed name for finding this cell.
            var cell = new ViewCell
            {
                AutomationId = "ViewCellStockAdjustAlternative",
                View = grid
            };
            return cell;
        }
    }
}
