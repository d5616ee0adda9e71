/*
 * Gives the wastage page its list header and footer views, and lets code holding an
 * IDisplayActionSheet show dialogs through this page. The interface members pass their arguments
 * unchanged to the page's own dialog methods.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class StockWastagePage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// These explicit implementations can only be reached through an IDisplayActionSheet
        /// reference, so they add nothing to the page's public members.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }

        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }

        private View CreateHeaderTemplate()
        {
            var grid = new Grid();
            // As the only star column, it takes all width the auto column leaves; the 82 weight
            // would matter only against other star columns.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(82, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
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

            var reasonLabel = new Label
            {
                Text = "Reason",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 3, 0),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(reasonLabel, 1);
            Grid.SetRow(reasonLabel, 0);
            // The path is resolved against the binding context the grid inherits, so the Reason
            // heading shows only while that context's RequiresQuantity is true.
            reasonLabel.SetBinding(VisualElement.IsVisibleProperty, "RequiresQuantity");
            grid.Children.Add(reasonLabel);

            return grid;
        }

        private View CreateFooterTemplate()
        {
            // The footer is a grid holding one fixed label.
            var grid = new Grid();
            grid.Children.Add(new Label { Text = "Footer" });
            return grid;
        }
    }
}
