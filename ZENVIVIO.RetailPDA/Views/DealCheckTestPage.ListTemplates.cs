/*
 * Routes the IDisplayActionSheet dialog calls to the page's own Xamarin.Forms dialogs, binds named
 * XAML elements to fields at runtime, and builds the list's header and footer templates in code.
 * __InitComponentRuntime loads the page's XAML first and then looks up each named element, so
 * those fields are set only after it runs. The header template uses a two-column grid whose column
 * widths line up the Description and Qty labels.
 */
using ZENVIVIO.RetailPDA.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Thickness = Xamarin.Forms.Thickness;

namespace ZENVIVIO.RetailPDA.Views
{
    public partial class DealCheckTestPage : ScanCapableView, IDisplayActionSheet
    {
        /// <summary>
        /// These explicit implementations forward to the base Page methods, so code that holds the
        /// page through the interface gets the same dialogs; the returned task completes with the
        /// text of the chosen button.
        /// </summary>
        Task<string> IDisplayActionSheet.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons) => base.DisplayActionSheet(title, cancel, destruction, buttons);
        Task IDisplayActionSheet.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);
        Task<bool> IDisplayActionSheet.DisplayAlert(string title, string message, string accept, string cancel) => base.DisplayAlert(title, message, accept, cancel);

        private void __InitComponentRuntime()
        {
            // Loading must come before the lookups below, because FindByName searches only the
            // loaded XAML; reversing the order would leave these fields null.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ZENVIVIO.RetailPDA.Views.DealCheckTestPage));
            controlGrid = this.FindByName<Grid>("controlGrid");
            entPLUID = this.FindByName<Entry>("entPLUID");
            MainListView = this.FindByName<ListView>("MainListView");
            btnBack = this.FindByName<Button>("btnBack");
            btnScan = this.FindByName<Button>("btnScan");
            btnShowAll = this.FindByName<Button>("btnShowAll");
            btnTest = this.FindByName<Button>("btnTest");
            overlay = this.FindByName<ContentView>("overlay");
        }

        private static DataTemplate CreateListHeaderTemplate()
        {
            // The factory runs each time the list creates a header, so every header gets its own
            // grid and labels rather than sharing them.
            return new DataTemplate(() =>
            {
                Grid headerGrid = new Grid();
                // Star widths of 6 and 2 split the width 6:2; for example, a 320-unit-wide list
                // gives 240 to the description and 80 to the quantity.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Label lblDescription = new Label
                {
                    Text = "Description",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(lblDescription, 0);
                Grid.SetRow(lblDescription, 0);
                headerGrid.Children.Add(lblDescription);

                Label lblQty = new Label
                {
                    Text = "Qty",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 5, 0),
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(lblQty, 1);
                Grid.SetRow(lblQty, 0);
                headerGrid.Children.Add(lblQty);

                return headerGrid;
            });
        }

        private static DataTemplate CreateListFooterTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid footerGrid = new Grid();
                // The footer shows fixed text and has no bindings.
                footerGrid.Children.Add(new Label { Text = "Footer" });
                return footerGrid;
            });
        }
    }
}
