/*
 * Builds the Xamarin.Forms templates for the page's wastage list: one row template, one header
 * template and one footer template. Each method returns a DataTemplate whose lambda runs every
 * time the template is instantiated, so each row or header gets its own fresh Grid and Labels. The
 * methods are static and read no page state, so they can be called in any order.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class StockWastagePage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// Produces one ListView row per item. Its labels bind to "PLUDescription" and
        /// "WastageReason" by string path against the row's BindingContext, so a renamed model
        /// property gives blank text with no compile error.
        /// </summary>
        private static DataTemplate CreateWastageItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The Auto column is sized to the reason text and the star column takes whatever
                // width is left, so a long reason narrows the description.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var descriptionLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = new Thickness(5, 0, 0, 0),
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    HeightRequest = 38
                };
                descriptionLabel.SetBinding(Label.TextProperty, "PLUDescription");
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var reasonLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = new Thickness(0, 0, 3, 0)
                };
                reasonLabel.SetBinding(Label.TextProperty, "WastageReason");
                Grid.SetColumn(reasonLabel, 1);
                grid.Children.Add(reasonLabel);

                // Row templates must produce a Cell, so the grid is wrapped in a ViewCell. The
                // AutomationId lets UI tests find the rows.
                return new ViewCell
                {
                    AutomationId = "ViewCellStockWastage",
                    View = grid
                };
            });
        }

        /// <summary>
        /// Unlike the row template, this returns a bare Grid because header templates take a View
        /// rather than a Cell.
        /// </summary>
        private static DataTemplate CreateWastageHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The star weights split the width 82:18, so on a 400-unit-wide list the columns
                // are 328 and 72.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(82, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var descriptionLabel = new Label
                {
                    Text = "Description",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(descriptionLabel, 0);
                Grid.SetRow(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var unitsLabel = new Label
                {
                    Text = "Units",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 5, 0),
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                Grid.SetColumn(unitsLabel, 1);
                Grid.SetRow(unitsLabel, 0);
                grid.Children.Add(unitsLabel);

                return grid;
            });
        }

        private static DataTemplate CreateWastageFooterTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // The footer shows fixed text and has no bindings.
                grid.Children.Add(new Label { Text = "Footer" });
                return grid;
            });
        }
    }
}
