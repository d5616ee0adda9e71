/*
 * Builds a column header row and a placeholder footer for a quantity comparison list in code, each
 * as a new Grid returned typed as object. The header pairs one wide identifier column with four
 * equal quantity columns that set order against delivery for size and units. The footer holds only
 * a fixed text label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENVIVIO.RetailPDA.Interfaces.Printer;
using ZENVIVIO.RetailPDA.Config;
using ZENVIVIO.RetailPDA.ViewModels;
using ZENVIVIO.RetailPDA.ViewModels.HelperViewModel;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DeliveryFromOrderQtyComparisonList : ContentPage
    {
        /// <summary>
        /// Of the 5.1 total stars, the first column takes 1.5 and each other column takes 0.9. On a
        /// 360-unit width the first column is about 106 units and each other about 64. The single
        /// Auto row sizes to the tallest label.
        /// </summary>
        private object LoadHeaderTemplate()
        {
            // Each braced child entry is passed to Children.Add as view, column, row, so every
            // label lands in row 0 at its given column index.
            Grid headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.9,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.9,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.9,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.9,GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0,GridUnitType.Auto)}
                },
                Children =
                {
                    {
                        new Label
                        {
                            // A leading space offsets this caption slightly; unlike the other
                            // captions it sets no margin and keeps default wrapping.
                            Text = " PLUID",
                            FontSize =16,FontAttributes=FontAttributes.Bold,TextColor=Color.FromHex("#E8AD00")
                        },
                        0, 0
                    },
                    {
                        new Label
                        {
                            // NoWrap keeps the two-word caption on one line in the narrow 0.9-star
                            // column. Only this caption and the last one use a 14-unit left
                            // margin.
                            Text = "Ord Size",LineBreakMode=LineBreakMode.NoWrap,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold ,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(14, 0,0, 0),
                              TextColor=Color.FromHex("#E8AD00")
                        },
                        1, 0
                    },
                    {
                        new Label
                        {
                            Text = "Deliv Size",LineBreakMode=LineBreakMode.NoWrap,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold ,
                            Margin = new Thickness(10, 0,0, 0),
                            HorizontalTextAlignment = TextAlignment.Start,
                              TextColor=Color.FromHex("#E8AD00")
                        },
                        2, 0
                    },
                    {
                        new Label
                        {
                            // The middle two captions use a 10-unit left margin, so their text
                            // starts nearer the cell edge than the captions in columns 1 and 4.
                            Text = "Ord Units",LineBreakMode=LineBreakMode.NoWrap,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold ,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(10, 0,0, 0),
                          TextColor=Color.FromHex("#E8AD00")
                        },
                        3, 0
                    },
                    {
                        new Label
                        {
                            Text = "Deliv Units",LineBreakMode=LineBreakMode.NoWrap,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold ,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin = new Thickness(14, 0,0, 0),
                          TextColor=Color.FromHex("#E8AD00")
                        },
                        4, 0
                    }
                }
            };

            return headerGrid;
        }

        private object LoadFooterTemplate()
        {
            var grid = new Grid();

            // The grid has no row or column definitions, so this label sits in the default single
            // cell.
            grid.Children.Add(new Label { Text = "Footer" });
            return grid;
        }
    }
}
