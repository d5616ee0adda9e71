/*
 * Builds in code a modal page that shows a delivery's header and a list of order quantity
 * comparisons, and lets the user drill into one comparison and back out again. The header labels
 * and both lists bind to the page's BindingContext, which the handlers cast to
 * DeliveryFromOrderQtyComparisonListViewModel. Both lists show the same DeliveryByOrderSummaryList
 * collection, so the handlers change what is displayed by clearing and refilling that one
 * collection. Selecting an item swaps its summaries in and fixes the row height. Selecting the
 * same item again restores the full list through LoadDeliveriesList(true). Leaving the page
 * reloads the list and calls RestoreDeliveryIDs.
 */
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Controls;
using ZENVIVIO.RetailPDA.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryFromOrderQtyComparisonList : ContentPage
	{
        /// <summary>
        /// Visible list whose selection and tap events drive the drill-down; its row settings are
        /// always changed together with MainListViewAlt.
        /// </summary>
        private ListView MainListView;
        /// <summary>
        /// Hidden when built, but bound to the same collection and kept in step with MainListView's
        /// row-height settings; its handlers only write debug output.
        /// </summary>
        private ListView MainListViewAlt;
        private Button btnDismissModal;
        /// <summary>
        /// Item last chosen through OnItemSelectedL1, or null when nothing is drilled into;
        /// choosing it again is what toggles back to the full list. The tap handler does not update
        /// it.
        /// </summary>
        private DeliveryOrderQtyComparison lastSelectedL1;

		public DeliveryFromOrderQtyComparisonList ()
		{
            // Applied before the content is built; it has an effect only on iOS, where it keeps
            // content out of the notch and home-indicator areas.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            InitializeComponent();
        }

        /// <summary>
        /// The styles are registered in the page's Resources by key, so elements created later can
        /// look them up by name. Each list gets an empty Header because its HeaderTemplate is only
        /// applied when Header is not null.
        /// </summary>
        private void InitializeComponent()
        {
            var darkerLabel = new Style(typeof(Label));
            darkerLabel.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#ddd") });
            darkerLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            darkerLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            darkerLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            darkerLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });
            darkerLabel.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 18d });

            var darkerLabelEditable = new Style(typeof(Label));
            darkerLabelEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
            darkerLabelEditable.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            darkerLabelEditable.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            darkerLabelEditable.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            darkerLabelEditable.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerLabelEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });

            var darkerEntryEditable = new Style(typeof(Entry));
            darkerEntryEditable.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Black });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 14d });
            darkerEntryEditable.Setters.Add(new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            darkerEntryEditable.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 5, 0) });

            var pickerStyle1 = new Style(typeof(Picker));
            pickerStyle1.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#c4e5b3") });
            pickerStyle1.Setters.Add(new Setter { Property = Picker.FontSizeProperty, Value = 20d });

            var lighterLabel = new Style(typeof(Label));
            lighterLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
            lighterLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            lighterLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            lighterLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });

            var blueLabel = new Style(typeof(Label));
            blueLabel.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.DarkBlue });
            blueLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            blueLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            blueLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            blueLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start });
            blueLabel.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(5, 0, 0, 0) });

            var resources = new ResourceDictionary();
            resources.Add("darkerLabel", darkerLabel);
            resources.Add("darkerLabelEditable", darkerLabelEditable);
            resources.Add("darkerEntryEditable", darkerEntryEditable);
            resources.Add("pickerStyle1", pickerStyle1);
            resources.Add("lighterLabel", lighterLabel);
            resources.Add("blueLabel", blueLabel);
            Resources = resources;

            Title = "Select Order";

            var mainLayout = new StackLayout();

            var deliveryLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White
            };
            deliveryLabel.SetBinding(Label.TextProperty, new Binding("CurrentDeliveryRecord.DeliveryID", stringFormat: "Delivery - {0}"));

            var supplierLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White
            };
            supplierLabel.SetBinding(Label.TextProperty, new Binding("CurrentDeliveryRecord.SupplierID", stringFormat: "Supp - {0}"));

            var orderLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White
            };
            orderLabel.SetBinding(Label.TextProperty, new Binding("CurrentDeliveryRecord.OrderID", stringFormat: "Order - {0}"));

            var supplierOrderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            supplierOrderLayout.Children.Add(supplierLabel);
            supplierOrderLayout.Children.Add(orderLabel);

            var matchTypeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White
            };
            matchTypeLabel.SetBinding(Label.TextProperty, "MatchTypeDescription");

            var headerLayout = new StackLayout { Spacing = 10 };
            headerLayout.Children.Add(deliveryLabel);
            headerLayout.Children.Add(supplierOrderLayout);
            headerLayout.Children.Add(matchTypeLabel);

            var headerFrame = new Frame
            {
                HasShadow = true,
                BorderColor = Color.Black,
                BackgroundColor = Color.FromHex("#0099FF"),
                Margin = new Thickness(4, 4),
                Content = headerLayout
            };
            mainLayout.Children.Add(headerFrame);

            MainListView = new ListView
            {
                Header = "",
                HasUnevenRows = true,
                Margin = new Thickness(0, 20, 0, 0)
            };
            MainListView.SetBinding(ListView.ItemsSourceProperty, "DeliveryByOrderSummaryList");
            MainListView.ItemSelected += OnItemSelectedL1;
            var mainListTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            mainListTap.Tapped += OnTapGestureRecognizerTappedL1;
            MainListView.GestureRecognizers.Add(mainListTap);
            MainListView.HeaderTemplate = new DataTemplate(new MainListHeaderTemplate { root = this }.LoadDataTemplate);
            MainListView.FooterTemplate = new DataTemplate(new MainListFooterTemplate { root = this }.LoadDataTemplate);
            MainListView.ItemTemplate = new DataTemplate(new MainListItemTemplate { root = this }.LoadDataTemplate);
            mainLayout.Children.Add(MainListView);

            MainListViewAlt = new ListView
            {
                Header = "",
                HasUnevenRows = true,
                Margin = new Thickness(0, 20, 0, 0)
            };
            MainListViewAlt.SetBinding(ListView.ItemsSourceProperty, "DeliveryByOrderSummaryList");
            MainListViewAlt.ItemSelected += OnItemSelectedL2;
            MainListViewAlt.IsVisible = false;
            var altListTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            altListTap.Tapped += OnTapGestureRecognizerTappedL2;
            MainListViewAlt.GestureRecognizers.Add(altListTap);
            MainListViewAlt.HeaderTemplate = new DataTemplate(new AltListHeaderTemplate { root = this }.LoadDataTemplate);
            MainListViewAlt.FooterTemplate = new DataTemplate(new AltListFooterTemplate { root = this }.LoadDataTemplate);
            MainListViewAlt.ItemTemplate = new DataTemplate(new AltListItemTemplate { root = this }.LoadDataTemplate);
            mainLayout.Children.Add(MainListViewAlt);

            var busyIndicator = new ActivityIndicator { HeightRequest = 24 };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var busyFrame = new Frame { HeightRequest = 24, HasShadow = false };
            busyFrame.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyFrame.Content = busyIndicator;
            mainLayout.Children.Add(busyFrame);

            var buttonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };

            btnDismissModal = new Button
            {
                Text = "DISMISS",
                Style = (Style)Application.Current.Resources["standardButton"],
                IsEnabled = true,
                IsVisible = true
            };
            btnDismissModal.Clicked += OnDismissClicked;
            buttonLayout.Children.Add(btnDismissModal);
            mainLayout.Children.Add(buttonLayout);

            Content = mainLayout;
        }

        #region Event handlers     
        void OnDismissClicked(object sender, System.EventArgs e)
        {
            // The pop is not awaited and runs without animation. OnDisappearing then reloads the
            // view model's state.
            this.Navigation.PopModalAsync(false);
        }
        #endregion
        #region Navigation Event handlers       
        private void OnItemSelectedL1(object sender, SelectedItemChangedEventArgs e)
        {
            // Only DeliveryOrderQtyComparison items act here, so a null selection, such as the one
            // raised when SelectedItem is cleared, does nothing.
            if(e.SelectedItem is DeliveryOrderQtyComparison deliveryOrderQtyComparison)
            {
                if (lastSelectedL1 is null)
                {
                    // With nothing drilled into, the chosen item is kept selected and remembered
                    // as the state to toggle from.
                    MainListView.SelectedItem = deliveryOrderQtyComparison;
                    lastSelectedL1 = deliveryOrderQtyComparison;

                    (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                    // Fixed rows are needed for RowHeight to take effect. Both lists are switched
                    // together so they stay alike.
                    if (MainListView.HasUnevenRows)
                    {
                        MainListView.HasUnevenRows = false;
                        MainListViewAlt.HasUnevenRows = false;
                    }

                    // Every row takes the chosen item's height. For example, a CellHeight10OrMore
                    // of 40 makes every row in both lists 40 tall.
                    MainListView.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;
                    MainListViewAlt.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;

                    // The item's own summaries replace the list contents, so the list now shows
                    // the drill-down rows.
                    foreach (var deliveryOrderQtyComparisonSummary in deliveryOrderQtyComparison.DeliveryOrderQtyComparisonList)
                    {
                        (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Add(deliveryOrderQtyComparisonSummary);
                    }
                }
                else
                {
                    // The same Id chosen again means the user is leaving the drill-down. Ids are
                    // compared rather than references because the list is rebuilt between
                    // selections.
                    if (lastSelectedL1 is DeliveryOrderQtyComparison selectedDeliveryOrderQtyComparison && selectedDeliveryOrderQtyComparison.Id == deliveryOrderQtyComparison.Id)
                    {
                        lastSelectedL1 = null;
                        MainListView.SelectedItem = null;

                        (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                        // Uneven rows are restored before reloading, so the full list sizes each
                        // row by its content again.
                        if (!MainListView.HasUnevenRows)
                        {
                            MainListView.HasUnevenRows = true;
                            MainListViewAlt.HasUnevenRows = true;
                        }

                        (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).LoadDeliveriesList(true);
                    }
                    else
                    {
                        // A different item moves the drill-down to that item, using the same steps
                        // as the first selection.
                        MainListView.SelectedItem = deliveryOrderQtyComparison;
                        lastSelectedL1 = deliveryOrderQtyComparison;

                        (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                        if (MainListView.HasUnevenRows)
                        {
                            MainListView.HasUnevenRows = false;
                            MainListViewAlt.HasUnevenRows = false;
                        }

                        MainListView.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;
                        MainListViewAlt.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;

                        foreach (var deliveryOrderQtyComparisonSummary in deliveryOrderQtyComparison.DeliveryOrderQtyComparisonList)
                        {
                            (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Add(deliveryOrderQtyComparisonSummary);
                        }
                    }
                }
            }
        }

        private void OnItemSelectedL2(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeliveryOrderQtyComparisonSummary deliveryOrderQtyComparisonSummary)
            {
                System.Diagnostics.Debug.WriteLine("Second column tapped");
            }
        }

        /// <summary>
        /// Mirrors OnItemSelectedL1 for taps. It reads MainListView.SelectedItem instead of
        /// lastSelectedL1 to decide between drilling in, toggling out or switching items. It acts
        /// only when the sender is a StackLayout whose BindingContext is a
        /// DeliveryOrderQtyComparison.
        /// </summary>
        async void OnTapGestureRecognizerTappedL1(object sender, System.EventArgs e)
        {
            if ((sender as StackLayout) is StackLayout stackLayout)
            {
                if (stackLayout.BindingContext is DeliveryOrderQtyComparison deliveryOrderQtyComparison)
                {
                    // The background task only queues the work; all list and collection changes
                    // run on the main thread. The await finishes once the work is queued, not once
                    // it has run.
                    await Task.Run(() =>
                    {                
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (MainListView.SelectedItem is null)
                            {
                                MainListView.SelectedItem = deliveryOrderQtyComparison;

                                (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                                if (MainListView.HasUnevenRows)
                                {
                                    MainListView.HasUnevenRows = false;
                                    MainListViewAlt.HasUnevenRows = false;
                                }

                                MainListView.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;
                                MainListViewAlt.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;

                                foreach (var deliveryOrderQtyComparisonSummary in deliveryOrderQtyComparison.DeliveryOrderQtyComparisonList)
                                {
                                    (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Add(deliveryOrderQtyComparisonSummary);
                                }
                            }
                            else
                            {
                                // A tap on the already selected item (same Id) clears the
                                // selection and reloads the full list.
                                if (MainListView.SelectedItem is DeliveryOrderQtyComparison selectedDeliveryOrderQtyComparison && selectedDeliveryOrderQtyComparison.Id == deliveryOrderQtyComparison.Id)
                                {
                                    MainListView.SelectedItem = null;

                                    (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                                    if (!MainListView.HasUnevenRows)
                                    {
                                        MainListView.HasUnevenRows = true;
                                        MainListViewAlt.HasUnevenRows = true;
                                    }

                                    (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).LoadDeliveriesList(true);
                                }
                                else
                                {
                                    // A tap on a different item selects it and swaps in its
                                    // summaries.
                                    MainListView.SelectedItem = deliveryOrderQtyComparison;

                                    (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Clear();

                                    if (MainListView.HasUnevenRows)
                                    {
                                        MainListView.HasUnevenRows = false;
                                        MainListViewAlt.HasUnevenRows = false;
                                    }

                                    MainListView.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;
                                    MainListViewAlt.RowHeight = deliveryOrderQtyComparison.CellHeight10OrMore;

                                    foreach (var deliveryOrderQtyComparisonSummary in deliveryOrderQtyComparison.DeliveryOrderQtyComparisonList)
                                    {
                                        (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).DeliveryByOrderSummaryList.Add(deliveryOrderQtyComparisonSummary);
                                    }
                                }                            
                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Applies the same StackLayout and BindingContext checks to the second list, then only
        /// writes debug output.
        /// </summary>
        void OnTapGestureRecognizerTappedL2(object sender, System.EventArgs e)
        {
            if ((sender as StackLayout) is StackLayout stackLayout)
            {
                if (stackLayout.BindingContext is DeliveryOrderQtyComparisonSummary deliveryOrderQtyComparisonSummary)
                {
                    System.Diagnostics.Debug.WriteLine("Second column tapped");
                }
            }
        }

        /// <summary>
        /// The view model is reloaded and its delivery IDs restored before the base handler runs.
        /// Each exit path, including DISMISS, passes through here.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).LoadDeliveriesList();
            (BindingContext as DeliveryFromOrderQtyComparisonListViewModel).RestoreDeliveryIDs();

            base.OnDisappearing();
        }
        #endregion
    }
}
