/*
 * Builds the row template for the deal list. CreateDealCell lays out a two-column grid of labels
 * inside a fixed-height frame. It calls CreateDealLabel for each label, which sets its font size
 * and grid position and binds its text to one property of the row's item.
 */
using System;
using ZENVIVIO.RetailPDA.Interfaces;
using ZENVIVIO.RetailPDA.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DealCheckList : ScanCapableView, IDisplayActionSheet
    {
        private static ViewCell CreateDealCell()
        {
            var grid = new Grid();
            // Two equal star columns split the width in half, so a label with column span 2 uses
            // the full width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionLabel = CreateDealLabel("Description", null, NamedSize.Medium, 0, 0, 2);
            // NoWrap keeps a long description on a single line.
            descriptionLabel.LineBreakMode = LineBreakMode.NoWrap;
            descriptionLabel.TextColor = Color.DarkBlue;
            grid.Children.Add(descriptionLabel);

            grid.Children.Add(CreateDealLabel("DealType", null, NamedSize.Small, 1, 0, 1));
            // The N2 format shows a Price of 12.5 as "Fixed Price: 12.50".
            grid.Children.Add(CreateDealLabel("Price", "Fixed Price: {0:N2}", NamedSize.Small, 1, 1, 1));
            grid.Children.Add(CreateDealLabel("StartDate", "Valid From: {0:dd/MM/yyyy}", NamedSize.Small, 2, 0, 2));
            grid.Children.Add(CreateDealLabel("Quantity", "Qty: {0}", NamedSize.Small, 2, 1, 1));
            grid.Children.Add(CreateDealLabel("EndDate", "Valid To: {0:dd/MM/yyyy}", NamedSize.Small, 3, 0, 2));

            var frame = new Frame
            {
                Padding = new Thickness(1),
                Margin = new Thickness(0, 5, 0, 5),
                HeightRequest = 100,
                Content = grid
            };

            return new ViewCell { View = frame };
        }

        private static Label CreateDealLabel(string path, string stringFormat, NamedSize fontSize, int row, int column, int columnSpan)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(fontSize, typeof(Label)),
                Margin = new Thickness(5, 0, 0, 0)
            };
            // The path is resolved against the cell's BindingContext, which is the list item. A
            // null stringFormat shows the bound value as plain text.
            label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
            // These are attached properties kept on the label, and the grid reads them when the
            // caller adds the label to its Children.
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            Grid.SetColumnSpan(label, columnSpan);
            return label;
        }
    }
}
