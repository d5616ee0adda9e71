/*
 * Builds in code the layout for one row of a list on this page. Each row is a three-column grid of
 * small labels bound by name to PLUDescription, OrderOuters and Outers on the row's item, wrapped
 * in a ViewCell. The cell is returned as an object, and each call creates a new set of views.
 */
namespace ZENVIVIO.RetailPDA.Views {
    using Xamarin.Forms;
    
    
    public partial class DeliveryFromOrderQtyComparisonList : ContentPage {
        
        private sealed partial class ComparisonRowTemplate {
            
            internal object LoadDataTemplate() {
                Grid grid = new Grid();
                // Star widths share the row in ratio, so out of 3.2 + 0.9 + 0.9 = 5.0 the
                // description gets 64% and each quantity gets 18%.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
                // The single auto row takes the height of the tallest label.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                
                Label descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, "PLUDescription");
                descriptionLabel.HorizontalTextAlignment = TextAlignment.Start;
                descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
                descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.Margin = new Thickness(5d, 0d, 0d, 0d);
                // Tail truncation keeps long descriptions on one line ending in an ellipsis, so
                // rows keep the same height.
                descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
                grid.Children.Add(descriptionLabel);
                
                Label orderOutersLabel = new Label();
                // The path is resolved against the row's item when it runs, so an item without
                // this property leaves the label blank.
                orderOutersLabel.SetBinding(Label.TextProperty, "OrderOuters");
                orderOutersLabel.HorizontalTextAlignment = TextAlignment.Start;
                orderOutersLabel.VerticalTextAlignment = TextAlignment.Center;
                orderOutersLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Grid.SetColumn(orderOutersLabel, 1);
                orderOutersLabel.Margin = new Thickness(10d, 0d, 0d, 0d);
                grid.Children.Add(orderOutersLabel);
                
                Label outersLabel = new Label();
                outersLabel.SetBinding(Label.TextProperty, "Outers");
                // End alignment plus the 5-unit right margin mirrors the description's left margin
                // and keeps the numbers right-aligned.
                outersLabel.HorizontalTextAlignment = TextAlignment.End;
                outersLabel.VerticalTextAlignment = TextAlignment.Center;
                outersLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                Grid.SetColumn(outersLabel, 2);
                outersLabel.Margin = new Thickness(0d, 0d, 5d, 0d);
                grid.Children.Add(outersLabel);
                
                // Xamarin.Forms lists show rows as Cell objects, so the grid becomes the cell's
                // view.
                ViewCell cell = new ViewCell();
                cell.View = grid;
                return cell;
            }
        }
        
        private sealed partial class PageTemplateContext {
            
            internal object[] parentValues;
            
            internal DeliveryFromOrderQtyComparisonList root;
        }
    }
}
